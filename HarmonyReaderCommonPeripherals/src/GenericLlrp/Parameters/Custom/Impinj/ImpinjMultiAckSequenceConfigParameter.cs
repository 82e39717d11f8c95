#region using directives

using System.Linq;

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

#endregion

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjMultiAckSequenceConfigParameter.
    /// </summary>
    public class ImpinjMultiAckSequenceConfigParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjMultiAckSequenceConfigParameter" /> class.
        /// </summary>
        public ImpinjMultiAckSequenceConfigParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjMultiAckSequenceConfigParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjMultiAckSequenceConfigParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // This parameter has no fixed fields, so sub-parameter parsing starts right where the
            // base header ends.
            var llrpParameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor).Cast<ImpinjCustomParameter>().ToList();

            // Only the first time-sequence config sub-parameter is taken, and the property stays
            // null if the reader sent none.
            MultiAckTimeSequenceConfig = llrpParameters.FirstOrDefault(p => p?.ParameterSubtype == ImpinjCustomParameterSubtypeEnum.MultiAckTimeSequenceConfig) as ImpinjMultiAckTimeSequenceConfigParameter;
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.MultiAckSequenceConfig;

        /// <summary>
        ///     Gets or sets the multi ack time sequence configuration parameter.
        /// </summary>
        public ImpinjMultiAckTimeSequenceConfigParameter MultiAckTimeSequenceConfig { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            // The time-sequence config is written ahead of the generic custom list, the same order
            // in which the parser looks for it.
            parameterValue.AppendObject(MultiAckTimeSequenceConfig);
            parameterValue.AppendObject(ImpinjCustomParameterList);

            return parameterValue;
        }

        #endregion
    }
}
