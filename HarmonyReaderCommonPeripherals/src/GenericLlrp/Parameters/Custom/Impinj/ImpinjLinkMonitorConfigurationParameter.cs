#region using directives

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

#endregion

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjLinkMonitorConfigurationParameter.
    /// </summary>
    public class ImpinjLinkMonitorConfigurationParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjLinkMonitorConfigurationParameter" /> class.
        /// </summary>
        public ImpinjLinkMonitorConfigurationParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjLinkMonitorConfigurationParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjLinkMonitorConfigurationParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The mode is read before the threshold, matching the write order in the encoder.
            LinkMonitorMode = parameterValue.ToObject<ImpinjLinkMonitorModeEnum>(ref Cursor);
            // The threshold is an unsigned 16-bit value, so it ranges from 0 to 65535.
            LinkDownThreshold = parameterValue.ToObject<ushort>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.LinkMonitorConfiguration;

        /// <summary>
        ///     Gets or sets the link monitor mode.
        /// </summary>
        public ImpinjLinkMonitorModeEnum LinkMonitorMode { get; set; }

        /// <summary>
        ///     Gets or sets the link down threshold.
        /// </summary>
        public ushort LinkDownThreshold { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            parameterValue.AppendObject(LinkMonitorMode);
            // Mode and threshold are written in the same order they are parsed, so the encoder and
            // decoder agree on the field layout.
            parameterValue.AppendObject(LinkDownThreshold);

            return parameterValue;
        }

        #endregion
    }
}
