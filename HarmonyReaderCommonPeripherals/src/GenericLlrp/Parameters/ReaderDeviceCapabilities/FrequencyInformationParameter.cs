using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.1.2 Frequency Information
// This parameter returns frequency information for a regulatory region. It is used when Hopping = 1 (TRUE)
// and the frequency information is implicitly defined by TIA-29121 document. This parameter has the
// following format: Parameter Type; Length; Hopping; {FrequencyHopTable} | {FixedFrequencyTable}.
public class FrequencyInformationParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.FrequencyInformation;
    
    public bool Hopping { get; private set; }
    
    public List<FrequencyHopTableParameter> FreqHopInfo { get; private set; }
    
    public FixedFrequencyTableParameter FixedFreqInfo { get; private set; }

    /// <summary>
    /// The value is one Hopping bit and 7 reserved bits, then nested sub-parameters of either table
    /// type.
    /// </summary>
    public FrequencyInformationParameter(LlrpListBool parameterValue)
    {
        Hopping = parameterValue.ToObject<bool>(ref Cursor);
        // 1 Hopping bit plus these 7 reserved bits fill one byte, so the sub-parameters begin on a
        // byte boundary.
        Cursor += 7; // 16.2.1.7 Reserved Fields
        var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
        // Because of the null-conditional operator, both tables come out null if parsing yields no
        // parameter list; otherwise the hop list may be empty.
        FreqHopInfo = parameters?.Where(p => p is FrequencyHopTableParameter).Cast<FrequencyHopTableParameter>().ToList();
        FixedFreqInfo = (FixedFrequencyTableParameter)parameters?.FirstOrDefault(p => p is FixedFrequencyTableParameter);
    }
}
