/*
 * Plain data holders for an RFID action: EPCs and tags, one primary tag, and optional per-antenna
 * and per-sub-location breakdowns. Every member is nullable and nothing is computed.
 */
using System.Collections.Generic;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints.Actions;

namespace HarmonyCommon.Models.Actions;

public class RfidActionParameters
{
    public IEnumerable<Epc>? Epcs { get; set; }
    public IEnumerable<RfidTag>? RfidTags { get; set; }
    public RfidTag? Primary { get; set; }
    public List<RfidPerAntennaParameters>? PerAntenna { get; set; }
    public List<RfidPerSubLocationParameters>? PerSubLocation { get; set; }

}
public class RfidPerSubLocationParameters
{
    public IEnumerable<Epc>? Epcs { get; set; }
    public string? SubLocationUri { get; set; }
    public string? PreviousSubLocationUri { get; set; }
}
