/*
 * Describes a C1G2 read of a tag memory bank. It can be built empty and filled in before encoding,
 * or decoded from a bit list. Both directions use the same field order: id, password, 2-bit bank,
 * 6 reserved bits, word pointer and word count.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2ReadParameter : C1G2OpSpecParameter
{
  public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2Read;

  public ushort OpSpecId { get; set; }

  public uint AccessPassword { get; set; }

  public MemoryBankEnum Mb { get; set; }

  public ushort WordPointer { get; set; }

  public ushort WordCount { get; set; }

  /// <summary>
  /// The parameterless constructor builds a spec in code; its properties are then set before
  /// GetParameterValue encodes them.
  /// </summary>
  public C1G2ReadParameter()
  {
  }

  public C1G2ReadParameter(LlrpListBool parameterValue) : this()
  {
    OpSpecId = parameterValue.ToObject<ushort>(ref Cursor);
    AccessPassword = parameterValue.ToObject<uint>(ref Cursor);
    Mb = parameterValue.ToObject<MemoryBankEnum>(ref Cursor, 2);
    // The 2-bit bank plus these 6 reserved bits make one byte, so the word pointer starts after
    // it.
    Cursor += 6;
    WordPointer = parameterValue.ToObject<ushort>(ref Cursor);
    WordCount = parameterValue.ToObject<ushort>(ref Cursor);
  }

  internal override LlrpListBool GetParameterValue()
  {
    var listBool = new LlrpListBool();
    listBool.AppendObject(OpSpecId);
    listBool.AppendObject(AccessPassword);
    listBool.AppendObject(Mb, 2);
    // This matches the skip in the decoding constructor, so that an encoded spec decodes back to
    // the same values.
    listBool.AppendReservedBits(6);
    listBool.AppendObject(WordPointer);
    listBool.AppendObject(WordCount);
    return listBool;
  }
}
