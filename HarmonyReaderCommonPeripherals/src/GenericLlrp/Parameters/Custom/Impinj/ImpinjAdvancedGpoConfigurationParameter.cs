/*
 * Holds an Impinj advanced GPO setting (a port number, a mode and a pulse duration in
 * milliseconds) and converts it to and from an LLRP bit list. The constructor reads the three
 * fields in sequence from the shared Cursor, after the base constructor has consumed the vendor
 * header. GetParameterValue writes them back in the same order and then appends the inherited
 * custom parameter list.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjAdvancedGpoConfigurationParameter : ImpinjCustomParameter
{
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ImpinjCustomParameterSubtypeEnum.AdvancedGpoConfiguration;
    }
    
    public ushort GpoPortNum { get; set; }
    
    public ImpinjGpoModeEnum GpoMode { get; set; }
    
    public uint GpoPulseDurationMSec { get; set; }

    public ImpinjAdvancedGpoConfigurationParameter() 
    {
    }

    /// <summary>
    /// Assumes that the Parameter has already been read and the VendorId identified
    /// that this is an Impinj parameter.
    /// </summary>
    /// <param name="parameterValue"></param>
    public ImpinjAdvancedGpoConfigurationParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        GpoPortNum = parameterValue.ToObject<ushort>(ref Cursor);
        // The mode is read as a ushort and cast without validation, so an unknown number gives an
        // undefined enum value rather than an error.
        GpoMode = (ImpinjGpoModeEnum)parameterValue.ToObject<ushort>(ref Cursor);
        GpoPulseDurationMSec = parameterValue.ToObject<uint>(ref Cursor);
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AddRange(base.GetParameterValue());
        
        parameterValue.AppendObject(GpoPortNum);
        parameterValue.AppendObject(GpoMode);
        parameterValue.AppendObject(GpoPulseDurationMSec);
        parameterValue.AppendObject(ImpinjCustomParameterList);

        return parameterValue;
    }
}
