/*
 * Encodes and decodes the C1G2 EPC memory selector as three flag bits followed by five reserved
 * bits, eight bits in all. The bool-list constructor reads the flags in the same order that
 * GetParameterValue appends them, so the two must change together.
 */
using System;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

/// <summary>
/// Parameter name: C1G2 EPC Memory selector
/// Parameter subtype: 1
/// Reference: LLRP 1.1 Specification section 16.2.3.1.2.1
/// </summary>
public class C1G2EpcMemorySelectorParameter : AirProtocolSpecificEpcMemorySelectorParameter
{
    public override ParameterTypeEnum ParameterType
        => ParameterTypeEnum.C1G2EpcMemorySelector;
    public bool EnableCrc { get; set; }
    public bool EnablePcBits { get; set; }
    public bool EnableXpcBits { get; set; }

    public C1G2EpcMemorySelectorParameter() : base()
    {
    }
    public C1G2EpcMemorySelectorParameter(LlrpListBool parameterValue)
    {
        EnableCrc = parameterValue.ToObject<bool>(ref Cursor);
        EnablePcBits = parameterValue.ToObject<bool>(ref Cursor);
        EnableXpcBits = parameterValue.ToObject<bool>(ref Cursor);
        // Skips the five reserved bits so Cursor ends past all eight bits, matching
        // AppendReservedBits(5) when encoding.
        Cursor += 5;
    }

    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool ret = new();
        ret.AppendObject(EnableCrc);
        ret.AppendObject(EnablePcBits);
        ret.AppendObject(EnableXpcBits);
        ret.AppendReservedBits(5);
        return ret;
    }
}
