using HarmonyReaderCommon.Interfaces;

namespace HarmonyReaderCommon.Transport;

public class WebSocketTransportParameters : ITransportParameters
{
    public string Address { get; set; }
    public int Port { get; set; }
    public bool Secure { get; set; }

    /// <summary>
    /// Path after the host, without the leading slash.
    /// </summary>
    public string PostFix { get; set; }

    /// <summary>
    /// Appends '\n' after every received message, for peripherals that read lines.
    /// </summary>
    public bool IncludeNewlineOnMessage { get; set; }

    public Type TransportType => typeof(WebSocketTransport);

    public override string ToString()
    {
        return $"WebSocketTransport ({(Secure ? "wss" : "ws")}://{Address}:{Port}/{PostFix})";
    }
}
