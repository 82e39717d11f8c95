using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

/// <summary>
/// Inventory stream; Start adds one leading zero byte.
/// </summary>
public class SoltaLinCommandInventoryStream : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdInventoryStream;

    public bool Start { get; set; }

    //Discretionary Round Inventory (When all three parameters below are omitted, Q is set to 4, target A, session S1, toggle A/B automatically)

    /// <summary>
    /// Q should have the value of 0..15.
    /// </summary>
    public byte? Q { get; set; }

    /// <summary>
    /// Session should hae the value of 0..3.
    /// </summary>
    public byte? Session { get; set; }

    public int? Rounds { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte>();

            if (this.Start)
            {
                parameters.Add(0);
            }

            //Discretionary Round inventory.
            //The following parameters are extra.
            if (this.Q != null || this.Session != null || this.Rounds != null)
            {
                if (this.Q != null && this.Session != null && this.Rounds != null)
                {
                    if (this.Q.Value > 15)
                    {
                        throw new SoltaLinException("Q value should be between 0 and 15");
                    }
                    parameters.Add(this.Q.Value);

                    if (this.Session.Value > 3)
                    {
                        throw new SoltaLinException("Session value should be between 0 and 3");
                    }
                    parameters.Add(this.Session.Value);

                    if (this.Rounds.Value is < 1 or > 10)
                    {
                        throw new SoltaLinException("Rounds value should be between 1 and 10");
                    }
                    // Rounds is an int, but after the 1..10 check its cast to a byte cannot lose
                    // data.
                    parameters.Add((byte)this.Rounds);
                }
                else
                {
                    throw new SoltaLinException(
                        "Either Q, Session and Rounds should be all specified, or non should be specified");
                }
            }

            return parameters;
        }
    }
}
