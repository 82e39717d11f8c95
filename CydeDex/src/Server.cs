using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MQTTnet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace CydeDex
{
    public delegate Task<JObject> Callback(JObject payload);
    public delegate Task<JObject> CallbackEventHandler(object sender, CallbackEventArgs args);
    public delegate Task PublishEventHandler(object sender, CallbackEventArgs args);

    public class Server : Client
    {
        private protected Dictionary<Tuple<string,string>, CallbackContainer> _callbacks = new Dictionary<Tuple<string, string>, CallbackContainer>();

        /// <summary>
        /// Construct an RPC server on the supplied topics from the current application channel.  The WillTopic /
        /// WillMessage allow the broker to notify in case of ungraceful disconnects.
        /// </summary>
        /// <param name="app">Application name, prefix on all subscription topics</param>
        /// <param name="topics">Topics to subscribe and listen to</param>
        /// <param name="willTopic">If specified publish a JSON-RPC 2.0 request with this topic as the method if there is a broker disconnect or other error caused by this node</param>
        /// <param name="willMessage">If specified publish a JSON-RPC 2.0 request with these params in the payload</param>
        public Server(string app, List<string> topics, string willTopic = null, JObject willMessage=null) : base(app, willTopic, willMessage)
        {
            // Topics are only added here; duplicates in the list are passed to _topics unchanged.
            foreach (string topic in topics)
            {
                _topics.Add(topic);
            }
        }

        /// <summary>
        /// Get a default callback handler for an app and topic
        /// </summary>
        /// <param name="topic">Subscription topic for the callback</param>
        public virtual CallbackContainer this[string topic]
        {
            get
            {
                return this[topic, ""];
            }
        }

        /// <summary>
        /// Get a callback handler for an app, topic and API version
        ///
        /// Add a C# async delegate with a single argument to all messages published on the specific app and topic.
        /// The argument will be the deserialized JSON object payload.  To return a value the callback function
        /// must return a Newtonsoft.Json.Linq.JObject published to the ResponseTopic if set.
        /// 
        /// CorrelationData is used to match RPC replies to outstanding requests.  CorrelationData is treated as a
        /// byte string so clients may wish to use 128 bit GUIDs or similar.  If ResponseTopic is not set requests
        /// will be ignored.
        /// </summary>
        /// <param name="topic">Subscription topic for the callback</param>
        /// <param name="version">API Version (set by clients to the published topic) to CallbackEventHandlers</param>
        public virtual CallbackContainer this[string topic, string version] {
            get {
                // Reading the indexer creates an empty container for the key, so merely reading it
                // makes the pair count as registered and suppresses the no-callback error reply.
                Tuple<string, string> key = Tuple.Create(topic, version);
                if (!_callbacks.ContainsKey(key)) {
                    _callbacks.Add(key, new CallbackContainer());
                }
                return _callbacks[key];
            }
        }

        private protected async Task<bool> HandleCallbackEvent(MqttApplicationMessageReceivedEventArgs e) {
            string version = "";
            // Find if a version header is set
            foreach (var prop in e.ApplicationMessage.UserProperties) {
                // Only the first apiVersion property counts; a message without one maps to the
                // default "" version used by this[topic].
                if (prop.Name == "apiVersion") {
                    version = prop.Value;
                    break;
                }
            }
            // Get the version specific callback 
            if (_callbacks.TryGetValue(Tuple.Create(e.ApplicationMessage.Topic, version), out CallbackContainer cb)) {
                try {
                    JObject payload;
                    // Don't bother parsing null JSON payload
                    if (e.ApplicationMessage.Payload.IsEmpty) {
                        payload = new JObject();
                    } else {
                        try {
                            using (MemoryStream m = new MemoryStream(e.ApplicationMessage.Payload.ToArray())) {
                                using (StreamReader r = new StreamReader(m, Encoding.UTF8)) {
                                    // A JSON literal "null" deserializes to null, which the
                                    // handler then receives as its payload.
                                    payload = JsonSerializer.Create().Deserialize(r, typeof(JObject)) as JObject;
                                }
                            }
                        } catch (Exception ex) {
                            _logger.LogWarning(ex, "Error decoding JSON payload on topic {}", e.ApplicationMessage.Topic);
                            // Returns true so a malformed request is treated as handled: no error
                            // reply is sent and the no-callback path is skipped.
                            return true;
                        }
                    }
                    List<string> requestHeaders = new List<string>();
                    foreach (var prop in e.ApplicationMessage.UserProperties) {
                        if (prop.Name == "requestHeader") {
                            requestHeaders.Add(prop.Value);
                        }
                    }
                    // Reached only when the topic and version pair was registered; the reply
                    // carries whatever headers the handler set, possibly none.
                    var (result, reply_header) = await cb.HandleCallbackEvent(payload, requestHeaders.ToArray());
                    await PublishReplyIfRpcRequest(result, e, reply_header);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Unexpected exception handling RPC with callback on topic {} ", e.ApplicationMessage.Topic);
                }
                return true;
            } else {
                return false;
            }
        }

        private protected async Task PublishReplyIfRpcRequest(JObject rsp, MqttApplicationMessageReceivedEventArgs e, string[] responseHeader=null) {
            // If request then respond
            if (string.IsNullOrWhiteSpace(e.ApplicationMessage.ResponseTopic) || e.ApplicationMessage.CorrelationData == null) {
                return;
            }
            try
            {
                // A handler returning null still produces a reply, with payload "{}", so the
                // caller's outstanding request completes.
                if (rsp == null) {
                    rsp = new JObject();
                }
                var b = new MqttApplicationMessageBuilder()
                    .WithTopic(e.ApplicationMessage.ResponseTopic)
                    .WithPayload(rsp.ToString())
                    .WithCorrelationData(e.ApplicationMessage.CorrelationData);
                if (responseHeader != null) {
                    foreach (var rh in responseHeader) {
                        // Each header becomes its own responseHeader user property, in array
                        // order.
                        b.WithUserProperty("responseHeader", rh);
                    }
                }
                var msg = b.Build();
                MqttClientPublishResult r = await _mqttClient.PublishAsync(msg, CancellationToken.None);
                if (r.ReasonCode != MqttClientPublishReasonCode.Success) {
                    // The warning names the request topic, not the response topic being published
                    // to.
                    _logger.LogWarning("MQTT error {} publishing reply to topic {} ", r.ReasonString, e.ApplicationMessage.Topic);
                }
            }
            catch (Exception ex)
            {
                // Publish failures are only logged; the caller gets no reply and waits on its own
                // timeout.
                _logger.LogWarning(ex, "Failed to publish RPC reply to topic {} ", e.ApplicationMessage.Topic);
            }
        }

        /// <summary>
        /// Handle request / RPC publish events, try to find a callback, return error if there is none found
        /// </summary>
        private protected override async Task<bool> MessageReceivedEventHandler(MqttApplicationMessageReceivedEventArgs e)
        {
            // Connection handled first
            if (await base.MessageReceivedEventHandler(e)) {
                return true;
            }
            // Next handle the callback, if found don't continue
            if (await HandleCallbackEvent(e)) {
                return true;
            }
            // Everything else is an error
            await PublishReplyIfRpcRequest(ErrorRsp("No callback on " + _app + " registered for topic " + e.ApplicationMessage.Topic), e);
            // Always true, so no later handler ever sees a message this server received.
            return true;
        }

        /// <summary>
        /// Make an error response
        /// </summary>
        private protected static JObject ErrorRsp(string msg)
        {
            return JObject.FromObject(new Dictionary<string, string>{["error"] = msg});
        }

        public class CallbackContainer {
            public event CallbackEventHandler CallbackReceived;

            public event PublishEventHandler PublishReceived;

            /// <summary>
            /// Runs PublishReceived before CallbackReceived, each with its own CallbackEventArgs,
            /// so response headers set by a publish listener never reach the reply. A throw from
            /// either handler propagates to Server.HandleCallbackEvent, which logs it and sends no
            /// reply.
            /// </summary>
            internal async Task<(JObject, string[])> HandleCallbackEvent(JObject payload,
                                                      string[] requestHeader)
            {
                if (PublishReceived != null) {
                    await PublishReceived(this, new CallbackEventArgs(payload, requestHeader));
                }
                if (CallbackReceived != null) {
                    CallbackEventArgs cbargs = new CallbackEventArgs(payload, requestHeader);
                    // With several subscribers the multicast delegate invokes all of them but only
                    // the last one's task is awaited and its result returned.
                    JObject result = await CallbackReceived(this, cbargs);
                    return (result, cbargs.Header.Response);
                }
                else {
                    // No request/reply handler: the caller still gets an empty object and no
                    // response headers, so an RPC request gets "{}" rather than the no-callback
                    // error.
                    return (new JObject(), Array.Empty<string>());
                }
            }
        }
    }
}
