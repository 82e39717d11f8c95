#region using directives

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

#endregion

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjRequestedDataParameter.
    /// </summary>
    public class ImpinjRequestedDataParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjRequestedDataParameter" /> class.
        /// </summary>
        public ImpinjRequestedDataParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjRequestedDataParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjRequestedDataParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The requested-data enum is the only field, and it sits immediately after the base
            // header.
            RequestedData = parameterValue.ToObject<ImpinjRequestedDataEnum>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.RequestedData;

        /// <summary>
        ///     Gets or sets the requested data.
        /// </summary>
        public ImpinjRequestedDataEnum RequestedData { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            // The encoded form holds just the header and this one enum, mirroring the parser.
            parameterValue.AppendObject(RequestedData);

            return parameterValue;
        }

        #endregion
    }
}
