/*
 * Builds a single inventory command of two or three bytes: Q, Session and an optional round count.
 * Each value is range-checked before it is appended, and SoltaLinException is thrown on the first
 * bad value.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandInventory : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdInventory;

    /// <summary>
    /// Q is always sent, so the default 0 goes out unless it is set; values 0 to 15 pass.
    /// </summary>
    public byte Q { get; set; }

    public byte Session { get; set; }

    public byte? Rounds { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte>();

            if (this.Q < 0 || this.Q > 15)
            {
                throw new SoltaLinException("Q value should be between 0 and 15");
            }
            parameters.Add(this.Q);

            if (this.Session < 0 || this.Session > 3)
            {
                throw new SoltaLinException("Session value should be between 0 and 3");
            }
            parameters.Add(this.Session);

            //Inventory round with round count, it will also change target and switch A/B target for the next inventory.
            if (this.Rounds != null)
            {
                // With Q 4 and Session 1, Rounds 3 gives 04 01 03, while Rounds null gives just 04
                // 01.
                if (this.Rounds.Value is < 1 or > 10)
                {
                    throw new SoltaLinException("Rounds value should be between 1 and 10");
                }
                parameters.Add(this.Rounds.Value);
            }

            return parameters;
        }
    }
}
