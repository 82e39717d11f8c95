using System;
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
// ReSharper disable All

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Authenticate OpSpec request. It is only ever encoded; the decoding constructor reads nothing
/// past the subtype.
/// </summary>
public class ImpinjAuthenticateParameter: ImpinjCustomParameter
{
    /// <inheritdoc/>
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.Authenticate;

    /// <summary>
    /// Gets or sets the ID of the Authenticate OpSpec
    /// </summary>
    public ushort OpSpecId { get; set; }

    /// <summary>
    /// Gets or sets the access password
    /// </summary>
    public uint AccessPassword { get; set; }
    
    /// <summary>
    /// Gets or sets if the tag is to send a `Response`
    /// </summary>
    public bool SendRep { get; set; }
    
    /// <summary>
    /// Gets or sets whether to include the OPTIONAL Length field for the response value
    /// </summary>
    public bool IncRepLen { get; set; }

    /// <summary>
    /// Gets or sets the Crypto Suite Identifier
    /// </summary>
    public byte Csi { get; set; }
    
    /// <summary>
    /// Gets or sets the tag command message
    /// </summary>
    public List<ushort> Message { get; set; }
    
    /// <inheritdoc/>
    public ImpinjAuthenticateParameter()
    {
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjAuthenticateParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    /// <exception cref="InvalidOperationException">Unable to decode Impinj Authenticate parameter.</exception>
    public ImpinjAuthenticateParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
    }
    
    /// <inheritdoc/>
    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool rslt = new LlrpListBool();
        
        // The base header must come first, since it carries the vendor identifier and subtype that
        // precede every field.
        rslt.AddRange(base.GetParameterValue());
        rslt.AppendObject(OpSpecId);
        rslt.AppendObject(AccessPassword);
        // The two flags are single bits. Together with the 6 reserved bits they fill one byte,
        // keeping Csi byte-aligned.
        rslt.AppendObject(SendRep);
        rslt.AppendObject(IncRepLen);
        rslt.AppendReservedBits(6);
        rslt.AppendObject(Csi);
        // The length is written in bits. For example, 3 message words give 48. Message must not be
        // null here.
        ushort messageLength = (ushort)(Message.Count * 16);
        rslt.AppendObject(messageLength);
        rslt.AppendObject(Message);
        
        return rslt;
    }
}
