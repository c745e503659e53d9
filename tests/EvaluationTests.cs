using System;
using VeldaVio.DynamixelForUnity.x64;
using VeldaVio.DynamixelForUnity.x86;
using Xunit;

public class EvaluationTests
{
    [Fact]
    public void ComponentRefusesGatedCallsAfterItsAllowance()
    {
        var dxl = Servos.Connected("1 1020 57600");

        for (int i = 0; i < 10; i++)
        {
            Assert.NotNull(dxl.BulkGetDataGroup());
        }

        Assert.Null(dxl.BulkGetDataGroup());
        Assert.False(dxl.SetData(116, 4, 1, 1));
        Assert.Equal(0u, dxl.GetData(7, 1, 1));
        Assert.True(dxl.Ping(1));
    }

    [Fact]
    public void CoreThrowsAfterItsAllowance()
    {
        var core = new Core(new PelvatroVerif());
        int port = core.portHandler(Servos.DeviceFile("1 1020 57600"));
        Assert.True(core.openPort(port));

        for (int i = 0; i < 9; i++)
        {
            core.write1ByteTxRx(port, 2, 1, 65, 1);
        }

        var refused = Assert.Throws<Exception>(() => core.read1ByteTxRx(port, 2, 1, 65));
        Assert.Equal("License is not activated.", refused.Message);
        Assert.Equal(1020, core.pingGetModelNum(port, 2, 1));
    }
}
