/*
 * Holds a peak RSSI mode enum as a custom LLRP parameter. The constructor decodes the mode after
 * the base fields, and GetParameterValue encodes base fields, mode and trailing custom list in
 * that order.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjEnablePeakRssiParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.EnablePeakRssi;

    public Enums.Custom.Impinj.ImpinjPeakRssiModeEnum PeakRssiMode { get; set; }

    public ImpinjEnablePeakRssiParameter() { }

    public ImpinjEnablePeakRssiParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        PeakRssiMode = parameterValue.ToObject<Enums.Custom.Impinj.ImpinjPeakRssiModeEnum>(ref Cursor);
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        // The mode must sit between the base fields and the trailing list to line up with the
        // constructor's read.
        parameterValueList.AppendObject(PeakRssiMode);
        parameterValueList.AppendObject(ImpinjCustomParameterList);
        return parameterValueList;
    }
}
