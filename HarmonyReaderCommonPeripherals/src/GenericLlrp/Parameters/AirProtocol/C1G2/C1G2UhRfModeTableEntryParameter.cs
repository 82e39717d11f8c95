/*
 * Decodes one read-only entry of the C1G2 UHF RF mode table from an LLRP bit list. Fields are read
 * strictly in wire order, which differs from the property declaration order, and there is no
 * serializer, so values can only be set by parsing.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2
{
    public class C1G2UhRfModeTableEntryParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2UhfrfModeTableEntry;
        public uint ModeIdentifier { get; private set; }
        public bool DrValue { get; private set; }
        public uint BdrValue { get; private set; }
        public byte MValue { get; private set; }
        public byte ForwardLinkModulation { get; private set; }
        public SpectralMaskIndicatorEnum SpectralMaskIndicator { get; private set; }
        public uint PieValue { get; private set; }
        public uint MinTariValue { get; private set; }
        public uint MaxTariValue { get; private set; }
        public uint StepTariValue { get; private set; }
        public bool EpcHagTAndCConformance { get; private set; }

        public C1G2UhRfModeTableEntryParameter(LlrpListBool parameterValue)

        {
            ModeIdentifier = parameterValue.ToObject<uint>(ref Cursor, null);
            DrValue = parameterValue.ToObject<bool>(ref Cursor, null);
            // The two flags sit together before the reserved bits, so EpcHagTAndCConformance is
            // read here ahead of MValue even though it is declared last.
            EpcHagTAndCConformance = parameterValue.ToObject<bool>(ref Cursor, null);
            // Skips 6 reserved bits so that MValue is read from the next field.
            Cursor += 6;
            MValue = parameterValue.ToObject<byte>(ref Cursor, null);
            ForwardLinkModulation = parameterValue.ToObject<byte>(ref Cursor, null);
            SpectralMaskIndicator = parameterValue.ToObject<SpectralMaskIndicatorEnum>(ref Cursor, null);
            // The remaining five 32-bit values follow the spectral mask indicator in this fixed
            // order: BDR, PIE, then minimum, maximum and step Tari.
            BdrValue = parameterValue.ToObject<uint>(ref Cursor, null);
            PieValue = parameterValue.ToObject<uint>(ref Cursor, null);
            MinTariValue = parameterValue.ToObject<uint>(ref Cursor, null);
            MaxTariValue = parameterValue.ToObject<uint>(ref Cursor, null);
            StepTariValue = parameterValue.ToObject<uint>(ref Cursor, null);
        }
    }
}
