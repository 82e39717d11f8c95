/*
 * Peripheral service for another reader model that talks to the device's HTTP API with Basic
 * authorization. Reboot calls a reboot endpoint. Connect optionally runs a first-boot setup that
 * posts the default service configuration and enables the IO port and external USB, then reads the
 * MAC address and firmware version, and finally delegates to the base connect. Failures to read
 * the MAC or version are only logged, while request errors make Connect wait five minutes and
 * return false.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin;
using HarmonyReaderCommon.Peripherals.SoltaLinSampo.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.SoltaLinSampo
{
    public class SoltaLinSampoPeripheralService : GenericSoltaLinPeripheralService,
        IPeripheralFirmwareVersionInterface, IPeripheralRebootInterface
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<SoltaLinSampoPeripheralService>();
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public SoltaLinSampoPeripheralService(ITransport transport) : base(transport)
        {
            // Replaces Newtonsoft's process-wide defaults; the first-boot configuration below is
            // serialized with these camel-case names.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                ContractResolver =  new CamelCasePropertyNamesContractResolver()
            };

            // The base address is built from Address as the base service holds it when this
            // constructor runs.
            HttpClient = new HttpClient
            {
                BaseAddress = new Uri($"http://{Address}"),
            };

            // Every request from this client sends the same Basic authorization header.
            HttpClient.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse("Basic CREDENTIALS_PLACEHOLDER");

            GpioCapabilities.GpiCount = 4;
            GpioCapabilities.GpoCount = 4;
            
            Log.Information("Service started");
        }

        /// <summary>
        /// Event for notifying about firmware version changes.
        /// </summary>
        public event Action<string> OnFirmwareVersionChanged;
        
        /// <summary>
        /// Reboots the peripheral.
        /// </summary>
        public async Task Reboot()
        {
            using HttpRequestMessage rebootRequest = new(HttpMethod.Get, "/Core/Hardware/Reader/Reboot");
            // Uses the service's run token, not a caller token; a non-success status throws
            // HttpRequestException.
            using var rebootResponse = await HttpClient.SendAsync(rebootRequest, HttpCompletionOption.ResponseHeadersRead, RunCancellationToken);
            rebootResponse.EnsureSuccessStatusCode();
        }

        protected override async Task<bool> Connect(CancellationToken cancellationToken)
        {
            try
            {
                // First-boot setup runs before anything else; any failed step throws from
                // EnsureSuccessStatusCode and reaches the HttpRequestException handler.
                if (HardwareInformation.IsFirstBoot)
                {
                    Log.Information("First boot");
                    // Holds one default reader, as built by NurSvcConfiguration.
                    NurSvcConfiguration nurSvcConfigurationToSet = new();

                    // Set the configuration.
                    using HttpRequestMessage setConfigurationRequest = new(HttpMethod.Post, "/Core/Services/NurSvc/SetConfiguration");
                    var setConfigurationContent = JsonConvert.SerializeObject(nurSvcConfigurationToSet);
                    using var setConfigurationStringContent = new StringContent(setConfigurationContent, Encoding.UTF8, "application/json");
                    setConfigurationRequest.Content = setConfigurationStringContent;

                    using var setConfigurationResponse =  await HttpClient.SendAsync(setConfigurationRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    setConfigurationResponse.EnsureSuccessStatusCode();
                    
                    // Enable GPIO.
                    using HttpRequestMessage enableGpioRequest = new(HttpMethod.Get, "/Core/Hardware/Devices/IO port/Enable");
                    using var enableGpioResponse = await HttpClient.SendAsync(enableGpioRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    enableGpioResponse.EnsureSuccessStatusCode();
                    
                    // Enable the external USB.
                    using HttpRequestMessage enableExternalUsbRequest = new(HttpMethod.Get, "/Core/Hardware/Devices/External USB/Enable");
                    using var enableExternalUsbResponse = await HttpClient.SendAsync(enableExternalUsbRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    enableExternalUsbResponse.EnsureSuccessStatusCode();
                    
                    // One-second pause after enabling the devices before reading network data.
                    await Task.Delay(1000, cancellationToken);
                }

                var getNetworkConfigsResponse = await HttpClient.GetAsync("/Core/Network/Nic/Configs", cancellationToken);
                // Unlike the setup steps, a failed status here is logged and Connect goes on.
                if (getNetworkConfigsResponse.IsSuccessStatusCode)
                {
                    JArray nicConfigs = await getNetworkConfigsResponse.Content.ReadAsAsync<JArray>(cancellationToken);
                    // Takes the nicConf value of the first NIC entry; empty or missing data leaves
                    // MacAddress null.
                    JToken nicConfig = nicConfigs?.FirstOrDefault()?["nicConf"];
                    // Takes 17 characters from index 32, the length of a colon-separated MAC such
                    // as aa:bb:cc:dd:ee:ff, then upper-cases it; text shorter than 49 characters
                    // throws and ends in the generic handler.
                    MacAddress = nicConfig?.ToString().Substring(32, 17).ToUpper();
                }
                else
                {
                    Log.Error("Error in obtaining MAC Address from API: {StatusCode} {ReasonPhrase}", getNetworkConfigsResponse.StatusCode, getNetworkConfigsResponse.ReasonPhrase);
                }

                var getSysinfoOsInfoResponse = await HttpClient.GetAsync("/Core/SysInfo/OS/Info", cancellationToken);
                if (getSysinfoOsInfoResponse.IsSuccessStatusCode)
                {
                    var versions = await getSysinfoOsInfoResponse.Content.ReadAsAsync<JObject>(cancellationToken);
                    // Keeps the text before the first space of OSVersions.OS, so "A B" yields "A";
                    // a missing field gives null.
                    var firmwareVersion = versions["OSVersions"]?["OS"]?.ToString().Split(' ')[0];
                    OnFirmwareVersionChanged?.Invoke(firmwareVersion);
                }
                else
                {
                    Log.Error("Error in obtaining firmware version from API: {StatusCode} {ReasonPhrase}", getSysinfoOsInfoResponse.StatusCode, getSysinfoOsInfoResponse.ReasonPhrase);
                }
                
                // The base connect runs only after the setup and both reads have finished, even if
                // the reads failed.
                return await base.Connect(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                Log.Information("Canceled connecting");
                return false;
            }
            catch (HttpRequestException requestException)
            {
                // Request failures, including setup steps rejected by status, back off for five
                // minutes before returning false.
                Log.Warning(requestException, "Error in accessing HTTP API, waiting five minutes before retrying");
                
                try
                {
                    // Cancellation during the wait just ends it early; the result is still false.
                    await Task.Delay(TimeSpan.FromMinutes(5), cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Ignored.
                }

                return false;
            }
            catch (SocketException socketException)
            {
                // Socket errors return false at once, without the five-minute wait.
                Log.Error(socketException, "Unable to connect with socketException");
                return false;
            }
            catch (Exception e)
            {
                // Other failures return false immediately as well.
                Log.Error(e, "Unable to connect");
                return false;
            }
        }
    }
}
