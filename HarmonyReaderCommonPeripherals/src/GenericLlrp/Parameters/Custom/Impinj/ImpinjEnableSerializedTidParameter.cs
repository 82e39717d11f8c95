/*
 * Converts a serialized TID mode enum to and from a custom LLRP parameter. The constructor reads
 * the mode following the base fields, and GetParameterValue writes base fields, mode and the
 * base's trailing custom list in that order.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjEnableSerializedTidParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.EnableSerializedTid;

    public Enums.Custom.Impinj.ImpinjSerializedTidModeEnum SerializedTidMode { get; set; }

    public ImpinjEnableSerializedTidParameter() { }
    
    public ImpinjEnableSerializedTidParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        SerializedTidMode = parameterValue.ToObject<Enums.Custom.Impinj.ImpinjSerializedTidModeEnum>(ref Cursor);
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        // Appending the mode before the trailing list keeps the layout the constructor expects.
        parameterValueList.AppendObject(SerializedTidMode);
        parameterValueList.AppendObject(ImpinjCustomParameterList);
        return parameterValueList;
    }
}
