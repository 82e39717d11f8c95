/*
 * Reads and writes a TX power reporting mode enum as a custom LLRP parameter. The mode follows the
 * base fields on both paths, and encoding adds the base's trailing custom parameter list after it.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjEnableTxPowerParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.EnableTxPower;

    public Enums.Custom.Impinj.ImpinjTxPowerReportingModeEnum TxPowerReportingMode { get; set; }

    public ImpinjEnableTxPowerParameter() { }

    public ImpinjEnableTxPowerParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // Cursor is passed by reference, so after this read it points just past the mode.
        TxPowerReportingMode = parameterValue.ToObject<Enums.Custom.Impinj.ImpinjTxPowerReportingModeEnum>(ref Cursor);
    }
    
    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        parameterValueList.AppendObject(TxPowerReportingMode);
        parameterValueList.AppendObject(ImpinjCustomParameterList);
        return parameterValueList;
    }
}
