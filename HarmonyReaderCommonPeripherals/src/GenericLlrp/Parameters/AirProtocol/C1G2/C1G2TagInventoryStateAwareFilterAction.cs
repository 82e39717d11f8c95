/*
 * Pairs a C1G2 target with a state-aware filter action. The two values are decoded and encoded in
 * the same order.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2TagInventoryStateAwareFilterAction : TlvParameter
{
  /// <summary>
  /// These are public fields rather than properties, and the constructor and GetParameterValue use
  /// them directly.
  /// </summary>
  public TargetEnum Target;
  public StateAwareActionEnum Action;

  public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2TagInventoryStateAwareFilterAction;

  public C1G2TagInventoryStateAwareFilterAction()
  {
  }

  public C1G2TagInventoryStateAwareFilterAction(LlrpListBool parameterValue) : this()
  {
    // Target must be read before Action, matching the append order in GetParameterValue.
    Target = parameterValue.ToObject<TargetEnum>(ref Cursor);
    Action = parameterValue.ToObject<StateAwareActionEnum>(ref Cursor);
  }

  internal override LlrpListBool GetParameterValue()
  {
    var listBool = new LlrpListBool();
    listBool.AppendObject(Target);
    listBool.AppendObject(Action);
    return listBool;
  }
}
