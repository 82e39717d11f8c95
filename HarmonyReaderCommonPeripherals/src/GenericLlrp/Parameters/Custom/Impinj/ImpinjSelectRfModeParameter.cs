using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjSelectRfModeParameter.
    /// </summary>
    public class ImpinjSelectRfModeParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjSelectRfModeParameter" /> class.
        /// </summary>
        public ImpinjSelectRfModeParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjSelectRfModeParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjSelectRfModeParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The mode index is the only field, an unsigned 16-bit value.
            ModeIndex = parameterValue.ToObject<ushort>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.ImpinjSelectRfMode;

        /// <summary>
        ///     Gets or sets the mode index.
        /// </summary>
        public ushort ModeIndex { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            // The encoded form is the header followed by the mode index.
            parameterValue.AppendObject(ModeIndex);

            return parameterValue;
        }

        #endregion
    }
}
