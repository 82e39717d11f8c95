using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

/// <summary>
/// Pairs a transmit port and a receive port; both are 16-bit values written in the same order they
/// are read.
/// </summary>
public class MotoAntennaPhysicalPortConfigParameter : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoAntennaPhysicalPortConfig;
    }
    
    /// <summary>
    /// Designates the antenna transmit-path (from baseband to port).
    /// Maps to LLRP AntennaID when using Physical TX/RX Configuration.
    ///
    /// Refer to <see cref="ZebraCustomParameter"/> for more information on the expected
    /// AntennaIDs.
    /// </summary>
    public ushort PhysicalTransmitPort { get; set; }
    
    /// <summary>
    /// Designates the antenna receive-path (from port to baseband).
    /// Maps to AntennaConfiguration.AntennaReceiveSensitivityParam.
    ///
    /// Refer to <see cref="ZebraCustomParameter"/> for more information on the expected
    /// AntennaIDs.
    /// </summary>
    public ushort PhysicalReceivePort { get; set; }

    public MotoAntennaPhysicalPortConfigParameter() { }

    /// <summary>
    /// Assumes that the Parameter subtype has already been read
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoAntennaPhysicalPortConfigParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        // Transmit port is read before receive port; swapping these would mismatch the serializer
        // below.
        PhysicalTransmitPort = parameterValue.ToObject<ushort>(ref Cursor);
        PhysicalReceivePort = parameterValue.ToObject<ushort>(ref Cursor);
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AddRange(base.GetParameterValue());
        
        // Must mirror the read order in the parsing constructor so a parsed value round-trips
        // unchanged.
        parameterValue.AppendObject(PhysicalTransmitPort);
        parameterValue.AppendObject(PhysicalReceivePort);

        return parameterValue;
    }
}
