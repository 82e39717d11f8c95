/*
 * Base for reader commands: Serialize writes the Command enum member's name in lowercase, e.g.
 * SetUniqueReport as setuniquereport, and subclasses append their options.
 */
#nullable enable

using System.Text;

namespace HarmonyApp.Peripherals.ZebraHandheld.Commands;

public abstract class ZebraCommand
{
    public virtual ZebraCommandEnum Command { get; set; }

    public string? Status { get; set; }

    public virtual string Serialize()
    {
        StringBuilder stringBuilder = new ();

        stringBuilder.Append(Command.ToString().ToLower());

        return stringBuilder.ToString();
    }
}
