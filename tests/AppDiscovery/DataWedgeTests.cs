/*
 * Sets Build.Brand and Build.Model before the app starts, so the app lists the device's scanning
 * app as a peripheral group. Scans are then driven through AndroidHost's DataWedgeApp.
 * ZebraDeviceFixture wraps an AppFixture and queues every action in Actions; tests drain that
 * queue before acting and read through NextAction, which skips actions from other readers. Brand
 * and model are restored only after the app has stopped.
 */
using System.Collections.Concurrent;
using Android;
using Android.OS;
using Harmony.Tests.App;
using HarmonyApp.Peripherals;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Harmony.Tests.AppDiscovery;

/// <summary>The app started, as the launcher starts it, on a Zebra TC20, whose DataWedge the host has installed.</summary>
public sealed class ZebraDeviceFixture : IDisposable
{
    /// <summary>
    /// Saved so Dispose can put the process-wide device values back.
    /// </summary>
    private readonly (string? Brand, string? Model) deviceBefore = (Build.Brand, Build.Model);

    public ZebraDeviceFixture()
    {
        (Build.Brand, Build.Model) = ("Zebra", "TC20");
        App = new AppFixture();
        Manager = App.Launcher.Services.GetRequiredService<ScanningPeripheralManager>();
        // Subscribed once for the fixture's whole life, so Actions gathers every action from every
        // test.
        App.Launcher.Services.GetRequiredService<IActionProcessorInterface>().OnAction += Actions.Add;
    }

    public AppFixture App { get; }
    public ScanningPeripheralManager Manager { get; }
    public BlockingCollection<ReadPointAction> Actions { get; } = new();
    public DataWedgeApp DataWedge => AndroidHost.Current!.DataWedge;

    /// <summary>
    /// Throws unless exactly one group has this description.
    /// </summary>
    public PeripheralGroup Group => Manager.PeripheralGroups!.Single(g => g.Description == "Zebra DataWedge Barcode");

    /// <summary>The DataWedge peripheral has connected (set up its profile) and its settings are applied.</summary>
    public void WaitUntilConnected() => AppFixture.Eventually(() =>
        Manager.PeripheralGroups?.FirstOrDefault(g => g.Description == "Zebra DataWedge Barcode") is { Active: true } group &&
        group.Peripherals.Single().PeripheralInstance?.ConnectionState == ConnectionStateEnum.Connected);

    /// <summary>The next action that is not another reader's (settings of earlier tests may list a network reader).</summary>
    public ReadPointAction? NextAction(int milliseconds = 9000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
        // Recomputes the remaining time on each pass and clamps it at zero. With 9000 ms and a
        // discarded action at 3000 ms, the next wait is about 6000 ms.
        while (Actions.TryTake(out var action, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
        {
            // Accepts only NoBarcodeRead and the two labels these tests scan; any other action is
            // dropped.
            if (action.Type == ReadPointActionType.NoBarcodeRead || action.Barcode?.Value is "8712345678906" or "ABC-123")
            {
                return action;
            }
        }

        return null;
    }

    public void Dispose()
    {
        App.Dispose();
        (Build.Brand, Build.Model) = deviceBefore;
    }
}

/// <summary>In "Network" because the app sets HardwareInformation.App and the device is process-wide.</summary>
[Collection("Network")]
public class DataWedgeTests(ZebraDeviceFixture zebra) : IClassFixture<ZebraDeviceFixture>
{
    [Fact]
    public void OnAZebraDevice_TheDataWedgeScannerIsListedAsAGroup_AndConnected()
    {
        zebra.WaitUntilConnected();

        Assert.Equal(typeof(HarmonyApp.Platforms.Android.Peripherals.ZebraDataWedge.ZebraDataWedgePeripheralService),
            zebra.Group.Peripherals.Single().PeripheralType);
    }

    [Fact]
    public void ScanTriggerOnALabel_GivesABarcodeReadActionWithTheCodeAndType()
    {
        zebra.WaitUntilConnected();
        // Drains actions left by earlier tests, so NextAction sees only this scan.
        while (zebra.Actions.TryTake(out _)) { }

        zebra.DataWedge.Scan("8712345678906", "EAN13");

        var action = zebra.NextAction();
        Assert.Equal((ReadPointActionType.BarcodeRead, BarcodeType.Ean13, "8712345678906"),
            (action?.Type, action?.Barcode.Type, action?.Barcode.Value));
    }

    /// <summary>A BarcodeRead trigger soft-scans: the label in view is decoded; with none the beam times out.</summary>
    [Theory]
    [InlineData("ABC-123", ReadPointActionType.BarcodeRead)]
    [InlineData(null, ReadPointActionType.NoBarcodeRead)]
    public void BarcodeReadTrigger_SoftScans(string? label, ReadPointActionType expected)
    {
        zebra.WaitUntilConnected();
        // Null means nothing is in view; otherwise it is a value and a symbology.
        zebra.DataWedge.LabelInView = label == null ? null : (label, "CODE128");
        while (zebra.Actions.TryTake(out _)) { }

        zebra.App.Launcher.Process("""trigger {"Type":"BarcodeRead"}""");

        var action = zebra.NextAction();
        // Cleared before the assertion, so a failure does not leave a label in view for later
        // tests.
        zebra.DataWedge.LabelInView = null;
        Assert.Equal((expected, label), (action?.Type, action?.Barcode?.Value));
    }

    [Fact]
    public void BarcodeTypesInTheSettings_EnableOnlyThoseDecoders()
    {
        zebra.WaitUntilConnected();
        // The EAN-13 decoder is off before scanning, so the first accepted action must be the Code
        // 128 label.
        PushSettingsAndWaitForDecoders("""{"Barcode":{"Types":["Code128"]}}""", "decoder_ean13=false");
        try
        {
            while (zebra.Actions.TryTake(out _)) { }

            zebra.DataWedge.Scan("8712345678906", "EAN13");
            zebra.DataWedge.Scan("ABC-123", "CODE128");

            Assert.Equal("ABC-123", zebra.NextAction()?.Barcode.Value);
        }
        finally
        {
            // Empty settings switch the decoders back on, and the test waits for that before later
            // tests run.
            PushSettingsAndWaitForDecoders("{}", "decoder_ean13=true");
        }
    }

    /// <summary>Pushes the settings and waits until DataWedge has answered the SET_CONFIG that sent it the decoders.</summary>
    private void PushSettingsAndWaitForDecoders(string settings, string decoder)
    {
        var sent = zebra.App.Output.Count(l => l.Contains(decoder));
        zebra.App.Launcher.Process("settings " + settings);
        // Waits for a new line with the decoder text and for a SET_CONFIG command at or after the
        // last such line. If 2 such lines were sent before, a third one is needed.
        AppFixture.Eventually(() => zebra.App.Output.ToList() is var lines && lines.Count(l => l.Contains(decoder)) > sent &&
            lines.Skip(lines.FindLastIndex(l => l.Contains(decoder))).Any(l => l.Contains("COMMAND=com.symbol.datawedge.api.SET_CONFIG")));
    }

    [Fact]
    public void ChangePeripheralGroupActiveFromThePage_StopsTheScanner_AndAgainStartsIt()
    {
        zebra.WaitUntilConnected();
        var group = zebra.Group;
        var toggle = $$"""js {"type":3,"data":{{group.Id}}}""";

        zebra.App.Launcher.Process(toggle);
        // The peripheral's instance becomes null once the group is stopped.
        AppFixture.Eventually(() => group.Active == false && group.Peripherals.Single().PeripheralInstance == null);
        while (zebra.Actions.TryTake(out _)) { }
        zebra.DataWedge.Scan("8712345678906", "EAN13");
        // A 1000 ms window with nothing accepted shows the stopped scanner delivers no scan.
        Assert.Null(zebra.NextAction(1000));

        zebra.App.Launcher.Process(toggle);
        // Restarts the group so later tests find it connected.
        zebra.WaitUntilConnected();
    }
}
