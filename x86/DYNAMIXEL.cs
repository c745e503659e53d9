using VeldaVio.DynamixelForUnity.x64;
using UnityEngine;

#nullable enable

namespace VeldaVio.DynamixelForUnity.x86
{
    /// <summary>
    /// Implementers receive the register layout tables through this call instead of building them.
    /// </summary>
    public interface IControlTableUser
    {
        void SetControlTables(ControlTables controlTables);
    }

    /// <summary>
    /// Values are not sequential: full reset is 0xFF, while partial resets use 0x01 and 0x02.
    /// </summary>
    public enum DynamixelFactoryResetMode
    {
        RESET_ALL_VALUE = 0xFF,                // Turning all setup into factory values
        RESET_ALL_VALUE_EXCEPTID = 0x01,           // Turning all setup into factory values exept ID
        RESET_ALL_VALUE_EXCEPTID_AND_BAUDRATE = 0x02      // Turning all setup into factory values exept ID and Baudrate
    }

    /// <summary>
    /// Each member's numeric value is the link speed in bits per second, so a cast to int yields
    /// the rate directly; renumbering a member changes the speed it stands for.
    /// </summary>
    public enum BaudRate
    {
        bps9600 = 9600,                  // 9600bps
        bps57600 = 57600,                // 57600bps
        bps115200 = 115200,               // 115200bps
        bps1000000 = 1000000,              // 1Mbps
        bps2000000 = 2000000,              // 2Mbps
        bps3000000 = 3000000,              // 3Mbps
        bps4000000 = 4000000,              // 4Mbps
        bps4500000 = 4500000,              // 4.5Mbps
    }
}
