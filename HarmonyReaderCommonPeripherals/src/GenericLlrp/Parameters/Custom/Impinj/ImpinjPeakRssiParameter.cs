using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjPeakRssiParameter.
    /// </summary>
    public class ImpinjPeakRssiParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjPeakRssiParameter" /> class.
        /// </summary>
        public ImpinjPeakRssiParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The wire value is in hundredths of a dBm; see PeakRssiInDbm for the conversion.
            PeakRssi = parameterValue.ToObject<short>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.PeakRssi;

        /// <summary>
        ///     Gets or sets the peak RSSI.
        /// </summary>
        public short PeakRssi { get; set; }

        /// <summary>
        ///     Gets the peak RSSI in dBm.
        /// </summary>
        public double PeakRssiInDbm => PeakRssi / 100.0;

        #endregion
    }
}
