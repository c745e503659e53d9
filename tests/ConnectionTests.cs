using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VeldaVio.DynamixelForUnity.x64;
using Xunit;

public class ConnectionTests
{
    [Fact]
    public void ConnectsOnADeviceFileWithEachOverload()
    {
        var dxl = Servos.Component();
        var device = Servos.DeviceFile("1 1020 115200");

        Assert.True(dxl.ConnectDynamixel(device));
        Assert.True(dxl.ConnectStatus);
        Assert.True(dxl.ConnectDynamixel(BaudRate.bps115200));
        Assert.Equal(BaudRate.bps115200, dxl.BaudRate);
        Assert.True(dxl.Ping(1));
        Assert.True(dxl.ConnectDynamixel(device, BaudRate.bps57600));
        Assert.False(dxl.Ping(1));
        Assert.True(dxl.ConnectDynamixel());
    }

    [Fact]
    public async Task RefusesAnEmptyNameAndAPortThatWontOpen()
    {
        var dxl = Servos.Component();

        Assert.False(dxl.ConnectDynamixel(""));
        Assert.False(dxl.ConnectDynamixel("COM3"));
        Assert.False(dxl.ConnectStatus);
        Assert.False(dxl.Ping(1));
        Assert.Null(dxl.ScanInBaudRate(BaudRate.bps57600));
        Assert.Null(await dxl.SetUpAsync());
        Assert.Null(dxl.SyncGetSignedDataGroup(116, 4, new byte[] { 1 }));
    }

    [Fact]
    public void ScansByIdListAndByRangeEitherWay()
    {
        var dxl = Servos.Connected("1 1020 57600", "3 1020 57600", "5 1020 1000000");

        Assert.Equal(new byte[] { 1, 3 }, dxl.ScanInBaudRate(BaudRate.bps57600, new byte[] { 1, 2, 3 }));
        Assert.Equal(new byte[] { 1, 3 }, dxl.ScanInBaudRate(BaudRate.bps57600, 5, 1));
        Assert.Equal(new byte[] { 5 }, dxl.ScanInBaudRate(BaudRate.bps1000000));
        Assert.Equal(BaudRate.bps1000000, dxl.BaudRate);
    }

    [Fact]
    public async Task ScansAsyncAndStopsWhenCancelled()
    {
        var dxl = Servos.Connected("1 1020 57600", "3 1020 57600");

        Assert.Equal(new byte[] { 1, 3 }, await dxl.ScanInBaudRateAsync(BaudRate.bps57600, 3, 1));
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => dxl.ScanInBaudRateAsync(BaudRate.bps57600, null, new CancellationToken(true)));
    }

    [Fact]
    public async Task SetUpFindsServosThroughTheBaudRateFallBack()
    {
        var device = Servos.DeviceFile("1 1020 57600", "2 1060 57600");
        var dxl = Servos.Component();
        var dxlAsync = Servos.Component();
        Assert.True(dxl.ConnectDynamixel(device));
        Assert.True(dxlAsync.ConnectDynamixel(device));

        Assert.Equal(new byte[] { 1, 2 }, dxl.SetUp());
        Assert.Equal(new byte[] { 1, 2 }, await dxlAsync.SetUpAsync());
        foreach (var setUp in new[] { dxl, dxlAsync })
        {
            Assert.Equal(BaudRate.bps57600, setUp.BaudRate);
            Assert.Equal(new byte[] { 1, 2 }, setUp.IDsForUse);
            Assert.Equal(new Dictionary<byte, int> { { 1, 1020 }, { 2, 1060 } }, setUp.ModelNumbers);
        }
    }

    [Fact]
    public void PingsAndGetsModelNumbers()
    {
        var dxl = Servos.Connected("1 1020 57600", "2 1060 57600");

        Assert.True(dxl.Ping(2));
        Assert.False(dxl.Ping(9));
        Assert.Equal(1060, dxl.PingGetModelNumber(2));
        Assert.Equal(-1, dxl.PingGetModelNumber(9));
        Assert.Null(dxl.GetAllModelNumber());
        Assert.Equal(new[] { 1020, -1, 1060 }, dxl.GetAllModelNumber(new byte[] { 1, 9, 2 }));
    }

    [Fact]
    public void ChangesBaudRateAndReopensThePort()
    {
        var dxl = Servos.Connected("1 1020 57600");

        Assert.True(dxl.SetBaudRate(BaudRate.bps1000000));
        Assert.False(dxl.Ping(1));
        Assert.True(dxl.SetBaudRate(BaudRate.bps57600));
        dxl.CloseAndReopenPort();
        Assert.Equal(BaudRate.bps57600, dxl.BaudRate);
        Assert.True(dxl.Ping(1));
    }

    [Fact]
    public void DisconnectsAndOnDestroyDisconnects()
    {
        var dxl = Servos.Connected("1 1020 57600");
        var destroyed = Servos.Connected("1 1020 57600");

        dxl.DisconnectDynamixel();
        destroyed.OnDestroy();

        Assert.False(dxl.ConnectStatus);
        Assert.False(dxl.Ping(1));
        Assert.False(destroyed.ConnectStatus);
    }
}
