// Stand-in for the Android host's part in starting and driving the app (what the OS does on launch and what the
// user, the devices and the cloud deliver afterwards). Lines it understands:
//   key <code> down|up      a hardware key (to MainActivity.DispatchKeyEvent, on the main thread)
//   js <json>               the page calls jsBridge.invokeCodeInCs(json) (on a WebView thread)
//   tap <text>              the user taps the visible button with that text
//   screen                  prints the visible texts and the web view's URL
//   settings <json>         the backend pushes settings;  trigger <json>: the backend sends a trigger
//   scan <code> [<type>]    the scan trigger is pressed on a label (DataWedge label type, e.g. EAN13; CODE128 if left out)
//   label [<code> [<type>]] puts a label in front of DataWedge's scanner for soft scans and the paired handheld's
//                           (none: takes it away)
//   usb attach|detach       a Zebra RFD40 is plugged into / unplugged from the USB port
//   pair tsl|ssi|cs108 <address>  a TSL reader or a Zebra sled (its SSI scanner and RFID reader) is paired / a CS108
//                           comes in BLE range
//   press down|up           the trigger of the handheld paired or attached last (else the built-in Zebra reader's);
//   tag <epc>               a tag comes into that reader's field
//   service detach|attach   the built-in reader leaves / comes back to the Zebra RFID service (TC20, MC33)
//   backend disconnect|connect  the cloud backend's connection drops / comes back
//   wait <ms>               pauses;  quit: stops the app (also Ctrl+C / end of input)
// On a Zebra TC20 or MC33 the Zebra RFID service is installed, serving the built-in reader (RFD2000 sled, MC3300R).
// It prints what the app sends back: "page <script>" (messages to the page), "broadcast <intent>", and the backend
// stand-in's "action/metrics/observations <json>" lines. Logs go to stderr.
using Android;
using Android.Devices;
using Android.Runtime;
using Android.Views;
using Android.Hardware.Usb;
using Backend;
using Com.Zebra.Rfid.Api3;
using Devices.ZebraHandheld;
using HarmonyApp.Platforms.Android;
using HarmonyReaderCommon.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Launcher;

public class AndroidLauncher
{
    public const string PackageName = "com.obrovan.harmony";
    private const string ZebraRfidServiceUuid = "2ad8a392-0e49-e52c-a6d2-60834c012263";
    private readonly TextWriter output;

    private AndroidLauncher(TextWriter output)
    {
        this.output = output;
    }

    public MainApplication Application { get; private set; } = null!;
    public MainActivity Activity { get; private set; } = null!;

    /// <summary>The handheld paired last with "pair" or attached with "usb attach".</summary>
    private object? handheld;
    public IServiceProvider Services => Application.Services;

    /// <summary>The built-in reader the Zebra RFID service serves (null when the device has none), and the service.</summary>
    public ZebraHandheldDevice? RfidReader { get; private set; }
    public RfidManagerService? RfidService { get; private set; }

    /// <summary>The Zebra RFD40 plugged in with "usb attach", and its USB device.</summary>
    public ZebraHandheldDevice UsbReader { get; } = new() { Model = "RFD40", SerialNumber = "21345" };
    public UsbDevice? UsbDevice { get; private set; }

    /// <summary>The RFID reader of the Zebra sled paired with "pair ssi", on its own Bluetooth service.</summary>
    public ZebraHandheldDevice SledReader { get; } = new();

    /// <summary>The Zebra reader that "press" and "tag" reach: the handheld's, else the built-in one.</summary>
    private ZebraHandheldDevice? ZebraReader => handheld is SsiScanner ? SledReader : (handheld ?? RfidReader) as ZebraHandheldDevice;

    /// <summary>
    /// Boots the host and launches the app as Android does: the application's OnCreate, then the main activity's,
    /// both on the main thread. beforeActivity runs in between (tests use it to point the app at a loopback page).
    /// </summary>
    public static AndroidLauncher Start(TextWriter output, Action<IServiceProvider>? beforeActivity = null,
        string? dataDirectory = null)
    {
        var launcher = new AndroidLauncher(output);
        launcher.InstallRfidService(AndroidHost.Start(PackageName, dataDirectory));
        AndroidHost.ScriptEvaluated += (_, script) => launcher.Print($"page {script}");
        AndroidHost.BroadcastSent += intent => launcher.Print($"broadcast {intent}");
        AndroidHost.Invoke(() =>
        {
            launcher.Application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            launcher.Application.OnCreate();
        });
        beforeActivity?.Invoke(launcher.Services);
        AndroidHost.Invoke(() =>
        {
            launcher.Activity = new MainActivity();
            launcher.Activity.PerformCreate(null);
        });
        return launcher;
    }

    /// <summary>Handles one input line; returns false on quit.</summary>
    public bool Process(string line)
    {
        var parts = line.Trim().Split(' ', 2);
        var argument = parts.Length > 1 ? parts[1] : string.Empty;
        switch (parts[0])
        {
            case "":
                break;
            case "quit":
                return false;
            case "key":
                var key = argument.Split(' ');
                var action = key[1] == "down" ? KeyEventActions.Down : KeyEventActions.Up;
                AndroidHost.Invoke(() => Activity.DispatchKeyEvent(new KeyEvent(action, (Keycode)int.Parse(key[0]))));
                break;
            case "js":
                Task.Run(() => AndroidHost.WebViews.Last().CallFromPage("jsBridge", "invokeCodeInCs", argument)).Wait();
                break;
            case "tap":
                AndroidHost.Invoke(() =>
                {
                    var button = Visible().OfType<Button>().First(b => b.Text == argument);
                    ((IButtonController)button).SendClicked();
                });
                break;
            case "screen":
                foreach (var text in AndroidHost.Invoke(Screen))
                {
                    Print($"screen {text}");
                }

                break;
            case "scan":
                var scanned = argument.Split(' ');
                AndroidHost.Current!.DataWedge.Scan(scanned[0], scanned.ElementAtOrDefault(1) ?? "CODE128");
                break;
            case "label":
                var label = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                (string, string)? inView = label.Length == 0 ? null : (label[0], label.ElementAtOrDefault(1) ?? "CODE128");
                AndroidHost.Current!.DataWedge.LabelInView = inView;
                (handheld as SsiScanner)?.LabelInView = inView;
                (handheld as TslReader)?.LabelInView = inView?.Item1;
                (handheld as Cs108Reader)?.LabelInView = inView?.Item1;
                break;
            case "usb" when argument == "attach":
                UsbDevice = new UsbDevice(0x05E0, 0x1381, "S/N:" + UsbReader.SerialNumber, "Zebra Technologies", "RFD40",
                    UsbReader.OpenStream);
                AndroidHost.Current!.UsbManager.Attach(UsbDevice);
                handheld = UsbReader;
                break;
            case "usb" when argument == "detach" && UsbDevice != null:
                AndroidHost.Current!.UsbManager.Detach(UsbDevice);
                UsbDevice = null;
                handheld = handheld == UsbReader ? null : handheld;
                break;
            case "pair":
                var pair = argument.Split(' ');
                handheld = pair[0] switch
                {
                    "tsl" => new TslReader(pair[1]),
                    "ssi" => new SsiScanner(pair[1]),
                    _ => new Cs108Reader(pair[1])
                };
                (handheld as TslReader)?.Pair();
                (handheld as SsiScanner)?.Pair(new() { [ZebraRfidServiceUuid] = SledReader.OpenStream });
                (handheld as Cs108Reader)?.PowerOn();
                break;
            case "press":
                (handheld as TslReader)?.PressTrigger(argument == "down");
                (handheld as Cs108Reader)?.PressTrigger(argument == "down");
                ZebraReader?.PressTrigger(argument == "down");
                break;
            case "tag" when ZebraReader is { } zebra:
                zebra.Tags[argument] = "";
                break;
            case "tag":
                var field = (handheld as TslReader)?.TagsInField ?? (handheld as Cs108Reader)?.TagsInField;
                lock (field!) field.Add((argument, 0x3000, -55));
                break;
            case "service":
                RfidService?.AttachReader(argument == "attach");
                break;
            case "wait":
                Thread.Sleep(int.Parse(argument));
                break;
            default:
                if (!Services.GetRequiredService<StandInBackend>().ProcessCommand(line.Trim()))
                {
                    Print($"unknown command: {line}");
                }

                break;
        }

        return true;
    }

    /// <summary>
    /// The device image's part: a TC20 has the Zebra RFID service as a bound service for its RFD2000 sled, an MC33 as a
    /// hidden system service for its MC3300R.
    /// </summary>
    private void InstallRfidService(AndroidHost host)
    {
        var model = Android.OS.Build.Model ?? string.Empty;
        if (!model.StartsWith("TC20") && !model.StartsWith("MC33"))
        {
            return;
        }

        RfidReader = new ZebraHandheldDevice { Model = model.StartsWith("TC20") ? "RFD2000" : "MC3300R", SerialNumber = "S19283" };
        RfidService = new RfidManagerService(RfidReader.Model + RfidReader.SerialNumber, RfidReader.OpenLink);
        if (model.StartsWith("TC20"))
        {
            host.InstallService("com.zebra.rfid.rfidmanager", "com.zebra.rfid.rfidmanager.RFIDService", () => RfidService);
        }
        else
        {
            host.AddSystemService("com.zebra.rfid.api3.IRFIDDeviceInterface", RfidService);
        }
    }

    public void Stop() => Services.GetRequiredService<ICancellationInterface>().Cancel();

    private List<string> Screen()
    {
        var texts = Visible().Select(element => element switch
        {
            Label label => $"label {label.Text}",
            Button button => $"button {button.Text}",
            ActivityIndicator => "busy",
            _ => null
        }).Where(text => text != null).ToList();
        texts.AddRange(AndroidHost.WebViews.Select(view => $"webview {view.Url}"));
        return texts!;
    }

    private IEnumerable<IVisualTreeElement> Visible()
    {
        return Walk((IVisualTreeElement)Activity.Window!);

        static IEnumerable<IVisualTreeElement> Walk(IVisualTreeElement element)
        {
            if (element is VisualElement { IsVisible: false })
            {
                yield break;
            }

            yield return element;
            foreach (var child in element.GetVisualChildren().SelectMany(Walk))
            {
                yield return child;
            }
        }
    }

    private void Print(string line)
    {
        lock (output)
        {
            output.WriteLine(line);
        }
    }
}
