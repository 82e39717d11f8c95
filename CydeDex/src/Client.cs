using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Packets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NUlid;
namespace CydeDex
{
    /// <summary>
    /// MQTT 5 connection of one application: calls RPCs on topics and receives the replies on its own reply topic.
    /// </summary>
    public class Client
    {
        public const string DefaultAddress = "127.0.0.1";
        public const int DefaultPort = 1883;
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);

        private protected readonly string _app;
        private protected readonly List<string> _topics = new List<string>();
        private protected ILogger _logger = NullLogger.Instance;
        private protected IMqttClient _mqttClient;

        private readonly string _clientId;
        private readonly string _replyTopic;
        private readonly string _willTopic;
        private readonly JObject _willMessage;
        private readonly ConcurrentDictionary<string, TaskCompletionSource<JObject>> _calls = new ConcurrentDictionary<string, TaskCompletionSource<JObject>>();

        /// <summary>
        /// Construct an RPC client for the application channel.
        /// </summary>
        /// <param name="app">Application name, prefix of the client id and reply topic</param>
        /// <param name="willTopic">If specified the broker publishes willMessage on this topic after an ungraceful disconnect</param>
        /// <param name="willMessage">Payload of the will message, {} if not specified</param>
        public Client(string app, string willTopic = null, JObject willMessage = null)
        {
            _app = app;
            _willTopic = willTopic;
            _willMessage = willMessage;
            // Unique per instance, so a new client per call never takes over another's session.
            _clientId = app + "-" + Ulid.NewUlid();
            _replyTopic = app + "/reply/" + _clientId;
        }

        /// <summary>
        /// Connect to the MQTT 5 broker and subscribe the reply topic and the topics of this node.
        /// </summary>
        public async Task ConnectAsync(string address = DefaultAddress, int port = DefaultPort)
        {
            var b = new MqttClientOptionsBuilder()
                .WithClientId(_clientId)
                .WithTcpServer(address, port)
                // MQTT 5 carries ResponseTopic, CorrelationData and user properties.
                .WithProtocolVersion(MqttProtocolVersion.V500);
            if (_willTopic != null) {
                b.WithWillTopic(_willTopic).WithWillPayload((_willMessage ?? new JObject()).ToString(Formatting.None));
            }
            _mqttClient = new MqttClientFactory().CreateMqttClient();
            _mqttClient.ApplicationMessageReceivedAsync += async e => {
                try {
                    // MQTTnet leaves the list null when the message has no user property.
                    e.ApplicationMessage.UserProperties ??= new List<MqttUserProperty>();
                    await MessageReceivedEventHandler(e);
                } catch (Exception ex) {
                    _logger.LogWarning(ex, "Unhandled exception on topic {}", e.ApplicationMessage.Topic);
                }
            };
            try {
                await _mqttClient.ConnectAsync(b.Build(), CancellationToken.None);
                var s = new MqttClientSubscribeOptionsBuilder().WithTopicFilter(_replyTopic);
                foreach (string topic in _topics) {
                    s.WithTopicFilter(topic);
                }
                await _mqttClient.SubscribeAsync(s.Build(), CancellationToken.None);
            } catch (Exception ex) {
                throw new RpcError("Cannot connect to MQTT broker " + address + ":" + port, ex);
            }
        }

        /// <summary>
        /// Gracefully disconnect (no will message).  Safe when never connected or already disconnected.
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (_mqttClient == null) {
                return;
            }
            if (_mqttClient.IsConnected) {
                await _mqttClient.DisconnectAsync();
            }
            _mqttClient.Dispose();
            _mqttClient = null;
        }

        /// <summary>
        /// Call the RPC on a topic and wait for its reply.  Throws RpcError on timeout or on an error reply.
        /// </summary>
        /// <param name="topic">Called RPC method path</param>
        /// <param name="payload">Request params, {} if not specified</param>
        /// <param name="timeout">Time to wait for the reply, DefaultTimeout if not specified</param>
        public async Task<JObject> Call(string topic, JObject payload = null, TimeSpan? timeout = null)
        {
            if (_mqttClient == null || !_mqttClient.IsConnected) {
                throw new RpcError("Not connected calling " + topic);
            }
            string id = Ulid.NewUlid().ToString();
            var tcs = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            _calls[id] = tcs;
            try {
                var msg = new MqttApplicationMessageBuilder()
                    .WithTopic(topic)
                    .WithPayload((payload ?? new JObject()).ToString(Formatting.None))
                    .WithResponseTopic(_replyTopic)
                    .WithCorrelationData(Encoding.UTF8.GetBytes(id))
                    .Build();
                await _mqttClient.PublishAsync(msg, CancellationToken.None);
                JObject rsp;
                try {
                    rsp = await tcs.Task.WaitAsync(timeout ?? DefaultTimeout);
                } catch (TimeoutException) {
                    throw new RpcError("Timeout calling " + topic);
                }
                // A server error reply is {"error": "..."}
                if (rsp.Count == 1 && rsp["error"] is JValue error) {
                    throw new RpcError(error.ToString());
                }
                return rsp;
            } finally {
                _calls.TryRemove(id, out _);
            }
        }

        /// <summary>
        /// Handle replies to the calls of this connection; true for every message on the reply topic.
        /// </summary>
        private protected virtual Task<bool> MessageReceivedEventHandler(MqttApplicationMessageReceivedEventArgs e)
        {
            if (e.ApplicationMessage.Topic != _replyTopic) {
                return Task.FromResult(false);
            }
            // Late or unknown replies are dropped.
            string id = e.ApplicationMessage.CorrelationData == null ? "" : Encoding.UTF8.GetString(e.ApplicationMessage.CorrelationData);
            if (_calls.TryRemove(id, out var tcs)) {
                try {
                    string text = e.ApplicationMessage.ConvertPayloadToString();
                    tcs.TrySetResult(string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text));
                } catch (Exception ex) {
                    tcs.TrySetException(new RpcError("Invalid reply on " + e.ApplicationMessage.Topic, ex));
                }
            }
            return Task.FromResult(true);
        }
    }
}
