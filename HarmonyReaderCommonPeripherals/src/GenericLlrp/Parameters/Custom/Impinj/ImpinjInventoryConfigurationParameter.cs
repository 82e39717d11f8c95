using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjInventoryConfigurationParameter.
    /// </summary>
    public class ImpinjInventoryConfigurationParameter : ImpinjCustomParameter
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjInventoryConfigurationParameter" /> class.
        /// </summary>
        public ImpinjInventoryConfigurationParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjInventoryConfigurationParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjInventoryConfigurationParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The two flags are single bits read in wire order: dwell time limit first, then
            // select gap close.
            EnableAntennaDwellTimeLimit = parameterValue.ToObject<bool>(ref Cursor);
            EnableSelectGapClose = parameterValue.ToObject<bool>(ref Cursor);
            // The six reserved bits after the two flags complete one byte, so the cursor stays
            // byte-aligned after parsing.
            Cursor += 6;
        }

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.InventoryConfiguration;

        /// <summary>
        ///     Gets or sets whether to enable antenna dwell time limit.
        /// </summary>
        public bool EnableAntennaDwellTimeLimit { get; set; }

        /// <summary>
        ///     Gets or sets whether to enable select gap close.
        /// </summary>
        public bool EnableSelectGapClose { get; set; }        

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            // The flags must be written in the same order they are parsed, or the reader would see
            // them swapped.
            parameterValue.AppendObject(EnableAntennaDwellTimeLimit);
            parameterValue.AppendObject(EnableSelectGapClose);
            // Six reserved bits are appended so that the two flags plus padding fill exactly one
            // byte, matching the six-bit skip when parsing.
            parameterValue.AppendReservedBits(6);

            return parameterValue;
        }

        #endregion
    }
}
