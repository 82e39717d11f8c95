/*
 * Holds C1G2 singulation settings: the session, the tag population, the transit time, and an
 * optional nested state-aware action. Decoding reads the fixed fields and then parses the
 * remaining bits as nested parameters. Encoding appends the fields in the same order, followed by
 * the nested action.
 */
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2SingulationControlParameter : TlvParameter
{
  public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2SingulationControl;

  public LlrpTwoBits Session { get; set; }

  public ushort TagPopulation { get; set; }

  public uint TagTransitTime { get; set; }

  public C1G2TagInventoryStateAwareSingulationActionParameter TagInventoryStateAwareSingulationAction { get; set; }

  public C1G2SingulationControlParameter()
  {
  }

  public C1G2SingulationControlParameter(LlrpListBool parameterValue) : this()
  {
    Session = parameterValue.ToObject<LlrpTwoBits>(ref Cursor);
    // The 2-bit session plus these 6 reserved bits fill one byte before the 16-bit population.
    Cursor += 6;
    TagPopulation = parameterValue.ToObject<ushort>(ref Cursor);
    TagTransitTime = parameterValue.ToObject<uint>(ref Cursor);
    // Whatever follows the fixed fields is parsed as a sequence of nested parameters, starting
    // from the current Cursor.
    var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
    // Only the first state-aware action is kept, and any other nested parameters are dropped; the
    // property is null when the list is null or has no such entry.
    TagInventoryStateAwareSingulationAction = (C1G2TagInventoryStateAwareSingulationActionParameter) (parameters?.FirstOrDefault(p => p is C1G2TagInventoryStateAwareSingulationActionParameter));
  }

  internal override LlrpListBool GetParameterValue()
  {
    var listBool = new LlrpListBool();
    listBool.AppendObject(Session);
    listBool.AppendReservedBits(6);
    listBool.AppendObject(TagPopulation);
    listBool.AppendObject(TagTransitTime);
    listBool.AppendObject(TagInventoryStateAwareSingulationAction);
    return listBool;
  }
}
