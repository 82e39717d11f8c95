/*
 * Checks the app's drivers for three handhelds reached through HandheldsFixture: which groups are
 * listed after Bluetooth permission, the commands sent on connect and for settings, RFID
 * inventory, barcode reads, trigger presses, battery levels and reconnecting. All tests share one
 * fixture and one running app, so a test that puts labels or tags in view, changes settings or
 * switches a device off undoes it in a finally block. Arrived, Stopped and Barcode are predicates
 * handed to phone.After and read over phone.During's results.
 */
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using static Harmony.Tests.AppDrivers.HandheldsFixture;

namespace Harmony.Tests.AppDrivers;

/// <summary>
/// The TSL, Zebra SSI and CSL CS108 drivers from the program's start, against the stand-in handhelds. In "Network"
/// because the app sets HardwareInformation.App and the Android host is process-wide.
/// </summary>
[Collection("Network")]
public class HandheldDriverTests(HandheldsFixture phone) : IClassFixture<HandheldsFixture>
{
    /// <summary>
    /// Matches when any EPC's string form equals the expected one.
    /// </summary>
    private static bool Arrived(ReadPointAction action, string epc) =>
        action.Type == ReadPointActionType.RfidArrive && action.Rfid!.Epcs!.Any(e => e.ToString() == epc);

    /// <summary>
    /// Compares with false, so an action whose RfidEnabled is null does not match.
    /// </summary>
    private static bool Stopped(ReadPointAction action) =>
        action.Type == ReadPointActionType.RfidEnabledChange && action.RfidEnabled?.Enabled == false;

    private static bool Barcode(ReadPointAction action, string value) =>
        action.Type == ReadPointActionType.BarcodeRead && action.Barcode?.Value == value;

    [Fact]
    public void AfterTheUserAllowsBluetooth_ThePairedAndInRangeReadersAreListedAsGroups()
    {
        Assert.Contains(Android.Manifest.Permission.BluetoothConnect, phone.Host.RequestedPermissions);
        Assert.Contains(Android.Manifest.Permission.BluetoothScan, phone.Host.RequestedPermissions);
        Assert.Equal(("1128", 400, PeripheralConnectionTypeEnum.Bluetooth),
            (phone.Group(TslGroup)!.Serial, phone.Group(TslGroup)!.Priority, phone.Group(TslGroup)!.ConnectionType));
        Assert.Equal(["ZebraHandheldPeripheralService", "ZebraScannerSsiPeripheralService"],
            phone.Group(ZebraGroup)!.Peripherals.Select(p => p.PeripheralType.Name));
        Assert.Equal((phone.Cs108.Address, 500), (phone.Group(CslGroup)!.Serial, phone.Group(CslGroup)!.Priority));
    }

    [Fact]
    public void Tsl_ConnectSequenceAndRfidSettings_AreSentAsAscii2Commands()
    {
        // Only the command name before the first space is compared, and ".al" is expected twice in
        // a row.
        Assert.Equal([".fd", ".vr", ".sr", ".tm", ".sa", ".al", ".al"], phone.Tsl.Received.Take(7).Select(l => l.Split(' ')[0]));
        // Polled because the RFID settings reach the reader after the connect sequence.
        Wait(() => phone.Tsl.Stored.GetValueOrDefault(".iv") is { } iv && iv.GetValueOrDefault("-o") == "20" &&
                   iv.GetValueOrDefault("-qs") == "s2" && iv.GetValueOrDefault("-qa") == "f");
    }

    [Fact]
    public void Tsl_StartReading_GivesArriveForItsTags_AndStopEndsIt()
    {
        // Locked, as at every access in this class, because the device reads the list on its own
        // thread.
        lock (phone.Tsl.TagsInField) phone.Tsl.TagsInField.Add(("E2801160600002054A1B1128", 0x3000, -55));
        try
        {
            Assert.NotNull(phone.After(phone.Trigger("RfidStartReading"), a => Arrived(a, "E2801160600002054A1B1128")));
            // Checked after the arrive, when the start command must already have been received.
            Assert.Contains(phone.Tsl.Received, line => line.StartsWith(".iv -qt b"));
            Assert.NotNull(phone.After(phone.Trigger("RfidStopReading"), Stopped));
        }
        finally
        {
            lock (phone.Tsl.TagsInField) phone.Tsl.TagsInField.Clear();
        }
    }

    [Fact]
    public void BarcodeReadTrigger_ReadsTheLabelsInFrontOfEachScanner_AndTheCs108WithoutOneGivesNoRead()
    {
        (phone.Tsl.LabelInView, phone.Ssi.LabelInView, phone.Cs108.LabelInView) = ("8712345678906", ("96385074", "Ean8"), null);
        try
        {
            // Collects every action for 3000 ms, because three scanners answer one trigger and
            // their order is not fixed.
            var actions = phone.During(phone.Trigger("BarcodeRead"), 3000);
            Assert.Contains(actions, a => Barcode(a, "8712345678906"));
            Assert.Contains(actions, a => Barcode(a, "96385074") && a.Barcode.Type == BarcodeType.Ean8);
            Assert.Contains(actions, a => a.Type == ReadPointActionType.NoBarcodeRead);

            phone.Cs108.LabelInView = "CS108-LABEL";
            // With a label in front of it, the CS108 now gives a read instead of a no-read.
            Assert.NotNull(phone.After(phone.Trigger("BarcodeRead"), a => Barcode(a, "CS108-LABEL")));
        }
        finally
        {
            (phone.Tsl.LabelInView, phone.Ssi.LabelInView, phone.Cs108.LabelInView) = (null, null, null);
        }
    }

    [Fact]
    public void TriggerPressOnTheTslAndTheCs108_GivesHandheldTriggerChangeActions()
    {
        bool Pressed(ReadPointAction a) => a.Type == ReadPointActionType.HandheldTriggerChange && a.HandheldTrigger.Pressed;
        var tsl = phone.After(() => phone.Tsl.PressTrigger(true), Pressed);
        // Released again so the trigger is not left pressed for later tests.
        phone.Tsl.PressTrigger(false);
        var cs108 = phone.After(() => phone.Cs108.PressTrigger(true), Pressed);
        phone.Cs108.PressTrigger(false);

        Assert.Equal((true, "single"), (tsl?.HandheldTrigger.Pressed, tsl?.HandheldTrigger.Description));
        Assert.NotNull(cs108);
    }

    [Fact]
    public void BatteryLevels_AreReportedToThePage_TslAsReported_Cs108FromItsVoltage()
    {
        phone.Cs108.VoltageMillivolts = 3800;
        // The type 2 message makes the app send the peripheral groups, battery levels included, to
        // the page.
        phone.App.Launcher.Process("""js {"type":2}""");

        // The TSL reports its level on the peripheral manager's battery check (every 30 s), the CS108 every second.
        Wait(() => phone.PageShowsBattery(TslGroup, 85) && phone.PageShowsBattery(CslGroup, 62), 35);
    }

    [Fact]
    public void Ssi_SymbologiesInTheSettings_AreEnabledAndTheOthersDisabled()
    {
        // Enabled before the change, so the later check shows the settings turned it off.
        Assert.True(phone.Ssi.Enabled("Ean8"));
        phone.PushSettings(""","Barcode":{"Types":["Code39"]}""");
        try
        {
            Wait(() => phone.Ssi.Enabled("Code39") && !phone.Ssi.Enabled("Ean8"));
        }
        finally
        {
            // With no argument the default settings are pushed back, and the test waits until Ean8
            // is enabled again.
            phone.PushSettings();
            Wait(() => phone.Ssi.Enabled("Ean8"));
        }
    }

    [Fact]
    public void Ssi_Connect_DisablesTheSymbologiesOutsideTheDefaults()
    {
        // Code93 lies outside the defaults, so connecting must have disabled it.
        Wait(() => !phone.Ssi.Enabled("Code93"));
    }

    [Fact]
    public void Ssi_BarcodeReadWithNoLabelInView_GivesNoReadAfterTheScanTimeout()
    {
        // The TSL and the CS108 read their labels, so the no-read can only come from the SSI scanner.
        (phone.Tsl.LabelInView, phone.Cs108.LabelInView) = ("8712345678906", "CS108-LABEL");
        try
        {
            // The 13000 ms window leaves room for the scan timeout to end.
            Assert.NotNull(phone.After(phone.Trigger("BarcodeRead"), a => a.Type == ReadPointActionType.NoBarcodeRead, 13000));
        }
        finally
        {
            (phone.Tsl.LabelInView, phone.Cs108.LabelInView) = (null, null);
        }
    }

    [Fact]
    public void Ssi_DecodeWithABrokenChecksum_IsNakedAndResent()
    {
        (phone.Ssi.LabelInView, phone.Ssi.CorruptNextDecode) = (("96385074", "Ean8"), true);
        try
        {
            // The barcode still arrives even though the first decode was corrupted, so the resend
            // was decoded.
            Assert.NotNull(phone.After(phone.Trigger("BarcodeRead"), a => Barcode(a, "96385074")));
            Assert.Contains((byte)0xD1, phone.Ssi.Received);
        }
        finally
        {
            phone.Ssi.LabelInView = null;
        }
    }

    [Fact]
    public void Cs108_StartReading_AppliesTheRfidSettings_AndGivesArriveForItsTags()
    {
        lock (phone.Cs108.TagsInField) phone.Cs108.TagsInField.Add(("E2801160600002054A1B0108", 0x3000, -60));
        try
        {
            Assert.NotNull(phone.After(phone.Trigger("RfidStartReading"), a => Arrived(a, "E2801160600002054A1B0108")));
            // Values as applied by the app's default settings.
            Assert.Equal((200, "S2", "B", false), phone.Cs108.Inventory);
            Assert.NotNull(phone.After(phone.Trigger("RfidStopReading"), Stopped));

            // Without an output power in the settings, the default 20 dBm is scaled the same way.
            phone.App.Launcher.Process("""settings {"Rfid":{"Mode":"Triggered","Session":"Session1","Target":"B"}}""");
            // Trigger returns an action that is run directly here, because the check below polls
            // the inventory instead of waiting for an action.
            phone.Trigger("RfidStartReading")();
            Wait(() => phone.Cs108.Inventory.Session == "S1");
            Assert.Equal(200, phone.Cs108.Inventory.Power);
            Assert.NotNull(phone.After(phone.Trigger("RfidStopReading"), Stopped));
        }
        finally
        {
            lock (phone.Cs108.TagsInField) phone.Cs108.TagsInField.Clear();
            // Restores the default settings after the Session1 and target change.
            phone.PushSettings();
        }
    }

    [Fact]
    public void Tsl_SwitchedOff_IsDisconnected_AndReconnectsWhenBack()
    {
        phone.Tsl.Switch(false);
        try
        {
            // Any state other than Connected passes, including a null instance.
            Wait(() => phone.Peripheral(TslGroup)?.PeripheralInstance?.ConnectionState != ConnectionStateEnum.Connected);
        }
        finally
        {
            phone.Tsl.Switch(true);
        }

        // Waits for the reconnect only after the device is switched back on; the wait allows 15
        // seconds.
        phone.WaitConnected(TslGroup, 15);
    }
}
