using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjSelectTransmitPowerParameter.
    /// </summary>
    public class ImpinjSelectTransmitPowerParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjSelectTransmitPowerParameter" /> class.
        /// </summary>
        public ImpinjSelectTransmitPowerParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjSelectTransmitPowerParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjSelectTransmitPowerParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The transmit power is an unsigned 16-bit value and the only field after the header.
            TransmitPower = parameterValue.ToObject<ushort>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.ImpinjSelectTransmitPower;

        /// <summary>
        ///     Gets or sets the transmit power.
        /// </summary>
        public ushort TransmitPower { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            // The encoded form is the header followed by the transmit power, mirroring the single
            // read in the parser.
            parameterValue.AppendObject(TransmitPower);

            return parameterValue;
        }

        #endregion
    }
}
