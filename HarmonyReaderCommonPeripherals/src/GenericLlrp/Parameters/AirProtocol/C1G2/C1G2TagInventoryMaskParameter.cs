using System;
using System.Collections;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2TagInventoryMaskParameter : TlvParameter
{
  public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2TagInventoryMask;

  public MemoryBankEnum Mb { get; set; }

  public ushort Pointer { get; set; }

  public BitArray TagMask { get; set; }

  public C1G2TagInventoryMaskParameter()
  {
  }

  public C1G2TagInventoryMaskParameter(LlrpListBool parameterValue) : this()
  {
    Mb = (MemoryBankEnum) parameterValue.ToObject<MemoryBankEnum>(ref Cursor, 2);
    Cursor += 6;
    Pointer = (ushort) parameterValue.ToObject<ushort>(ref Cursor);
    // A 16-bit length in bits, not bytes, precedes the mask bits.
    var num1 = (ushort) parameterValue.ToObject<ushort>(ref Cursor);
    TagMask = (BitArray) parameterValue.ToObject<BitArray>(ref Cursor, num1);
    // The mask is padded to a byte boundary. For example, a 20-bit mask has 20 % 8 = 4, so 4 pad
    // bits are skipped.
    var num2 = TagMask.Count % 8;
    if (num2 == 0)
      return;
    Cursor += 8 - num2;
  }

  internal override LlrpListBool GetParameterValue()
  {
    var listBool = new LlrpListBool();
    listBool.AppendObject(Mb, 2);
    listBool.AppendReservedBits(6);
    listBool.AppendObject(Pointer);
    // The bit count is written as 16 bits, so the mask length must stay within 65535 bits.
    listBool.AppendObject(TagMask.Count, 16);
    listBool.AppendObject(TagMask);
    var num = TagMask.Count % 8;
    if (num == 0)
      return listBool;
    listBool.AppendReservedBits(8 - num);
    return listBool;
  }
}
