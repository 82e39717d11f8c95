// Stand-in for Zebra DataWedge, the scanning service of Zebra devices, as apps reach it over broadcasts: it takes the API
// intents (com.symbol.datawedge.api.ACTION), keeps profiles with their plug-in parameters and associated apps, answers
// with result intents, notifies registered apps of the scanner status, and delivers each decoded label as the
// foreground app's profile says (intent output, broadcast). The scanner's window: a label can be put in view
// (LabelInView), and the scan trigger pressed on a label (Scan); a soft scan decodes the label in view or times out.
using Android.Content;
using Android.OS;

namespace Android;

public class DataWedgeApp : BroadcastReceiver
{
    private const string Api = "com.symbol.datawedge.api.";

    /// <summary>The decoders of this scanner, with their defaults.</summary>
    private static readonly string[] Decoders =
    {
        "code128", "code39", "code93", "code11", "codabar", "ean8", "ean13", "upca", "upce0", "upce1", "i2of5", "d2of5",
        "msi", "qrcode", "datamatrix", "pdf417", "micropdf", "aztec", "maxicode", "gs1_databar", "us4state"
    };

    private readonly Context system;
    private readonly Dictionary<string, Profile> profiles = new();
    private readonly HashSet<string> scannerStatusListeners = new();
    private CancellationTokenSource? beam;

    public DataWedgeApp(Context system)
    {
        this.system = system;
        system.RegisterReceiver(this, new IntentFilter(Api + "ACTION"), ReceiverFlags.Exported);
    }

    /// <summary>The label in front of the scanner (code, label type such as "EAN13"), or null.</summary>
    public (string Code, string Type)? LabelInView { get; set; }

    /// <summary>The user presses the scan trigger with this label in front of the scanner.</summary>
    public void Scan(string code, string type) => AndroidHost.Post(() =>
    {
        Notify("SCANNING");
        Decode(code, type);
        Notify("IDLE");
    });

    public override void OnReceive(Context context, Intent intent)
    {
        if (Build.Brand != "Zebra")
        {
            return;
        }

        var (result, code) = ("SUCCESS", (string?)null);
        if (intent.GetBundleExtra(Api + "GET_CONFIG") is { } query)
        {
            Reply(new Intent(Api + "RESULT_ACTION").PutExtra(Api + "RESULT_GET_CONFIG", GetConfig(query)));
        }
        else if (intent.GetStringExtra(Api + "DELETE_PROFILE") is { } name)
        {
            (result, code) = profiles.Remove(name) ? ("SUCCESS", null) : ("FAILURE", "PROFILE_NOT_FOUND");
        }
        else if (intent.GetBundleExtra(Api + "SET_CONFIG") is { } config)
        {
            code = SetConfig(config);
            result = code == null ? "SUCCESS" : "FAILURE";
        }
        else if (intent.GetBundleExtra(Api + "REGISTER_FOR_NOTIFICATION") is { } registration &&
                 registration.GetString(Api + "NOTIFICATION_TYPE") == "SCANNER_STATUS")
        {
            scannerStatusListeners.Add(registration.GetString(Api + "APPLICATION_NAME")!);
        }
        else if (intent.GetStringExtra(Api + "SOFT_SCAN_TRIGGER") is { } trigger)
        {
            SoftScan(trigger == "START_SCANNING" || (trigger == "TOGGLE_SCANNING" && beam == null));
        }

        // queries (GET_CONFIG) answer with their result intent only
        if (intent.GetStringExtra("SEND_RESULT") == "true" && !intent.HasExtra(Api + "GET_CONFIG"))
        {
            var command = intent.Extras!.KeySet().FirstOrDefault(k => k.StartsWith(Api));
            var info = new Bundle();
            info.PutString("RESULT_CODE", code);
            Reply(new Intent(Api + "RESULT_ACTION").PutExtra("COMMAND", command)
                .PutExtra("COMMAND_IDENTIFIER", intent.GetStringExtra("COMMAND_IDENTIFIER")).PutExtra("RESULT", result)
                .PutExtra("RESULT_INFO", info));
        }
    }

    private Bundle GetConfig(Bundle query)
    {
        var name = query.GetString("PROFILE_NAME")!;
        profiles.TryGetValue(name, out var profile);
        var plugins = new List<IParcelable>();
        foreach (var plugin in query.GetBundle("PLUGIN_CONFIG")?.Get("PLUGIN_NAME") is Java.Util.ArrayList names
                     ? names.ToArray().Select(n => n.ToString()!) : new[] { "BARCODE" })
        {
            var paramList = new Bundle();
            foreach (var (key, value) in profile?.Plugin(plugin) ?? Profile.Defaults(plugin))
            {
                paramList.PutString(key, value);
            }

            var pluginConfig = new Bundle();
            pluginConfig.PutString("PLUGIN_NAME", plugin);
            pluginConfig.PutBundle("PARAM_LIST", paramList);
            plugins.Add(pluginConfig);
        }

        var reply = new Bundle();
        reply.PutString("PROFILE_NAME", name);
        reply.PutString("PROFILE_ENABLED", profile?.Enabled == true ? "true" : "false");
        reply.PutParcelableArrayList("PLUGIN_CONFIG", plugins);
        return reply;
    }

    /// <summary>Creates or updates a profile; gives the error code, or null on success.</summary>
    private string? SetConfig(Bundle config)
    {
        var name = config.GetString("PROFILE_NAME")!;
        if (!profiles.TryGetValue(name, out var profile))
        {
            if (config.GetString("CONFIG_MODE") == "UPDATE")
            {
                return "PROFILE_NOT_FOUND";
            }

            profiles[name] = profile = new Profile();
        }

        profile.Enabled = config.GetString("PROFILE_ENABLED") != "false";
        if (config.Value("APP_LIST") is IParcelable[] apps)
        {
            profile.Apps.UnionWith(apps.OfType<Bundle>().Select(a => a.GetString("PACKAGE_NAME")!));
        }

        if (config.GetBundle("PLUGIN_CONFIG") is { } pluginConfig)
        {
            var plugin = pluginConfig.GetString("PLUGIN_NAME")!;
            if (pluginConfig.GetString("RESET_CONFIG") == "true")
            {
                profile.Plugins.Remove(plugin);
            }

            var parameters = profile.Plugin(plugin);
            var paramList = pluginConfig.GetBundle("PARAM_LIST");
            foreach (var key in paramList?.KeySet() ?? [])
            {
                parameters[key] = paramList!.GetString(key)!;
            }

            if (plugin == "BARCODE")
            {
                // the scanner restarts with its new parameters
                AndroidHost.Post(() => Notify("IDLE"));
            }
        }

        return null;
    }

    private void SoftScan(bool start)
    {
        beam?.Cancel();
        beam = null;
        if (!start)
        {
            Notify("IDLE");
            return;
        }

        Notify("SCANNING");
        if (LabelInView is { } label && Decode(label.Code, label.Type))
        {
            Notify("IDLE");
            return;
        }

        // the beam stays on until the beam timer ends it without a decode
        var timer = beam = new CancellationTokenSource();
        var timeout = int.TryParse(ForegroundProfile()?.Plugin("BARCODE").GetValueOrDefault("beam_timer"), out var ms) ? ms : 5000;
        Task.Delay(timeout, timer.Token).ContinueWith(t => AndroidHost.Post(() =>
        {
            if (!t.IsCanceled && beam == timer)
            {
                beam = null;
                Notify("IDLE");
            }
        }));
    }

    /// <summary>Decodes the label if its symbology is enabled, and delivers it through the profile's intent output.</summary>
    private bool Decode(string code, string type)
    {
        var profile = ForegroundProfile();
        var decoder = "decoder_" + type.ToLowerInvariant().Replace('-', '_');
        if (profile?.Plugin("BARCODE").GetValueOrDefault(decoder) == "false")
        {
            return false;
        }

        var output = profile?.Plugin("INTENT");
        if (output?.GetValueOrDefault("intent_output_enabled") == "true" && output.GetValueOrDefault("intent_delivery") == "2")
        {
            Reply(new Intent(output["intent_action"]).PutExtra("com.symbol.datawedge.data_string", code)
                .PutExtra("com.symbol.datawedge.label_type", "LABEL-TYPE-" + type.ToUpperInvariant())
                .PutExtra("com.symbol.datawedge.source", "scanner"));
        }

        return true;
    }

    /// <summary>The enabled profile associated with the app in front (the host's app).</summary>
    private Profile? ForegroundProfile() =>
        profiles.Values.FirstOrDefault(p => p.Enabled && p.Apps.Contains(AndroidHost.Current!.PackageName));

    private void Notify(string status)
    {
        if (!scannerStatusListeners.Contains(AndroidHost.Current!.PackageName))
        {
            return;
        }

        var notification = new Bundle();
        notification.PutString("NOTIFICATION_TYPE", "SCANNER_STATUS");
        notification.PutString("STATUS", status);
        notification.PutString("PROFILE_NAME", profiles.FirstOrDefault(p => p.Value == ForegroundProfile()).Key);
        Reply(new Intent(Api + "NOTIFICATION_ACTION").PutExtra(Api + "NOTIFICATION", notification));
    }

    private void Reply(Intent intent) => system.SendBroadcast(intent);

    private sealed class Profile
    {
        public bool Enabled { get; set; }
        public HashSet<string> Apps { get; } = new();
        public Dictionary<string, Dictionary<string, string>> Plugins { get; } = new();

        public Dictionary<string, string> Plugin(string name) =>
            Plugins.TryGetValue(name, out var parameters) ? parameters : Plugins[name] = Defaults(name);

        public static Dictionary<string, string> Defaults(string plugin) => plugin == "BARCODE"
            ? Decoders.ToDictionary(d => "decoder_" + d, d => d is "msi" or "d2of5" or "code11" ? "false" : "true")
            : new Dictionary<string, string>();
    }
}
