/*
 * Impinj requested-data codes as int: capabilities sit in the 1000s and configuration in the
 * 2000s.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjRequestedDataEnum
{
    AllCapabilities = 1000,
    ImpinjDetailedVersion = 1001,
    ImpinjFrequencyCapabilities = 1002,
    /// <summary>
    /// Within the 2000s, 2002 and 2010 to 2014 have no member, and ImpinjHubConfiguration (2015)
    /// follows 2009.
    /// </summary>
    AllConfiguration = 2000,
    ImpinjSubRegulatoryRegion = 2001,
    ImpinjGpiDebounceConfiguration = 2003,
    ImpinjReaderTemperature = 2004,
    ImpinjLinkMonitorConfiguration = 2005,
    ImpinjReportBufferConfiguration = 2006,
    ImpinjAccessSpecConfiguration = 2007,
    ImpinjGpsNmeaSentences = 2008,
    ImpinjAdvancedGpoConfiguration = 2009,
    ImpinjHubConfiguration = 2015
}
