/*
 * Tests the CydeDex Server and Client request-reply layer over an in-process MQTT 5 broker, which
 * BrokerFixture shares across the class. Each test instance creates a server named demo with three
 * topics and a client, registers callbacks in the constructor, and connects both in
 * InitializeAsync. Raw MQTTnet clients publish and subscribe directly to check what travels on the
 * wire: response topic, correlation data, apiVersion and header user properties, error payloads,
 * and the will message published when a connection drops.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using CydeDex;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Server;
using Newtonsoft.Json.Linq;

namespace Harmony.Tests.CydeDex;

/// <summary>In-process MQTT 5 broker on 127.0.0.1 and a free port.</summary>
public sealed class BrokerFixture : IAsyncLifetime
{
    public int Port { get; } = FreePort();
    public MqttServer Broker { get; private set; }

    /// <summary>
    /// Binding to port 0 lets the operating system pick an unused port, which is read back before
    /// the listener is released.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public Task InitializeAsync()
    {
        // The broker listens on loopback only, on the port chosen when the fixture was built.
        Broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint()
            .WithDefaultEndpointPort(Port).WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).Build());
        return Broker.StartAsync();
    }

    public Task DisposeAsync() => Broker.StopAsync();
}

public class CydeDexTests : IClassFixture<BrokerFixture>, IAsyncLifetime
{
    readonly BrokerFixture _brokerFixture;
    /// <summary>
    /// These are the topics the server handles; api/noreg never gets a callback attached, so
    /// requests to it receive an error.
    /// </summary>
    readonly Server _server = new("demo", ["api/echo", "api/pub", "api/noreg"]);
    readonly Client _client = new("test");
    /// <summary>
    /// The first api/pub publish completes this; TrySetResult keeps later publishes from throwing.
    /// </summary>
    readonly TaskCompletionSource<JObject> _published = new();

    public CydeDexTests(BrokerFixture brokerFixture)
    {
        _brokerFixture = brokerFixture;
        // Default API version handler: it echoes the request's x value and marks its reply with an
        // empty v.
        _server["api/echo"].CallbackReceived += (_, a) => Task.FromResult(new JObject { ["v"] = "", ["x"] = a.Payload["x"] });
        _server["api/echo", "2"].CallbackReceived += (_, a) =>
        {
            // The version 2 handler also fills the response headers, derived from the first
            // request header, and the reply carries them as responseHeader user properties.
            a.Header.Response = ["r:" + a.Header.Request[0], "r2"];
            return Task.FromResult(new JObject { ["v"] = "2" });
        };
        _server["api/pub"].PublishReceived += (_, a) => { _published.TrySetResult(a.Payload); return Task.CompletedTask; };
    }

    /// <summary>
    /// Both connect in a fixed order, server first, and DisposeAsync disconnects them in reverse
    /// order.
    /// </summary>
    public async Task InitializeAsync()
    {
        await _server.ConnectAsync("127.0.0.1", _brokerFixture.Port);
        await _client.ConnectAsync("127.0.0.1", _brokerFixture.Port);
    }

    public async Task DisposeAsync()
    {
        await _client.DisconnectAsync();
        await _server.DisconnectAsync();
    }

    /// <summary>
    /// A plain MQTTnet client on protocol 5, which response topics, correlation data and user
    /// properties need. When got is given, it receives the first message from the subscription.
    /// </summary>
    async Task<IMqttClient> Raw(string subscribe = null, TaskCompletionSource<MqttApplicationMessage> got = null)
    {
        var m = new MqttClientFactory().CreateMqttClient();
        m.ApplicationMessageReceivedAsync += e => { got?.TrySetResult(e.ApplicationMessage); return Task.CompletedTask; };
        await m.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", _brokerFixture.Port)
            .WithProtocolVersion(MqttProtocolVersion.V500).Build());
        if (subscribe != null) await m.SubscribeAsync(subscribe);
        return m;
    }

    /// <summary>
    /// Subscribes to raw/reply before publishing so the reply cannot be missed. It then sends an
    /// empty JSON request carrying the response topic, correlation bytes 1,2,3 and the apiVersion
    /// and requestHeader user properties, and waits up to five seconds.
    /// </summary>
    async Task<MqttApplicationMessage> RawRequest(string topic, string apiVersion, string requestHeader)
    {
        var got = new TaskCompletionSource<MqttApplicationMessage>();
        using var m = await Raw("raw/reply", got);
        await m.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload("{}")
            .WithResponseTopic("raw/reply").WithCorrelationData([1, 2, 3])
            .WithUserProperty("apiVersion", apiVersion).WithUserProperty("requestHeader", requestHeader).Build());
        return await got.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task CallIsAnsweredByTheCallbackOfItsApiVersionWithHeaders()
    {
        // Without an apiVersion the client's call reaches the default callback, which echoes x =
        // 5.
        Assert.Equal(new JObject { ["v"] = "", ["x"] = 5 }, await _client.Call("api/echo", new JObject { ["x"] = 5 }));

        // Version 2 with header h1 selects the second callback; its headers come back as r:h1 and
        // r2, and the correlation data returns unchanged.
        var reply = await RawRequest("api/echo", "2", "h1");
        Assert.Equal("2", (string)JObject.Parse(reply.ConvertPayloadToString())["v"]);
        Assert.Equal(["r:h1", "r2"], reply.UserProperties.Where(p => p.Name == "responseHeader").Select(p => p.Value));
        Assert.Equal(new byte[] { 1, 2, 3 }, reply.CorrelationData);
    }

    [Fact]
    public async Task PublishOnlyRunsListenerAndRpcWithoutCallbackGetsEmptyObject()
    {
        using var m = await Raw();
        // A publish with no response topic only runs the PublishReceived listener.
        await m.PublishAsync(new MqttApplicationMessageBuilder().WithTopic("api/pub").WithPayload("{\"evt\":7}").Build());
        Assert.Equal(7, (int)(await _published.Task.WaitAsync(TimeSpan.FromSeconds(5)))["evt"]);

        // Called as an RPC, the same topic has no CallbackReceived, so the reply is an empty
        // object.
        Assert.Empty(await _client.Call("api/pub"));
    }

    [Fact]
    public async Task RequestWithoutCallbackGetsErrorReply()
    {
        var e = await Assert.ThrowsAsync<RpcError>(() => _client.Call("api/noreg"));
        Assert.Equal("No callback on demo registered for topic api/noreg", e.Message);

        // api/echo has callbacks only for the default version and version 2, so version 9 gets the
        // message in the reply's error field rather than an exception.
        var reply = await RawRequest("api/echo", "9", "h1");
        Assert.Equal("No callback on demo registered for topic api/echo", (string)JObject.Parse(reply.ConvertPayloadToString())["error"]);
    }

    [Fact]
    public async Task CallWithoutServerTimesOut()
    {
        // No server handles api/nobody, so the call ends after the 300 ms timeout given here.
        var e = await Assert.ThrowsAsync<RpcError>(() => _client.Call("api/nobody", null, TimeSpan.FromMilliseconds(300)));
        Assert.Equal("Timeout calling api/nobody", e.Message);
    }

    [Fact]
    public async Task ConnectFailureRaisesRpcErrorAndDisconnectIsSafe()
    {
        var c = new Client("Harmony");
        // A port that was just freed has no broker on it, so the connect fails with RpcError.
        int port = BrokerFixture.FreePort();
        var e = await Assert.ThrowsAsync<RpcError>(() => c.ConnectAsync("127.0.0.1", port));
        Assert.Equal($"Cannot connect to MQTT broker 127.0.0.1:{port}", e.Message);
        // DisconnectAsync after a failed connect must not throw, and a later Call reports that the
        // client is not connected.
        await c.DisconnectAsync();
        Assert.Equal("Not connected calling api/echo", (await Assert.ThrowsAsync<RpcError>(() => c.Call("api/echo"))).Message);
    }

    [Fact]
    public async Task WillIsPublishedOnDropNotOnDisconnect()
    {
        var got = new TaskCompletionSource<MqttApplicationMessage>();
        using var m = await Raw("demo/died", got);
        // The will topic and payload go to the server constructor. This first server leaves
        // cleanly, so its will with n = 1 must not appear.
        var graceful = new Server("demo", [], "demo/died", new JObject { ["n"] = 1 });
        await graceful.ConnectAsync("127.0.0.1", _brokerFixture.Port);
        await graceful.DisconnectAsync();

        var dropped = new Server("dropped", [], "demo/died", new JObject { ["n"] = 2 });
        await dropped.ConnectAsync("127.0.0.1", _brokerFixture.Port);
        // The broker drops the connection, as on a network failure: no DISCONNECT from the client.
        var id = (await _brokerFixture.Broker.GetClientsAsync()).Single(c => c.Id.StartsWith("dropped-")).Id;
        await _brokerFixture.Broker.DisconnectClientAsync(id, new MqttServerClientDisconnectOptions());

        // got completes with the first message only, so reading n = 2 also shows that the cleanly
        // closed server published nothing on demo/died.
        Assert.Equal("{\"n\":2}", (await got.Task.WaitAsync(TimeSpan.FromSeconds(5))).ConvertPayloadToString());
    }
}
