/*
 * Builds extended inventory parameters. When Start is false the block is empty. When Start is
 * true, a continuous flag byte comes first, optionally followed by an eight-byte
 * discretionary-round block written when Q, Session and Rounds are all set. If Q or Session is set
 * without all three, SoltaLinException is thrown.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandExtendedInventory : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdExtendedInventory;

    /// <summary>
    /// When false, every other property is ignored and no parameter bytes are sent.
    /// </summary>
    public bool Start { get; set; }

    public bool Continuous { get; set; }
    //Discretionary Round Inventory (When all three parameters below are omitted, Q is set to 4, target A, session S1, toggle A/B automatically)

    /// <summary>
    /// Q should have the value of 0..15.
    /// </summary>
    public byte? Q { get; set; }

    /// <summary>
    /// Session should hae the value of 0..3.
    /// </summary>
    public byte? Session { get; set; }

    /// <summary>
    /// Read only when Q and Session are both set; Rounds set alone, with Q and Session null, is
    /// ignored rather than rejected.
    /// </summary>
    public byte? Rounds { get; set; }

    public TargetEnum? Target { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte>();

            if (this.Start)
            {
                parameters.Add((byte)(Continuous ? 1 : 0));

                if (this.Q != null || this.Session != null)
                {
                    if (this.Q != null && this.Session != null && this.Rounds != null)
                    {
                        if (this.Q.Value is < 0 or > 15)
                        {
                            throw new SoltaLinException("Q value should be between 0 and 15");
                        }
                        parameters.Add(this.Q.Value);

                        if (this.Session.Value is < 0 or > 3)
                        {
                            throw new SoltaLinException("Session value should be between 0 and 3");
                        }
                        parameters.Add(this.Session.Value);

                        parameters.Add(this.Rounds.Value);
                        // Zero bytes fill fixed slots around the target, giving Q, Session,
                        // Rounds, 0, 0, Target, 0, 0. With Q 4, Session 1 and Rounds 2 the block
                        // after the flag is 04 01 02 00 00 T 00 00, where T is the target byte.
                        parameters.Add(0);
                        parameters.Add(0);
                        parameters.Add((byte)this.Target!.Value);
                        parameters.Add(0);
                        parameters.Add(0);
                    }
                    else
                    {
                        throw new SoltaLinException(
                            "Either Q and Session should be all specified, or non should be specified");
                    }
                }
            }

            return parameters;
        }
    }
}
