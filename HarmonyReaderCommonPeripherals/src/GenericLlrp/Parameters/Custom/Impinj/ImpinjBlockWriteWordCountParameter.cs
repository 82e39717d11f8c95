using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
// ReSharper disable All

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Block-write word count reported by the reader. This type is decode-only.
/// </summary>
public class ImpinjBlockWriteWordCountParameter: ImpinjCustomParameter
{
    /// <inheritdoc/>
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.BlockWriteWordCount;

    /// <summary>
    /// Gets or sets the block write word count
    /// </summary>
    public ushort WordCount { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjBlockWriteWordCountParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    public ImpinjBlockWriteWordCountParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        // This is the only field after the subtype header.
        WordCount = parameterValue.ToObject<ushort>(ref Cursor);
    }
}
