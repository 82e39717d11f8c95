/*
 * SoltaLin command and notification codes as int. Commands use the Cmd prefix and, except CmdTest,
 * lie below 0x80; notifications use the Not prefix.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

public enum CommandEnum : int
{
    CmdPing = 0x01,
    CmdReset = 0x03,
    CmdGetMode = 0x04,
    CmdGetIdBuffer = 0x06,
    CmdGetIdBufferWithMetadata = 0x07,
    CmdGetReaderInformation = 0x09,
    CmdGetDeviceCapabilities = 0x0B,
    CmdBeep = 0x0D,
    CmdStopAllContinuousCommands = 0x0E,
    CmdConfigureGpio = 0x0F,
    CmdGetGpio = 0x10,
    CmdSetGpio = 0x11,
    CmdGetEthConfig = 0x15,
    CmdLoadReadSetup = 0x22,
    CmdGetRegionInformation = 0x24,
    /// <summary>
    /// Values are explicit and listed out of order: 0x39 and 0x3A appear after 0x42, which has no
    /// effect.
    /// </summary>
    CmdSetCustomHopTableExtended= 0x2A,
    CmdInventory = 0x31,
    CmdRead = 0x33,
    CmdWrite = 0x34,
    CmdBlockWrite = 0x35,
    CmdLock = 0x36,
    CmdKill = 0x37,
    CmdBlockErase = 0x40,
    CmdConfigureInventoryPlusRead = 0x41,
    CmdBlockWriteAppendedWithBlockSizeDefinition = 0x42,
    CmdInventoryStream = 0x39,
    CmdExtendedInventory = 0x3A,
    /// <summary>
    /// CmdTest at 0x9A lies above the notification block.
    /// </summary>
    CmdTest = 0x9A,

    /// <summary>
    /// The notification codes fill 0x80 to 0x8F, sixteen values with no gap.
    /// </summary>
    NotBootNotification = 0x80,
    NotIoChange = 0x81,
    NotInventory = 0x82,
    NotRfu = 0x83,
    NotTraceTag = 0x84,
    NotTriggeredRead = 0x85,
    NotFrequencyHopEvent = 0x86,
    NotWelbetoInternalIgnore = 0x87,
    NotExtendedInventory = 0x88,
    NotNxpAlarm = 0x89,
    NotEpcEnumeration = 0x8A,
    NotExternalIn = 0x8B,
    NotGeneralReserved = 0x8C,
    NotAutotune = 0x8D,
    NotWlanSearch = 0x8E,
    NotDiagnoseReport = 0x8f
}
