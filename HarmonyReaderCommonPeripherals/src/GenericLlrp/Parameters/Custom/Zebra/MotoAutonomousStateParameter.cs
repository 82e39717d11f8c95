/*
 * Reports or sets whether a Zebra reader is in autonomous mode, as a single flag followed by
 * padding.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

public class MotoAutonomousStateParameter : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoAutonomousState;
    }
    
    public bool AutonomousModeState { get; set; }

    public MotoAutonomousStateParameter()
    {
    }

    /// <summary>
    /// Assumes that the Parameter subtype has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoAutonomousStateParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        AutonomousModeState = parameterValue.ToObject<bool>(ref Cursor);
        
        // Skips 7 reserved entries so that one flag plus padding spans 8; the writer appends the
        // same 7 reserved bits, which keeps parsing and encoding symmetric.
        Cursor += 7;
    }

    /// <summary>
    /// Writes the base header, then the flag, then 7 reserved bits, mirroring the constructor.
    /// </summary>
    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AddRange(base.GetParameterValue());

        parameterValue.AppendObject(AutonomousModeState);
        parameterValue.AppendReservedBits(7);

        return parameterValue;
    }
}
