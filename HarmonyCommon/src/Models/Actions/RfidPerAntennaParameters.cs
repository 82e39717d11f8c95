using System.Collections.Generic;
using HarmonyCommon.Models.ElectronicProductCode;

namespace HarmonyCommon.Models.Actions;

/// <summary>
/// Tags of an action seen on one antenna; PreviousAntenna is set when tags moved from another one.
/// </summary>
public class RfidPerAntennaParameters
{
    public int Antenna { get; set; }
    public int? PreviousAntenna { get; set; }
    public IEnumerable<Epc>? Epcs { get; set; }
    public IEnumerable<RfidTag>? RfidTags { get; set; }
}
