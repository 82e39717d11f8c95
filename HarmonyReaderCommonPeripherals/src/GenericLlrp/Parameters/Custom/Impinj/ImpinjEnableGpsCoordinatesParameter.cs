/*
 * Wraps a single GPS coordinates mode enum as a custom LLRP parameter. The constructor reads the
 * mode right after the base fields, and GetParameterValue writes the base fields, the mode, then
 * the trailing custom parameter list.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjEnableGpsCoordinatesParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.EnableGpsCoordinates;

    public Enums.Custom.Impinj.ImpinjGpsCoordinatesModeEnum GpsCoordinatesMode { get; set; }

    public ImpinjEnableGpsCoordinatesParameter() { }

    public ImpinjEnableGpsCoordinatesParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // The bit width read is chosen by ToObject for this enum type and has to match what
        // AppendObject writes for it.
        GpsCoordinatesMode = parameterValue.ToObject<Enums.Custom.Impinj.ImpinjGpsCoordinatesModeEnum>(ref Cursor);
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        parameterValueList.AppendObject(GpsCoordinatesMode);
        parameterValueList.AppendObject(ImpinjCustomParameterList);
        return parameterValueList;
    }
}
