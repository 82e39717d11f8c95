/*
 * Decodes a table of fixed frequencies. A 16-bit count is read first, then that many 32-bit values
 * in order, and each read advances the shared Cursor. The type only reads, since it has no
 * GetParameterValue override.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation;
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities
{
    public class FixedFrequencyTableParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.FixedFrequencyTable;

        public List<uint> FrequencyList { get; private set; }

        public FixedFrequencyTableParameter(LlrpListBool parameterValue)
        {
            ushort numFreq = parameterValue.ToObject<ushort>(ref Cursor);

            // With a count of zero, FrequencyList stays null rather than empty, so callers must
            // check for null. A count of 3 reads three uints, one after another.
            if (numFreq > 0)
            {
                FrequencyList = new List<uint>();
                for (int i = 0; i < numFreq; ++i)
                {
                    uint frequency = parameterValue.ToObject<uint>(ref Cursor);
                    FrequencyList.Add(frequency);
                }
            }
        }
    }
}
