/*
 * Kathrein command codes as int. ResponseEnum holds each one's reply as the code with 0x8000 set,
 * except CommandPing (0x5F), which has no entry there.
 */
namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages;

public enum CommandEnum : int
{
    CommandPing = 0x005F,

    /// <summary>
    /// The two GetEpcs commands (0x111 and 0x110) also get a reply with 0xC000 set, so they yield
    /// 0xC111 and 0xC110.
    /// </summary>
    CommandAsyncGetEpcs = 0x111,
    CommandAsyncGetEpcsRaw = 0x110,
    CommandSetSelSessionAndTarget = 0x81,
    CommandGetSelSessionAndTarget = 0x80,

    CommandGetDeviceSerialNumber = 0x46,
    CommandGetMaxPowerLimits = 0x31,
    CommandAsyncStopCommand = 0x118,
    CommandSetExtendedResultFlag = 0x19,
    CommandGetTime = 0x26,
    /// <summary>
    /// 0x3FFF is the largest command code here, and its reply is 0xBFFF.
    /// </summary>
    CommandGetLinuxStatus = 0x3FFF,
    CommandGetDeviceTypeNumber = 0x47,
    CommandGetPortPower = 0x05,
    CommandSetPortPower = 0x06,
    CommandGetAntennaList = 0x201,
    CommandSetAntenna = 0x202,
    CommandSetInitialQ = 0x83,
    CommandSetInventoryCutoff = 0x21
}
