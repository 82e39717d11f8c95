using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.1.2.1 Frequency Hop Table
// This parameter returns the contents of a frequency-hop table. This parameter has the following format:
// Parameter Type; Length; HopTableId; Number of Entries; {FrequencyHop 1; FrequencyHop 2; …; FrequencyHop N}.
public class FrequencyHopTableParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.FrequencyHopTable;
    
    public byte HopTableId { get; private set; }
    
    public List<uint> FrequencyHopList { get; private set; }

    /// <summary>
    /// The cursor is a bit offset into the parameter value, not a byte offset, so every field is
    /// read in wire order and each read advances it by that field's width.
    /// </summary>
    public FrequencyHopTableParameter(LlrpListBool parameterValue)
    {
        HopTableId = parameterValue.ToObject<byte>(ref Cursor);
        // Skips the 8 reserved bits that follow the one-byte HopTableId, so the entry count is
        // read from the right offset.
        Cursor += 8; // byte cursor reserved
        var lengthOfFrequencyHopList = parameterValue.ToObject<ushort>(ref Cursor);

        // A count of zero leaves FrequencyHopList null, not empty, so callers must check for null.
        if (lengthOfFrequencyHopList > 0)
        {
            FrequencyHopList = new List<uint>();
            // Each hop frequency is a 32-bit value, so the list takes 32 × count bits after the
            // count field.
            for (var hopCount = 0; hopCount < lengthOfFrequencyHopList; hopCount++)
            {
                var frequencyHop = parameterValue.ToObject<uint>(ref Cursor);
                FrequencyHopList.Add(frequencyHop);
            }
        }
    }
}
