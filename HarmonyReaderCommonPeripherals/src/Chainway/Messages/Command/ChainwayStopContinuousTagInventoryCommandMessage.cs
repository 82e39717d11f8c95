namespace HarmonyReaderCommon.Peripherals.Chainway.Messages.Command;

/// <summary>
/// Stops the continuous inventory (0x8C), answered with 0x8D and a status byte.
/// </summary>
public class ChainwayStopContinuousTagInventoryCommandMessage : ChainwayCommandMessage
{
    protected override byte Command => 0x8C;
}
