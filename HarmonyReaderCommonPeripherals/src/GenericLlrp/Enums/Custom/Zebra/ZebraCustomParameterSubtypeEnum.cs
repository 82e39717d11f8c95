/*
 * Zebra custom parameter subtype codes as uint, each set explicitly. Members are grouped by
 * feature rather than by number, so neighbouring lines can be far apart, as with MotoVersion (256)
 * among the 500s.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

// ReSharper disable CommentTypo

public enum ZebraCustomParameterSubtypeEnum  : uint
{
    /// <summary>
    /// MotoGeneralCapabilities is 1, while its request is 50 and MotoGeneralGetParams is 51. No
    /// arithmetic links a request to its reply.
    /// </summary>
    MotoGeneralRequestCapabilities = 50,
    MotoGeneralCapabilities = 1,
    MotoAutonomousCapabilities = 100,
    MotoTagEventsGenerationCapabilities = 120,
    MotoLocationCapabilities = 130,
    MotoFilterCapabilities = 200,
    MotoPersistenceCapabilities = 300,
    MotoAdvancedCapabilities = 110,

    MotoGeneralGetParams = 51,

    MotoRadioPowerState = 500,
    MotoRadioUpdateStatusInfo = 501,
    MotoRadioDutyCycle = 502,
    MotoRadioDutyCycleTable = 503,
    MotoVersion = 256,
    MotoVersionList = 504,
    MotoSledBatteryStatus = 508,
    MotoFilterRule = 254,
    MotoFilterTimeOfDay = 251,
    MotoFilterTimeRange = 252,
    MotoUtcTimestamp = 250,
    MotoFilterRssiRange = 253,

    MotoFindItem = 270,

    MotoLocationResult = 271,

    MotoAutonomousState = 101,

    MotoTagEventSelector = 121,
    MotoTagReportMode = 122,

    MotoFilterList = 255,

    MotoPersistenceSaveParams = 350,

    MotoDefaultSpec = 102,

    MotoTagEventList = 123,
    MotoTagEventEntry = 124,
    MotoRoReportTrigger = 125,

    /// <summary>
    /// The C1G2 subtypes are 400 and then 450 to 454, with Authenticate and its result following at
    /// 490 and 491.
    /// </summary>
    MotoC1G2LlrpCapabilities = 400,
    MotoC1G2ExtendedPc = 450,
    MotoC1G2Recommission = 451,
    MotoC1G2RecommissionOpSpecResult = 452,
    MotoC1G2BlockPermalock = 453,
    MotoC1G2BlockPermalockOpSpecResult = 454,

    MotoC1G2Authenticate = 490,
    MotoC1G2AuthenticateOpSpecResult = 491,

    MotoRadioTransmitDelay = 511,

    MotoCustomCommandOptions = 466,

    /// <summary>
    /// The antenna subtypes are 703 to 705 and 708 to 710; 706 and 707 have no member.
    /// </summary>
    MotoAntennaConfig = 703,
    MotoAntennaStopCondition = 704,
    MotoAntennaPhysicalPortConfig = 705,

    MotoTagReportContentSelector = 708,
    MotoTagPhase = 709,

    MotoAntennaQueryConfig = 710,

    /// <summary>
    /// Seen on the wire but undocumented; the numbers are placeholders that clash with no other
    /// subtype.
    /// </summary>
    MotoCommandCenterCreateConnection = 1000,
    MotoCommandCenterCloseConnection = 1001,
}
