#region using directives

using System.Linq;

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

#endregion

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjInventorySearchModeParameter.
    /// </summary>
    public class ImpinjInventorySearchModeParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjInventorySearchModeParameter" /> class.
        /// </summary>
        public ImpinjInventorySearchModeParameter()
            : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjInventorySearchModeParameter" /> class.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        public ImpinjInventorySearchModeParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The search mode enum is read first because the nested parameters that follow start
            // right after it.
            InventorySearchMode = parameterValue.ToObject<ImpinjInventorySearchModeEnum>(ref Cursor);

            // Every remaining sub-parameter is parsed and cast to the custom base type, so a
            // sub-parameter of any other type would make the cast fail.
            var llrpParameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor).Cast<ImpinjCustomParameter>().ToList();

            // Only the first search-mode config sub-parameter is kept, and any others are ignored;
            // if none is present the property stays null.
            ImpinjCustomSearchModeConfigParameter = llrpParameters.FirstOrDefault(p => p?.ParameterSubtype == ImpinjCustomParameterSubtypeEnum.ImpinjCustomSearchModeConfig) as ImpinjCustomSearchModeConfigParameter;
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.InventorySearchMode;

        /// <summary>
        ///     Gets or sets the inventory search mode.
        /// </summary>
        public ImpinjInventorySearchModeEnum InventorySearchMode { get; set; }
        
        /// <summary>
        ///     Gets or sets the impinj custom search mode configuration parameter.
        /// </summary>
        public ImpinjCustomSearchModeConfigParameter ImpinjCustomSearchModeConfigParameter { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AddRange(base.GetParameterValue());

            parameterValue.AppendObject(InventorySearchMode);
            // The optional config sub-parameter is written right after the mode, in the same
            // position the parser expects to find it.
            parameterValue.AppendObject(ImpinjCustomSearchModeConfigParameter);

            return parameterValue;
        }

        #endregion
    }
}
