/*
 * Reads and writes the AISpec body: an antenna ID count and that many 16-bit antenna IDs, followed
 * by nested parameters that hold one stop trigger, any inventory parameter specs and optional
 * custom extensions. The parsing constructor reads fields in wire order through the shared Cursor,
 * and GetParameterValue writes them back in the same order, so the two must change together.
 */
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation;

using System.Collections.Generic;

using Enums;

using Custom;

using DataTypes;


/// <summary>
/// Used to specify the inventory parameters for antennae within an antenna inventory ROSpec
/// 16.2.6.1 AISpec Parameter
/// </summary>
public class AiSpecParameter : SpecParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.AiSpec;

    public List<ushort> AntennaIds { get; set; } = [];

    public AiSpecStopTriggerParameter AiSpecStopTrigger { get; set; } = new();

    public List<InventoryParameterSpecParameter> InventoryParameterSpecs { get; set; } = [];

    public List<CustomParameter>? CustomExtensionPointList { get; set; }

    public AiSpecParameter()
    {

    }

    /// <summary>
    /// Cursor must start at the body. For example, a count of 2 consumes three 16-bit values, 48
    /// bits in all, before nested parsing begins.
    /// </summary>
    public AiSpecParameter(LlrpListBool parameterValue)
    {
        var antennaIdCount = parameterValue.ToObject<ushort>(ref this.Cursor)!;

        //output is a list of ushort antennaIds (array of 16 bit wide each)
        for (var i = 0; i < antennaIdCount; i++)
        {
            var antennaid = parameterValue.ToObject<ushort>(ref this.Cursor)!;
            this.AntennaIds.Add(antennaid);
        }

        var parameters = ParseLlrpParameters(parameterValue, ref this.Cursor);

        // First throws if no stop trigger was parsed, so a body without one fails construction.
        this.AiSpecStopTrigger = (AiSpecStopTriggerParameter)parameters.First(p => p is AiSpecStopTriggerParameter);
        this.InventoryParameterSpecs = parameters.Where(p => p is InventoryParameterSpecParameter).Cast<InventoryParameterSpecParameter>().ToList();
        this.CustomExtensionPointList = parameters?.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
    }

    internal override LlrpListBool GetParameterValue()
    {
        var ret = new LlrpListBool();

        // The count is cast to ushort, so it only matches the list when AntennaIds holds at most
        // 65535 entries.
        ret.AppendObject((ushort)this.AntennaIds.Count);
        ret.AppendObject(this.AntennaIds);
        ret.AppendObject(this.AiSpecStopTrigger);
        ret.AppendObject(this.InventoryParameterSpecs);
        ret.AppendObject(this.CustomExtensionPointList);

        return ret;
    }
}
