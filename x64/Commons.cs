/*
 * Defines named baud rates and EEPROM factory-reset modes for Dynamixel servos, plus an interface
 * through which an object is handed a ControlTables instance.
 */
namespace VeldaVio.DynamixelForUnity.x64
{
    /// <summary>
    /// 各通信速度に対応するボーレートのデータ 使用される速度の詳細は、<seealso href="https://emanual.robotis.com/docs/en/dxl/ax/ax-12a/#baud-rate">AX-12A baud-rate</seealso>を参照
    /// </summary>
    public enum BaudRate
    {
        /// <summary>
        /// Each member's value is the rate in bits per second, so casting to int gives it directly,
        /// e.g. bps57600 gives 57600.
        /// </summary>
        bps9600 = 9600,

        bps57600 = 57600,
        bps115200 = 115200,
        bps1000000 = 1000000,
        bps2000000 = 2000000,

        bps3000000 = 3000000,
        bps4000000 = 4000000,
        bps4500000 = 4500000
    }

    /// <summary>
    /// DynamixelのEEPROM領域をリセットする時に使用するモードを指定する
    /// </summary>
    public enum DynamixelFactoryResetMode
    {
        RESET_ALL_VALUE = 0xff,
        RESET_ALL_VALUE_EXCEPTID = 0x01,
        RESET_ALL_VALUE_EXCEPTID_AND_BAUDRATE = 0x02
    }

    public interface IControlTableUser
    {
        void SetControlTables(ControlTables controlTables);
    }
}
