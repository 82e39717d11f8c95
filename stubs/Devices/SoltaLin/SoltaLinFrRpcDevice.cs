// Stand-in for the RPC side of a SoltaLin FR reader's firmware: the MQTT broker the reader runs
// (127.0.0.1:1883) with the firmware's "builtin" RPC server on it, made from CydeDex.Server itself.
// SoltaLinFrPeripheralService calls it for the firmware version, the MAC address and reboot.
using CydeDex;
using MQTTnet.Server;
using Newtonsoft.Json.Linq;
using System.Net;

namespace Devices.SoltaLin;

/// <summary>
/// api/builtin/sysinfo/versions → {"version": Version}; api/builtin/settings/persistent/get →
/// {"welbeto-mac-eth": MacAddress}; api/builtin/system/reboot → {} and counts Reboots.
/// </summary>
public sealed class SoltaLinFrRpcDevice : IAsyncDisposable
{
    private readonly MqttServer broker;
    private readonly Server server = new("builtin",
        ["api/builtin/sysinfo/versions", "api/builtin/settings/persistent/get", "api/builtin/system/reboot"]);
    private readonly int port;
    private int reboots;

    public SoltaLinFrRpcDevice(int port = 1883)
    {
        this.port = port;
        broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint()
            .WithDefaultEndpointPort(port).WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).Build());
        server["api/builtin/sysinfo/versions"].CallbackReceived +=
            (_, _) => Task.FromResult(new JObject { ["version"] = Version });
        server["api/builtin/settings/persistent/get"].CallbackReceived +=
            (_, _) => Task.FromResult(new JObject { ["welbeto-mac-eth"] = MacAddress });
        server["api/builtin/system/reboot"].CallbackReceived += (_, _) =>
        {
            Interlocked.Increment(ref reboots);
            return Task.FromResult(new JObject());
        };
    }

    public string Version { get; set; } = "2.8.1";
    public string MacAddress { get; set; } = "00:1B:C5:0A:12:34";
    public int Reboots => reboots;

    public async Task StartAsync()
    {
        await broker.StartAsync();
        await server.ConnectAsync("127.0.0.1", port);
    }

    public async ValueTask DisposeAsync()
    {
        await server.DisconnectAsync();
        await broker.StopAsync();
        broker.Dispose();
    }
}
