using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjReportBufferConfigurationParameter.
    /// </summary>
    public class ImpinjReportBufferConfigurationParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjReportBufferConfigurationParameter" /> class.
        /// </summary>
        public ImpinjReportBufferConfigurationParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjReportBufferConfigurationParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjReportBufferConfigurationParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The mode is the only field this parameter carries, so it follows straight after the
            // base header.
            ReportBufferMode = parameterValue.ToObject<ImpinjReportBufferModeEnum>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.ReportBufferConfiguration;

        /// <summary>
        ///     Gets or sets the report buffer mode.
        /// </summary>
        public ImpinjReportBufferModeEnum ReportBufferMode { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            // A single enum is written after the header, matching the one read done when parsing.
            parameterValue.AppendObject(ReportBufferMode);

            return parameterValue;
        }

        #endregion
    }
}
