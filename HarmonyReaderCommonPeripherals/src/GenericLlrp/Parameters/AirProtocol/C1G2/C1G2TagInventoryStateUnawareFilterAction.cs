/*
 * Wraps a single state-unaware filter action for encoding into, or decoding from, an LLRP bit
 * list.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2TagInventoryStateUnawareFilterAction : TlvParameter
{
  public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2TagInventoryStateUnawareFilterAction;

  public StateUnawareActionEnum Action { get; set; }

  public C1G2TagInventoryStateUnawareFilterAction()
  {
  }

  public C1G2TagInventoryStateUnawareFilterAction(LlrpListBool parameterValue) : this()
  {
    // Only the action is read, using ToObject's default width for this enum, the same form that
    // GetParameterValue appends.
    Action = parameterValue.ToObject<StateUnawareActionEnum>(ref Cursor);
  }

  internal override LlrpListBool GetParameterValue()
  {
    var listBool = new LlrpListBool();
    listBool.AppendObject(Action);
    return listBool;
  }
}
