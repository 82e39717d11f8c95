using System.Collections.Concurrent;
using Android;
using Android.Bluetooth;
using Android.OS;
using Devices.ZebraHandheld;
using Harmony.Tests.App;
using HarmonyApp.Peripherals;
using HarmonyApp.Peripherals.ZebraHandheld;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using Launcher;
using Microsoft.Extensions.DependencyInjection;

namespace Harmony.Tests.ZebraHandheld;

/// <summary>
/// The app started, as the launcher starts it, with one Zebra handheld reader in reach over one transport; the reader
/// has Tag in its field (user memory "1234ABCD").
/// </summary>
public abstract class ZebraReaderFixture : IDisposable
{
    /// <summary>
    /// 24 hex digits, so 96 bits; the access test's .l1 96 and its mask of 24 F's follow from this
    /// length.
    /// </summary>
    public const string Tag = "E28011700000020A1B2C3D4E";
    /// <summary>
    /// Build is process-wide, so the values from before the fixture are put back in Dispose.
    /// </summary>
    private readonly (string? Brand, string? Model) deviceBefore = (Build.Brand, Build.Model);

    protected ZebraReaderFixture(string model, Func<AndroidLauncher, ZebraHandheldDevice> reader, Action? beforeStart = null)
    {
        (Build.Brand, Build.Model) = ("Zebra", model);
        AndroidHost.Start(AndroidLauncher.PackageName, Directory.CreateTempSubdirectory("zebra-tests").FullName);
        // Runs after the host starts and before AppFixture, so a Bluetooth pairing already exists
        // when the app starts looking for readers.
        beforeStart?.Invoke();
        App = new AppFixture();
        Manager = App.Launcher.Services.GetRequiredService<ScanningPeripheralManager>();
        // Subscribed before the reader is reached, so no action raised during connect is lost.
        App.Launcher.Services.GetRequiredService<IActionProcessorInterface>().OnAction += Actions.Add;
        Reader = reader(App.Launcher);
        // Put in the field before the wait for the connection, so every test finds it there.
        Reader.Tags[Tag] = "1234ABCD";
        WaitUntilConnected();
        // Copied once connected; later tests read Reader.Commands, which keeps growing.
        ConnectCommands = Reader.Commands.ToList();
    }

    public AppFixture App { get; }
    public ScanningPeripheralManager Manager { get; }
    public ZebraHandheldDevice Reader { get; }

    /// <summary>What the app sent the reader until it was connected.</summary>
    public List<string> ConnectCommands { get; }
    public BlockingCollection<ReadPointAction> Actions { get; } = new();

    /// <summary>
    /// First Zebra handheld service across all groups; null when there are no groups or the
    /// reader's group has been removed.
    /// </summary>
    public ZebraHandheldPeripheralService? Peripheral => Manager.PeripheralGroups?.SelectMany(g => g.Peripherals)
        .Select(p => p.PeripheralInstance).OfType<ZebraHandheldPeripheralService>().FirstOrDefault();

    public void WaitUntilConnected() => AppFixture.Eventually(() => Peripheral?.ConnectionState == ConnectionStateEnum.Connected);

    /// <summary>The user presses (or releases) the reader's trigger.</summary>
    public virtual void PressTrigger(bool pressed) => Reader.PressTrigger(pressed);

    public void Send(ReadPointTrigger trigger) => App.Launcher.Services.GetRequiredService<Backend.StandInBackend>().PushTrigger(trigger);

    /// <summary>
    /// Takes actions off the queue until one has the type and passes match, dropping every other
    /// action taken on the way. Returns null once 10 seconds have passed in all.
    /// </summary>
    public ReadPointAction? Next(ReadPointActionType type, Func<ReadPointAction, bool>? match = null)
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        // The wait shrinks with the time left. Math.Max keeps it at 0 or above, because a cast
        // that yields -1 would mean an endless wait and other negative values throw.
        while (Actions.TryTake(out var action, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
        {
            if (action.Type == type && (match == null || match(action)))
            {
                return action;
            }
        }

        return null;
    }

    /// <summary>The settings go back to none: the host keeps the app's data (and so its settings) for the whole run.</summary>
    public virtual void Dispose()
    {
        App.Launcher.Process("settings {}");
        App.Dispose();
        (Build.Brand, Build.Model) = deviceBefore;
    }
}

/// <summary>A TC20 with an RFD2000 sled, served by the Zebra RFID service; its trigger is a device key.</summary>
public sealed class RfidServiceReaderFixture() : ZebraReaderFixture("TC20", launcher => launcher.RfidReader!)
{
    public override void PressTrigger(bool pressed) => App.Launcher.Process($"key 188 {(pressed ? "down" : "up")}");
}

/// <summary>An RFD40 plugged into the USB port of an Android phone.</summary>
public sealed class UsbReaderFixture() : ZebraReaderFixture("Generic", launcher =>
{
    /// <summary>
    /// The reader is attached before it is returned, so the base constructor's connection wait can
    /// succeed.
    /// </summary>
    launcher.Process("usb attach");
    return launcher.UsbReader;
})
{
    public override void Dispose()
    {
        // Detached before base.Dispose tears down the app.
        App.Launcher.Process("usb detach");
        base.Dispose();
    }
}

/// <summary>An RFD40 paired over Bluetooth with an Android phone (its handheld service UUID; no scanner service).</summary>
public sealed class BluetoothReaderFixture() : ZebraReaderFixture("Generic", _ => BluetoothReader, Pair)
{
    private const string Address = "00:11:22:33:44:55";
    /// <summary>
    /// Static because the base constructor's arguments use it, and those run before this instance
    /// exists.
    /// </summary>
    private static readonly ZebraHandheldDevice BluetoothReader = new() { SerialNumber = "123" };
    private static BluetoothAdapter Adapter => ((BluetoothManager)AndroidHost.Current!.GetSystemService(Android.Content.Context.BluetoothService)!).Adapter!;

    /// <summary>
    /// The pairing's stream callback opens the reader only for this one UUID and gives null for any
    /// other.
    /// </summary>
    private static void Pair() => Adapter.Pair(Address, "RFD40+_123",
        uuid => uuid == "2ad8a392-0e49-e52c-a6d2-60834c012263" ? BluetoothReader.OpenStream() : null);

    public override void Dispose()
    {
        // Undoes Pair before the app is disposed.
        Adapter.Unpair(Address);
        base.Dispose();
    }
}

/// <summary>In "Network" because the app sets HardwareInformation.App and the device is process-wide.</summary>
[Collection("Network")]
public abstract class ZebraHandheldTests<TFixture>(TFixture zebra) : IClassFixture<TFixture> where TFixture : ZebraReaderFixture
{
    /// <summary>
    /// Settings command that switches RFID to triggered mode and sets the observation filter's
    /// TimeToLeave to 1 and ActionProcessingInterval to 0.1.
    /// </summary>
    private const string Triggered = """settings {"Rfid":{"Mode":"Triggered"},"ObservationFilter":{"TimeToLeave":1,"ActionProcessingInterval":0.1}}""";

    protected TFixture Zebra => zebra;

    [Fact]
    public void Connect_ReadsCapabilitiesAndRegions_AndLeavesTheTriggerToTheApp()
    {
        // Each test waits for a connection first, since an earlier test on the same fixture may
        // have removed and re-added the reader.
        zebra.WaitUntilConnected();

        var capabilities = zebra.Peripheral!.RfidCapabilities;
        Assert.Equal((4m, 27m), (capabilities.MinimumOutputPowerInDbm, capabilities.MaximumOutputPowerInDbm));
        Assert.Equal([FrequencyRegulationEnum.Etsi302208_865, FrequencyRegulationEnum.FccSection15_247_B],
            capabilities.SupportedFrequencyRegulations);
        // Looked up in the copy taken at connect, not in commands sent by later tests.
        Assert.Contains("setstarttrigger .ignorehandheldtrigger", zebra.ConnectCommands);
    }

    /// <summary>Power above the maximum is clamped; only the selected channels of the region are enabled; the settings are saved.</summary>
    [Fact]
    public void Settings_AreAppliedToTheReader_AndSaved()
    {
        zebra.WaitUntilConnected();

        zebra.App.Launcher.Process("""settings {"Rfid":{"OutputPower":30,"Session":"Session1","RegulationAndFrequencies":{"FrequencyRegulation":"Etsi302208_865","ActiveFrequencies":[865.7,866.9]}}}""");

        // 30 dBm is clamped to 27 and sent as 270; Session1 becomes query session 1; 865.7 and
        // 866.9 become 865700 and 866900. These must be the last five commands, in this order.
        string[] applied = ["setantennaconfiguration .p 270", "setqueryparams .querysession 1", "getregion .region EU",
            "setregulatory .region EU .enabledchannels 865700,866900", "changeconfig .mode saveconfig"];
        AppFixture.Eventually(() => zebra.Reader.Commands.TakeLast(5).SequenceEqual(applied));
    }

    [Fact]
    public void StartAndStopTriggers_RunAnInventory_WhoseTagsArrive()
    {
        zebra.WaitUntilConnected();
        // Triggered mode is set first, then the queue is emptied so that Next sees only actions
        // from this test.
        zebra.App.Launcher.Process(Triggered);
        while (zebra.Actions.TryTake(out _)) { }

        zebra.Send(new ReadPointTrigger { Type = ReadPointTriggerType.RfidStartReading });
        var arrive = zebra.Next(ReadPointActionType.RfidArrive);
        zebra.Send(new ReadPointTrigger { Type = ReadPointTriggerType.RfidStopReading });

        // Single also asserts that the arrive action holds exactly one EPC.
        Assert.Equal(ZebraReaderFixture.Tag, arrive?.Rfid?.Epcs?.Single().Hexadecimal);
        // Waits for the change that turns reading off.
        Assert.NotNull(zebra.Next(ReadPointActionType.RfidEnabledChange, a => !a.RfidEnabled!.Enabled));
        Assert.False(zebra.Reader.InventoryRunning);
    }

    /// <summary>A read of a tag in the field succeeds; one of a tag out of the field finds no tag.</summary>
    [Theory]
    [InlineData(ZebraReaderFixture.Tag, RfidAccessResultType.Success)]
    [InlineData("E28011700000020A1B2C3D99", RfidAccessResultType.ReaderNoTagFoundError)]
    public void AccessRead_GivesItsResult(string epc, RfidAccessResultType expected)
    {
        zebra.WaitUntilConnected();
        // Emptied so Next returns the result of this access, not an older action.
        while (zebra.Actions.TryTake(out _)) { }

        zebra.Send(new ReadPointTrigger
        {
            Type = ReadPointTriggerType.RfidAccess,
            RfidAccess = new RfidAccessParameters
            {
                TargetEpc = new Epc(epc), AccessPassword = "00000000",
                Read = new RfidReadParameters { MemoryBank = MemoryBank.User, WordPointer = 0, WordCount = 2 }
            }
        });

        var result = zebra.Next(ReadPointActionType.RfidAccessResult)?.RfidAccessResult;
        // Compared as one tuple; the tag that is out of the field still reports the target EPC as
        // accessed, with ReaderNoTagFoundError.
        Assert.Equal((RfidAccessOperationType.Read, expected, epc), (result?.Operation, result?.Result, result?.AccessedEpc?.Hexadecimal));
        // The criteria select the tag by its full 96-bit EPC with a mask of all F's, so every bit
        // must match.
        Assert.Contains($"setaccesscriteria .c .q1 epc .a1 32 .l1 96 .d1 {epc} .m1 {new string('F', 24)} .o1", zebra.Reader.Commands);
        // Two words from word 0 of user memory, four bytes, which covers the fixture's 1234ABCD.
        Assert.Contains("read .w 00000000 .b user .f 0 .h 2", zebra.Reader.Commands);
    }

    [Fact]
    public void TriggerPress_IsAHandheldTriggerChangeAction()
    {
        zebra.WaitUntilConnected();
        while (zebra.Actions.TryTake(out _)) { }

        // A press and a release each give one HandheldTriggerChange, read in that order.
        zebra.PressTrigger(true);
        var pressed = zebra.Next(ReadPointActionType.HandheldTriggerChange);
        zebra.PressTrigger(false);
        var released = zebra.Next(ReadPointActionType.HandheldTriggerChange);

        Assert.Equal((true, false), (pressed?.HandheldTrigger.Pressed, released?.HandheldTrigger.Pressed));
    }
}

public class RfidServiceReaderTests(RfidServiceReaderFixture zebra) : ZebraHandheldTests<RfidServiceReaderFixture>(zebra)
{
    /// <summary>
    /// SingleOrDefault: null when no RFID group exists, and it throws if there are two.
    /// </summary>
    private PeripheralGroup? RfidGroup => Zebra.Manager.PeripheralGroups?.SingleOrDefault(g => g.ConnectionType == PeripheralConnectionTypeEnum.Rfid);

    /// <summary>The service reports the sled taken off (status 0) and put back (1): the group goes and comes back.</summary>
    [Fact]
    public void SledTakenOffAndPutBack_RemovesAndAddsTheGroup()
    {
        Zebra.WaitUntilConnected();

        // Reports the sled taken off; the group must be gone before the sled is put back.
        Zebra.App.Launcher.RfidService!.AttachReader(false);
        AppFixture.Eventually(() => RfidGroup == null);
        Zebra.App.Launcher.RfidService.AttachReader(true);

        // The re-added group must carry the sled's description and serial, and the peripheral must
        // connect again.
        AppFixture.Eventually(() => RfidGroup is { Description: "Zebra RFD2000", Serial: "S19283" });
        Zebra.WaitUntilConnected();
    }
}

/// <summary>An MC33, whose built-in MC3300R the Zebra RFID service serves as a hidden system service.</summary>
public sealed class Mc33ReaderFixture() : ZebraReaderFixture("MC33", launcher => launcher.RfidReader!);

[Collection("Network")]
public class Mc33ReaderTests(Mc33ReaderFixture zebra) : IClassFixture<Mc33ReaderFixture>
{
    [Fact]
    public void TheBuiltInReader_IsFoundThroughTheServiceManager_AndConnected()
    {
        // Single: exactly one RFID group, the built-in reader's.
        Assert.Equal("Zebra MC3300R", zebra.Manager.PeripheralGroups!.Single(g => g.ConnectionType == PeripheralConnectionTypeEnum.Rfid).Description);
        // The copy taken at connect shows the app queried the built-in reader's capabilities.
        Assert.Contains("getcapabilities", zebra.ConnectCommands);
    }
}

/// <summary>
/// Runs only the shared tests; Bluetooth adds none of its own.
/// </summary>
public class BluetoothReaderTests(BluetoothReaderFixture zebra) : ZebraHandheldTests<BluetoothReaderFixture>(zebra);

public class UsbReaderTests(UsbReaderFixture zebra) : ZebraHandheldTests<UsbReaderFixture>(zebra)
{
    private PeripheralGroup? UsbGroup => Zebra.Manager.PeripheralGroups?.SingleOrDefault(g => g.ConnectionType == PeripheralConnectionTypeEnum.Usb);

    /// <summary>Unplugging removes the group; plugging in adds it, and the app asks the user before it opens the reader.</summary>
    [Fact]
    public void DetachRemovesTheGroup_AttachAddsItAndAsksPermission()
    {
        // The host's UsbManager records every permission request the app makes.
        var usb = AndroidHost.Current!.UsbManager;
        Zebra.WaitUntilConnected();

        Zebra.App.Launcher.Process("usb detach");
        AppFixture.Eventually(() => UsbGroup == null);
        Zebra.App.Launcher.Process("usb attach");

        AppFixture.Eventually(() => UsbGroup is { Description: "Zebra RFD40", Serial: "21345" });
        Zebra.WaitUntilConnected();
        // The last permission request is for the re-attached device, so the app asked before it
        // connected.
        Assert.Equal(Zebra.App.Launcher.UsbDevice, usb.PermissionRequests.Last());
    }

    /// <summary>Refused, the reader stays unconnected and the app asks again on its next try.</summary>
    [Fact]
    public void RefusedPermission_LeavesTheReaderUnconnected_UntilAllowed()
    {
        var usb = AndroidHost.Current!.UsbManager;
        Zebra.WaitUntilConnected();
        Zebra.App.Launcher.Process("usb detach");
        AppFixture.Eventually(() => UsbGroup == null);
        // With the user refusing, the app keeps the reader unconnected and asks again on its next
        // try.
        usb.UserAllows = false;
        try
        {
            Zebra.App.Launcher.Process("usb attach");
            var device = Zebra.App.Launcher.UsbDevice;

            // Two requests for the same device: the first try and the retry.
            AppFixture.Eventually(() => usb.PermissionRequests.Count(d => d == device) == 2);
            Assert.NotEqual(ConnectionStateEnum.Connected, Zebra.Peripheral?.ConnectionState);
        }
        finally
        {
            // Restored in finally, so a failed assertion does not leave permission refused for
            // later tests on this fixture or for its Dispose.
            usb.UserAllows = true;
        }

        // Once permission is allowed, the app's next try connects, which leaves the fixture ready
        // for other tests.
        Zebra.WaitUntilConnected();
    }
}
