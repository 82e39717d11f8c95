/*
 * Decodes the outcome of a C1G2 read operation: a result code, the operation spec id, and a
 * counted list of 16-bit words read from the tag.
 */
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2ReadOpSpecResultParameter : OpSpecResultParameter
{
  public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2ReadOpSpecResult;

  public ushort OpSpecId { get; set; }

  public C1G2ReadOpSpecResultEnum Result { get; set; }

  public List<ushort> ReadData { get; set; }

  public C1G2ReadOpSpecResultParameter(LlrpListBool parameterValue)
  {
    // The fields are read in wire order, so the result code comes before the id here even though
    // the properties are declared the other way round.
    Result = parameterValue.ToObject<C1G2ReadOpSpecResultEnum>(ref Cursor);
    OpSpecId = parameterValue.ToObject<ushort>(ref Cursor);
    // The word count precedes the data; a count of 3 makes the loop read three ushort values.
    var count = parameterValue.ToObject<ushort>(ref Cursor);
    for (var i = 0; i < count; i++)
    {
      // The list is only created inside the loop, so ReadData stays null when the count is zero.
      ReadData ??= new List<ushort>();
      ReadData.Add(parameterValue.ToObject<ushort>(ref Cursor));
    }
  }
}
