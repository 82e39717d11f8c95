#region using directives

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

#endregion

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjLowDutyCycleParameter.
    /// </summary>
    public class ImpinjLowDutyCycleParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjLowDutyCycleParameter" /> class.
        /// </summary>
        public ImpinjLowDutyCycleParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjLowDutyCycleParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjLowDutyCycleParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The mode comes first, followed by the two 16-bit timing fields; the encoder writes
            // them in this same order.
            LowDutyCycleMode = parameterValue.ToObject<ImpinjLowDutyCycleModeEnum>(ref Cursor);
            EmptyFieldTimeout = parameterValue.ToObject<ushort>(ref Cursor);
            // The ping interval is read last, and any nested custom parameters after it are left
            // unread.
            FieldPingInterval = parameterValue.ToObject<ushort>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.LowDutyCycle;

        /// <summary>
        ///     Gets or sets the low duty cycle mode.
        /// </summary>
        public ImpinjLowDutyCycleModeEnum LowDutyCycleMode { get; set; }

        /// <summary>
        ///     Gets or sets the empty field timeout.
        /// </summary>
        public ushort EmptyFieldTimeout { get; set; }

        /// <summary>
        ///     Gets or sets the field ping interval.
        /// </summary>
        public ushort FieldPingInterval { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            parameterValue.AppendObject(LowDutyCycleMode);
            parameterValue.AppendObject(EmptyFieldTimeout);
            parameterValue.AppendObject(FieldPingInterval);
            // Nested custom parameters are appended after the three fixed fields, although the
            // parser does not read them back.
            parameterValue.AppendObject(ImpinjCustomParameterList);

            return parameterValue;
        }

        #endregion
    }
}
