using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjReaderTemperatureParameter.
    /// </summary>
    public class ImpinjReaderTemperatureParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjReaderTemperatureParameter" /> class.
        /// </summary>
        public ImpinjReaderTemperatureParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // Read as unsigned 16-bit, so a raw value that would mean a temperature below zero
            // appears as a large positive number.
            TemperatureInDegreesCelsius = parameterValue.ToObject<ushort>(ref Cursor);
        }

        #endregion
        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.ReaderTemperature;

        /// <summary>
        ///     Gets or sets the temperature in degrees celsius.
        /// </summary>
        public ushort TemperatureInDegreesCelsius { get; set; }

        #endregion
    }
}
