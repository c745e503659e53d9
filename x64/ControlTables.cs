/*
 * Turns text control-table definitions into a lookup from model number to named address entries,
 * and keeps a separate map from model number to model name. Each text is read line by line: the
 * first line that is not blank and not a comment is a header of the form "name:number", and each
 * later line is a row of the form "dataName,address,size,access". Both constructors run the same
 * parsing, one on Unity TextAssets and one on raw strings. After construction, the indexers,
 * Contains and GetModelsContains only read the nested dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnityEngine;
using System.IO;

namespace VeldaVio.DynamixelForUnity.x64
{
    /// コントローラテーブルをまとめたクラスです。
    
    public class ControlTables : IEnumerable
    {
        /// <summary>
        /// モデルナンバーをキーに，対応するコントロールテーブルへのアクセスを格納します。<br/>
        /// コントロールテーブルは，データ名をキーとする辞書を記録しています。<br/>
        /// ------<br/>
        /// Key : モデルナンバー int<br/>
        /// Value : コントロールテーブル<br/>
        ///     Key : データ名 string<br />
        ///     Value : アドレス情報(ushort, ushort, bool)<br/>
        /// </summary>
        private Dictionary<int, Dictionary<string, ControlTableAddressInfo>> data;

        /// <summary>
        /// Keyed by the same model numbers as data, because both are filled from the same header
        /// line.
        /// </summary>
        public Dictionary<int, string> ModelNames { get; private set; }

        /// <summary>
        /// テキストアセットを指定して初期化
        /// </summary>
        /// <param name="files"></param>
        public ControlTables(IEnumerable<TextAsset> files)
        {
            data = new Dictionary<int, Dictionary<string, ControlTableAddressInfo>>();
            ModelNames = new Dictionary<int, string>();

            // isHeader and importKey are reset for each file, so every file must begin with its
            // own header.
            foreach (var f in files)
            {
                using (var sr = new StringReader(f.text))
                {

                    bool isHeader = true;
                    int importKey = -1;

                    while (sr.Peek() > -1)
                    {
                        string line = sr.ReadLine();
                        // Lines that are blank, or that start with # or // after trimming, are
                        // skipped both before and after the header.
                        if (string.IsNullOrWhiteSpace(line) || line.Trim().StartsWith("#") || line.Trim().StartsWith("//"))
                            continue;

                        var split = line.Split(',');
                        if (isHeader)
                        {
                            // For a header "Motor:1060" the key is 1060 and the name is "Motor". A
                            // header without a colon throws IndexOutOfRangeException, and a
                            // non-integer number throws FormatException. Reusing a model number in
                            // another file makes Add throw ArgumentException.
                            importKey = int.Parse(split[0].Split(':')[1].Trim());
                            data.Add(importKey, new Dictionary<string, ControlTableAddressInfo>());
                            ModelNames.Add(importKey, split[0].Split(':')[0].Trim());

                            isHeader = false;

                        }
                        else if (!string.IsNullOrWhiteSpace(split[0]))
                        {
                            //アドレスは10進数でcsvに記録されています．
                            string key = split[0].Trim();
                            // For a row "Goal Position, 116, 4, rw" the address is 116, the size
                            // is 4 and readWrite is true. A value outside 0..65535 throws
                            // OverflowException, a row with fewer than four fields throws
                            // IndexOutOfRangeException, and a repeated data name within one model
                            // throws ArgumentException.
                            ushort address = ushort.Parse(split[1].Trim());
                            ushort byteNum = ushort.Parse(split[2].Trim());
                            // Only "rw" or "RW" marks an entry writable, so any other text,
                            // including "Rw", gives a read-only entry.
                            bool flagReadWrite = split[3].Trim() == "rw" || split[3].Trim() == "RW";
                            data[importKey].Add(key, new ControlTableAddressInfo(address, byteNum, flagReadWrite));


                        }
                    }
                }
            }
        }


        /// <summary>
        /// Parses exactly as the TextAsset constructor does, so any change to the format has to be
        /// made in both.
        /// </summary>
        public ControlTables(IEnumerable<string> texts)
        {
            data = new Dictionary<int, Dictionary<string, ControlTableAddressInfo>>();
            ModelNames = new Dictionary<int, string>();

            foreach (var text in texts)
            {
                using (var sr = new StringReader(text))
                {

                    bool isHeader = true;
                    int importKey = -1;

                    while (sr.Peek() > -1)
                    {
                        string line = sr.ReadLine();
                        if (string.IsNullOrWhiteSpace(line) || line.Trim().StartsWith("#") || line.Trim().StartsWith("//"))
                            continue;

                        var split = line.Split(',');
                        if (isHeader)
                        {
                            importKey = int.Parse(split[0].Split(':')[1].Trim());
                            data.Add(importKey, new Dictionary<string, ControlTableAddressInfo>());
                            ModelNames.Add(importKey, split[0].Split(':')[0].Trim());

                            isHeader = false;

                        }
                        else if (!string.IsNullOrWhiteSpace(split[0]))
                        {
                            //アドレスは10進数でcsvに記録されています．
                            string key = split[0].Trim();
                            ushort address = ushort.Parse(split[1].Trim());
                            ushort byteNum = ushort.Parse(split[2].Trim());
                            bool flagReadWrite = split[3].Trim() == "rw" || split[3].Trim() == "RW";
                            data[importKey].Add(key, new ControlTableAddressInfo(address, byteNum, flagReadWrite));


                        }
                    }
                }
            }
        }



        /// <summary>
        /// 保持している制御アドレス表のアクセスを行います。
        /// </summary>
        /// <param name="modelNumber">モデルナンバー</param>
        /// <param name="dataName">アドレスを特定するキー</param>
        /// <returns>データのアドレス、バイト、アクセス権の情報</returns>
        public ControlTableAddressInfo this[int modelNumber, string dataName]
        {
            // Goes through GetAddrssInfo, so an unknown model or data name throws
            // KeyNotFoundException instead of returning a default.
            get { return GetAddrssInfo(modelNumber, dataName); }
        }


        public bool Contains(int modelNumber)
        {
            return data.ContainsKey(modelNumber);
        }

        /// <summary>
        /// Checks both dictionary levels without throwing, so callers can test first and then use
        /// the indexer.
        /// </summary>
        public bool Contains(int modelNumber, string dataName)
        {
            Dictionary<string, ControlTableAddressInfo> contorolTable;
            if (!data.TryGetValue(modelNumber, out contorolTable))
                return false;

            ControlTableAddressInfo _;
            return contorolTable.TryGetValue(dataName, out _);
        }

        /// <summary>
        /// 制御アドレス表の中身にアクセスします．
        /// </summary>
        /// <param name="modelNumber">モデルナンバー</param>
        /// <param name="dataName">アドレスを特定するキー</param>
        /// <returns>データのアドレス、バイト、アクセス権の情報</returns>
        public ControlTableAddressInfo GetAddrssInfo(int modelNumber, string dataName)
        {
            // Throws KeyNotFoundException when either key is absent.
            return data[modelNumber][dataName];
        }

        /// <summary>
        /// 制御アドレス表にアクセスします．
        /// </summary>
        /// <param name="modelNumber">モデルナンバー</param>
        /// <returns>制御アドレス表</returns>
        public Dictionary<string, ControlTableAddressInfo> this[int modelNumber]
        {
            // Returns the stored inner dictionary itself, so a caller that changes it also changes
            // this table.
            get { return data[modelNumber]; }
        }

        public int[] GetModelsContains(string dataName)
        {
            // Models that lack dataName are mapped to -1 and then filtered out, so this relies on
            // model numbers being non-negative. The result follows the dictionary's enumeration
            // order.
            return data.Select((p) => { return p.Value.ContainsKey(dataName) ? p.Key : -1; }).Where((num) => num >= 0).ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            // Each item is a KeyValuePair of a model number and its table, typed only as object.
            return data.GetEnumerator();
        }
    }

    /// <summary>
    /// Holds one immutable control-table entry: its start address, its size in bytes, and whether
    /// it is writable.
    /// </summary>
    public struct ControlTableAddressInfo : IEquatable<ControlTableAddressInfo>
    {
        public readonly ushort address;
        public readonly ushort size;
        public readonly bool readWrite;

        public ControlTableAddressInfo(ushort address, ushort size, bool readWrite)
        {
            this.address = address;
            this.size = size;
            this.readWrite = readWrite;
        }


        public override string ToString()
        {
            // For example, (address:116, size:4, access:rw).
            return $"(address:{address}, size:{size}, access:{(readWrite ? "rw" : "r")})";
        }


        public override bool Equals(object obj)
        {
            // Only a boxed ControlTableAddressInfo can be equal, so null or any other type gives
            // false.
            if (obj is ControlTableAddressInfo p)
            {
                return this.Equals(p);
            }
            return false;
        }


        public bool Equals(ControlTableAddressInfo p)
        {
            return this.address == p.address && this.size == p.size && this.readWrite == p.readWrite;
        }


        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal entries always hash
            // alike.
            return (this.address, this.size, this.readWrite).GetHashCode();
        }

        public static bool operator ==(ControlTableAddressInfo lhs, ControlTableAddressInfo rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(ControlTableAddressInfo lhs, ControlTableAddressInfo rhs)
        {
            return !(lhs == rhs);
        }
    }
}
