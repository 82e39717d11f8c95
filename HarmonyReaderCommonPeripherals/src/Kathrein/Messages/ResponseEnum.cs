/*
 * Kathrein response codes, each formed from its command in the Kathrein CommandEnum with 0x8000
 * set. For example, SetAntenna 0x0202 becomes 0x8202.
 */
namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages;

public enum ResponseEnum : int
{
    StartResponseASyncGetEpcs = 0x8111,
    StartResponseASyncGetEpcsRaw = 0x8110,
    /// <summary>
    /// The async result forms use 0xC000 instead: GetEpcs 0x111 gives start response 0x8111 and
    /// async response 0xC111.
    /// </summary>
    ResponseASyncGetEpCs = 0xC111,
    ResponseASyncGetEpCsRaw = 0xC110,
    ResponseASyncStopCommand = 0x8118,
    ResponseSetSelSessionAndTarget = 0x8081,
    ResponseGetSelSessionAndTarget = 0x8080,

    ResponseGetDeviceSerialNumber = 0x8046,
    ResponseGetMaxPowerLimits = 0x8031,
    ResponseSetExtendedResultFlag = 0x8019,
    ResponseGetTime = 0x8026,
    /// <summary>
    /// 0x3FFF with 0x8000 set gives 0xBFFF.
    /// </summary>
    ResponseGetLinuxStatus = 0xBFFF,
    ResponseGetDeviceTypeNumber = 0x8047,
    ResponseGetPortPower = 0x8005,
    ResponseSetPortPower = 0x8006,
    ResponseGetAntennaList = 0x8201,
    ResponseSetAntenna = 0x8202,
    ResponseSetInitialQ = 0x8083,
    ResponseSetInventoryCutoff = 0x8021
}
