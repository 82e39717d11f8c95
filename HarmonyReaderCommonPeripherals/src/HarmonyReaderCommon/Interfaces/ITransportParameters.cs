namespace HarmonyReaderCommon.Interfaces;

/// <summary>
/// TransportType must have a constructor taking these parameters (PeripheralManager creates it).
/// </summary>
public interface ITransportParameters
{
    public Type TransportType { get; }
}
