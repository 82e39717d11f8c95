/*
 * Selects which optional fields the reader includes in tag reports: ten one-bit enable flags, six
 * reserved bits, and a list of air-protocol-specific EPC memory selectors parsed from the nested
 * parameters. The constructor and GetParameterValue walk the flags in the same fixed order. A flag
 * that is added or moved must be changed in both, and the reserved count adjusted so the flag
 * block stays 16 bits wide.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

using System.Collections.Generic;
using System.Linq;

using Enums;

using AirProtocol;

using DataTypes;

/// <summary>
/// 16.2.6.6.3 TagReportContentSelector Parameter
/// </summary>
public class TagReportContentSelectorParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.TagReportContentSelector;

    public bool EnableRoSpecId { get; set; }

    public bool EnableSpecIndex { get; set; }

    public bool EnableInventoryParameterSpecId { get; set; }

    public bool EnableAntennaId { get; set; }

    public bool EnableChannelIndex { get; set; }

    public bool EnablePeakRssi { get; set; }
    
    public bool EnableFirstSeenTimestamp { get; set; }

    public bool EnableLastSeenTimestamp { get; set; }

    public bool EnableTagSeenCount { get; set; }
    
    public bool EnableAccessSpecId { get; set; }

    public List<AirProtocolSpecificEpcMemorySelectorParameter>? AirProtocolSpecificEpcMemorySelector { get; set; }

    public TagReportContentSelectorParameter()
    {

    }

    public TagReportContentSelectorParameter(LlrpListBool parameterValue)
    {
        //bool array
        this.EnableRoSpecId = parameterValue.ToObject<bool>(ref this.Cursor)!;
        this.EnableSpecIndex = parameterValue.ToObject<bool>(ref this.Cursor)!;
        this.EnableInventoryParameterSpecId = parameterValue.ToObject<bool>(ref this.Cursor)!;
        this.EnableAntennaId = parameterValue.ToObject<bool>(ref this.Cursor)!;
        this.EnableChannelIndex = parameterValue.ToObject<bool>(ref this.Cursor)!;
        this.EnablePeakRssi = parameterValue.ToObject<bool>(ref this.Cursor)!;
        this.EnableFirstSeenTimestamp = parameterValue.ToObject<bool>(ref this.Cursor)!;
        this.EnableLastSeenTimestamp = parameterValue.ToObject<bool>(ref this.Cursor)!;
        this.EnableTagSeenCount = parameterValue.ToObject<bool>(ref this.Cursor)!;
        this.EnableAccessSpecId = parameterValue.ToObject<bool>(ref this.Cursor)!;
        // reserved 6 bits;
        this.Cursor += 6;

        var parameters = ParseLlrpParameters(parameterValue, ref this.Cursor);

        // ToList gives an empty list, not null, when no selectors were sent.
        this.AirProtocolSpecificEpcMemorySelector = parameters.Where(p => p is AirProtocolSpecificEpcMemorySelectorParameter).Cast<AirProtocolSpecificEpcMemorySelectorParameter>().ToList();
    }

    internal override LlrpListBool GetParameterValue()
    {
        var ret = new LlrpListBool();

        ret.AppendObject(this.EnableRoSpecId);
        ret.AppendObject(this.EnableSpecIndex);
        ret.AppendObject(this.EnableInventoryParameterSpecId);
        ret.AppendObject(this.EnableAntennaId);
        ret.AppendObject(this.EnableChannelIndex);
        ret.AppendObject(this.EnablePeakRssi);
        ret.AppendObject(this.EnableFirstSeenTimestamp);
        ret.AppendObject(this.EnableLastSeenTimestamp);
        ret.AppendObject(this.EnableTagSeenCount);
        ret.AppendObject(this.EnableAccessSpecId);
        // Writing the reserved bits matches the six positions the constructor skips, so in a round
        // trip the selectors land at the same offset.
        ret.AppendReservedBits(6);

        // May be null for an instance built with the parameterless constructor.
        ret.AppendObject(this.AirProtocolSpecificEpcMemorySelector);

        return ret;
    }
}
