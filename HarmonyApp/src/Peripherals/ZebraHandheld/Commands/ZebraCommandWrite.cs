/*
 * Builds the text form of a tag write command by appending space-separated option flags after the
 * base command text. Each optional setting adds its flag only when it has a value. The data flag
 * is always written, so a null Data still yields " .x " with nothing after it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using HarmonyCommon.Models.Settings;

namespace HarmonyApp.Peripherals.ZebraHandheld.Commands;

public class ZebraCommandWrite : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.Write;
    public MemoryBank? MemoryBank { get; set; }

    public decimal? TransmitPower { get; set; }

    public string Password { get; set; } = null!;

    public string? Data { get; set; }

    public uint? AccessCriteriaIndex { get; set; }

    public uint? Offset { get; set; }


    public override string Serialize()
    {            
        StringBuilder sb = new StringBuilder();

        sb.Append(base.Serialize());

        // The password flag is left out when Password is null or empty.
        if (!string.IsNullOrEmpty(Password))
        {
            sb.Append($" .w {Password}");
        }

        if (TransmitPower != null)
        {
            // Power is scaled by ten, rounded and formatted invariantly; for example 27.45 becomes
            // 274.5, which rounds to even as 274.
            sb.Append($" .power {Math.Round(TransmitPower.Value * 10).ToString(CultureInfo.InvariantCulture)}");
        }

        sb.Append($" .x {Data}");

        if (MemoryBank != null)
        {
            sb.Append(" .b ");

            switch (MemoryBank)
            {
                case HarmonyCommon.Models.Settings.MemoryBank.Epc:
                    sb.Append("epc");
                    break;
                case HarmonyCommon.Models.Settings.MemoryBank.Reserved:
                    sb.Append("reserved");
                    break;
                case HarmonyCommon.Models.Settings.MemoryBank.Tid:
                    sb.Append("tid");
                    break;
                case HarmonyCommon.Models.Settings.MemoryBank.User:
                    sb.Append("user");
                    break;
                // A bank value outside these four cases still leaves " .b " in the output with no
                // name after it.
                default:
                    break;
            }
        }
            
        if (Offset != null)
        {
            sb.Append($" .f {Offset}");
        }

        if (AccessCriteriaIndex != null)
        {
            sb.Append($" .ci {AccessCriteriaIndex}");
        }

        return sb.ToString();
    }
}
