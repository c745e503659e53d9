using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using VeldaVio.DynamixelForUnity.x64;
using VeldaVio.DynamixelForUnity.x86;
using Xunit;

/// <summary>
/// Core as the library that other code calls. Each Core here runs in evaluation mode with ten gated calls, so a test
/// that needs more makes another Core; port and group numbers belong to the native library, not to a Core.
/// </summary>
public class CoreTests
{
    const int Protocol = 2;

    static Core Open(string device, out int port)
    {
        var core = new Core(new PelvatroVerif());
        port = core.portHandler(device);
        Assert.True(core.openPort(port));
        Assert.True(core.setBaudRate(port, 57600));
        return core;
    }

    /// <summary>
    /// Puts packet parameters into the port's write buffer, four bytes a gated call.
    /// </summary>
    static void Stage(Core core, int port, params byte[] parameters)
    {
        for (int i = 0; i < parameters.Length; i += 4)
        {
            var bytes = parameters.Skip(i).Take(4).ToArray();
            core.setDataWrite(port, Protocol, (ushort)bytes.Length, (ushort)i, (uint)bytes.Select((b, k) => b << (8 * k)).Sum());
        }
    }

    [Fact]
    public async Task PortCallsTimeoutsAndResultTexts()
    {
        var core = new Core(new PelvatroVerif());
        var device = Servos.DeviceFile("1 1020 57600");
        Assert.False(core.openPort(core.portHandler("COM3")));
        int port = core.portHandler("COM3");
        core.setPortName(port, device);
        core.packetHandler();

        Assert.Equal(device, core.getPortName(port));
        Assert.True(core.openPort(port));
        Assert.False(core.setBaudRate(port, 12345));
        Assert.True(core.setBaudRate(port, 1000000));
        Assert.Equal(1000000, core.getBaudRate(port));
        core.ping(port, Protocol, 1);
        Assert.Equal(-3001, core.getLastTxRxResult(port, Protocol));
        Assert.Equal("[TxRxResult] There is no status packet!", Marshal.PtrToStringAnsi(core.getTxRxResult(Protocol, -3001)));
        Assert.Equal("[RxPacketError] CRC doesn't match!", Marshal.PtrToStringAnsi(core.getRxPacketError(Protocol, 3)));

        core.setBaudRate(port, 9600);
        core.setPacketTimeout(port, 1000);
        Assert.False(core.isPacketTimeout(port));
        core.setPacketTimeoutMSec(port, 5);
        Thread.Sleep(10);
        Assert.True(core.isPacketTimeout(port));

        core.setBaudRate(port, 57600);
        core.clearPort(port);
        core.closePort(port);
        core.ping(port, Protocol, 1);
        Assert.Equal(0, core.getLastTxRxResult(port, Protocol));
        await Task.Delay(10500);
        core.ping(port, Protocol, 1);
        Assert.Equal(-1001, core.getLastTxRxResult(port, Protocol));
    }

    [Fact]
    public void SplitReadsAndTxOnlyWrites()
    {
        var core = Open(Servos.DeviceFile("1 1020 57600"), out int port);

        core.write1ByteTxOnly(port, Protocol, 1, 65, 1);
        core.read1ByteTx(port, Protocol, 1, 65);
        Assert.Equal(1, core.read1ByteRx(port, Protocol));
        core.write2ByteTxOnly(port, Protocol, 1, 84, 900);
        core.read2ByteTx(port, Protocol, 1, 84);
        Assert.Equal(900, core.read2ByteRx(port, Protocol));
        core.write4ByteTxOnly(port, Protocol, 1, 116, 70000);
        core.read4ByteTx(port, Protocol, 1, 116);
        Assert.Equal(70000u, core.read4ByteRx(port, Protocol));
    }

    [Fact]
    public void BufferedAndRegisteredWrites()
    {
        var device = Servos.DeviceFile("1 1020 57600");
        var core = Open(device, out int port);
        byte[] action = { 0xFF, 0xFF, 0xFD, 0x00, 0x01, 0x03, 0x00, 0x05, 0x02, 0xCE };

        core.setDataWrite(port, Protocol, 2, 0, 850);
        core.writeTxRx(port, Protocol, 1, 84, 2);
        core.readTxRx(port, Protocol, 1, 84, 2);
        Assert.Equal(850u, core.getDataRead(port, Protocol, 2, 0));
        core.setDataWrite(port, Protocol, 4, 0, 1234);
        core.regWriteTxRx(port, Protocol, 1, 116, 4);
        Assert.Equal(0u, core.read4ByteTxRx(port, Protocol, 1, 116));
        core.writePort(port, action, action.Length);
        Assert.Equal(1234u, core.read4ByteTxRx(port, Protocol, 1, 116));

        var other = Open(device, out int otherPort);
        other.setDataWrite(otherPort, Protocol, 1, 0, 7);
        other.writeTxOnly(otherPort, Protocol, 1, 65, 1);
        other.regWriteTxOnly(otherPort, Protocol, 1, 9, 1);
        other.writePort(otherPort, action, action.Length);
        Assert.Equal(7, other.read1ByteTxRx(otherPort, Protocol, 1, 65));
        Assert.Equal(7, other.read1ByteTxRx(otherPort, Protocol, 1, 9));
    }

    [Fact]
    public void RawPacketsPingsRebootAndReset()
    {
        var core = Open(Servos.DeviceFile("1 1020 57600", "2 1060 57600"), out int port);
        byte[] ping = { 0xFF, 0xFF, 0xFD, 0x00, 0x01, 0x03, 0x00, 0x01, 0x19, 0x4E };
        var status = new byte[14];

        Assert.Equal(10, core.writePort(port, ping, ping.Length));
        Assert.Equal(14, core.readPort(port, status, 20));
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFD, 0x00, 1, 7, 0, 0x55, 0, 0xFC, 0x03 }, status.Take(11));
        ping[8] = 0;
        core.writePort(port, ping, ping.Length);
        core.rxPacket(port, Protocol);
        Assert.Equal(3, core.getLastRxPacketError(port, Protocol));

        Assert.Equal(1060, core.pingGetModelNum(port, Protocol, 2));
        core.txPacket(port, Protocol);
        core.rxPacket(port, Protocol);
        Assert.Equal(1060u, core.getDataRead(port, Protocol, 2, 0));
        core.ping(port, Protocol, 3);
        core.txRxPacket(port, Protocol);
        Assert.Equal(-3001, core.getLastTxRxResult(port, Protocol));
        core.broadcastPing(port, Protocol);
        Assert.True(core.getBroadcastPingResult(port, Protocol, 1));
        Assert.True(core.getBroadcastPingResult(port, Protocol, 2));
        Assert.False(core.getBroadcastPingResult(port, Protocol, 3));
        core.reboot(port, Protocol, 1);
        Assert.Equal(0, core.getLastTxRxResult(port, Protocol));
        core.factoryReset(port, Protocol, 2, (byte)VeldaVio.DynamixelForUnity.x86.DynamixelFactoryResetMode.RESET_ALL_VALUE_EXCEPTID);
        Assert.Equal(0, core.getLastTxRxResult(port, Protocol));
        Assert.Equal(1060, core.pingGetModelNum(port, Protocol, 2));
    }

    [Fact]
    public void LowLevelSyncAndBulkPackets()
    {
        var device = Servos.DeviceFile("1 1020 57600", "2 1020 57600");
        var core = Open(device, out int port);
        Stage(core, port, 1, 11, 2, 22);
        core.syncWriteTxOnly(port, Protocol, 65, 1, 4);
        Stage(core, port, 1, 2);
        core.syncReadTx(port, Protocol, 65, 1, 2);
        Assert.Equal(11, core.read1ByteRx(port, Protocol));
        Assert.Equal(22, core.read1ByteRx(port, Protocol));

        var bulk = Open(device, out int bulkPort);
        Stage(bulk, bulkPort, 1, 84, 0, 2, 0, 0x84, 0x03, 2, 9, 0, 1, 0, 5);
        bulk.bulkWriteTxOnly(bulkPort, Protocol, 13);
        Stage(bulk, bulkPort, 1, 84, 0, 2, 0, 2, 9, 0, 1, 0);
        bulk.bulkReadTx(bulkPort, Protocol, 10);
        Assert.Equal(900, core.read2ByteRx(bulkPort, Protocol));
        Assert.Equal(5, core.read1ByteRx(bulkPort, Protocol));
    }

    [Fact]
    public void GroupParametersAddRemoveAndChange()
    {
        var device = Servos.DeviceFile("1 1020 57600", "2 1020 57600");
        var core = Open(device, out int port);
        int write = core.groupSyncWrite(port, Protocol, 116, 4);
        Assert.True(core.groupSyncWriteAddParam(write, 1, 100, 4));
        Assert.False(core.groupSyncWriteAddParam(write, 1, 5, 4));
        Assert.True(core.groupSyncWriteAddParam(write, 2, 200, 4));
        Assert.True(core.groupSyncWriteChangeParam(write, 1, 150, 4, 0));
        core.groupSyncWriteRemoveParam(write, 2);
        core.groupSyncWriteTxPacket(write);
        core.groupSyncWriteClearParam(write);

        int read = core.groupSyncRead(port, Protocol, 116, 4);
        Assert.True(core.groupSyncReadAddParam(read, 1));
        Assert.True(core.groupSyncReadAddParam(read, 3));
        Assert.True(core.groupSyncReadAddParam(read, 2));
        core.groupSyncReadTxRxPacket(read);
        Assert.Equal(-3001, core.getLastTxRxResult(port, Protocol));
        Assert.Equal(150u, core.groupSyncReadGetData(read, 1, 116, 4));
        Assert.False(core.groupSyncReadIsAvailable(read, 2, 116, 4));
        core.groupSyncReadRemoveParam(read, 3);
        core.groupSyncReadTxPacket(read);
        core.groupSyncReadRxPacket(read);
        Assert.True(core.groupSyncReadIsAvailable(read, 2, 116, 2));
        Assert.False(core.groupSyncReadIsAvailable(read, 2, 118, 4));
        Assert.Equal(0u, core.groupSyncReadGetData(read, 2, 116, 4));
        core.groupSyncReadClearParam(read);

        var bulk = Open(device, out int bulkPort);
        int bulkWrite = bulk.groupBulkWrite(bulkPort, Protocol);
        Assert.True(bulk.groupBulkWriteAddParam(bulkWrite, 1, 84, 2, 700, 2));
        Assert.True(bulk.groupBulkWriteAddParam(bulkWrite, 2, 65, 1, 1, 1));
        Assert.True(bulk.groupBulkWriteChangeParam(bulkWrite, 2, 9, 1, 4, 1, 0));
        bulk.groupBulkWriteRemoveParam(bulkWrite, 1);
        bulk.groupBulkWriteTxPacket(bulkWrite);
        bulk.groupBulkWriteClearParam(bulkWrite);

        int bulkRead = bulk.groupBulkRead(bulkPort, Protocol);
        Assert.True(bulk.groupBulkReadAddParam(bulkRead, 1, 84, 2));
        Assert.True(bulk.groupBulkReadAddParam(bulkRead, 2, 9, 1));
        Assert.True(bulk.groupBulkReadAddParam(bulkRead, 3, 9, 1));
        bulk.groupBulkReadRemoveParam(bulkRead, 3);
        bulk.groupBulkReadTxPacket(bulkRead);
        bulk.groupBulkReadRxPacket(bulkRead);
        Assert.Equal(0u, bulk.groupBulkReadGetData(bulkRead, 1, 84, 2));
        Assert.Equal(4u, bulk.groupBulkReadGetData(bulkRead, 2, 9, 1));
        Assert.False(bulk.groupBulkReadIsAvailable(bulkRead, 2, 65, 1));
        bulk.groupBulkReadClearParam(bulkRead);
    }
}
