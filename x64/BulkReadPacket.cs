using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeldaVio.DynamixelForUnity.x86;

namespace VeldaVio.DynamixelForUnity.x64
{
    /// <summary>
    /// Gathers reads of an address and a length from several servos, made by DynamixelForUnity.BulkGetDataGroup,
    /// and sends them as one group bulk read through Core.
    /// </summary>
    public class BulkReadPacket
    {
        readonly int portNum;
        readonly DynamixelForUnity dynamixelForUnity;
        readonly Core core;
        readonly List<(byte id, ushort address, ushort length)> reads = new List<(byte id, ushort address, ushort length)>();

        public BulkReadPacket(int portNum, DynamixelForUnity dynamixelForUnity, Core core)
        {
            this.portNum = portNum;
            this.dynamixelForUnity = dynamixelForUnity;
            this.core = core;
        }

        /// <summary>
        /// The values read by the last Send, in the order the ids were added.
        /// </summary>
        public uint[] Data { get; private set; }

        /// <summary>
        /// Adds a read of LEN bytes at ADDR for each id; with no ids, for the component's IDsForUse.
        /// </summary>
        public bool Add(ushort ADDR, ushort LEN, byte[] ids = null)
        {
            if (ids == null)
            {
                if (dynamixelForUnity.IDsForUse == null)
                {
                    Debug.LogError("[DynamixelForUnity] IDs for use are not set. Please set IDs for use by SetUp method or SetIDsForUse method.");
                    return false;
                }
                ids = dynamixelForUnity.IDsForUse;
            }
            reads.AddRange(ids.Select(id => (id, ADDR, LEN)));
            return true;
        }

        /// <summary>
        /// Sends one bulk read packet and fills Data. True when every servo answered.
        /// </summary>
        public bool Send()
        {
            int group_num = core.groupBulkRead(portNum, DynamixelForUnity.PROTOCOL_VERSION);
            bool result = true;
            foreach (var read in reads)
            {
                if (!core.groupBulkReadAddParam(group_num, read.id, read.address, read.length))
                {
                    Debug.LogError("[DynamixelForUnity] [ID: " + read.id + "] groupBulkRead addparam failed");
                    result = false;
                }
            }
            core.groupBulkReadTxRxPacket(group_num);
            result &= dynamixelForUnity.CommunicationResultHandler();

            Data = new uint[reads.Count];
            for (int i = 0; i < reads.Count; i++)
            {
                if (!core.groupBulkReadIsAvailable(group_num, reads[i].id, reads[i].address, reads[i].length))
                {
                    Debug.LogError("[DynamixelForUnity] [ID: " + reads[i].id + "] groupBulkRead getdata failed");
                    result = false;
                    continue;
                }
                Data[i] = core.groupBulkReadGetData(group_num, reads[i].id, reads[i].address, reads[i].length);
            }
            core.groupBulkReadClearParam(group_num);
            return result;
        }
    }
}
