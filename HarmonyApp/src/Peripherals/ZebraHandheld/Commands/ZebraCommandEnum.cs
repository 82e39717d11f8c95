/*
 * Thirty command kinds numbered consecutively from 0 to 29, so each value doubles as a dense
 * index. Numbers are explicit, so inserting a member must not shift existing values.
 */
namespace HarmonyApp.Peripherals.ZebraHandheld.Commands;

public enum ZebraCommandEnum
{
    Connect = 0,
    GetCapabilities = 1,
    SetAntennaConfiguration = 2,
    Inventory = 3,
    Abort = 4,
    ProtocolConfig = 5,
    GetDeviceInfo = 6,
    GetVersion = 7,
    SetQueryParams = 8,
    SetStartTrigger = 9,
    SetStopTrigger = 10,
    GetAllSupportedRegions = 11,
    GetRegion = 12,
    GetAttAll = 13,
    GetAttrInfoAll = 14,
    SetAttr = 15,
    SetReportConfig = 16,
    SetRegulatory = 17,
    GetSupportedLinkProfiles = 18,
    SetUniqueReport = 19,
    ChangeConfig = 20,
    BeginAccessSequence = 21,
    EndAccessSequence = 22,
    ExecAccessSequence = 23,
    Read = 24,
    Poweroff = 25,
    Noselect = 26,
    Kill = 27,
    Write = 28,
    SetAccessCriteria = 29
}
