using System.Collections.Generic;
using HarmonyCommon.Enums;

namespace HarmonyCommon.Models.Readers;

/// <summary>
/// What the connected readers can do, as reported to the backend.
/// </summary>
public class ReaderCapabilities
{
    public RfidCapabilities? Rfid { get; set; }
    public GpioCapabilities? Gpio { get; set; }
}

public class RfidCapabilities
{
    public int AntennaCount { get; set; }
    public decimal? MinimumOutputPowerInDbm { get; set; }
    public decimal? MaximumOutputPowerInDbm { get; set; }
    public List<FrequencyRegulationEnum> SupportedFrequencyRegulations { get; set; } = new();
}

public class GpioCapabilities
{
    public int GpiCount { get; set; }
    public int GpoCount { get; set; }
    /// <summary>
    /// True when the reader starts and stops reading on GPI itself, so GPI behaviour settings are
    /// not applied by this software.
    /// </summary>
    public bool ReaderCanBeDirectlyControlledByGpi { get; set; }
}

public class AntennaConnectionStatus
{
    public int Id { get; set; }
    public bool Connected { get; set; }
}
