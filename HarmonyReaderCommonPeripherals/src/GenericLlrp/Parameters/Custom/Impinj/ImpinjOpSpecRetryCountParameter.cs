using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjOpSpecRetryCountParameter.
    /// </summary>
    public class ImpinjOpSpecRetryCountParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjOpSpecRetryCountParameter" /> class.
        /// </summary>
        public ImpinjOpSpecRetryCountParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The retry count is an unsigned 16-bit value, and this class is only parsed, never
            // encoded.
            RetryCount = parameterValue.ToObject<ushort>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.OpSpecRetryCount;

        /// <summary>
        ///     Gets or sets the retry count.
        /// </summary>
        public ushort RetryCount { get; set; }

        #endregion
    }
}
