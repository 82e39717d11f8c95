/*
 * Address and port of a TCP connection; TransportType names EthernetTcpTransport, whose
 * constructor takes this type, and ToString gives a readable form for logs.
 */
using HarmonyReaderCommon.Interfaces;

namespace HarmonyReaderCommon.Transport;

public class EthernetTcpTransportParameters : ITransportParameters
{
    public string Address { get; set; }
    public int Port { get; set; }
    public Type TransportType => typeof(EthernetTcpTransport);

    public override string ToString()
    {
        return $"EthernetTcpTransport ({Address}:{Port})";
    }
}
