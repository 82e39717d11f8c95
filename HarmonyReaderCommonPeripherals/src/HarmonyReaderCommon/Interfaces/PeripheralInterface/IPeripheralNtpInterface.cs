namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralNtpInterface : IPeripheralInterface
{
    /// <summary>
    /// Raised with the NTP servers in use and whether the clock is synchronised.
    /// </summary>
    public event Action<List<string>, bool?> OnNtpInformationChanged;
    public Task NtpSynchronisedCheck();
}
