/*
 * Sends two bytes: the session, checked to be at most 3, followed by a target selector byte.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandResetToTarget : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdExtendedInventory;

    /// <summary>
    /// Stored as uint but narrowed to one byte after the range check.
    /// </summary>
    public uint Session { get; set; }

    public TargetEnum Target { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte>();

            if (this.Session > 3)
            {
                throw new SoltaLinException("Session should be between 0..3");
            }

            parameters.Add((byte)this.Session);

            // Target B maps to 0 and every other target to 1, so session 2 with target B gives 02
            // 00.
            if (this.Target == TargetEnum.B)
            {
                parameters.Add(0);
            }
            else
            {
                parameters.Add(1);
            }

            return parameters;
        }
    }
}
