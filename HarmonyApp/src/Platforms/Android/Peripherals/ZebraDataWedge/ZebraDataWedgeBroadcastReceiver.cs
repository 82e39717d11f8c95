/*
 * Drives a barcode scanner service through Android broadcast intents and turns its replies and
 * scan data into app events. Each outgoing command carries a random command identifier. The
 * awaiting senders subscribe to resultActionReceived and finish when OnReceive reports a result
 * with that identifier, or after five seconds. The waits in Configure can only finish early if
 * this instance receives the replies, as it does after RegisterReceiver. The GET_CONFIG reply
 * fills getConfigDictionary, which ConfigureBarcode then uses to decide which decoder keys it may
 * send. BarcodeRead toggles a soft scan and the isReading flag, which OnReceive clears when scan
 * data or an IDLE status arrives.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using HarmonyCommon.Constants;
using HarmonyCommon.Extensions;
using HarmonyCommon.Models.ReadPoints.Actions;
using Java.Util;
using Serilog;
using Application = Android.App.Application;

namespace HarmonyApp.Platforms.Android.Peripherals.ZebraDataWedge;

/// <summary>
///     This <see cref="BroadcastReceiver" /> listens to result intents from the Zebra DataWedge package and turn them into
///     the correct <see cref="BarcodeActionParameters" />, so the <see cref="GenericReader" /> can provide it to an
///     <see cref="IAction" />.
///     One instance of this class has to exists to listen to barcodes received when the application currently isn't open.
///     This is needed to start the application, if an appropriate intent-filter is added to the Android manifest. If the
///     filter specifies e.g. activities, then the application will be started when that activity is opened.
/// </summary>
public class ZebraDataWedgeBroadcastReceiver : BroadcastReceiver
{
    /// <summary>
    /// Shared prefix for the constants below, which are built by interpolation at compile time; for
    /// example DataWedgeResultGetConfig becomes "com.symbol.datawedge.api.RESULT_GET_CONFIG".
    /// </summary>
    private const string DataWedge = "com.symbol.datawedge.api.";
    private const string DataWedgeResult = $"{DataWedge}RESULT_";
    private const string DataWedgeAction = $"{DataWedge}ACTION";
    public const string DataWedgeResultAction = $"{DataWedgeResult}ACTION";
    private const string DataWedgeNotification = $"{DataWedge}NOTIFICATION";
    private const string DataWedgeNotificationType = $"{DataWedge}NOTIFICATION_TYPE";
    public const string DataWedgeNotificationAction = $"{DataWedge}NOTIFICATION_ACTION";
    private const string DataWedgeApplicationName = $"{DataWedge}APPLICATION_NAME";
    private const string DataWedgeExtraDeleteProfile = $"{DataWedge}DELETE_PROFILE";
    private const string DataWedgeExtraSetConfig = $"{DataWedge}SET_CONFIG";
    private const string DataWedgeExtraGetConfig = $"{DataWedge}GET_CONFIG";
    private const string DataWedgeExtraSoftScanTrigger = $"{DataWedge}SOFT_SCAN_TRIGGER";
    private const string DataWedgeExtraRegisterForNotification = $"{DataWedge}REGISTER_FOR_NOTIFICATION";
    /// <summary>
    /// Action that the INTENT output plugin is told to use in Configure, so scanned data comes back
    /// to OnReceive under this action.
    /// </summary>
    public const string DataCaptureActionResult = "com.zebra.datacapture1.ACTION";
    public const string DataWedgeResultGetConfig = $"{DataWedgeResult}GET_CONFIG";
    /// <summary>
    /// Name of the profile that is created, updated and deleted, and also the prefix of every
    /// command identifier.
    /// </summary>
    private const string HarmonyProfile = "HarmonyProfile";
    private static readonly ILogger Log = Serilog.Log.ForContext<ZebraDataWedgeBroadcastReceiver>();
    /// <summary>
    /// Filled by OnReceive from the PARAM_LIST entries of a GET_CONFIG reply, keyed by parameter
    /// name. ConfigureBarcode only sends decoder keys found here. While it is empty, no decoder is
    /// switched on or off and each key is logged as unsupported.
    /// </summary>
    private readonly Dictionary<string, string> getConfigDictionary = new();

    /// <summary>
    /// Maps each configurable barcode type to the suffix of its decoder parameter; ConfigureBarcode
    /// prefixes it with "decoder_", so QrCode becomes "decoder_qrcode". Some types that OnReceive
    /// can report, such as Iata2Of5, Ean128 and Webcode, have no entry here and so can't be
    /// switched on or off.
    /// </summary>
    private readonly Dictionary<BarcodeType, string> barcodeTypeToKey = new()
    {
        { BarcodeType.AustralianPostal, "australian_postal" },
        { BarcodeType.Aztec, "aztec" },
        { BarcodeType.CanadianPostal, "canadian_postal" },
        { BarcodeType.Chinese2Of5, "chinese_2of5" },
        { BarcodeType.Codabar, "codabar" },
        { BarcodeType.Code11, "code11" },
        { BarcodeType.Code32, "code32" },
        { BarcodeType.Code39, "code39" },
        { BarcodeType.Code93, "code93" },
        { BarcodeType.Code128, "code128" },
        { BarcodeType.CompositeAb, "composite_ab" },
        { BarcodeType.CompositeC, "composite_c" },
        { BarcodeType.DataMatrix, "datamatrix" },
        { BarcodeType.Discrete2Of5, "d2of5" },
        { BarcodeType.DotCode, "dotcode" },
        { BarcodeType.DutchPostal, "dutch_postal" },
        { BarcodeType.Ean8, "ean8" },
        { BarcodeType.Ean13, "ean13" },
        { BarcodeType.FinnishPostal4s, "finnish_postal_4s" },
        { BarcodeType.GridMatrix, "grid_matrix" },
        { BarcodeType.Gs1DataBar, "gs1_databar" },
        { BarcodeType.Gs1DataBarLimited, "gs1_databar_lim" },
        { BarcodeType.Gs1DataBarExpanded, "gs1_databar_exp" },
        { BarcodeType.Gs1DataMatrix, "gs1_datamatrix" },
        { BarcodeType.Gs1QrCode, "gs1_qrcode" },
        { BarcodeType.Hanxin, "hanxin" },
        { BarcodeType.Interleaved2Of5, "i2of5" },
        { BarcodeType.JapanesePostal, "japanese_postal" },
        { BarcodeType.Korean3Of5, "korean_3of5" },
        { BarcodeType.Mailmark, "mailmark" },
        { BarcodeType.Matrix2Of5, "matrix_2of5" },
        { BarcodeType.MaxiCode, "maxicode" },
        { BarcodeType.MicroPdf, "micropdf" },
        { BarcodeType.MicroQr, "microqr" },
        { BarcodeType.Msi, "msi" },
        { BarcodeType.Ocr, "ocr_a" },
        { BarcodeType.Pdf417, "pdf417" },
        { BarcodeType.QrCode, "qrcode" },
        { BarcodeType.Tlc39, "tlc39" },
        { BarcodeType.Trioptic3Of9, "trioptic39" },
        { BarcodeType.UkPostal, "uk_postal" },
        { BarcodeType.UsPlanet, "usplanet" },
        { BarcodeType.UsPostNet, "uspostnet" },
        { BarcodeType.UpcA, "upca" },
        { BarcodeType.UpcE0, "upce0" },
        { BarcodeType.UpcE1, "upce1" },
        { BarcodeType.Us4State, "us4state" },
        { BarcodeType.Us4StateFics, "us4state_fics" },
    };

    /// <summary>
    /// Own package name, used to associate the profile with this app and to register for
    /// notifications.
    /// </summary>
    private readonly string packageName;
    /// <summary>
    /// Only used to make command identifiers, for example "HarmonyProfile" followed by a
    /// non-negative int from Next().
    /// </summary>
    private readonly Random randomNumberGenerator;

    /// <summary>
    /// Set by BarcodeRead when it starts a scan, and cleared by OnReceive when scan data arrives or
    /// when an IDLE status arrives during a scan.
    /// </summary>
    private bool isReading;
    /// <summary>
    /// Multicast callback that OnReceive invokes with the command identifier of each result; every
    /// pending SendActionIntentAndWaitForReply call adds its own filter and removes it when done.
    /// </summary>
    private Action<string>? resultActionReceived;
    /// <summary>
    /// Receives every SCANNER_STATUS value; only ConfigureBarcode subscribes, while it waits for
    /// IDLE after changing decoders.
    /// </summary>
    private Action<string>? statusReceived;

    public ZebraDataWedgeBroadcastReceiver()
    {
        // Both values are asserted non-null, so construction assumes a running Android application
        // context.
        packageName = Application.Context.ApplicationInfo!.PackageName!;
        randomNumberGenerator = new Random();
    }

    /// <summary>If a barcode is read, this action is called together with the <see cref="BarcodeActionParameters" />.</summary>
    public event Action<BarcodeActionParameters>? OnBarcodeRead;

    /// <summary>If no barcode is read, because the read failed, this action is invoked.</summary>
    public event Action? OnNoBarcodeRead;

    /// <summary>
    ///     Used to send an intent with an extra string value. There is no use in setting a <see cref="Bundle" />, when
    ///     using the extra key of <see cref="DataWedgeExtraGetConfig" />
    /// </summary>
    /// <param name="extraKey">The extra's key value that is used in the intent.</param>
    /// <param name="extraValue">The extra's value that is used in the intent.</param>
    /// <param name="cancellationToken"></param>
    private async Task SendActionAndWaitForReply(string extraKey, string extraValue,
        CancellationToken cancellationToken)
    {
        // Only the extra is set here; the action, SEND_RESULT flag and command identifier are
        // added by SendActionIntentAndWaitForReply.
        var intent = new Intent();
        intent.PutExtra(extraKey, extraValue);
        await SendActionIntentAndWaitForReply(intent, cancellationToken);
    }

    /// <summary>Sending an intent with a certain <see cref="Bundle" /> and wait for a reply.</summary>
    /// <param name="extraKey">The extra key to be used in the intent.</param>
    /// <param name="extras">The bundle value to be used in the intent.</param>
    /// <param name="cancellationToken"></param>
    private async Task SendActionAndWaitForReply(string extraKey, Bundle? extras, CancellationToken cancellationToken)
    {
        // Same as the string overload, but the extra is a Bundle, which is how the config and
        // notification commands pass nested settings.
        var intent = new Intent();
        intent.PutExtra(extraKey, extras);
        await SendActionIntentAndWaitForReply(intent, cancellationToken);
    }

    /// <summary>Sends an Android intent and doesn't care about the result.</summary>
    /// <param name="extraKey">The extra key to be used in the intent.</param>
    /// <param name="extraValue">The extra valye to be used in the intent.</param>
    private void SendActionAndForget(string extraKey, string extraValue)
    {
        // No handler is subscribed, so the reply, which is still requested with SEND_RESULT,
        // reaches OnReceive and is only logged there.
        var intent = new Intent();
        intent.PutExtra(extraKey, extraValue);
        intent.SetAction(DataWedgeAction);
        intent.PutExtra("SEND_RESULT", "true");
        // The identifier is built the same way as in the awaited path, so the reply logs look the
        // same even though no one waits for it.
        var commandIdentifier = $"{HarmonyProfile}{randomNumberGenerator.Next().ToString()}";
        intent.PutExtra("COMMAND_IDENTIFIER", commandIdentifier);
        Application.Context.SendBroadcast(intent);
    }

    /// <summary>Sends an Android intent and doesn't care about the result.</summary>
    /// <param name="extraKey">The extra key to be used in the intent.</param>
    /// <param name="extras">The bundle value to be used in the intent.</param>
    private void SendActionAndForget(string extraKey, Bundle extras)
    {
        // Bundle variant of the string overload above, with the same action, result request and
        // identifier steps.
        var intent = new Intent();
        intent.PutExtra(extraKey, extras);
        intent.SetAction(DataWedgeAction);
        intent.PutExtra("SEND_RESULT", "true");
        var commandIdentifier = $"{HarmonyProfile}{randomNumberGenerator.Next().ToString()}";
        intent.PutExtra("COMMAND_IDENTIFIER", commandIdentifier);
        Application.Context.SendBroadcast(intent);
    }

    /// <summary>
    /// Sends the intent and returns once a result carrying its command identifier arrives, or once
    /// five seconds pass, whichever is first. The caller cannot tell which of the two happened.
    /// Non-cancellation exceptions are logged and swallowed.
    /// </summary>
    private async Task SendActionIntentAndWaitForReply(Intent? intent, CancellationToken cancellationToken)
    {
        // Callers in this class always pass an intent; a null one would still be sent, carrying
        // only the action and the two extras below.
        intent ??= new Intent();
        intent.SetAction(DataWedgeAction);
        intent.PutExtra("SEND_RESULT", "true");

        // The random suffix lets concurrent waiters tell their own replies apart, since all of
        // them share one resultActionReceived delegate.
        var commandIdentifier = $"{HarmonyProfile}{randomNumberGenerator.Next().ToString()}";
        intent.PutExtra("COMMAND_IDENTIFIER", commandIdentifier);

        // Completed at most once; TrySetResult returns false if a second reply with the same
        // identifier arrives before unsubscribing, which only causes the warning below.
        var correctMessageReceivedTask = new TaskCompletionSource<bool>();

        // local method that sets the result if the right CommandIdentifier is received
        void ResultActionReceived(string receivedCommandIdentifier)
        {
            // Replies to other commands, including the GET_CONFIG path that passes the action
            // string instead of an identifier, are ignored here.
            if (receivedCommandIdentifier != commandIdentifier)
            {
                return;
            }

            Log.Information("Received reply to intent with commandIdentifier {CommandIdentifier}",
                commandIdentifier);
            if (!correctMessageReceivedTask.TrySetResult(true))
            {
                Log.Warning("It was not possible to set the result that the correct message was received");
            }
        }

        try
        {
            // A delay if the message is not received after the send
            var timeOutTask = Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);

            // Subscribing before SendBroadcast means a reply that arrives before the await below
            // is still seen.
            resultActionReceived += ResultActionReceived;

            // Send intent to Zebra DataWedge
            Application.Context.SendBroadcast(intent);
            Log.Information(@"Send intent with action {Action} and commandIdentifier {CommandIdentifier}",
                intent.Action, commandIdentifier);

            // Logs each extra of the sent intent at debug level; string extras are unwrapped from
            // Java strings so they print as plain text.
            var extras = intent.Extras;
            var keys = extras?.KeySet();
            if (keys is not null)
            {
                foreach (var key in keys)
                {
                    // Guards against a key from the key set that the bundle no longer holds.
                    if (!extras!.ContainsKey(key))
                    {
                        continue;
                    }

                    var obj = extras.Get(key);
                    if (obj is Java.Lang.String str)
                    {
                        Log.Debug("  Key {Key} with value {Object}", key, str.ToString());
                    }
                    else
                    {
                        Log.Debug("  Key {Key} with value {Object} {Type}", key, obj, obj?.GetType());
                    }
                }
            }

            // WhenAny returns whichever task ends first and does not throw when the delay task is
            // cancelled, so cancellation ends the wait early without an exception from this line.
            await Task.WhenAny(correctMessageReceivedTask.Task, timeOutTask);
        }
        catch (TaskCanceledException)
        {
            // Cancellation is passed on to the caller, while every other failure is only logged.
            throw;
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception in sending intent with action {Action} and commandIdentifier {CommandIdentifier}",
                intent.Action, commandIdentifier);
        }
        finally
        {
            // Always unsubscribes, so later replies do not reach a handler whose wait is over.
            resultActionReceived -= ResultActionReceived;
        }
    }

    /// <summary>
    /// Builds the profile bundle that every SET_CONFIG command starts from. With the default mode
    /// the profile is created if missing, and callers pass "UPDATE" to change an existing one.
    /// </summary>
    private Bundle GetBaseProfileConfig(string configMode = "CREATE_IF_NOT_EXIST")
    {
        var profileConfig = new Bundle();
        profileConfig.PutString("PROFILE_NAME", HarmonyProfile);
        profileConfig.PutString("PROFILE_ENABLED", "true");
        profileConfig.PutString("CONFIG_MODE", configMode);

        // On devices other than TC20 and MC33, the bundle also carries an RFID plugin with input
        // turned off. A caller that later puts its own PLUGIN_CONFIG replaces that entry, so in
        // Configure only the first SET_CONFIG sends the RFID setting.
        if (!DeviceInformation.ZebraModel.Equals(ZebraModel.Tc20) &&
            !DeviceInformation.ZebraModel.Equals(ZebraModel.Mc33))
        {
            var pluginConfigRfid = new Bundle();
            pluginConfigRfid.PutString("PLUGIN_NAME", "RFID");
            var rfidParamList = new Bundle();
            rfidParamList.PutString("rfid_input_enabled", "false");
            pluginConfigRfid.PutBundle("PARAM_LIST", rfidParamList);
            profileConfig.PutBundle("PLUGIN_CONFIG", pluginConfigRfid);
        }

        return profileConfig;
    }

    /// <summary>
    /// Runs the setup steps in a fixed order, each waiting up to five seconds for its reply. The
    /// steps are: read the current config, delete and recreate the profile, switch on intent
    /// output, register for scanner status, then set the decoders. ConfigureBarcode depends on the
    /// first step for its supported keys and on the status registration for its IDLE wait.
    /// </summary>
    public async Task Configure(CancellationToken cancellationToken)
    {
        Log.Information("Start configuring Zebra barcode...");

        try
        {
            var pluginConfig = new Bundle();
            pluginConfig.PutString("PROFILE_NAME", HarmonyProfile);
            
            var pluginNameConfigs = new Bundle();
            pluginNameConfigs.PutStringArrayList("PLUGIN_NAME",
                new List<string>
                {
                    "BARCODE",
                    "RFID",
                });
            pluginConfig.PutBundle("PLUGIN_CONFIG", pluginNameConfigs);
            
            // The reply is handled in OnReceive, which fills getConfigDictionary with the BARCODE
            // and RFID parameters that ConfigureBarcode later checks against.
            await SendActionAndWaitForReply(DataWedgeExtraGetConfig, pluginConfig, cancellationToken);
            
            // Deleting first means the create below starts from a fresh profile. A reply saying
            // the profile was not found is logged by OnReceive as information, not as an error.
            await SendActionAndWaitForReply(DataWedgeExtraDeleteProfile, HarmonyProfile, cancellationToken);

            // Make the base
            var baseProfileConfig = GetBaseProfileConfig();

            var appConfig = new Bundle();
            appConfig.PutString("PACKAGE_NAME", packageName);
            // The "*" entry associates every activity of this package with the profile.
            appConfig.PutStringArray("ACTIVITY_LIST", new[] { "*" });
            baseProfileConfig.PutParcelableArray("APP_LIST", new IParcelable[] { appConfig });
            await SendActionAndWaitForReply(DataWedgeExtraSetConfig, baseProfileConfig, cancellationToken);

            // Configure intent output for captured data to be sent to Harmony application. 
            var pluginConfigIntentOutput = new Bundle();
            pluginConfigIntentOutput.PutString("PLUGIN_NAME", "INTENT");
            var intentOutputParamList = new Bundle();
            intentOutputParamList.PutString("intent_output_enabled", "true");
            // Scans are delivered with DataCaptureActionResult as their action, which is the
            // action OnReceive turns into OnBarcodeRead.
            intentOutputParamList.PutString("intent_action", DataCaptureActionResult);
            intentOutputParamList.PutString("intent_delivery", "2");
            pluginConfigIntentOutput.PutBundle("PARAM_LIST", intentOutputParamList);
            // Update mode changes only the given plugin of the profile made above; this
            // PLUGIN_CONFIG replaces any RFID entry from the base bundle.
            var pluginConfigIntentOutputConfig = GetBaseProfileConfig("UPDATE");
            pluginConfigIntentOutputConfig.PutBundle("PLUGIN_CONFIG", pluginConfigIntentOutput);
            await SendActionAndWaitForReply(DataWedgeExtraSetConfig, pluginConfigIntentOutputConfig,
                cancellationToken);
            
            // Register for notifications
            var registerNotifications = new Bundle();
            // Without this registration no SCANNER_STATUS notifications arrive, so neither the
            // IDLE wait in ConfigureBarcode nor OnNoBarcodeRead would ever be triggered.
            registerNotifications.PutString(DataWedgeApplicationName, packageName);
            registerNotifications.PutString(DataWedgeNotificationType, "SCANNER_STATUS");
            await SendActionAndWaitForReply(DataWedgeExtraRegisterForNotification, registerNotifications,
                cancellationToken);

            await ConfigureBarcode(HarmonyCommon.Constants.Barcode.DefaultTypes, cancellationToken);

            Log.Information("Finished configuring Zebra barcode");
        }
        catch (TaskCanceledException e)
        {
            // Cancellation and all other errors stop the remaining steps but are logged instead of
            // thrown, so callers always see normal completion.
            Log.Warning(e, "Configuring the barcode scanner was cancelled");
        }
        catch (Exception e)
        {
            Log.Error(e, "Error in setting-up DataWedge");
        }
    }

    public async Task StopReadingIfReading()
    {
        // Sent regardless of isReading and without cancellation, and isReading is left unchanged
        // here; it is cleared only when data or an IDLE status reaches OnReceive.
        await SendActionAndWaitForReply(DataWedgeExtraSoftScanTrigger, "STOP_SCANNING", CancellationToken.None);
    }

    /// <summary>
    ///     Set the barcodes for Zebra DataWedge.
    /// </summary>
    /// <param name="enabledBarcodes">All barcodes that should be read.</param>
    /// <param name="cancellationToken">If cancellation is requested, the configuration is stopped.</param>
    public async Task ConfigureBarcode(List<BarcodeType> enabledBarcodes, CancellationToken cancellationToken)
    {
        // Can be called again after Configure to change the enabled set; each call resets the
        // barcode plugin with RESET_CONFIG before applying this list.
        Log.Information("Configuring barcodes: {@EnabledBarcodes}", enabledBarcodes);

        try
        {
            var pluginConfig = new Bundle();
            pluginConfig.PutString("PLUGIN_NAME", "BARCODE");
            pluginConfig.PutString("RESET_CONFIG", "true");

            // Enable the requested barcode types and disable the others.
            var paramList = new Bundle();

            // Every known type gets an explicit true or false, so types missing from
            // enabledBarcodes are switched off. An empty list switches off every supported
            // decoder.
            foreach (var keyPair in barcodeTypeToKey)
            {
                var key = $"decoder_{keyPair.Value}";
                var enabled = enabledBarcodes.Contains(keyPair.Key);
                // A key is only sent if the last GET_CONFIG reply listed it; for example
                // "decoder_hanxin" is skipped and logged when the device did not report it.
                if (getConfigDictionary.ContainsKey(key))
                {
                    paramList.PutString(key, enabled ? "true" : "false");
                }
                else
                {
                    Log.Information("Unsupported key: {Key}", key);
                }
            }

            // These values are sent as given; the numbers are passed through unchanged as strings.
            paramList.PutString("scanner_selection", "auto");
            paramList.PutString("barcode_trigger_mode", "0");
            paramList.PutString("aim_type", "6");
            paramList.PutString("aim_timer", "5000");
            paramList.PutString("beam_timer", "5000");

            pluginConfig.PutBundle("PARAM_LIST", paramList);

            // Update mode applies this plugin to the existing profile; the base bundle's RFID
            // entry is replaced by the barcode plugin.
            var barcodeProfileConfig = GetBaseProfileConfig("UPDATE");
            barcodeProfileConfig.PutBundle("PLUGIN_CONFIG", pluginConfig);

            var correctMessageReceivedTask = new TaskCompletionSource<bool>();

            void StatusReceived(string status)
            {
                // Any IDLE status counts, including one not caused by this config change.
                if (status != "IDLE")
                {
                    return;
                }

                Log.Information("Received IDLE");
                if (!correctMessageReceivedTask.TrySetResult(true))
                {
                    Log.Warning("It was not possible to set the result that the correct status was received");
                }
            }

            try
            {
                // The delay starts before the command is sent, and the reply wait inside it can
                // itself take up to five seconds. So the extra wait for IDLE after the reply is
                // what is left of the same five seconds.
                var timeOutTask =
                    Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);
                // Subscribing before sending ensures an IDLE status that arrives during the reply
                // wait still completes the task.
                statusReceived += StatusReceived;
                await SendActionAndWaitForReply(DataWedgeExtraSetConfig, barcodeProfileConfig, cancellationToken);
                await Task.WhenAny(correctMessageReceivedTask.Task, timeOutTask);
                Log.Information("Configuring barcodes done");
            }
            finally
            {
                // Removed in every case, so later status changes no longer reach this finished
                // wait.
                statusReceived -= StatusReceived;
            }
        }
        catch (TaskCanceledException e)
        {
            // As in Configure, failures are logged and swallowed, so callers cannot tell whether
            // the decoders were applied.
            Log.Warning(e, "Configuring the barcode scanner barcodes was cancelled");
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception in configuring barcodes");
        }
    }


    /// <summary>Register this <see cref="BroadcastReceiver" /> to receive intent events.</summary>
    public void RegisterReceiver()
    {
        // Covers command results, notifications and scan data. The second capture action matches
        // none of OnReceive's branches, so such intents end in its "Unknown action" log.
        var intentFilter = new IntentFilter();
        intentFilter.AddAction(DataWedgeNotificationAction);
        intentFilter.AddAction(DataWedgeResultAction);
        intentFilter.AddCategory(Intent.CategoryDefault);

        intentFilter.AddAction(DataCaptureActionResult);
        intentFilter.AddAction("com.zebra.datacapture1.service.ACTION");

        // Exported so that broadcasts sent by the scanner service, which runs in another package,
        // can reach this receiver.
        Application.Context.RegisterReceiver(this, intentFilter, ReceiverFlags.Exported);
    }

    /// <summary>Unregister the receiver.</summary>
    public void UnregisterReceiver()
    {
        // Android throws when the receiver is not currently registered, so calling this twice or
        // before registering has no effect.
        try
        {
            Application.Context.UnregisterReceiver(this);
        }
        catch (Java.Lang.IllegalArgumentException)
        {
            // receiver not registered
        }
    }

    /// <summary>
    /// Dispatches on the intent action: command results and GET_CONFIG data, scanned data, and
    /// scanner notifications. Each branch returns when done, and an action outside these falls
    /// through to the error log at the end.
    /// </summary>
    public override void OnReceive(Context? context, Intent? intent)
    {
        if (intent is null)
        {
            return;
        }

        Log.Information("Receive DataWedge intent: {Action} {Intent}", intent.Action, intent.Extras);

        if (intent.Action == DataWedgeResultAction)
        {
            // GET_CONFIG replies are handled on their own and return early, so the identifier
            // handling and result logging below do not run for them.
            if (intent.HasExtra(DataWedgeResultGetConfig))
            {
                // Handle GET-CONFIG
                var profileConfigData = intent.GetBundleExtra(DataWedgeResultGetConfig);
                if (profileConfigData is not null)
                {
                    var profileName = profileConfigData.GetString("PROFILE_NAME");
                    var profileEnabled = profileConfigData.GetString("PROFILE_ENABLED");
                    Log.Information(
                        "Receiving GET_CONFIG for profile {ProfileName} which is enabled {ProfileEnabled}", profileName,
                        profileEnabled);

                    // The plugin config is read as a Java list of bundles, one per plugin
                    // requested in Configure; entries that aren't bundles are skipped.
                    var pluginConfigData = profileConfigData.Get("PLUGIN_CONFIG");
                    if (pluginConfigData is not null)
                    {
                        // Log the Zebra DataWedge barcode configuration so that we can set the active barcode scan
                        // configuration 
                        foreach (var pluginNameConfigData in
                                 pluginConfigData.JavaCast<Java.Util.ArrayList>()!.ToArray()!)
                        {
                            if (pluginNameConfigData is Bundle pluginNameConfigBundle)
                            {
                                var pluginName = pluginNameConfigBundle.GetString("PLUGIN_NAME");
                                var scannerStatus = pluginNameConfigBundle.GetString("SCANNER_STATUS");
                                Log.Information(" plug-in {PluginName} with status {ScannerStatus}", pluginName,
                                    scannerStatus);

                                var paramList = pluginNameConfigBundle.GetBundle("PARAM_LIST");
                                if (paramList is not null)
                                {
                                    var keys = paramList.KeySet();
                                    if (keys is not null)
                                    {
                                        foreach (var key in keys)
                                        {
                                            var value = paramList.GetString(key);
                                            Log.Debug("  key {Key}, value {Value}", key, value);
                                            // Keys from later plugins overwrite equal keys from
                                            // earlier ones, and non-string values come back as
                                            // null, which is stored as is.
                                            getConfigDictionary[key] = value!;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Passes the action constant rather than the reply's identifier;
                // ResultActionReceived only completes a waiter whose identifier equals the string
                // it receives.
                resultActionReceived?.Invoke(DataWedgeAction);
                return;
            }

            var command = intent.GetStringExtra("COMMAND");
            var commandIdentifier = intent.GetStringExtra("COMMAND_IDENTIFIER");
            var result = intent.GetStringExtra("RESULT");

            // Invoke the result received (if any), so the task waiting for the message is released
            resultActionReceived?.Invoke(commandIdentifier!);

            var info = new Dictionary<string, string?>();
            // ReSharper disable once CanSimplifyDictionaryLookupWithTryAdd
            if (intent.HasExtra("RESULT_INFO"))
            {
                var resultInfo = intent.GetBundleExtra("RESULT_INFO");
                var keys = resultInfo?.KeySet();
                if (keys is not null)
                {
                    foreach (var key in keys)
                    {
                        var infoValue = resultInfo!.GetString(key);
                        // Bundle keys are unique, so Add cannot meet a duplicate here.
                        info.Add(key!, infoValue);
                    }
                }
            }

            // Results without a RESULT value are not logged.
            if (string.IsNullOrEmpty(result))
            {
                return;
            }

            var logLevel = Serilog.Events.LogEventLevel.Information;
            // Logged as an error only when the result is not SUCCESS and a RESULT_CODE other than
            // the three listed ones is present. For example, FAILURE with PROFILE_NOT_FOUND, which
            // the delete step in Configure can produce, stays at information level, and a failure
            // without any RESULT_CODE is also logged as information.
            if (!result.Equals("SUCCESS") && info.TryGetValue("RESULT_CODE", out var resultCode) &&
                !resultCode!.Equals("APP_ALREADY_ASSOCIATED") && !resultCode.Equals("PROFILE_NOT_FOUND") &&
                !resultCode.Equals("UNKNOWN"))
            {
                logLevel = Serilog.Events.LogEventLevel.Error;
            }

            Log.Write(logLevel,
                "Received Zebra DataWedge result for command {Command} with identifier {CommandIdentifier} and result {Result} with info {@ResultInfo}",
                command, commandIdentifier, result, info);
            return;
        }

        if (intent.Action == DataCaptureActionResult)
        {
            // Cleared before the events fire, so the IDLE status that follows a scan does not also
            // raise OnNoBarcodeRead.
            isReading = false;
            var decodedData = intent
                .GetStringExtra("com.symbol.datawedge.data_string");
            var decodedLabelType = intent.GetStringExtra("com.symbol.datawedge.label_type");
            Log.Information(
                @"Zebra DataWedge data: {DecodedData}, label type {DecodedLabelType}",
                decodedData, decodedLabelType);

            // A label type that is missing or not listed, for example null, maps to Undefined, so
            // every scan still raises OnBarcodeRead.
            var barcodeType = decodedLabelType switch
            {
                "LABEL-TYPE-CODE39" => BarcodeType.Code39,
                "LABEL-TYPE-CODABAR" => BarcodeType.Codabar,
                "LABEL-TYPE-CODE128" => BarcodeType.Code128,
                "LABEL-TYPE-D2OF5" => BarcodeType.Discrete2Of5,
                "LABEL-TYPE-IATA2OF5" => BarcodeType.Iata2Of5,
                "LABEL-TYPE-I2OF5" => BarcodeType.Interleaved2Of5,
                "LABEL-TYPE-CODE93" => BarcodeType.Code93,
                "LABEL-TYPE-UPCA" => BarcodeType.UpcA,
                "LABEL-TYPE-UPCE0" => BarcodeType.UpcE0,
                "LABEL-TYPE-UPCE1" => BarcodeType.UpcE1,
                "LABEL-TYPE-EAN8" => BarcodeType.Ean8,
                "LABEL-TYPE-EAN13" => BarcodeType.Ean13,
                "LABEL-TYPE-MSI" => BarcodeType.Msi,
                "LABEL-TYPE-EAN128" => BarcodeType.Ean128,
                "LABEL-TYPE-TRIOPTIC39" => BarcodeType.Trioptic3Of9,
                "LABEL-TYPE-BOOKLAND" => BarcodeType.BooklandEan,
                "LABEL-TYPE-COUPON" => BarcodeType.Coupon,
                "LABEL-TYPE-DATABAR-COUPON" => BarcodeType.DatabarCoupon,
                "LABEL-TYPE-ISBT128" => BarcodeType.Isbt128,
                "LABEL-TYPE-CODE32" => BarcodeType.Code32,
                "LABEL-TYPE-PDF417" => BarcodeType.Pdf417,
                "LABEL-TYPE-MICROPDF" => BarcodeType.MicroPdf,
                "LABEL-TYPE-TLC39" => BarcodeType.Tlc39,
                "LABEL-TYPE-CODE11" => BarcodeType.Code11,
                "LABEL-TYPE-MAXICODE" => BarcodeType.MaxiCode,
                "LABEL-TYPE-DATAMATRIX" => BarcodeType.DataMatrix,
                "LABEL-TYPE-QRCODE" => BarcodeType.QrCode,
                "LABEL-TYPE-GS1-DATABAR" => BarcodeType.Gs1DataBar,
                "LABEL-TYPE-GS1-DATABAR-LIM" => BarcodeType.Gs1DataBarLimited,
                "LABEL-TYPE-GS1-DATABAR-EXP" => BarcodeType.Gs1DataBarExpanded,
                "LABEL-TYPE-USPOSTNET" => BarcodeType.UsPostNet,
                "LABEL-TYPE-USPLANET" => BarcodeType.UsPlanet,
                "LABEL-TYPE-UKPOSTAL" => BarcodeType.UkPostal,
                "LABEL-TYPE-JAPPOSTAL" => BarcodeType.JapanesePostal,
                "LABEL-TYPE-AUSPOSTAL" => BarcodeType.AustralianPostal,
                "LABEL-TYPE-DUTCHPOSTAL" => BarcodeType.DutchPostal,
                "LABEL-TYPE-FINNISHPOSTAL-4S" => BarcodeType.FinnishPostal4s,
                "LABEL-TYPE-CANPOSTAL" => BarcodeType.CanadianPostal,
                "LABEL-TYPE-CHINESE-2OF5" => BarcodeType.Chinese2Of5,
                "LABEL-TYPE-AZTEC" => BarcodeType.Aztec,
                "LABEL-TYPE-MICROQR" => BarcodeType.MicroQr,
                "LABEL-TYPE-US4STATE" => BarcodeType.Us4State,
                "LABEL-TYPE-US4STATE-FICS" => BarcodeType.Us4StateFics,
                "LABEL-TYPE-COMPOSITE-AB" => BarcodeType.CompositeAb,
                "LABEL-TYPE-COMPOSITE-C" => BarcodeType.CompositeC,
                "LABEL-TYPE-WEBCODE" => BarcodeType.Webcode,
                "LABEL-TYPE-SIGNATURE" => BarcodeType.Signature,
                "LABEL-TYPE-KOREAN-3OF5" => BarcodeType.Korean3Of5,
                "LABEL-TYPE-MATRIX-2OF5" => BarcodeType.Matrix2Of5,
                "LABEL-TYPE-OCR" => BarcodeType.Ocr,
                "LABEL-TYPE-HANXIN" => BarcodeType.Hanxin,
                "LABEL-TYPE-MAILMARK" => BarcodeType.Mailmark,
                "LABEL-TYPE-GS1-DATAMATRIX" => BarcodeType.Gs1DataMatrix,
                "LABEL-TYPE-GS1-QRCODE" => BarcodeType.Gs1QrCode,
                "LABEL-TYPE-DOTCODE" => BarcodeType.DotCode,
                "LABEL-TYPE-GRIDMATRIX" => BarcodeType.GridMatrix,
                "LABEL-TYPE-UNDEFINED" => BarcodeType.Undefined,
                _ => BarcodeType.Undefined
            };

            // Value is passed as received and may be null if the intent carries no data string.
            OnBarcodeRead?.Invoke(new BarcodeActionParameters
            {
                Type = barcodeType,
                Value = decodedData
            });
            return;
        }

        if (intent.Action == DataWedgeNotificationAction)
        {
            // Notifications without the notification bundle are ignored without logging.
            if (intent.HasExtra(DataWedgeNotification))
            {
                var notificationExtras = intent.GetBundleExtra(DataWedgeNotification);
                var notificationType = notificationExtras?.GetString("NOTIFICATION_TYPE");
                switch (notificationType)
                {
                    case "SCANNER_STATUS":
                        var status = notificationExtras!.GetString("STATUS");
                        Log.Information(
                            "ScannerStatusNotification, status: {Status}, profileName: {ProfileName}", status,
                            notificationExtras.GetString("PROFILE_NAME"));

                        // Callback that is used to process the enabled barcodes
                        statusReceived?.Invoke(status!);

                        // A scan that ends in IDLE without data still has isReading set, since the
                        // data branch clears it; such a scan raises OnNoBarcodeRead once and then
                        // clears the flag.
                        if (!string.IsNullOrEmpty(status) && status.Equals("IDLE") && isReading)
                        {
                            Log.Information("No barcode was read");
                            OnNoBarcodeRead?.Invoke();
                            isReading = false;
                        }

                        break;
                    case "PROFILE_SWITCH":
                        // Only logged; the enabled flag is read as a boolean, while other fields
                        // are read as strings.
                        Log.Information(
                            "ProfileSwitchNotification, name: {Name}, enabled: {Enabled}",
                            notificationExtras!.GetString("PROFILE_NAME"),
                            notificationExtras.GetBoolean("PROFILE_ENABLED"));
                        break;
                    case "CONFIGURATION_UPDATE":
                        Log.Information("Configuration update");
                        break;
                    case "WORKFLOW_STATUS":
                        Log.Information(
                            "WorkflowStatusNotification, status: {Status}, profileName: {ProfileName}",
                            notificationExtras!.GetString("STATUS"),
                            notificationExtras.GetString("PROFILE_NAME"));
                        break;
                    default:
                        Log.Information("Unknown notification type: {NotificationType}", notificationType);
                        break;
                }
            }
        }
        else
        {
            Log.Error("Unknown action {Action}", intent.Action);
        }
    }

    /// <summary>
    /// Toggles the soft scan trigger without waiting for a reply. The first call sets isReading and
    /// starts scanning. A call while reading sends a stop but leaves isReading set, so the IDLE
    /// status that follows can raise OnNoBarcodeRead.
    /// </summary>
    public void BarcodeRead()
    {
        if (isReading)
        {
            // Only send the intent, since the result is sent via the plugin-name
            SendActionAndForget(DataWedgeExtraSoftScanTrigger, "STOP_SCANNING");
        }
        else
        {
            // Only send the intent, since the result is sent via the plugin-name
            isReading = true;
            // isReading is set before the broadcast, so the flag is already in place when data or
            // status intents for this scan arrive.
            SendActionAndForget(DataWedgeExtraSoftScanTrigger, "START_SCANNING");
        }
    }
}
