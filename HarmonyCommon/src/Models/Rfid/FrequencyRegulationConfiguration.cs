/*
 * Describes one frequency regulation: whether channel selection is allowed, and the channel
 * frequencies it lists, in MHz.
 */
using System.Collections.Generic;
using HarmonyCommon.Enums;

namespace HarmonyCommon.Models.Rfid;

public class FrequencyRegulationConfiguration
{
    public FrequencyRegulationEnum FrequencyRegulation { get; set; }
    public bool AllowChannelSelection { get; set; }
    public List<decimal> ChannelsInMhz { get; set; }
}
