using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjIntelligentAntennaManagementParameter.
    /// </summary>
    public class ImpinjIntelligentAntennaManagementParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjIntelligentAntennaManagementParameter" /> class.
        /// </summary>
        public ImpinjIntelligentAntennaManagementParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjIntelligentAntennaManagementParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjIntelligentAntennaManagementParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The flag takes a single bit, and the seven reserved bits after it pad the field out
            // to a full byte.
            ManagementEnabled = parameterValue.ToObject<bool>(ref Cursor);
            // Skipping the seven reserved bits keeps the cursor byte-aligned, which matters for
            // anything the base class or a caller reads next.
            Cursor += 7;
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.IntelligentAntennaManagement;

        /// <summary>
        ///     Gets or sets whether antenna management is enabled.
        /// </summary>
        public bool ManagementEnabled { get; set; }        

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            parameterValue.AppendObject(ManagementEnabled);
            // These seven reserved bits mirror the skip in the parsing constructor; without them
            // the encoded length would be one bit instead of one byte.
            parameterValue.AppendReservedBits(7);

            return parameterValue;
        }

        #endregion
    }
}
