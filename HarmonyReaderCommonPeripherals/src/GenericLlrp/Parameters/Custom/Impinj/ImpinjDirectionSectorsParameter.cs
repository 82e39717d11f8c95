/*
 * Encodes and decodes a custom LLRP parameter that lists enabled sector IDs as a 16-bit count
 * followed by that many 16-bit IDs.
 */
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjDirectionSectorsParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.DirectionSectors;

    public List<ushort> EnabledSectorIds { get; set; }

    public ImpinjDirectionSectorsParameter() { }

    public ImpinjDirectionSectorsParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // The count read here sets how many ushort IDs follow; a count of zero yields an empty,
        // non-null list.
        var enabledSectorCount = parameterValue.ToObject<ushort>(ref Cursor);
        EnabledSectorIds = new List<ushort>();
        for (var i = 0; i < enabledSectorCount; i++)
        {
            EnabledSectorIds.Add(parameterValue.ToObject<ushort>(ref Cursor));
        }
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        // The count goes first so the constructor knows how many IDs to read back; for IDs [1, 4]
        // the count written is 2.
        parameterValueList.AppendObject((ushort)EnabledSectorIds.Count);
        parameterValueList.AppendObject(EnabledSectorIds);
        parameterValueList.AppendObject(ImpinjCustomParameterList);
        return parameterValueList;
    }
}
