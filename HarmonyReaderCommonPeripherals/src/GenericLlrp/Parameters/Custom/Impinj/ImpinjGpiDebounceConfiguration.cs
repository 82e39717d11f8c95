using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjGpiDebounceConfiguration.
    /// </summary>
    public class ImpinjGpiDebounceConfiguration : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjGpiDebounceConfiguration" /> class.
        /// </summary>
        public ImpinjGpiDebounceConfiguration()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjGpiDebounceConfiguration" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjGpiDebounceConfiguration(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The port number is read before the timer, matching the order in which they are
            // written back out, so swapping these two reads would misalign every later field.
            GpiPortNum = parameterValue.ToObject<ushort>(ref Cursor);
            // The timer is stored as a signed int even though it holds a duration in milliseconds,
            // so a negative wire value is kept as it is.
            GpiDebounceTimerMSec = parameterValue.ToObject<int>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.GpiDebounceConfiguration;

        /// <summary>
        ///     Gets or sets the GPI port number.
        /// </summary>
        public ushort GpiPortNum { get; set; }

        /// <summary>
        ///     Gets or sets the GPI debounce timer mSec.
        /// </summary>
        public int GpiDebounceTimerMSec { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            // The base parameter value is copied in first so the header bits come before this
            // parameter's own fields.
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            parameterValue.AppendObject(GpiPortNum);
            parameterValue.AppendObject(GpiDebounceTimerMSec);
            // Any nested custom parameters are appended after the fixed fields; the parsing
            // constructor does not read them back, so a round trip through this class drops them.
            parameterValue.AppendObject(ImpinjCustomParameterList);

            return parameterValue;
        }

        #endregion
    }
}
