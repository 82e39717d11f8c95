/*
 * Holds a C1G2 tag's 16 protocol-control bits, decoded from and re-encoded to an LLRP bit list.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2PcParameter : AirProtocolTagDataParameter
{
  public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2Pc;

  public ushort PcBits { get; set; }

  /// <summary>
  /// Reads from the caller's cursor rather than the inherited Cursor, so the caller's position
  /// moves past the value and it can keep parsing from there.
  /// </summary>
  public C1G2PcParameter(LlrpListBool parameterValue, ref int cursor)
  {
    PcBits = parameterValue.ToUshort(ref cursor);
  }

  internal override LlrpListBool GetParameterValue()
  {
    var listBool = new LlrpListBool();
    listBool.AppendObject(PcBits);
    return listBool;
  }
}
