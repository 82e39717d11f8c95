namespace HarmonyReaderCommon.Peripherals.Chainway.Messages.Command;

/// <summary>
/// Starts the continuous inventory (0x82); every tag is then answered with 0x83 until the stop.
/// </summary>
public class ChainwayStartContinuousTagInventoryCommandMessage : ChainwayCommandMessage
{
    protected override byte Command => 0x82;
}
