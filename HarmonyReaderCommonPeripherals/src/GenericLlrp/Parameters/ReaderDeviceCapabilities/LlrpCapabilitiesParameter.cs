/*
 * Parses the reader's LLRP-level limits and feature flags from a capabilities reply: five flags, a
 * priority level, a client-request timeout and five 32-bit maximums for ROSpecs, AccessSpecs and
 * their contents. Every field is read in wire order from one shared Cursor, so the order of
 * assignments in the constructor, not the order of the properties, decides which bits each
 * property gets.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.5 LLRP Capabilities
public class LlrpCapabilitiesParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.LlrpCapabilities;
    
    // Indicates whether or not the LLRP Reader supports the RF survey operation
    public bool CanDoRfSurvey { get; private set; }
    
    // Indicates whether or not the LLRP Reader supports inventory operations that provide
    // session control via the value of the TagInventoryStateAware
    public bool CanDoTagInventoryStateAwareSingulation { get; private set; }
    
    public bool CanReportBufferFillWarning { get; private set; }

    public uint MaxNumRoSpecs { get; private set; }

    public uint MaxNumSpecsPerRoSpec { get; private set; }

    public uint MaxNumInventoryParameterSpecsPerAiSpec { get; private set; }

    public byte MaxPriorityLevelSupported { get; private set; }

    public uint MaxNumAccessSpecs { get; private set; }

    public uint MaxNumOpSpecsPerAccessSpec { get; private set; }

    public bool SupportsClientRequestOpSpec { get; private set; }

    public ushort ClientRequestOpSpecTimeout { get; private set; }

    public bool SupportsEventAndReportHolding { get; private set; }

    /// <summary>
    /// Parsing consumes 1 + 1 + 2 + 5 × 4 = 24 bytes of field data, and no sub-parameters are
    /// parsed after it.
    /// </summary>
    public LlrpCapabilitiesParameter(LlrpListBool parameterValue)
    {
        CanDoRfSurvey = parameterValue.ToObject<bool>(ref Cursor);
        CanReportBufferFillWarning = parameterValue.ToObject<bool>(ref Cursor);
        SupportsClientRequestOpSpec = parameterValue.ToObject<bool>(ref Cursor);
        CanDoTagInventoryStateAwareSingulation = parameterValue.ToObject<bool>(ref Cursor);
        SupportsEventAndReportHolding = parameterValue.ToObject<bool>(ref Cursor);
        // The five one-bit flags plus these three reserved bits fill one byte, so the byte-sized
        // priority level that follows starts on a byte boundary.
        Cursor += 3; // Reserved (3)
        
        MaxPriorityLevelSupported = parameterValue.ToObject<byte>(ref Cursor);
        ClientRequestOpSpecTimeout = parameterValue.ToObject<ushort>(ref Cursor);
        
        MaxNumRoSpecs = parameterValue.ToObject<uint>(ref Cursor);
        MaxNumSpecsPerRoSpec = parameterValue.ToObject<uint>(ref Cursor);
        MaxNumInventoryParameterSpecsPerAiSpec = parameterValue.ToObject<uint>(ref Cursor);
        
        MaxNumAccessSpecs = parameterValue.ToObject<uint>(ref Cursor);
        MaxNumOpSpecsPerAccessSpec = parameterValue.ToObject<uint>(ref Cursor);
    }
}
