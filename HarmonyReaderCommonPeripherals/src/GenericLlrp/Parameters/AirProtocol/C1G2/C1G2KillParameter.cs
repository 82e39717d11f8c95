using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

/// <summary>
/// The Impinj C1G2 Kill parameter
/// </summary>
public class C1G2KillParameter : C1G2OpSpecParameter
{
    /// <inheritdoc/>
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2Kill;

    /// <summary>
    /// Operation specification ID
    /// </summary>
    public ushort OpSpecId { get; set; }

    /// <summary>
    /// Kill password to use on tags that require one to kill
    /// </summary>
    public uint KillPassword { get; set; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public C1G2KillParameter()
    {
    }

    /// <summary>
    /// Deserializing constructor
    /// </summary>
    /// <param name="parameterValue"></param>
    public C1G2KillParameter(LlrpListBool parameterValue)
    {
        // Read in the same order GetParameterValue writes them, OpSpecId then KillPassword;
        // changing either side alone breaks the round trip.
        OpSpecId = parameterValue.ToObject<ushort>(ref Cursor);
        KillPassword = parameterValue.ToObject<uint>(ref Cursor);
    }

    /// <inheritdoc/>
    internal override LlrpListBool GetParameterValue()
    {
        var parameterBool = new LlrpListBool();

        // Order must match the deserializing constructor.
        parameterBool.AppendObject(OpSpecId);
        parameterBool.AppendObject(KillPassword);

        return parameterBool;
    }
}
