using VeldaVio.DynamixelForUnity.x64;
using Xunit;

public class GroupTests
{
    static DynamixelForUnity ConnectedWithIds(params string[] servos)
    {
        var dxl = Servos.Connected(servos);
        dxl.SetIDsForUse(new byte[] { 1, 2 });
        return dxl;
    }

    /// <summary>
    /// Two models that keep "Goal" at different addresses and sizes.
    /// </summary>
    static ControlTables TwoModels()
    {
        return new ControlTables(new[] { "A:1020\nGoal, 116, 4, RW", "B:1060\nGoal, 30, 2, RW" });
    }

    [Fact]
    public void SyncSetsAndGetsByAddressAndByInfo()
    {
        var dxl = ConnectedWithIds("1 1020 57600", "2 1020 57600");
        var positionPGain = new ControlTableAddressInfo(84, 2, true);

        Assert.True(dxl.SyncSetDataGroup(116, 4, new uint[] { 100, 16777217 }));
        Assert.True(dxl.SyncSetDataGroup(positionPGain, new uint[] { 5, 6 }, new byte[] { 2, 1 }));
        Assert.Equal(new uint[] { 100, 16777217 }, dxl.SyncGetDataGroup(116, 4));
        Assert.Equal(new uint[] { 6, 5 }, dxl.SyncGetDataGroup(positionPGain, new byte[] { 1, 2 }));
    }

    [Fact]
    public void SyncSignedFourBytesReadBackNegative()
    {
        var dxl = ConnectedWithIds("1 1020 57600", "2 1020 57600");
        var goalCurrent = new ControlTableAddressInfo(102, 2, true);

        Assert.True(dxl.SyncSetSignedDataGroup(116, 4, new[] { -100, 200 }));
        Assert.True(dxl.SyncSetSignedDataGroup(goalCurrent, new[] { -7, 7 }));
        Assert.Equal(new[] { -100, 200 }, dxl.SyncGetSignedDataGroup(116, 4));
        Assert.Equal(new[] { -7, 7 }, dxl.SyncGetSignedDataGroup(goalCurrent));
    }

    [Fact]
    public void MultiModelsWriteEachServoAtItsOwnAddress()
    {
        var dxl = Servos.Connected("1 1020 57600", "2 1060 57600", "3 1020 57600");
        dxl.SetIDsForUse(new byte[] { 1, 2, 3 });
        dxl.SetControlTables(TwoModels());

        Assert.True(dxl.SyncSetDataGroupMultiModels("Goal", new uint[] { 10, 20, 30 }));
        Assert.Equal(10u, dxl.GetData(116, 4, 1));
        Assert.Equal(20u, dxl.GetData(30, 2, 2));
        Assert.Equal(new uint[] { 10, 20, 30 }, dxl.SyncGetDataGroupMultiModels("Goal"));
        Assert.Equal(new uint[] { 30, 20 }, dxl.SyncGetDataGroupMultiModels("Goal", new byte[] { 3, 2 }));
    }

    [Fact]
    public void MultiModelsSignedReadBackInTheIdsOrder()
    {
        var dxl = ConnectedWithIds("1 1020 57600", "2 1060 57600");
        dxl.SetControlTables(TwoModels());

        Assert.True(dxl.SyncSetSignedDataGroupMultiModels("Goal", new[] { -1, -2 }));
        Assert.Equal(new[] { -2, -1 }, dxl.SyncGetSignedDataGroupMultiModels("Goal", new byte[] { 2, 1 }));
    }

    [Fact]
    public void BulkPacketsWriteAndReadSeveralServos()
    {
        var dxl = ConnectedWithIds("1 1020 57600", "2 1020 57600");

        var write = dxl.BulkSetDataGroup();
        Assert.True(write.Add(116, 4, new uint[] { 1000 }, new byte[] { 1 }));
        Assert.True(write.Add(84, 2, new uint[] { 700 }, new byte[] { 2 }));
        Assert.True(write.Send());
        var read = dxl.BulkGetDataGroup();
        Assert.True(read.Add(84, 2, new byte[] { 2 }));
        Assert.True(read.Add(116, 4, new byte[] { 1 }));
        Assert.True(read.Send());
        Assert.Equal(new uint[] { 700, 1000 }, read.Data);

        var all = dxl.BulkGetDataGroup();
        Assert.True(all.Add(116, 4));
        Assert.True(all.Send());
        Assert.Equal(new uint[] { 1000, 0 }, all.Data);
        var missing = dxl.BulkGetDataGroup();
        missing.Add(116, 4, new byte[] { 1, 9 });
        Assert.False(missing.Send());
        Assert.Equal(1000u, missing.Data[0]);
    }

    [Fact]
    public void GroupCallsRefuseWhatTheyCheck()
    {
        var dxl = Servos.Connected("1 1020 57600", "2 1020 57600");
        var presentPosition = new ControlTableAddressInfo(132, 4, false);

        Assert.False(dxl.SyncSetDataGroup(116, 4, new uint[] { 1 }));
        Assert.Null(dxl.SyncGetDataGroup(116, 4));
        Assert.False(dxl.BulkSetDataGroup().Add(116, 4, new uint[] { 1 }));
        Assert.False(dxl.SyncSetDataGroupMultiModels("Goal", new uint[] { 1 }));
        dxl.SetIDsForUse(new byte[] { 1, 2 });
        Assert.False(dxl.SyncSetDataGroup(116, 4, new uint[] { 1 }));
        Assert.False(dxl.SyncSetDataGroup(116, 4, new uint[0], new byte[0]));
        Assert.False(dxl.BulkSetDataGroup().Add(116, 4, new uint[] { 1 }));
        Assert.False(dxl.SyncSetDataGroup(presentPosition, new uint[] { 1, 2 }));
        Assert.False(dxl.SyncSetSignedDataGroup(presentPosition, new[] { 1, 2 }));
        Assert.False(dxl.SyncSetSignedDataGroupMultiModels("Goal", new[] { 1 }));
        Assert.Null(dxl.SyncGetDataGroupMultiModels("Goal", new byte[0]));
    }
}
