/*
 * Maps Impinj custom parameter subtypes to numeric codes. Every member has an explicit value, so
 * declaration order carries no meaning, and members are grouped by feature rather than sorted. The
 * underlying type is the default int, unlike most sibling enums, so a value taken from a narrower
 * wire field has to be cast. Numbers with no member still cast to this type, but they carry no
 * name.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjCustomParameterSubtypeEnum
{
    /// <summary>
    /// The codes start at 21. Some numbers, such as 24, 25 and 31 to 35, have no member.
    /// </summary>
    RequestedData = 21,
    SubRegulatoryRegion = 22,
    InventorySearchMode = 23,
    FixedFrequencyList = 26,
    ReducedPowerFrequencyList = 27,
    LowDutyCycle = 28,
    DetailedVersion = 29,
    FrequencyCapabilities = 30,
    GpiDebounceConfiguration = 36,
    ReaderTemperature = 37,
    LinkMonitorConfiguration = 38,
    ReportBufferConfiguration = 39,
    AccessSpecConfiguration = 40,
    BlockWriteWordCount = 41,
    BlockPermalock = 42,
    BlockPermalockOpSpecResult = 43,
    GetBlockPermalockStatus = 44,
    GetBlockPermalockStatusOpSpecResult = 45,
    SetQtConfig = 46,
    SetQtConfigOpSpecResult = 47,
    GetQtConfig = 48,
    GetQtConfigOpSpecResult = 49,
    TagReportContentSelector = 50,
    EnableSerializedTid = 51,
    EnableRfPhaseAngle = 52,
    EnablePeakRssi = 53,
    EnableGpsCoordinates = 54,
    SerializedTid = 55,
    RfPhaseAngle = 56,
    PeakRssi = 57,
    GpsCoordinates = 58,
    /// <summary>
    /// EnableOptimizedRead (65) and the two Doppler members (67, 68) are listed before LoopSpec
    /// (59). Values are explicit, so this placement changes nothing.
    /// </summary>
    EnableOptimizedRead = 65,
    EnableRfDopplerFrequency = 67,
    RfDopplerFrequency = 68,
    LoopSpec = 59,
    GpsNmeaSentences = 60,
    GgaSentence = 61,
    RmcSentence = 62,
    OpSpecRetryCount = 63,
    AdvancedGpoConfiguration = 64,
    /// <summary>
    /// InventoryConfiguration is 69. The numbers 70, 71 and 73 have no member.
    /// </summary>
    InventoryConfiguration = 69,
    EnableTxPower = 72,
    EnableXpcWords = 74,
    
    // skipping 75-1023
    
    MultiAckSequenceConfig = 1047,
    MultiAckTimeSequenceConfig = 1048,
    MultiAckSequenceReportData = 1049,

    // skipping 1050-1519

    ArrayVersion = 1520,
    /// <summary>
    /// From 1520 on, the codes are grouped by feature and leave gaps; for example, 1521 to 1523 are
    /// unnamed.
    /// </summary>
    AntennaConfiguration = 1524,
    HubVersions = 1537,
    HubConfiguration = 1538,
    DiagnosticReport = 1539,
    PlacementConfiguration = 1540,

    LiSpec = 1541,
    LocationConfig = 1542,
    C1G2LocationConfig = 1543,
    LocationReporting = 1544,
    LocationReportData = 1545,

    ExtendedTagInformation = 1552,
    LocationConfidence = 1553,
    IntelligentAntennaManagement = 1554,
    TransmitPower = 1561,
    AntennaCapabilities = 1563,
    AntennaPolarizationCapability = 1564,
    DisabledAntennas = 1565,
    TidParity = 1566,

    DiSpec = 1567,
    DirectionSectors = 1568,
    DirectionConfig = 1569,
    DirectionUserTagPopulationLimit = 1570,
    C1G2DirectionConfig = 1571,
    DirectionReporting = 1572,
    DirectionReportData = 1573,
    DirectionDiagnosticData = 1574,
    XArrayDirectionCapabilities = 1575,
    AntennaEventConfiguration = 1576,
    
    MarginRead = 1578,
    MarginReadOpSpecResult = 1579,
    BleVersion = 1580,
    LocationAlgorithmControl = 1581,
    
    RfPowerSweep = 1582,
    TruncatedReplyConfiguration = 1583,
    Authenticate = 1584,
    AuthenticateOpSpecResult = 1585,
    TagFilterVerificationConfiguration = 1586,
    
    EnableTagPopulationEstimationAlgorithm = 1587,

    /// <summary>
    /// This block starts at 1600, and 1588 to 1599 are left unnamed.
    /// </summary>
    ImpinjCustomSearchModeConfig = 1600,
    ImpinjCustomSelect = 1601,
    ImpinjSelectRfMode = 1602,
    ImpinjSelectTransmitPower = 1603,
    ImpinjCustomMicrocycle = 1604
}
