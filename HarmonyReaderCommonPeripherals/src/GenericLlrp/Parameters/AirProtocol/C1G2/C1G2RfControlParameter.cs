/*
 * Carries the C1G2 RF mode index and a signed Tari value. The values can be decoded from a bit
 * list or encoded back in the same order.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2RfControlParameter : TlvParameter
{
  public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2RfControl;

  public ushort ModeIndex { get; set; }

  public short Tari { get; set; }

  public C1G2RfControlParameter()
  {
  }

  /// <summary>
  /// The read order, mode index then Tari, must stay the same as the append order in
  /// GetParameterValue.
  /// </summary>
  public C1G2RfControlParameter(LlrpListBool parameterValue) : this()
  {
    ModeIndex = parameterValue.ToObject<ushort>(ref Cursor);
    Tari = parameterValue.ToObject<short>(ref Cursor);
  }

  internal override LlrpListBool GetParameterValue()
  {
    var listBool = new LlrpListBool();
    listBool.AppendObject(ModeIndex);
    listBool.AppendObject(Tari);
    return listBool;
  }
}
