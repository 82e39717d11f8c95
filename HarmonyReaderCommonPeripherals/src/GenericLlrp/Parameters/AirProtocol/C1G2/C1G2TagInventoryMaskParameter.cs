/*
 * Holds a C1G2 tag mask: a 2-bit memory bank, a bit pointer, and a variable-length BitArray with
 * its length. Both directions pad the mask out to a whole byte, so the next field starts on a byte
 * boundary.
 */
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
    Mb = parameterValue.ToObject<MemoryBankEnum>(ref Cursor, 2);
    Cursor += 6;
    Pointer = parameterValue.ToObject<ushort>(ref Cursor);
    // This length counts bits, not bytes, and it sets how many bits the next read takes into
    // TagMask.
    var tagMaskLength = parameterValue.ToObject<ushort>(ref Cursor);
    TagMask = parameterValue.ToObject<BitArray>(ref Cursor, tagMaskLength);
    // For example, with eight bits per byte, a 13-bit mask leaves a remainder of 5, so 3 padding
    // bits are skipped to reach 16; a 16-bit mask has a remainder of 0 and skips nothing.
    var remainderBits = TagMask.Count % BitsInByte;
    if (remainderBits == 0)
      return;
    Cursor += BitsInByte - remainderBits;
  }

  internal override LlrpListBool GetParameterValue()
  {
    var listBool = new LlrpListBool();
    listBool.AppendObject(Mb, 2);
    listBool.AppendReservedBits(6);
    listBool.AppendObject(Pointer);
    // The bit count is written as a 16-bit field before the mask, mirroring the length read in the
    // constructor.
    listBool.AppendObject(TagMask.Count, BitsIn2Bytes);
    listBool.AppendObject(TagMask);
    var remainderBits = TagMask.Count % BitsInByte;
    if (remainderBits == 0)
      return listBool;
    // This pads with reserved bits to the same byte boundary that the constructor skips to.
    listBool.AppendReservedBits(BitsInByte - remainderBits);
    return listBool;
  }
}
