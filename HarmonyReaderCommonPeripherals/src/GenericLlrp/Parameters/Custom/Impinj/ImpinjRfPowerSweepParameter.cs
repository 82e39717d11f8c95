#region using directives

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

#endregion

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjRfPowerSweepParameter.
    /// </summary>
    public class ImpinjRfPowerSweepParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjRfPowerSweepParameter" /> class.
        /// </summary>
        public ImpinjRfPowerSweepParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjRfPowerSweepParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjRfPowerSweepParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The enable flag is one bit, followed by seven reserved bits that pad it out to a
            // full byte.
            EnableRfPowerSweep = parameterValue.ToObject<bool>(ref Cursor);
            // Skipping the reserved bits byte-aligns the cursor before the two 16-bit power fields
            // are read.
            Cursor += 7;

            MinimumPowerLevel = parameterValue.ToObject<ushort>(ref Cursor);
            // The step size is read after the minimum level, in the same order the encoder writes
            // them.
            PowerLevelStepSize = parameterValue.ToObject<ushort>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.RfPowerSweep;

        /// <summary>
        ///     Gets or sets a value indicating whether to enable RF power sweep.
        /// </summary>
        public bool EnableRfPowerSweep { get; set; }

        /// <summary>
        ///     Gets or sets the minimum power level.
        /// </summary>
        public ushort MinimumPowerLevel { get; set; }

        /// <summary>
        ///     Gets or sets the power level step size.
        /// </summary>
        public ushort PowerLevelStepSize { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            parameterValue.AppendObject(EnableRfPowerSweep);
            // These seven reserved bits must match the seven-bit skip in the parser, or the two
            // power fields would shift out of alignment.
            parameterValue.AppendReservedBits(7);
            parameterValue.AppendObject(MinimumPowerLevel);
            parameterValue.AppendObject(PowerLevelStepSize);

            return parameterValue;
        }
        #endregion
    }
}
