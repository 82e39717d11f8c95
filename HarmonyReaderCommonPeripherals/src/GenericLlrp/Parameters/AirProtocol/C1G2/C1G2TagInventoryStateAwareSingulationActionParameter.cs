/*
 * Holds three one-bit C1G2 singulation choices, I, S and SAll. It decodes them from a bit list and
 * encodes them padded to a full byte.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2TagInventoryStateAwareSingulationActionParameter : TlvParameter
{
  public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2TagInventoryStateAwareSingulationAction;

  public IEnum I { get; set; }

  public SEnum S { get; set; }

  public SAllEnum SAll { get; set; }

  public C1G2TagInventoryStateAwareSingulationActionParameter()
  {
  }

  public C1G2TagInventoryStateAwareSingulationActionParameter(LlrpListBool parameterValue) : this()
  {
    // Each value is read as exactly one bit, in the order I, S, SAll.
    I = parameterValue.ToObject<IEnum>(ref Cursor, 1);
    S = parameterValue.ToObject<SEnum>(ref Cursor, 1);
    SAll = parameterValue.ToObject<SAllEnum>(ref Cursor, 1);
  }

  internal override LlrpListBool GetParameterValue()
  {
    var listBool = new LlrpListBool();
    listBool.AppendObject(I, 1);
    listBool.AppendObject(S, 1);
    listBool.AppendObject(SAll, 1);
    // Three one-bit values plus five reserved bits make one byte on the wire.
    listBool.AppendReservedBits(5);
    return listBool;
  }
}
