/*
 * Wraps a 32-bit native servo-communication library for Unity code, forwarding each public call
 * unchanged to a matching P/Invoke declaration in the nested DynamixelDll class. A license flag
 * supplied at construction gates about half of the methods: each gated call reads the verification
 * property, which can throw before the native call is made. When the flag is false, each read of
 * that property spends one of ten evaluation uses and switches the instance into evaluation mode.
 * In that mode openPort logs a welcome message and closePort delays the native close by ten
 * seconds. Port handles from portHandler and group handles from the group constructors are plain
 * ints that callers pass back in.
 */
using System;
using System.Runtime.InteropServices;
using VeldaVio.DynamixelForUnity.x64;
namespace VeldaVio.DynamixelForUnity.x86
{
    /// <summary>
    /// Per-instance wrapper: the license flag, evaluation countdown and evaluation-mode flag are
    /// instance fields, so two Core objects keep separate counts while sharing the same native
    /// library state.
    /// </summary>
    public class Core
    {
        #region Limitation_Management
        /// <summary>
        /// Backing value for verification, set only through the property's setter (in practice by
        /// the constructor); stays false unless the supplied license reports valid.
        /// </summary>
        bool Verificate = false;
        /// <summary>
        /// The getter has side effects: every read by an unlicensed instance spends one evaluation
        /// use, so each gated method costs one use per call, and reading this property anywhere
        /// else would spend uses too.
        /// </summary>
        bool verification
        {
            get
            {
                // A licensed instance skips the countdown entirely and returns true below, so it
                // never enters evaluation mode and never sees the close delay.
                if (!Verificate)
                {
                    // The decrement happens before the test, so the ten starting uses give exactly
                    // ten passes: reads one to ten leave 9 down to 0 and return true; the eleventh
                    // leaves -1 and falls through.
                    NoVerificationUseCountDown--;
                    // Once the count is negative, every later read keeps decrementing and falls
                    // through to return false, so every gated method throws from then on.
                    if (NoVerificationUseCountDown >= 0)
                    {
                        UnityEngine.Debug.LogWarning("<color=yellow>[DynamixelForUnityCore] You don't have correct license verification. Running in Evaluation Mode. Avaliable operation(s) left " + NoVerificationUseCountDown.ToString() + " time(s)</color>");
                        // Set on the first evaluation pass and never cleared, so from then on
                        // openPort logs its welcome and closePort waits before closing.
                        EvaluationsCloseDownMode = true;
                        return true;
                    }
                }
                // Reached with Verificate true (licensed) or with the evaluation uses spent, in
                // which case this returns false and the caller throws.
                return Verificate;
            }
            set
            {
                // The setter only stores the value; it does not reset NoVerificationUseCountDown
                // or EvaluationsCloseDownMode.
                Verificate = value;
            }
        }
        /// <summary>
        /// True once any gated call has run on evaluation uses; read by openPort and closePortAsync
        /// to add the evaluation message and the delay.
        /// </summary>
        bool EvaluationsCloseDownMode = false;
        /// <summary>
        /// Remaining evaluation uses for an unlicensed instance; shared by all gated methods, so
        /// openPort plus nine reads or writes use up the budget.
        /// </summary>
        int NoVerificationUseCountDown = 10;
        /// <summary>
        /// Only the setter runs here, so construction spends no evaluation use; the validity of the
        /// supplied verification object is fixed at this point and is not re-checked later.
        /// </summary>
        public Core(PelvatroVerif verif)
        {
            verification = verif.Valid;
        }
        #endregion
        /// <summary>
        /// Not gated, so obtaining a port handle is free; the returned int is the port_num that the
        /// other port methods expect.
        /// </summary>
        public int portHandler(string port_name)
        {
            return DynamixelDll.portHandler(port_name);
        }
        /// <summary>
        /// Gated: an unlicensed instance spends one evaluation use here, and once they are gone
        /// this throws before the port is touched.
        /// </summary>
        public bool openPort(int port_num)
        {
            // The property read must come before the EvaluationsCloseDownMode test, because on an
            // unlicensed instance that read is what turns evaluation mode on.
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            // True for any instance running on evaluation uses, including the very first call that
            // spent one just above.
            if (EvaluationsCloseDownMode)
            {
                UnityEngine.Debug.Log("<color=yellow>[DynamixelForUnity] Welcome to DynamxielForUnity Evaluation Mode! </color>");
            }
            // Returns the native library's success flag; bool is marshalled by default as a
            // four-byte Win32 BOOL.
            return DynamixelDll.openPort(port_num);
        }
        /// <summary>
        /// Not gated, so closing never throws for license reasons even after the evaluation uses
        /// are spent.
        /// </summary>
        public void closePort(int port_num)
        {
            // The task is not awaited, so this returns at once; in evaluation mode the native
            // close runs about ten seconds later, and a caller that reopens or reconfigures the
            // port straight away may run before the close.
            closePortAsync(port_num);
        }
        /// <summary>
        /// Runs the evaluation delay, then the native close; it is called only from closePort,
        /// which does not keep the task, so its completion and any exception it raises are not seen
        /// by the caller.
        /// </summary>
        private async System.Threading.Tasks.Task closePortAsync(int port_num)
        {
            // Licensed instances skip the delay and close as soon as the thread-pool task runs.
            if (EvaluationsCloseDownMode)
            {
                UnityEngine.Debug.Log("<color=yellow>[DynamixelForUnity] Thank you for using DynamxielForUnity Evaluation Mode. Close port operation will be executed in 10 seconds, purchase a license to unlock this limitation.</color>");
                // Task.Delay does not block the calling thread; the rest of the method resumes
                // after 10000 ms.
                await System.Threading.Tasks.Task.Delay(10000);
                UnityEngine.Debug.Log("<color=yellow>[DynamixelForUnity] 10 seconds passed, port close operation begin...</color>");
            }
            // The native close runs on a thread-pool thread through Task.Run, not on Unity's main
            // thread, so native port state may be changed concurrently with calls made from the
            // main thread.
            await System.Threading.Tasks.Task.Run(() => {
                DynamixelDll.closePort(port_num);
                return;
                });
        }
        /// <summary>
        /// Not gated; passes the port handle straight through.
        /// </summary>
        public void clearPort(int port_num)
        {
            DynamixelDll.clearPort(port_num);
        }
        /// <summary>
        /// Not gated; the string is marshalled as an ANSI C string under the DllImport defaults.
        /// </summary>
        public void setPortName(int port_num, string port_name)
        {
            DynamixelDll.setPortName(port_num, port_name);
        }
        /// <summary>
        /// Not gated; converts the native string pointer into a managed string.
        /// </summary>
        public string getPortName(int port_num)
        {
            // PtrToStringAnsi copies the native characters into a new managed string and returns
            // null for a zero pointer; the native buffer itself is not freed here.
            return Marshal.PtrToStringAnsi(DynamixelDll.getPortName(port_num));
        }
        /// <summary>
        /// Not gated; returns the native success flag for the requested baud rate.
        /// </summary>
        public bool setBaudRate(int port_num, int baudrate)
        {
            return DynamixelDll.setBaudRate(port_num, baudrate);
        }
        /// <summary>
        /// Not gated; reports the rate the native side holds for this handle.
        /// </summary>
        public int getBaudRate(int port_num)
        {
            return DynamixelDll.getBaudRate(port_num);
        }
        /// <summary>
        /// Gated. The byte array is pinned for the call, so bytes the native side writes land
        /// directly in packet; length should not exceed packet.Length.
        /// </summary>
        public int readPort(int port_num, byte[] packet, int length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.readPort(port_num, packet, length);
        }
        /// <summary>
        /// Gated; the caller's packet bytes are passed in place, and the int result comes straight
        /// from the native call.
        /// </summary>
        public int writePort(int port_num, byte[] packet, int length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.writePort(port_num, packet, length);
        }
        /// <summary>
        /// Not gated; the ushort argument is handed over unchanged as the native UInt16 parameter.
        /// </summary>
        public void setPacketTimeout(int port_num, ushort packet_length)
        {
            DynamixelDll.setPacketTimeout(port_num, packet_length);
        }
        /// <summary>
        /// Not gated; sets the timeout in milliseconds as a double.
        /// </summary>
        public void setPacketTimeoutMSec(int port_num, double msec)
        {
            DynamixelDll.setPacketTimeoutMSec(port_num, msec);
        }
        /// <summary>
        /// Not gated; polls the native timeout state for this handle.
        /// </summary>
        public bool isPacketTimeout(int port_num)
        {
            return DynamixelDll.isPacketTimeout(port_num);
        }
        /// <summary>
        /// Not gated and takes no handle, so it sets up native state that is not tied to one port.
        /// </summary>
        public void packetHandler()
        {
            DynamixelDll.packetHandler();
        }
        /// <summary>
        /// Returns a raw pointer rather than a string; callers convert it themselves, for example
        /// with Marshal.PtrToStringAnsi as getPortName does.
        /// </summary>
        public IntPtr getTxRxResult(int protocol_version, int result)
        {
            return DynamixelDll.getTxRxResult(protocol_version, result);
        }
        /// <summary>
        /// Same raw-pointer convention as getTxRxResult; the error byte and protocol version are
        /// forwarded unchanged.
        /// </summary>
        public IntPtr getRxPacketError(int protocol_version, byte error)
        {
            return DynamixelDll.getRxPacketError(protocol_version, error);
        }
        /// <summary>
        /// Not gated, so result codes can still be read after the evaluation uses are spent.
        /// </summary>
        public int getLastTxRxResult(int port_num, int protocol_version)
        {
            return DynamixelDll.getLastTxRxResult(port_num, protocol_version);
        }
        /// <summary>
        /// Not gated; returns the native error byte as is.
        /// </summary>
        public byte getLastRxPacketError(int port_num, int protocol_version)
        {
            return DynamixelDll.getLastRxPacketError(port_num, protocol_version);
        }

        /// <summary>
        /// Gated; costs one evaluation use even though it only stages data and sends nothing.
        /// </summary>
        public void setDataWrite(int port_num, int protocol_version, ushort data_length, ushort data_pos, uint data)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.setDataWrite(port_num, protocol_version, data_length, data_pos, data);
        }

        /// <summary>
        /// Gated; the uint result holds data_length bytes taken at data_pos, as returned by the
        /// native call.
        /// </summary>
        public uint getDataRead(int port_num, int protocol_version, ushort data_length, ushort data_pos)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.getDataRead(port_num, protocol_version, data_length, data_pos);
        }

        /// <summary>
        /// Not gated, unlike the read and write helpers below; the raw packet send, receive and
        /// exchange calls forward with no license check.
        /// </summary>
        public void txPacket(int port_num, int protocol_version)
        {
            DynamixelDll.txPacket(port_num, protocol_version);
        }
        public void rxPacket(int port_num, int protocol_version)
        {
            DynamixelDll.rxPacket(port_num, protocol_version);
        }
        public void txRxPacket(int port_num, int protocol_version)
        {
            DynamixelDll.txRxPacket(port_num, protocol_version);
        }
        /// <summary>
        /// Not gated; the result is read afterwards through getLastTxRxResult or the other result
        /// getters.
        /// </summary>
        public void ping(int port_num, int protocol_version, byte id)
        {
            DynamixelDll.ping(port_num, protocol_version, id);
        }
        /// <summary>
        /// Not gated; returns the native 16-bit value for the given id.
        /// </summary>
        public UInt16 pingGetModelNum(int port_num, int protocol_version, byte id)
        {
            return DynamixelDll.pingGetModelNum(port_num, protocol_version, id);
        }
        /// <summary>
        /// Not gated; results per id are read afterwards with getBroadcastPingResult.
        /// </summary>
        public void broadcastPing(int port_num, int protocol_version)
        {
            DynamixelDll.broadcastPing(port_num, protocol_version);
        }
        /// <summary>
        /// The id here is an int, unlike the byte ids elsewhere, and is passed through unchanged.
        /// </summary>
        public bool getBroadcastPingResult(int port_num, int protocol_version, int id)
        {
            return DynamixelDll.getBroadcastPingResult(port_num, protocol_version, id);
        }
        /// <summary>
        /// Not gated, so reboot and factoryReset work even when gated reads and writes would throw.
        /// </summary>
        public void reboot(int port_num, int protocol_version, byte id)
        {
            DynamixelDll.reboot(port_num, protocol_version, id);
        }
        /// <summary>
        /// The option byte is forwarded unchanged; this wrapper does not check its value.
        /// </summary>
        public void factoryReset(int port_num, int protocol_version, byte id, byte option)
        {
            DynamixelDll.factoryReset(port_num, protocol_version, id, option);
        }
        /// <summary>
        /// Gated like every read helper; split Tx and Rx calls each spend their own evaluation use,
        /// so readTx followed by readRx costs two uses where readTxRx costs one.
        /// </summary>
        public void readTx(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.readTx(port_num, protocol_version, id, address, length);
        }
        public void readRx(int port_num, int protocol_version, UInt16 length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.readRx(port_num, protocol_version, length);
        }
        public void readTxRx(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.readTxRx(port_num, protocol_version, id, address, length);
        }
        /// <summary>
        /// The 1, 2 and 4 byte read helpers differ only in the native entry point and the width of
        /// the value returned.
        /// </summary>
        public void read1ByteTx(int port_num, int protocol_version, byte id, UInt16 address)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.read1ByteTx(port_num, protocol_version, id, address);
        }
        /// <summary>
        /// Gated; returns the byte received for the request sent by a previous Tx call.
        /// </summary>
        public byte read1ByteRx(int port_num, int protocol_version)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.read1ByteRx(port_num, protocol_version);
        }
        public byte read1ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.read1ByteTxRx(port_num, protocol_version, id, address);
        }
        public void read2ByteTx(int port_num, int protocol_version, byte id, UInt16 address)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.read2ByteTx(port_num, protocol_version, id, address);
        }
        public UInt16 read2ByteRx(int port_num, int protocol_version)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.read2ByteRx(port_num, protocol_version);
        }
        /// <summary>
        /// Returns a 16-bit value straight from the native call; no conversion is done here.
        /// </summary>
        public UInt16 read2ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.read2ByteTxRx(port_num, protocol_version, id, address);
        }
        public void read4ByteTx(int port_num, int protocol_version, byte id, UInt16 address)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.read4ByteTx(port_num, protocol_version, id, address);
        }
        public UInt32 read4ByteRx(int port_num, int protocol_version)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.read4ByteRx(port_num, protocol_version);
        }
        /// <summary>
        /// Returns a 32-bit unsigned value straight from the native call.
        /// </summary>
        public UInt32 read4ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.read4ByteTxRx(port_num, protocol_version, id, address);
        }
        /// <summary>
        /// Gated write helpers follow the same pattern: one property read, then one native call
        /// with arguments passed unchanged.
        /// </summary>
        public void writeTxOnly(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.writeTxOnly(port_num, protocol_version, id, address, length);
        }
        public void writeTxRx(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.writeTxRx(port_num, protocol_version, id, address, length);
        }
        /// <summary>
        /// The data argument's type matches the byte width, so the compiler rejects too-wide values
        /// rather than this code truncating them.
        /// </summary>
        public void write1ByteTxOnly(int port_num, int protocol_version, byte id, UInt16 address, byte data)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.write1ByteTxOnly(port_num, protocol_version, id, address, data);
        }
        public void write1ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address, byte data)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.write1ByteTxRx(port_num, protocol_version, id, address, data);
        }
        public void write2ByteTxOnly(int port_num, int protocol_version, byte id, UInt16 address, UInt16 data)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.write2ByteTxOnly(port_num, protocol_version, id, address, data);
        }
        public void write2ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address, UInt16 data)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.write2ByteTxRx(port_num, protocol_version, id, address, data);
        }
        public void write4ByteTxOnly(int port_num, int protocol_version, byte id, UInt16 address, UInt32 data)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.write4ByteTxOnly(port_num, protocol_version, id, address, data);
        }
        public void write4ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address, UInt32 data)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.write4ByteTxRx(port_num, protocol_version, id, address, data);
        }
        /// <summary>
        /// Gated; takes an address and length rather than a value, like writeTxOnly and writeTxRx.
        /// </summary>
        public void regWriteTxOnly(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.regWriteTxOnly(port_num, protocol_version, id, address, length);
        }
        public void regWriteTxRx(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.regWriteTxRx(port_num, protocol_version, id, address, length);
        }
        /// <summary>
        /// Gated; the start address, data length and parameter length go through unchanged.
        /// </summary>
        public void syncReadTx(int port_num, int protocol_version, UInt16 start_address, UInt16 data_length, UInt16 param_length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.syncReadTx(port_num, protocol_version, start_address, data_length, param_length);
        }
        /// <summary>
        /// Gated; same argument shape as syncReadTx.
        /// </summary>
        public void syncWriteTxOnly(int port_num, int protocol_version, UInt16 start_address, UInt16 data_length, UInt16 param_length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.syncWriteTxOnly(port_num, protocol_version, start_address, data_length, param_length);
        }
        /// <summary>
        /// Gated; only the parameter length is passed beyond the port and protocol.
        /// </summary>
        public void bulkReadTx(int port_num, int protocol_version, UInt16 param_length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.bulkReadTx(port_num, protocol_version, param_length);
        }
        /// <summary>
        /// Gated; the write counterpart of bulkReadTx.
        /// </summary>
        public void bulkWriteTxOnly(int port_num, int protocol_version, UInt16 param_length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.bulkWriteTxOnly(port_num, protocol_version, param_length);
        }
        /// <summary>
        /// Not gated, so a bulk-read group can be created for free; the returned int is the
        /// group_num the groupBulkRead methods take.
        /// </summary>
        public int groupBulkRead(int port_num, int protocol_version)
        {
            return DynamixelDll.groupBulkRead(port_num, protocol_version);
        }
        /// <summary>
        /// Not gated; returns the native flag for whether the id was added.
        /// </summary>
        public bool groupBulkReadAddParam(int group_num, byte id, UInt16 start_address, UInt16 data_length)
        {
            return DynamixelDll.groupBulkReadAddParam(group_num, id, start_address, data_length);
        }
        public void groupBulkReadRemoveParam(int group_num, byte id)
        {
            DynamixelDll.groupBulkReadRemoveParam(group_num, id);
        }
        public void groupBulkReadClearParam(int group_num)
        {
            DynamixelDll.groupBulkReadClearParam(group_num);
        }
        /// <summary>
        /// Gated: only the transfer steps of a bulk-read group spend evaluation uses, while setting
        /// up parameters and reading results back stay free.
        /// </summary>
        public void groupBulkReadTxPacket(int group_num)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.groupBulkReadTxPacket(group_num);
        }
        public void groupBulkReadRxPacket(int group_num)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.groupBulkReadRxPacket(group_num);
        }
        public void groupBulkReadTxRxPacket(int group_num)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.groupBulkReadTxRxPacket(group_num);
        }
        /// <summary>
        /// Not gated; checks the group's received data for the given id, address and length.
        /// </summary>
        public bool groupBulkReadIsAvailable(int group_num, byte id, UInt16 address, UInt16 data_length)
        {
            return DynamixelDll.groupBulkReadIsAvailable(group_num, id, address, data_length);
        }
        /// <summary>
        /// Not gated; returns the stored value as a uint, whatever data_length was used.
        /// </summary>
        public uint groupBulkReadGetData(int group_num, byte id, UInt16 address, UInt16 data_length)
        {
            return DynamixelDll.groupBulkReadGetData(group_num, id, address, data_length);
        }
        /// <summary>
        /// Unlike groupBulkRead and groupSyncWrite, creating a bulk-write group is gated, so it
        /// spends a use and can throw.
        /// </summary>
        public int groupBulkWrite(int port_num, int protocol_version)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.groupBulkWrite(port_num, protocol_version);
        }
        /// <summary>
        /// Gated, as is every groupBulkWrite parameter method, so each added, changed, removed or
        /// cleared entry costs one evaluation use.
        /// </summary>
        public bool groupBulkWriteAddParam(int group_num, byte id, UInt16 start_address, UInt16 data_length, uint data, UInt16 input_length)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.groupBulkWriteAddParam(group_num, id, start_address, data_length, data, input_length);
        }
        public void groupBulkWriteRemoveParam(int group_num, byte id)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.groupBulkWriteRemoveParam(group_num, id);
        }
        /// <summary>
        /// Gated; data_pos and input_length are passed through without range checks here.
        /// </summary>
        public bool groupBulkWriteChangeParam(int group_num, byte id, UInt16 start_address, UInt16 data_length, uint data, UInt16 input_length, UInt16 data_pos)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            return DynamixelDll.groupBulkWriteChangeParam(group_num, id, start_address, data_length, data, input_length, data_pos);
        }
        public void groupBulkWriteClearParam(int group_num)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.groupBulkWriteClearParam(group_num);
        }
        public void groupBulkWriteTxPacket(int group_num)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.groupBulkWriteTxPacket(group_num);
        }
        /// <summary>
        /// Not gated; the returned int is the group_num the groupSyncRead methods take.
        /// </summary>
        public int groupSyncRead(int port_num, int protocol_version, UInt16 start_address, UInt16 data_length)
        {
            return DynamixelDll.groupSyncRead(port_num, protocol_version, start_address, data_length);
        }
        /// <summary>
        /// Not gated; only the id is registered, since address and length were fixed when the group
        /// was created.
        /// </summary>
        public bool groupSyncReadAddParam(int group_num, byte id)
        {
            return DynamixelDll.groupSyncReadAddParam(group_num, id);
        }
        public void groupSyncReadRemoveParam(int group_num, byte id)
        {
            DynamixelDll.groupSyncReadRemoveParam(group_num, id);
        }
        public void groupSyncReadClearParam(int group_num)
        {
            DynamixelDll.groupSyncReadClearParam(group_num);
        }
        /// <summary>
        /// Gated; as with bulk read, only the transfer steps of a sync-read group are
        /// license-checked.
        /// </summary>
        public void groupSyncReadTxPacket(int group_num)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.groupSyncReadTxPacket(group_num);
        }
        public void groupSyncReadRxPacket(int group_num)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.groupSyncReadRxPacket(group_num);
        }
        public void groupSyncReadTxRxPacket(int group_num)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.groupSyncReadTxRxPacket(group_num);
        }
        /// <summary>
        /// Not gated; checks data already held by the sync-read group.
        /// </summary>
        public bool groupSyncReadIsAvailable(int group_num, byte id, UInt16 address, UInt16 data_length)
        {
            return DynamixelDll.groupSyncReadIsAvailable(group_num, id, address, data_length);
        }
        public uint groupSyncReadGetData(int group_num, byte id, UInt16 address, UInt16 data_length)
        {
            return DynamixelDll.groupSyncReadGetData(group_num, id, address, data_length);
        }
        /// <summary>
        /// Not gated; the returned int is the group_num the groupSyncWrite methods take.
        /// </summary>
        public int groupSyncWrite(int port_num, int protocol_version, UInt16 start_address, UInt16 data_length)
        {
            return DynamixelDll.groupSyncWrite(port_num, protocol_version, start_address, data_length);
        }
        /// <summary>
        /// Not gated, unlike groupBulkWriteAddParam; sync-write parameters can be staged without
        /// spending uses.
        /// </summary>
        public bool groupSyncWriteAddParam(int group_num, byte id, uint data, UInt16 data_length)
        {
            return DynamixelDll.groupSyncWriteAddParam(group_num, id, data, data_length);
        }
        public void groupSyncWriteRemoveParam(int group_num, byte id)
        {
            DynamixelDll.groupSyncWriteRemoveParam(group_num, id);
        }
        /// <summary>
        /// Not gated; the offset data_pos and length are forwarded unchanged.
        /// </summary>
        public bool groupSyncWriteChangeParam(int group_num, byte id, uint data, UInt16 data_length, UInt16 data_pos)
        {
            return DynamixelDll.groupSyncWriteChangeParam(group_num, id, data, data_length, data_pos);
        }
        public void groupSyncWriteClearParam(int group_num)
        {
            DynamixelDll.groupSyncWriteClearParam(group_num);
        }
        /// <summary>
        /// Gated; the only sync-write step that spends an evaluation use.
        /// </summary>
        public void groupSyncWriteTxPacket(int group_num)
        {
            if (!verification)
            {
                throw new Exception("License is not activated.");
            }
            DynamixelDll.groupSyncWriteTxPacket(group_num);
        }
        /// <summary>
        /// Private P/Invoke table; each extern matches a public wrapper by name, and the
        /// declarations are not kept in the wrappers' order.
        /// </summary>
        class DynamixelDll
        {
            /// <summary>
            /// The library is loaded by name on first use of any extern below, and a 32-bit build
            /// is needed in a 32-bit process; if it cannot be found, the first call throws
            /// DllNotFoundException.
            /// </summary>
            const string dll_path = "dxl_x86_c.dll";
            /// <summary>
            /// Default DllImport settings apply to every entry: platform-default calling
            /// convention, ANSI strings, and bool marshalled as a four-byte BOOL.
            /// </summary>
            [DllImport(dll_path)]
            public static extern int portHandler(string port_name);
            [DllImport(dll_path)]
            public static extern void groupBulkReadClearParam(int group_num);
            [DllImport(dll_path)]
            public static extern bool openPort(int port_num);
            [DllImport(dll_path)]
            public static extern void clearPort(int port_num);
            [DllImport(dll_path)]
            public static extern void groupBulkReadTxPacket(int group_num);
            [DllImport(dll_path)]
            public static extern void setPortName(int port_num, string port_name);
            [DllImport(dll_path)]
            public static extern void groupBulkReadRxPacket(int group_num);
            /// <summary>
            /// Declared as IntPtr so the wrapper can copy the string itself without the marshaller
            /// taking ownership of native memory.
            /// </summary>
            [DllImport(dll_path)]
            public static extern IntPtr getPortName(int port_num);
            [DllImport(dll_path)]
            public static extern byte getLastRxPacketError(int port_num, int protocol_version);
            [DllImport(dll_path)]
            public static extern bool setBaudRate(int port_num, int baudrate);
            [DllImport(dll_path)]
            public static extern void groupBulkReadTxRxPacket(int group_num);
            [DllImport(dll_path)]
            public static extern int getBaudRate(int port_num);
            [DllImport(dll_path)]
            public static extern bool groupBulkReadIsAvailable(int group_num, byte id, UInt16 address, UInt16 data_length);
            /// <summary>
            /// byte[] is a blittable array, so the marshaller pins it and passes a pointer rather
            /// than copying it.
            /// </summary>
            [DllImport(dll_path)]
            public static extern int readPort(int port_num, byte[] packet, int length);
            [DllImport(dll_path)]
            public static extern uint groupBulkReadGetData(int group_num, byte id, UInt16 address, UInt16 data_length);
            [DllImport(dll_path)]
            public static extern int writePort(int port_num, byte[] packet, int length);
            [DllImport(dll_path)]
            public static extern int groupBulkWrite(int port_num, int protocol_version);
            [DllImport(dll_path)]
            public static extern void setPacketTimeout(int port_num, UInt16 packet_length);
            [DllImport(dll_path)]
            public static extern bool groupBulkWriteAddParam(int group_num, byte id, UInt16 start_address, UInt16 data_length, uint data, UInt16 input_length);
            [DllImport(dll_path)]
            public static extern void setPacketTimeoutMSec(int port_num, double msec);
            [DllImport(dll_path)]
            public static extern void groupBulkWriteRemoveParam(int group_num, byte id);
            [DllImport(dll_path)]
            public static extern bool isPacketTimeout(int port_num);
            [DllImport(dll_path)]
            public static extern bool groupBulkWriteChangeParam(int group_num, byte id, UInt16 start_address, UInt16 data_length, uint data, UInt16 input_length, UInt16 data_pos);
            [DllImport(dll_path)]
            public static extern void packetHandler();
            [DllImport(dll_path)]
            public static extern void groupBulkWriteClearParam(int group_num);
            [DllImport(dll_path)]
            public static extern IntPtr getTxRxResult(int protocol_version, int result);
            [DllImport(dll_path)]
            public static extern void groupBulkWriteTxPacket(int group_num);
            [DllImport(dll_path)]
            public static extern IntPtr getRxPacketError(int protocol_version, byte error);
            [DllImport(dll_path)]
            public static extern int groupSyncRead(int port_num, int protocol_version, UInt16 start_address, UInt16 data_length);
            [DllImport(dll_path)]
            public static extern int getLastTxRxResult(int port_num, int protocol_version);
            [DllImport(dll_path)]
            public static extern bool groupSyncReadAddParam(int group_num, byte id);
            [DllImport(dll_path)]
            public static extern void groupSyncReadRemoveParam(int group_num, byte id);
            [DllImport(dll_path)]
            public static extern void setDataWrite(int port_num, int protocol_version, UInt16 data_length, UInt16 data_pos, uint data);
            [DllImport(dll_path)]
            public static extern void groupSyncReadClearParam(int group_num);
            [DllImport(dll_path)]
            public static extern uint getDataRead(int port_num, int protocol_version, UInt16 data_length, UInt16 data_pos);
            [DllImport(dll_path)]
            public static extern void groupSyncReadTxPacket(int group_num);
            [DllImport(dll_path)]
            public static extern void txPacket(int port_num, int protocol_version);
            [DllImport(dll_path)]
            public static extern void groupSyncReadRxPacket(int group_num);
            [DllImport(dll_path)]
            public static extern void rxPacket(int port_num, int protocol_version);
            [DllImport(dll_path)]
            public static extern void groupSyncReadTxRxPacket(int group_num);
            [DllImport(dll_path)]
            public static extern void txRxPacket(int port_num, int protocol_version);
            [DllImport(dll_path)]
            public static extern bool groupSyncReadIsAvailable(int group_num, byte id, UInt16 address, UInt16 data_length);
            [DllImport(dll_path)]
            public static extern void ping(int port_num, int protocol_version, byte id);
            [DllImport(dll_path)]
            public static extern uint groupSyncReadGetData(int group_num, byte id, UInt16 address, UInt16 data_length);
            [DllImport(dll_path)]
            public static extern UInt16 pingGetModelNum(int port_num, int protocol_version, byte id);
            [DllImport(dll_path)]
            public static extern int groupSyncWrite(int port_num, int protocol_version, UInt16 start_address, UInt16 data_length);
            [DllImport(dll_path)]
            public static extern void broadcastPing(int port_num, int protocol_version);
            [DllImport(dll_path)]
            public static extern bool groupSyncWriteAddParam(int group_num, byte id, uint data, UInt16 data_length);
            [DllImport(dll_path)]
            public static extern bool getBroadcastPingResult(int port_num, int protocol_version, int id);
            [DllImport(dll_path)]
            public static extern void groupSyncWriteRemoveParam(int group_num, byte id);
            [DllImport(dll_path)]
            public static extern void reboot(int port_num, int protocol_version, byte id);
            [DllImport(dll_path)]
            public static extern bool groupSyncWriteChangeParam(int group_num, byte id, uint data, UInt16 data_length, UInt16 data_pos);
            [DllImport(dll_path)]
            public static extern void factoryReset(int port_num, int protocol_version, byte id, byte option);
            [DllImport(dll_path)]
            public static extern void groupSyncWriteClearParam(int group_num);
            [DllImport(dll_path)]
            public static extern void readTx(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length);
            [DllImport(dll_path)]
            public static extern void groupSyncWriteTxPacket(int group_num);
            [DllImport(dll_path)]
            public static extern void readRx(int port_num, int protocol_version, UInt16 length);
            /// <summary>
            /// The single native close entry, called only from the thread-pool task in
            /// closePortAsync.
            /// </summary>
            [DllImport(dll_path)]
            public static extern void closePort(int port_num);
            [DllImport(dll_path)]
            public static extern void readTxRx(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length);
            [DllImport(dll_path)]
            public static extern void read1ByteTx(int port_num, int protocol_version, byte id, UInt16 address);
            [DllImport(dll_path)]
            public static extern byte read1ByteRx(int port_num, int protocol_version);
            [DllImport(dll_path)]
            public static extern byte read1ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address);
            [DllImport(dll_path)]
            public static extern void read2ByteTx(int port_num, int protocol_version, byte id, UInt16 address);
            [DllImport(dll_path)]
            public static extern UInt16 read2ByteRx(int port_num, int protocol_version);
            [DllImport(dll_path)]
            public static extern UInt16 read2ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address);
            [DllImport(dll_path)]
            public static extern void read4ByteTx(int port_num, int protocol_version, byte id, UInt16 address);
            [DllImport(dll_path)]
            public static extern UInt32 read4ByteRx(int port_num, int protocol_version);
            [DllImport(dll_path)]
            public static extern UInt32 read4ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address);
            [DllImport(dll_path)]
            public static extern void writeTxOnly(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length);
            [DllImport(dll_path)]
            public static extern void writeTxRx(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length);
            [DllImport(dll_path)]
            public static extern void write1ByteTxOnly(int port_num, int protocol_version, byte id, UInt16 address, byte data);
            [DllImport(dll_path)]
            public static extern void write1ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address, byte data);
            [DllImport(dll_path)]
            public static extern void write2ByteTxOnly(int port_num, int protocol_version, byte id, UInt16 address, UInt16 data);
            [DllImport(dll_path)]
            public static extern void write2ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address, UInt16 data);
            [DllImport(dll_path)]
            public static extern void write4ByteTxOnly(int port_num, int protocol_version, byte id, UInt16 address, UInt32 data);
            [DllImport(dll_path)]
            public static extern void write4ByteTxRx(int port_num, int protocol_version, byte id, UInt16 address, UInt32 data);
            [DllImport(dll_path)]
            public static extern void regWriteTxOnly(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length);
            [DllImport(dll_path)]
            public static extern void regWriteTxRx(int port_num, int protocol_version, byte id, UInt16 address, UInt16 length);
            [DllImport(dll_path)]
            public static extern void syncReadTx(int port_num, int protocol_version, UInt16 start_address, UInt16 data_length, UInt16 param_length);
            [DllImport(dll_path)]
            public static extern void syncWriteTxOnly(int port_num, int protocol_version, UInt16 start_address, UInt16 data_length, UInt16 param_length);
            [DllImport(dll_path)]
            public static extern void bulkReadTx(int port_num, int protocol_version, UInt16 param_length);
            [DllImport(dll_path)]
            public static extern void bulkWriteTxOnly(int port_num, int protocol_version, UInt16 param_length);
            [DllImport(dll_path)]
            public static extern int groupBulkRead(int port_num, int protocol_version);
            [DllImport(dll_path)]
            public static extern bool groupBulkReadAddParam(int group_num, byte id, UInt16 start_address, UInt16 data_length);
            /// <summary>
            /// Last entry of the table; every wrapper in Core has a matching declaration here, and
            /// a name mismatch would surface as EntryPointNotFoundException on first call.
            /// </summary>
            [DllImport(dll_path)]
            public static extern void groupBulkReadRemoveParam(int group_num, byte id);
        }
    }
}
