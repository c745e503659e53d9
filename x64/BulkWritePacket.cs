using System.Collections.Generic;
using UnityEngine;
using VeldaVio.DynamixelForUnity.x86;

namespace VeldaVio.DynamixelForUnity.x64
{
    /// <summary>
    /// Gathers writes of a value at an address to several servos, made by DynamixelForUnity.BulkSetDataGroup,
    /// and sends them as one group bulk write through Core.
    /// </summary>
    public class BulkWritePacket
    {
        readonly int portNum;
        readonly DynamixelForUnity dynamixelForUnity;
        readonly Core core;
        readonly List<(byte id, ushort address, ushort length, uint data)> writes = new List<(byte id, ushort address, ushort length, uint data)>();

        public BulkWritePacket(int portNum, DynamixelForUnity dynamixelForUnity, Core core)
        {
            this.portNum = portNum;
            this.dynamixelForUnity = dynamixelForUnity;
            this.core = core;
        }

        /// <summary>
        /// Adds a write of LEN bytes at ADDR, one value per id; with no ids, for the component's IDsForUse.
        /// </summary>
        public bool Add(ushort ADDR, ushort LEN, uint[] data, byte[] ids = null)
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
            if (data.Length != ids.Length)
            {
                Debug.LogError("[DynamixelForUnity] data length is not equal to Dynamixel Motor amount!");
                return false;
            }
            for (int i = 0; i < ids.Length; i++)
            {
                writes.Add((ids[i], ADDR, LEN, data[i]));
            }
            return true;
        }

        /// <summary>
        /// Sends one bulk write packet. True when it went out with every write in it.
        /// </summary>
        public bool Send()
        {
            int group_num = core.groupBulkWrite(portNum, DynamixelForUnity.PROTOCOL_VERSION);
            bool result = true;
            foreach (var write in writes)
            {
                if (!core.groupBulkWriteAddParam(group_num, write.id, write.address, write.length, write.data, write.length))
                {
                    Debug.LogError("[DynamixelForUnity] [ID: " + write.id + "] groupBulkWrite addparam failed");
                    result = false;
                }
            }
            core.groupBulkWriteTxPacket(group_num);
            result &= dynamixelForUnity.CommunicationResultHandler();
            core.groupBulkWriteClearParam(group_num);
            return result;
        }
    }
}
