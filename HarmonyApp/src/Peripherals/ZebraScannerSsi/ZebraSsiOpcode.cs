/*
 * Byte-backed opcodes, each with an explicit hex value and no two members sharing one, so a
 * received byte maps to at most one name. They are listed alphabetically rather than by value.
 * Casting an unlisted byte yields an unnamed value, so Enum.IsDefined is needed to reject one.
 */
namespace HarmonyApp.Peripherals.ZebraScannerSsi;

public enum ZebraSsiOpcode : byte
{
    AbortMacroPdf = 0x11,
    AimOff = 0xC4,
    AimOn = 0xC5,
    BatchData = 0xD6,
    BatchRequest = 0xD5,
    Beep = 0xE6,
    CapabilitiesRequest = 0xD3,
    CapabilitiesReply = 0xD4,
    ChangeAllCodeTypes = 0xC9,
    CmdAck = 0xD0,
    CmdAckAction = 0xD8,
    CmdNak = 0xD1,
    CustomDefaults = 0x12,
    DecodeData = 0xF3,
    Event = 0xF6,
    FlushMacroPdf = 0x10,
    FlushQueue = 0xD2,
    IlluminationOff = 0xC0,
    IlluminationOn = 0xC1,
    ImageData = 0xB1,
    ImagerMode = 0xF7,
    LedOff = 0xE8,
    LedOn = 0xE7,
    PagerMotorActivation = 0xF5,
    ParamDefaults = 0xC8,
    ParamRequest = 0xC7,
    ParamSend = 0xC6,
    ReplyRevision = 0xA4,
    RequestRevision = 0xA3,
    ScanDisable = 0xEA,
    ScanEnable = 0xE9,
    Sleep = 0xEB,
    SsiMgmtCommand = 0x80,
    StartSession = 0xE4,
    StopSession = 0xE5,
    VideoData = 0xB4
}
