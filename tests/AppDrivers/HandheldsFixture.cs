using System.Collections.Concurrent;
using Android;
using Android.Devices;
using Harmony.Tests.App;
using HarmonyApp.Peripherals;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using Launcher;
using Microsoft.Extensions.DependencyInjection;

namespace Harmony.Tests.AppDrivers;

/// <summary>
/// A phone with a TSL 1128 and a Zebra RFD40 sled (SSI scanner) paired and a CS108 in BLE range; the app is started as on
/// its first launch (no permissions yet): the user allows them, the page reports its bridge and asks for a rescan.
/// </summary>
public sealed class HandheldsFixture : IDisposable
{
    public const string TslGroup = "TSL ABC", ZebraGroup = "Zebra RFD40", CslGroup = "CSL 108";

    public HandheldsFixture()
    {
        Host = AndroidHost.Start(AndroidLauncher.PackageName, Directory.CreateTempSubdirectory("app-tests").FullName);
        Host.RevokePermissions();
        Host.RequestedPermissions.Clear();
        Tsl.Pair();
        Ssi.Pair();
        Cs108.PowerOn();
        App = new AppFixture();
        Manager = App.Launcher.Services.GetRequiredService<ScanningPeripheralManager>();
        App.Launcher.Services.GetRequiredService<IActionProcessorInterface>().OnAction += Actions.Add;
        PushSettings();
        App.Launcher.Process("""js {"type":9}""");
        WaitConnected(TslGroup, 20);
        App.Launcher.Process("""js {"type":4}""");
        WaitConnected(CslGroup);
        WaitConnected(ZebraGroup, type: "ZebraScannerSsiPeripheralService");
    }

    public AndroidHost Host { get; }
    public TslReader Tsl { get; } = new("00:23:68:11:28:01", "1128-ABC");
    public SsiScanner Ssi { get; } = new("84:C6:92:40:00:01", "RFD40+_21345");
    public Cs108Reader Cs108 { get; } = new("AA:BB:CC:01:08:01");
    public AppFixture App { get; }
    public ScanningPeripheralManager Manager { get; }
    public BlockingCollection<ReadPointAction> Actions { get; } = new();

    /// <summary>Triggered RFID at 20 dBm, session 2, target B; quick observation filter; optional barcode types.</summary>
    public void PushSettings(string barcodeTypes = "") => App.Launcher.Process(
        $$"""settings {"Rfid":{"Mode":"Triggered","OutputPower":20,"Session":"Session2","Target":"B"},"ObservationFilter":{"TimeToLeave":1,"ActionProcessingInterval":0.1}{{barcodeTypes}}}""");

    public PeripheralGroup? Group(string description) => Manager.PeripheralGroups?.FirstOrDefault(g => g.Description == description);

    public Peripheral? Peripheral(string group, string? type = null) =>
        Group(group)?.Peripherals.FirstOrDefault(p => type == null || p.PeripheralType.Name == type);

    public void WaitConnected(string group, int seconds = 10, string? type = null) => Wait(() =>
        Peripheral(group, type)?.PeripheralInstance?.ConnectionState == ConnectionStateEnum.Connected, seconds);

    public static void Wait(Func<bool> condition, int seconds = 10)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < until, "condition not met in time");
            Thread.Sleep(20);
        }
    }

    /// <summary>The backend sends a trigger of this type.</summary>
    public Action Trigger(string type) => () => App.Launcher.Process($$"""trigger {"Type":"{{type}}"}""");

    /// <summary>Drops the actions so far, does what causes the next ones and returns the first that matches.</summary>
    public ReadPointAction? After(Action cause, Func<ReadPointAction, bool> match, int milliseconds = 10000)
    {
        while (Actions.TryTake(out _)) { }
        cause();
        var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (Actions.TryTake(out var action, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
        {
            if (match(action)) return action;
        }

        return null;
    }

    /// <summary>Drops the actions so far, does what causes the next ones and returns those of the next milliseconds.</summary>
    public List<ReadPointAction> During(Action cause, int milliseconds)
    {
        while (Actions.TryTake(out _)) { }
        cause();
        Thread.Sleep(milliseconds);
        return [.. Actions];
    }

    /// <summary>The page has been told this reader's battery level.</summary>
    public bool PageShowsBattery(string group, int level) => App.Output.Any(line =>
        line.StartsWith("page window.harmony.receive") &&
        line.Split("\"description\":").Any(part => part.StartsWith($"\"{group}\"") && part.Contains($"\"batteryLevel\":{level},")));

    public void Dispose()
    {
        App.Dispose();
        Tsl.Unpair();
        Ssi.Unpair();
        Cs108.PowerOff();
    }
}
