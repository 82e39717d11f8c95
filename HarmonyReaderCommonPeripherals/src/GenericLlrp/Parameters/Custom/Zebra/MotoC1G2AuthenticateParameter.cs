/*
 * Builds a Zebra C1G2 authenticate request for sending. After the Zebra header, GetParameterValue
 * lays out the op-spec id, the access password, two flags, 6 reserved bits, the CSI byte, a length
 * field and the message words.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

public class MotoC1G2AuthenticateParameter : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoC1G2Authenticate;
    }
    
    public ushort OpSpecId { get; set; }
    public uint AccessPassword { get; set; }
    public bool SendRep { get; set; }
    public bool IncRepLen { get; set; }
    public byte Csi { get; set; }
    public List<ushort> Message { get; set; }
    
    public MotoC1G2AuthenticateParameter() { }

    /// <summary>
    /// Assumes that the Parameter subtype has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoC1G2AuthenticateParameter(LlrpListBool parameterValue)
        : base (parameterValue)
    {
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AddRange(base.GetParameterValue());
        
        parameterValue.AppendObject(OpSpecId);
        parameterValue.AppendObject(AccessPassword);
        parameterValue.AppendObject(SendRep);
        parameterValue.AppendObject(IncRepLen);
        // If each flag is one bit, SendRep, IncRepLen and these 6 bits make one full octet before
        // Csi.
        parameterValue.AppendReservedBits(6);
        parameterValue.AppendObject(Csi);

        // The length is in bits, not words: 3 message words give 3 × 16 = 48. Message must not be
        // null, and from 4096 words upward the ushort cast wraps, so 65536 becomes 0.
        ushort messageLength = (ushort)(Message.Count * 16);
        
        parameterValue.AppendObject(messageLength);
        parameterValue.AppendObject(Message);

        return parameterValue;
    }
}
