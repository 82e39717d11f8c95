/*
 * Decodes a frequency-capabilities custom parameter from an LLRP bit list. The base constructor
 * sets Cursor, then this constructor reads a ushort count followed by that many int frequencies,
 * each read advancing the shared Cursor.
 */
#region using directives

using System.Collections.Generic;

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

#endregion

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjFrequencyCapabilitiesParameter.
    /// </summary>
    public class ImpinjFrequencyCapabilitiesParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjFrequencyCapabilitiesParameter" /> class.
        /// </summary>
        public ImpinjFrequencyCapabilitiesParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The count must be read first, because each ToObject call moves Cursor past the bits
            // it consumed, so reads have to follow wire order.
            var numberOfFrequencies = parameterValue.ToObject<ushort>(ref Cursor);

            // A count of zero leaves this an empty list rather than null.
            FrequencyList = new List<int>();
            for (var i = 0; i < numberOfFrequencies; i++)
            {
                // With a count of 3, three consecutive ints are appended in received order.
                FrequencyList.Add(parameterValue.ToObject<int>(ref Cursor));
            }
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.FrequencyCapabilities;

        /// <summary>
        ///     Gets or sets the frequency list.
        /// </summary>
        public List<int> FrequencyList { get; set; }

        #endregion
    }
}
