/*
 * Holds one live peripheral: its driver instance, transport, background task and cancellation
 * source, and tears them down in Stop. Only the driver instance and the derived functionality list
 * are serialized; the other handles are marked JsonIgnore. Stop cancels the token source, waits
 * for the task, drops the driver, then disconnects and disposes the transport and clears the token
 * source, logging failures instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models
{
    public class Peripheral
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<Peripheral>();
        
        [JsonIgnore]
        public IPeripheralInterface PeripheralInstance { get; set; } = null!;

        /// <summary>
        /// Typed as object so System.Text.Json writes the properties of the driver's runtime type,
        /// not only those declared on the interface.
        /// </summary>
        [JsonPropertyName("peripheralInstance")]
        public object PeripheralInstanceAsObject => PeripheralInstance;

        [JsonIgnore]
        public ITransport TransportInstance { get; set; }

        [JsonIgnore]
        public Task PeripheralTask { get; set; } = null!;

        [JsonIgnore]
        public CancellationTokenSource CancellationTokenSource { get; set; } = null!;

        [JsonIgnore]
        public System.Type PeripheralType;

        [JsonIgnore]
        public ITransportParameters TransportParameters;

        /// <summary>
        /// Cache for SupportedFunctionalities; it stays null while no driver instance is set, so
        /// the list is recomputed on each read until one is.
        /// </summary>
        private List<string> supportedFunctionalities;

        /// <summary>
        /// Strips the prefix and every occurrence of "Interface" from implemented interface names:
        /// IPeripheralRebootInterface gives "Reboot", and the bare IPeripheralInterface becomes
        /// empty and is dropped.
        /// </summary>
        public List<string> SupportedFunctionalities => supportedFunctionalities ??= PeripheralInstance?.GetType()?.GetInterfaces()
            ?.Select(i => i.Name)
            .Where(i => i.StartsWith("IPeripheral"))
            .Select(i => i.Replace("IPeripheral", "").Replace("Interface", ""))
            .Where(i => !string.IsNullOrEmpty(i))
            .ToList();


        public async Task Stop()
        {
            Log.Information("Stopping peripheral: {Description}", PeripheralType.Name);

            try
            {
                CancellationTokenSource?.Cancel();

                // One ten-second token is shared, so waiting for the task and disconnecting the
                // transport together get ten seconds.
                CancellationToken waitCancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;

                if (PeripheralTask != null)
                {
                    Log.Information("Waiting for the PeripheralTask to stop...");
                    // If the task does not finish within ten seconds, or ends canceled, this throws
                    // OperationCanceledException, which is logged and the teardown continues.
                    try
                    {
                        await PeripheralTask.WaitAsync(waitCancellationToken);
                        // Reached only after the task has completed, which Dispose requires.
                        PeripheralTask.Dispose();
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Information("PeripheralTask was canceled or did not stop in time");
                    }
                }
                else
                {
                    Log.Information("PeripheralTask is null");
                }

                PeripheralInstance = null;

                if (TransportInstance != null)
                {
                    Log.Information("TransportInstance is not null");
                    
                    try
                    {
                        await TransportInstance.Disconnect(waitCancellationToken);
                        await TransportInstance.DisposeAsync();
                    }
                    catch (NullReferenceException)
                    {
                        Log.Information("TransportInstance became null after the check");
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Exception in Disconnect for TransportInstance");
                    }

                    // Cleared even when Disconnect or DisposeAsync threw, so a later Stop skips
                    // the transport.
                    TransportInstance = null;
                }
                else
                {
                    Log.Information("TransportInstance is null");
                }

                CancellationTokenSource = null;

                Log.Information("Stopped peripheral: {Description}", PeripheralType.Name);
            }
            catch (OperationCanceledException)
            {
                Log.Information("Canceled stopping peripheral: {Description}", PeripheralType.Name);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in stopping peripheral: {Description}", PeripheralType.Name);
            }
        }
    }
}
