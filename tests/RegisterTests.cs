using VeldaVio.DynamixelForUnity.x64;
using Xunit;

public class RegisterTests
{
    [Fact]
    public void SetsAndGetsDataOfEachSizeByAddressAndByInfo()
    {
        var dxl = Servos.Connected("1 1020 57600");
        var positionPGain = new ControlTableAddressInfo(84, 2, true);

        Assert.True(dxl.SetData(65, 1, 1, 1));
        Assert.True(dxl.SetData(positionPGain, 850, 1));
        Assert.True(dxl.SetData(116, 4, 3000000001, 1));
        Assert.Equal(1u, dxl.GetData(65, 1, 1));
        Assert.Equal(850u, dxl.GetData(positionPGain, 1));
        Assert.Equal(3000000001u, dxl.GetData(116, 4, 1));
        Assert.Equal(0u, dxl.GetData(116, 4, 9));
    }

    [Fact]
    public void SignedDataReadsBackNegative()
    {
        var dxl = Servos.Connected("1 1020 57600");
        var goalCurrent = new ControlTableAddressInfo(102, 2, true);

        Assert.True(dxl.SetSignedData(116, 4, -100, 1));
        Assert.True(dxl.SetSignedData(goalCurrent, -5, 1));
        Assert.True(dxl.SetSignedData(9, 1, -3, 1));
        Assert.Equal(-100, dxl.GetSignedData(116, 4, 1));
        Assert.Equal(-5, dxl.GetSignedData(goalCurrent, 1));
        Assert.Equal(-3, dxl.GetSignedData(9, 1, 1));
    }

    [Fact]
    public void ReadOnlyInfoIsRefused()
    {
        var dxl = Servos.Connected("1 1020 57600");
        var presentPosition = new ControlTableAddressInfo(132, 4, false);

        Assert.False(dxl.SetData(presentPosition, 1, 1));
        Assert.False(dxl.SetSignedData(presentPosition, -1, 1));
    }

    [Fact]
    public void RebootKeepsTheServo()
    {
        var dxl = Servos.Connected("1 1020 57600");
        Assert.True(dxl.SetData(116, 4, 77, 1));

        dxl.RebootDynamixel(new byte[] { 1 });

        Assert.True(dxl.Ping(1));
        Assert.Equal(77u, dxl.GetData(116, 4, 1));
    }

    [Fact]
    public void FactoryResetKeepsWhatItsModeSays()
    {
        var dxl = Servos.Connected("3 1020 115200", "4 1020 115200", "5 1020 115200");
        dxl.SetIDsForUse(new byte[] { 3, 4, 5 });
        Assert.True(dxl.SetBaudRate(BaudRate.bps115200));
        Assert.True(dxl.SetData(116, 4, 77, 5));

        dxl.FactoryResetDynamixel(DynamixelFactoryResetMode.RESET_ALL_VALUE, new byte[] { 3 });
        dxl.FactoryResetDynamixel(DynamixelFactoryResetMode.RESET_ALL_VALUE_EXCEPTID, new byte[] { 4 });
        dxl.FactoryResetDynamixel(DynamixelFactoryResetMode.RESET_ALL_VALUE_EXCEPTID_AND_BAUDRATE);

        Assert.Equal(new byte[] { 5 }, dxl.ScanInBaudRate(BaudRate.bps115200, 1, 5));
        Assert.Equal(0u, dxl.GetData(116, 4, 5));
        Assert.Equal(new byte[] { 1, 4 }, dxl.ScanInBaudRate(BaudRate.bps57600, 1, 5));
    }
}
