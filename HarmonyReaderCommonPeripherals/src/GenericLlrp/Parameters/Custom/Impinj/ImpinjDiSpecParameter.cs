/*
 * Groups direction settings into one composite custom LLRP parameter: a sector list, two config
 * children and a reporting child. The constructor reads the sector child at a fixed position, then
 * parses the remaining nested parameters and picks out the others by type. GetParameterValue
 * writes the base fields, the four children and the base's trailing custom list, in that order.
 */
using System.Collections.Generic;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjDiSpecParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.DiSpec;

    public ImpinjDirectionSectorsParameter DirectionSectors { get; set; }
    public ImpinjDirectionConfigParameter DirectionConfig { get; set; }
    public ImpinjC1G2DirectionConfigParameter C1G2DirectionConfig { get; set; }
    public ImpinjDirectionReportingParameter DirectionReporting { get; set; }

    public ImpinjDiSpecParameter() { }

    public ImpinjDiSpecParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // The sector child is read directly at the cursor before the generic parse, so it must
        // come first on the wire; the other children are matched by type.
        DirectionSectors = parameterValue.ToObject<ImpinjDirectionSectorsParameter>(ref Cursor);
        var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
        // FirstOrDefault keeps only the first match of each type and leaves the property null when
        // none was parsed.
        DirectionConfig = (ImpinjDirectionConfigParameter)parameters.FirstOrDefault(p => p is ImpinjDirectionConfigParameter);
        C1G2DirectionConfig = (ImpinjC1G2DirectionConfigParameter)parameters.FirstOrDefault(p => p is ImpinjC1G2DirectionConfigParameter);
        DirectionReporting = (ImpinjDirectionReportingParameter)parameters.FirstOrDefault(p => p is ImpinjDirectionReportingParameter);
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        parameterValueList.AppendObject(DirectionSectors);
        parameterValueList.AppendObject(DirectionConfig);
        parameterValueList.AppendObject(C1G2DirectionConfig);
        parameterValueList.AppendObject(DirectionReporting);
        parameterValueList.AppendObject(ImpinjCustomParameterList);
        return parameterValueList;
    }
}
