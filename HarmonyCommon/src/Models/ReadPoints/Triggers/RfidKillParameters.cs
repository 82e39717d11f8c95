namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    /// <summary>
    /// The kill password is carried by RfidAccessParameters.KillPassword, not by this class.
    /// </summary>
    public class RfidKillParameters
    {
        // This class must also have a kill password at a minimum. Some RFID chips require a "sequence" or "recommissioning bit string" parameter, but due to it being
        // chip-specific I didn't implement it here.
    }
}
