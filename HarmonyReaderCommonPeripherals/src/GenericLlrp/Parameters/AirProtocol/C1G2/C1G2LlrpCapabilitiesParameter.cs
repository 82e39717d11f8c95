/*
 * Decodes the C1G2 capability report from an LLRP bit list into read-only flags and a filter
 * limit. The constructor reads six boolean flags in order, skips two bits, then reads the
 * select-filter limit, all through the inherited Cursor. The setters are private, so the
 * constructor is the only place the values are set.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2LlrpCapabilitiesParameter : AirProtocolLlrpCapabilitiesParameter
{
  public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2LlrpCapabilities;

  public bool CanSupportBlockErase { get; private set; }

  public bool CanSupportBlockWrite { get; private set; }

  public bool CanSupportBlockPermalock { get; private set; }

  public bool CanSupportTagRecommissioning { get; private set; }

  public bool CanSupportUmiMethod2 { get; private set; }

  public bool CanSupportXpc { get; private set; }

  public ushort MaxNumSelectFiltersPerQuery { get; private set; }

  public C1G2LlrpCapabilitiesParameter(LlrpListBool parameterValue)
  {
    CanSupportBlockErase = parameterValue.ToObject<bool>(ref Cursor);
    CanSupportBlockWrite = parameterValue.ToObject<bool>(ref Cursor);
    CanSupportBlockPermalock = parameterValue.ToObject<bool>(ref Cursor);
    CanSupportTagRecommissioning = parameterValue.ToObject<bool>(ref Cursor);
    CanSupportUmiMethod2 = parameterValue.ToObject<bool>(ref Cursor);
    CanSupportXpc = parameterValue.ToObject<bool>(ref Cursor);
    // These two bits follow the six flags and are skipped so that the 16-bit limit is read from
    // the position after them; with one bit per flag, 6 + 2 fills exactly one byte.
    Cursor += 2;
    MaxNumSelectFiltersPerQuery = parameterValue.ToObject<ushort>(ref Cursor);
  }
}
