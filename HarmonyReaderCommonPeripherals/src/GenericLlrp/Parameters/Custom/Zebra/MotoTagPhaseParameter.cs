/*
 * Decodes a Zebra tag phase reading as a signed 16-bit value and exposes it as an angle in
 * radians.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

public class MotoTagPhaseParameter : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoTagPhase;
    }
    
    /// <summary>
    /// Converted to radians as Phase / 32768 × π + π: −32768 gives 0, 0 gives π, and 32767 gives
    /// just under 2π, so the angle lies in [0, 2π).
    /// </summary>
    public short Phase { get; set; }
    
    /// In radians
    public double PhaseAngleInRadians { get => ( Phase / 32768.0) * Math.PI + Math.PI; }
    
    /// <summary>
    /// Assumes that the Parameter subtype has already ben read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoTagPhaseParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        // Read with ToShort so that the sign is kept, which the radians mapping relies on.
        Phase = parameterValue.ToShort(ref Cursor);
    }
}
