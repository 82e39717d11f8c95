/*
 * Encodes and decodes a custom LLRP parameter made of a fixed-frequency mode and a channel list.
 * The layout is the mode, 16 reserved bits, a 16-bit channel count, that many 16-bit channel
 * values, and then the base's trailing custom parameter list.
 */
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjFixedFrequencyListParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.FixedFrequencyList;

    public Enums.Custom.Impinj.ImpinjFixedFrequencyModeEnum FixedFrequencyMode { get; set; }
    public List<ushort> ChannelList { get; set; }

    public ImpinjFixedFrequencyListParameter() { }

    public ImpinjFixedFrequencyListParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        FixedFrequencyMode = parameterValue.ToObject<Enums.Custom.Impinj.ImpinjFixedFrequencyModeEnum>(ref Cursor);
        // Skips the 16 reserved bits written by AppendReservedBits(16), so the count is read from
        // the right position.
        Cursor += 16;
        var channelCount = parameterValue.ToObject<ushort>(ref Cursor);
        // The channel count serves as both the list's initial capacity and the loop bound.
        ChannelList = new List<ushort>(channelCount);
        for (var i = 0; i < channelCount; i++)
        {
            ChannelList.Add(parameterValue.ToObject<ushort>(ref Cursor));
        }
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool boolList = new DataTypes.LlrpListBool();
        boolList.AddRange(base.GetParameterValue());
        boolList.AppendObject(FixedFrequencyMode);
        boolList.AppendReservedBits(16);
        // A null ChannelList is written as a count of 0 with no entries; channels [3, 7] are
        // written as 2, then 3 and 7.
        boolList.AppendObject((ushort)(ChannelList?.Count ?? 0));
        if (ChannelList?.Count > 0)
        {
            ChannelList.ForEach(c => boolList.AppendObject(c));
        }

        boolList.AppendObject(ImpinjCustomParameterList);
        return boolList;
    }
}
