using System.IO;
using UnityEngine;
using VeldaVio.DynamixelForUnity.x64;
using Xunit;

/// <summary>
/// Device files for the servo stand-in, and components added to a GameObject as Unity adds them.
/// </summary>
static class Servos
{
    /// <summary>
    /// A new device file with one servo a line: "id model_number baud_rate".
    /// </summary>
    public static string DeviceFile(params string[] servos)
    {
        var path = Path.GetTempFileName();
        File.WriteAllLines(path, servos);
        return path;
    }

    public static DynamixelForUnity Component()
    {
        return new GameObject().AddComponent<DynamixelForUnity>();
    }

    /// <summary>
    /// A component connected at 57600 bps to a new device file holding the servos.
    /// </summary>
    public static DynamixelForUnity Connected(params string[] servos)
    {
        var dxl = Component();
        Assert.True(dxl.ConnectDynamixel(DeviceFile(servos), BaudRate.bps57600));
        return dxl;
    }
}
