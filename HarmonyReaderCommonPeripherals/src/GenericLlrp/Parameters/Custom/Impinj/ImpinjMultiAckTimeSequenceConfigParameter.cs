#region using directives

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

#endregion

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjMultiAckTimeSequenceConfigParameter.
    /// </summary>
    public class ImpinjMultiAckTimeSequenceConfigParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjMultiAckTimeSequenceConfigParameter" /> class.
        /// </summary>
        public ImpinjMultiAckTimeSequenceConfigParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjMultiAckTimeSequenceConfigParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjMultiAckTimeSequenceConfigParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The mode is read before the ack count, matching the write order.
            MultiAckTimeSequenceMode = parameterValue.ToObject<ImpinjMultiAckTimeSequenceModeEnum>(ref Cursor);
            // The count of additional acks per sequence is one byte, so it ranges from 0 to 255.
            AdditionalAcksPerSequence = parameterValue.ToObject<byte>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.MultiAckTimeSequenceConfig;

        /// <summary>
        ///     Gets or sets the multi ack time sequence mode.
        /// </summary>
        public ImpinjMultiAckTimeSequenceModeEnum MultiAckTimeSequenceMode { get; set; }

        /// <summary>
        ///     Gets or sets the additional acks per sequence.
        /// </summary>
        public byte AdditionalAcksPerSequence { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            parameterValue.AppendObject(MultiAckTimeSequenceMode);
            parameterValue.AppendObject(AdditionalAcksPerSequence);
            // Nested custom parameters are appended last, and the parser does not read them back.
            parameterValue.AppendObject(ImpinjCustomParameterList);

            return parameterValue;
        }

        #endregion
    }
}
