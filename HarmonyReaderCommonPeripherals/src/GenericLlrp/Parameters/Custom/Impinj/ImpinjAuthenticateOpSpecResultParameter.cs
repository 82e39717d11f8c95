using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
// ReSharper disable All

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Decoded result of an Authenticate OpSpec. The base constructor reads the subtype first, so the
/// fields below start at the current Cursor position.
/// </summary>
public class ImpinjAuthenticateOpSpecResultParameter: ImpinjCustomParameter
{
    /// <inheritdoc/>
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.AuthenticateOpSpecResult;
    
    /// <summary>
    /// Gets or sets the result of the Authenticate OpSpec execution
    /// </summary>
    public ImpinjAuthenticateResultTypeEnum Result { get; set; }
    
    /// <summary>
    /// Gets or sets the ID of the Authenticate OpSpec that was executed
    /// </summary>
    public ushort OpSpecId { get; set; }
    
    /// <summary>
    /// Gets or sets the authentication response from the tag
    /// </summary>
    public List<ushort>? Response { get; set; }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjAuthenticateOpSpecResultParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    /// <exception cref="InvalidOperationException">Unable to decode Impinj Authenticate OpSpec Result parameter.</exception>
    public ImpinjAuthenticateOpSpecResultParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        // Field order is fixed by the wire layout: result, then OpSpec ID, then the
        // bit-length-prefixed response words.
        Result = parameterValue.ToObject<ImpinjAuthenticateResultTypeEnum>(ref Cursor);
        OpSpecId = parameterValue.ToObject<ushort>(ref Cursor);

        // The length field counts bits, not words, so it is divided by 16. For example, a length
        // of 64 yields 4 response words.
        int responseLength = parameterValue.ToObject<ushort>(ref Cursor) / 16;
        for (int i = 0; i < responseLength; i++)
        {
            // Response stays null when the length is zero. It is created only once the first word
            // is read, so callers must handle null as well as a filled list.
            Response ??= [];
            Response.Add(parameterValue.ToObject<ushort>(ref Cursor));
        }
    }
}
