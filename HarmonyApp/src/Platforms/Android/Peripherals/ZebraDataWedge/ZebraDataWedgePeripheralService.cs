/*
 * Exposes a Zebra DataWedge barcode scanner as a peripheral by relaying a broadcast receiver's
 * barcode and no-barcode events. Connect registers and configures the receiver, and Disconnect
 * unregisters it. ApplySettings sends the symbology list to the receiver only when it differs from
 * the last list sent. BarcodeRead and ApplySettings act only while the connection state is
 * Connected.
 */
using HarmonyApp.Platforms.Android.Transport;
using HarmonyCommon.Constants;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using HarmonyReaderCommon.Enums;
using Serilog;

namespace HarmonyApp.Platforms.Android.Peripherals.ZebraDataWedge
{
    public class ZebraDataWedgePeripheralService : GenericPeripheralService, IPeripheralBarcodeInterface, IAsyncDisposable
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<ZebraDataWedgePeripheralService>();

        private readonly ZebraDataWedgeBroadcastReceiver broadcastReceiver;

        /// <summary>
        /// The last list sent through ConfigureBarcode. It stays null until the first change is
        /// applied, so the first ApplySettings that yields a list always reconfigures.
        /// </summary>
        private List<BarcodeType>? currentBarcodeTypes;

        public event Action? OnNoBarcodeRead;

        public event Action<BarcodeActionParameters>? OnBarcodeRead;

        public ZebraDataWedgePeripheralService(ITransport transport) : base(transport)
        {
            broadcastReceiver = new ZebraDataWedgeBroadcastReceiver();
            // The lambdas read this service's events when raised, so subscribers added after
            // construction still receive reads.
            broadcastReceiver.OnBarcodeRead += (parameters => OnBarcodeRead?.Invoke(parameters));
            broadcastReceiver.OnNoBarcodeRead += (() => OnNoBarcodeRead?.Invoke());

            Log.Information("ZebraDataWedgePeripheral initialised");
        }

        protected override async Task<bool> Connect(CancellationToken cancellationToken)
        {
            Log.Information("Connecting ZebraDataWedge...");

            broadcastReceiver.RegisterReceiver();

            // Let's initialise Zebra datawedge
            await broadcastReceiver.Configure(CancellationToken.None);

            // Let's check cancellation before proceeding
            if (cancellationToken.IsCancellationRequested)
            {
                // Cancellation is checked only after Configure, which runs with
                // CancellationToken.None. The receiver registered above is unregistered before
                // false is returned.
                Log.Information("Canceling connecting ZebraDataWedge...");

                broadcastReceiver.UnregisterReceiver();

                return false;
            }

            Log.Information("ZebraDataWedge connected");

            return true;
        }

        protected override Task Disconnect(CancellationToken cancellationToken)
        {
            Log.Information("Disconnecting ZebraDataWedge...");

            broadcastReceiver.UnregisterReceiver();

            Log.Information("ZebraDataWedge disconnected");

            return Task.CompletedTask;
        }

        public override async Task ApplySettings(SettingsRoot settings)
        {
            if (broadcastReceiver == null)
                return;

            // Settings are ignored until the peripheral is connected, and also once the run token
            // is cancelled. Nothing is stored in those cases, so they have to be applied again
            // later.
            if(ConnectionState != ConnectionStateEnum.Connected)
                return;

            if (RunCancellationToken.IsCancellationRequested)
                return;

            // If we're currently reading we need to stop reading first, then reconfigure
            await broadcastReceiver.StopReadingIfReading();

            // Falls back to the default types when settings, its Barcode section or its Types list
            // is null.
            var currentSettingsBarcodeTypes = settings?.Barcode?.Types ?? HarmonyCommon.Constants.Barcode.DefaultTypes;

            Log.Information("Current barcode types {@Current}", currentBarcodeTypes);
            Log.Information("New barcode types {@New}", currentSettingsBarcodeTypes);

            // Check if our barcode types have changed
            if ((currentBarcodeTypes == null && currentSettingsBarcodeTypes != null) ||
                (currentBarcodeTypes != null && currentSettingsBarcodeTypes != null &&
                 !currentBarcodeTypes.OrderBy(c => c)
                     .SequenceEqual(currentSettingsBarcodeTypes.OrderBy(n => n))))
            {
                // Update
                currentBarcodeTypes = currentSettingsBarcodeTypes;

                // Reached when the sorted lists differ, so order does not matter but duplicates
                // do. For example, [A, B] matches [B, A] but not [A, A, B].
                Log.Information("Reconfiguring barcode types...");

                // Update barcode readers
                await broadcastReceiver.ConfigureBarcode(currentBarcodeTypes, CancellationToken.None);

                Log.Information("Reconfigured barcode types");
            }
            else
            {
                Log.Information("No need to reconfigure barcode types");
            }
        }

        /// <summary>
        /// Does nothing unless connected. The scan result arrives later through the forwarded
        /// receiver events.
        /// </summary>
        public Task BarcodeRead()
        {
            if (broadcastReceiver != null)
            {
                if (ConnectionState == ConnectionStateEnum.Connected)
                {
                    Log.Information("Start reading barcode...");

                    broadcastReceiver.BarcodeRead();
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Releases the receiver before the base class is disposed.
        /// </summary>
        public override ValueTask DisposeAsync()
        {
            broadcastReceiver?.Dispose();

            return base.DisposeAsync();
        }
    }
}
