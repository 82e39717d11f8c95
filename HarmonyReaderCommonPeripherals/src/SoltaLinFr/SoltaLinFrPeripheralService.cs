/*
 * Peripheral service for one reader model on top of the generic service, adding firmware version
 * reporting and reboot. Each RPC call opens its own client, sends one call and disconnects.
 * Connect reads version and persistent settings over RPC, raises the firmware event and sets the
 * MAC address, then hands over to the base connect; any failure on that path returns false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using CydeDex;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.SoltaLinFr
{
    public class SoltaLinFrPeripheralService : GenericSoltaLinPeripheralService,
        IPeripheralFirmwareVersionInterface, IPeripheralRebootInterface
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<SoltaLinFrPeripheralService>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public SoltaLinFrPeripheralService(ITransport transport) : base(transport)
        {
            // Replaces Newtonsoft's process-wide default settings, so every JsonConvert call
            // without explicit settings uses camel-case names from here on.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                ContractResolver =  new CamelCasePropertyNamesContractResolver()
            };

            // The base service's GPIO counts are set to four inputs and four outputs.
            GpioCapabilities.GpiCount = 4;
            GpioCapabilities.GpoCount = 4;
            
            Log.Information("Service started");
        }

        /// <summary>
        /// Event for notifying about firmware version changes.
        /// </summary>
        public event Action<string> OnFirmwareVersionChanged;

        /// <summary>
        /// Send an RPC call in a separate connection.
        /// </summary>
        /// <param name="topic">Called RPC method path.</param>
        /// <returns>The response as a JObject if any.</returns>
        private async Task<JObject> CallRpc(string topic)
        {
            // A fresh client per call; the finally block disconnects it whether the call succeeds
            // or fails.
            Client rpc = new Client("Harmony");
            try
            {
                // Connect with the RPC server.
                if (RunsOnReader)
                {
                    // On the reader the client's default endpoint is used; elsewhere the
                    // configured Address.
                    await rpc.ConnectAsync();
                }
                else
                {
                    await rpc.ConnectAsync(Address);
                }

                // Send the call.
                return await rpc.Call(topic);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in connecting to RPC server");
                // Rethrown after logging, so Connect turns it into false and Reboot passes it to
                // its caller.
                throw;
            }
            finally
            {
                // Disconnect.
                await rpc.DisconnectAsync();
            }
        }

        protected override async Task<bool> Connect(CancellationToken cancellationToken)
        {
            try
            {
                var sysinfoVersions = await CallRpc("api/builtin/sysinfo/versions");
                var persistentSettings = await CallRpc("api/builtin/settings/persistent/get");

                // A response without a version field raises the event with null.
                OnFirmwareVersionChanged?.Invoke(sysinfoVersions["version"]?.ToString());
                MacAddress = persistentSettings["welbeto-mac-eth"]?.ToString();
                
                // Both RPC calls must have succeeded before the base connect runs.
                return await base.Connect(cancellationToken);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in Connect");
                return false;
            }
        }
        
        /// <summary>
        /// Reboots the peripheral.
        /// </summary>
        public async Task Reboot()
        {
            await CallRpc("api/builtin/system/reboot");
        }
    }
}
