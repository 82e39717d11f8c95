/*
 * Decodes and encodes C1G2 singulation statistics, which are the counts of collision slots and
 * empty slots.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2SingulationDetailsParameter : AirProtocolSingulationDetailsParameter
{
  public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2SingulationDetails;

  public ushort NumCollissionSlots { get; set; }

  public ushort NumEmptySlots { get; set; }

  /// <summary>
  /// Both counts are read as consecutive 16-bit values, first collision slots and then empty slots.
  /// </summary>
  public C1G2SingulationDetailsParameter(LlrpListBool parameterValue)
  {
    NumCollissionSlots = parameterValue.ToObject<ushort>(ref Cursor);
    NumEmptySlots = parameterValue.ToObject<ushort>(ref Cursor);
  }

  /// <summary>
  /// The counts are appended in the order the constructor reads them.
  /// </summary>
  internal override LlrpListBool GetParameterValue()
  {
    var listBool = new LlrpListBool();
    listBool.AppendObject(NumCollissionSlots);
    listBool.AppendObject(NumEmptySlots);
    return listBool;
  }
}
