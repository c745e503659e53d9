using System;
using System.Collections.Generic;
using UnityEngine;
using VeldaVio.DynamixelForUnity.x64;
using Xunit;

public class ControlTableTests
{
    const string ModelA = "# comment\n\n// another comment\nModel A : 30\nGoal, 116, 4, RW\nLed, 65, 1, rw\n  \nPosition, 132, 4, R\nOdd, 10, 1, Rw\n";
    const string ModelB = "Model B:40\nGoal, 30, 2, RW\n";

    [Fact]
    public void InjectorFeedsTheComponentSoDataNamesReachTheServo()
    {
        var gameObject = new GameObject();
        var dxl = gameObject.AddComponent<DynamixelForUnity>();
        gameObject.AddComponent<ControlTableInjectorFromResources>();
        Assert.True(dxl.ConnectDynamixel(Servos.DeviceFile("1 1020 57600"), BaudRate.bps57600));
        dxl.SetIDsForUse(new byte[] { 1 });

        Assert.True(dxl.SetData("GoalPosition", 2048, 1));
        Assert.True(dxl.SetSignedData("HomingOffset", -50, 1));
        Assert.Equal(2048u, dxl.GetData("GoalPosition", 1));
        Assert.Equal(2048u, dxl.GetData(116, 4, 1));
        Assert.Equal(-50, dxl.GetSignedData("HomingOffset", 1));
        Assert.False(dxl.SetData("NoSuchData", 1, 1));
        Assert.False(dxl.SetData("PresentPosition", 1, 1));
    }

    [Fact]
    public void ParsesHeadersRowsAndAccessTheSameFromTextsAndTextAssets()
    {
        foreach (var tables in new[] { new ControlTables(new[] { ModelA, ModelB }), new ControlTables(new[] { new TextAsset(ModelA), new TextAsset(ModelB) }) })
        {
            Assert.Equal(new Dictionary<int, string> { { 30, "Model A" }, { 40, "Model B" } }, tables.ModelNames);
            Assert.Equal(4, tables[30].Count);
            Assert.Equal(new ControlTableAddressInfo(116, 4, true), tables[30, "Goal"]);
            Assert.True(tables[30, "Led"].readWrite);
            Assert.False(tables[30, "Position"].readWrite);
            Assert.False(tables[30, "Odd"].readWrite);
        }
    }

    [Fact]
    public void DuplicateModelOrDataNameThrows()
    {
        Assert.Throws<ArgumentException>(() => new ControlTables(new[] { ModelA, "Other:30\nGoal, 1, 1, R" }));
        Assert.Throws<ArgumentException>(() => new ControlTables(new[] { "C:50\nGoal, 1, 1, R\nGoal, 2, 1, R" }));
    }

    [Fact]
    public void LooksUpModelsAndDataNames()
    {
        var tables = new ControlTables(new[] { ModelA, ModelB });

        Assert.True(tables.Contains(40));
        Assert.False(tables.Contains(50));
        Assert.True(tables.Contains(40, "Goal"));
        Assert.False(tables.Contains(40, "Led"));
        Assert.False(tables.Contains(50, "Goal"));
        Assert.Equal(new[] { 30, 40 }, tables.GetModelsContains("Goal"));
        Assert.Equal(new[] { 30 }, tables.GetModelsContains("Led"));
        Assert.Empty(tables.GetModelsContains("None"));
        Assert.Equal(new ControlTableAddressInfo(30, 2, true), tables.GetAddrssInfo(40, "Goal"));
        Assert.Throws<KeyNotFoundException>(() => tables[40, "Led"]);
    }

    [Fact]
    public void DataNamesNeedAnInjectedTable()
    {
        var dxl = Servos.Connected("1 1020 57600");
        dxl.SetIDsForUse(new byte[] { 1 });

        var missing = Assert.Throws<NullReferenceException>(() => dxl.ControlTables);
        Assert.Contains("ControlTableInjectorFromResources", missing.Message);
        Assert.Throws<NullReferenceException>(() => dxl.GetData("GoalPosition", 1));
    }
}
