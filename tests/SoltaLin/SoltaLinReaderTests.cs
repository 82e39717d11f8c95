using Devices.SoltaLin;
using Harmony.Tests.Shared;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon;

namespace Harmony.Tests.SoltaLin;

/// <summary>
/// SoltaLin Sampo and FR readers from the settings: the NUR module stand-in on a loopback port, the
/// Sampo HTTP API on 127.0.0.1:80 and the FR firmware's RPC server on 127.0.0.1:1883.
/// </summary>
[Collection("Network")]
public sealed class SoltaLinReaderTests : IAsyncLifetime
{
    private const string TagEpc = "E28011606000020000000001";
    private readonly SoltaLinNurDevice nur = new();
    /// <summary>
    /// Created only by the tests that need them, so disposal checks for null.
    /// </summary>
    private SoltaLinSampoHttpApi? sampo;
    private SoltaLinFrRpcDevice? fr;
    private PeripheralRig? rig;

    private async Task StartSampo(bool firstBoot = false)
    {
        sampo = new SoltaLinSampoHttpApi();
        // Set before the rig starts, so the connection sees it.
        HardwareInformation.IsFirstBoot = firstBoot;
        await Start(PeripheralType.SoltaLin);
    }

    private async Task Start(PeripheralType type)
    {
        var settings = PeripheralRig.For(type, "127.0.0.1", nur.Port);
        // Against the module's 27 dBm maximum, 20 gives the attenuation of 27 minus 20 that the
        // settings test checks.
        settings.Rfid.OutputPower = 20;
        settings.Rfid.Session = Session.Session1;
        settings.Rfid.Target = Target.B;
        settings.Rfid.Antennae = [new() { AntennaId = 1, Enabled = true }, new() { AntennaId = 3, Enabled = true }];
        settings.Rfid.RegulationAndFrequencies = new() { FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_865 };
        settings.GpioBehaviour = new SettingsGpioBehaviour { GpiChangeActionEnabled = true };
        rig = new PeripheralRig(settings, app: true);
        await rig.WaitConnected();
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        // Cleared first, because the static flag would otherwise carry into the next test.
        HardwareInformation.IsFirstBoot = false;
        if (rig != null) await rig.DisposeAsync();
        await nur.DisposeAsync();
        if (sampo != null) await sampo.DisposeAsync();
        if (fr != null) await fr.DisposeAsync();
    }

    /// <summary>
    /// With no match, LastOrDefault yields a default entry whose Parameters is null, so the result
    /// doubles as a "was it sent" check.
    /// </summary>
    private byte[]? Sent(byte command) => nur.Received.LastOrDefault(r => r.Command == command).Parameters;

    [Fact]
    public async Task SampoFirstBootConnectsWithFirmwareMacAndCapabilitiesAndReboots()
    {
        await StartSampo(firstBoot: true);

        // The first three requests are the configuration push and enabling the IO port and
        // external USB devices.
        Assert.Equal(["POST /Core/Services/NurSvc/SetConfiguration", "GET /Core/Hardware/Devices/IO port/Enable",
            "GET /Core/Hardware/Devices/External USB/Enable"], sampo!.Requests.Take(3));
        Assert.Contains("\"clientPort\":\"4333\"", sampo.Configurations.Single());
        Assert.Equal("4.2.1", rig.Backend.ReaderFirmwareVersion);
        Assert.Equal(("70:B3:D5:4A:00:2C", "SL0012345", "SoltaLin NUR"),
            (HardwareInformation.MacAddress, HardwareInformation.Serial, HardwareInformation.Model));
        var rfid = rig.Backend.Capabilities.Rfid!;
        // The module reports four antennas and a range of 8 to 27 dBm.
        Assert.Equal((4, 27m, 8m), (rfid.AntennaCount, rfid.MaximumOutputPowerInDbm, rfid.MinimumOutputPowerInDbm));
        // Inputs 1-4 notify on both edges, outputs 5-8.
        Assert.Equal([0xFF, 1, 1, 2, 1, 1, 1, 2, 1], Sent(0x0F)![..9]);

        // For Sampo, the reboot goes out as an HTTP request.
        rig.Trigger(ReadPointTriggerType.Reboot);
        await PeripheralRig.WaitFor(() => sampo.Requests.Contains("GET /Core/Hardware/Reader/Reboot"));
    }

    [Fact]
    public async Task SettingsAreLoadedInFlagOrderWithTheRegulationsHopTable()
    {
        await StartSampo();
        // The test waits only for 0x41 and then reads 0x22 and 0x2A, relying on those two being
        // sent before it.
        await PeripheralRig.WaitFor(() => Sent(0x41) != null);

        // Flags TxLevel|Q|Session|Rounds|AntennaMask|SelectedAntenna|Target, then attenuation 27-20,
        // Q 0, session 1, rounds 0, antennas 1 and 3, selected 0xFF, target B.
        Assert.Equal([0xE4, 0x29, 0, 0, 7, 0, 1, 0, 0x05, 0xFF, 1], Sent(0x22));
        var hopTable = Sent(0x2A)!;
        // Both values are read with BitConverter. The first uint is the channel count of 4, and
        // the channel values start at offset 28, four bytes each.
        Assert.Equal(4u, BitConverter.ToUInt32(hopTable, 0));
        Assert.Equal([865700u, 866300u, 866900u, 867500u],
            Enumerable.Range(0, 4).Select(i => BitConverter.ToUInt32(hopTable, 28 + 4 * i)));
        Assert.Equal([0], Sent(0x41));
    }

    [Fact]
    public async Task StreamingGivesArriveActionsAndIsRestartedUntilStopped()
    {
        await StartSampo();
        rig.Trigger(ReadPointTriggerType.RfidStartReading);

        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.RfidArrive) != null);
        Assert.Equal(new Epc(TagEpc), rig.Seen(ReadPointActionType.RfidArrive)!.Rfid.Epcs!.Single());
        // The module ends its stream after three rounds; the driver starts it again.
        await PeripheralRig.WaitFor(() => nur.Received.Count(r => r.Command == 0x39) >= 2);

        rig.Trigger(ReadPointTriggerType.RfidStopReading);
        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.RfidEnabledChange)?.RfidEnabled.Enabled == false);
        // After the stop, the count of stream starts must not grow during a further second, which
        // shows the restart loop has ended.
        var starts = nur.Received.Count(r => r.Command == 0x39);
        await Task.Delay(1000);
        Assert.Equal(starts, nur.Received.Count(r => r.Command == 0x39));
    }

    [Fact]
    public async Task WriteGivesItsAccessResult()
    {
        await StartSampo();
        var newEpc = new Epc("300833B2DDD9014000000001");
        rig.Trigger(ReadPointTriggerType.RfidAccess, t => t.RfidAccess = new RfidAccessParameters
            { TargetEpc = new Epc(TagEpc), Write = new RfidWriteParameters { Epc = newEpc } });

        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.RfidAccessResult) != null);
        Assert.Equal(RfidAccessResultType.Success, rig.Seen(ReadPointActionType.RfidAccessResult)!.RfidAccessResult.Result);
        // Flags (singulation block), no password, block [19, EPC bank, bit 32, 96 bits, EPC], then
        // length, EPC bank, word 1, 7 words of PC and EPC.
        var write = Sent(0x34)!;
        Assert.Equal([2, 0, 0, 0, 0, 19, 1, 32, 0, 0, 0, 96, 0], write[..13]);
        Assert.Equal(Convert.FromHexString(TagEpc), write[13..25]);
        Assert.Equal([20, 1, 1, 0, 0, 0, 7], write[25..32]);

        nur.WriteStatus = 0x42;
        nur.WriteErrorCode = 0x0A;
        rig.Trigger(ReadPointTriggerType.RfidAccess, t => t.RfidAccess = new RfidAccessParameters
            { TargetEpc = new Epc(TagEpc), Write = new RfidWriteParameters { Epc = newEpc } });
        // Waits for a second result, since the first one is already recorded.
        await PeripheralRig.WaitFor(() => rig.All(ReadPointActionType.RfidAccessResult).Count() == 2);
        Assert.Equal(RfidAccessResultType.ReaderIncorrectPasswordError,
            rig.Seen(ReadPointActionType.RfidAccessResult)!.RfidAccessResult.Result);
    }

    [Fact]
    public async Task GpoIsSetGpiIsReadAndReportedAndBeepIsPlayed()
    {
        // Pins[1], set before connecting, comes out as the second GPI level in the State action.
        nur.Pins[1] = true;
        await StartSampo();

        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.State)?.Gpi != null);
        Assert.Equal([false, true, false, false], rig.Seen(ReadPointActionType.State)!.Gpi.Select(g => g.Level));

        rig.Trigger(ReadPointTriggerType.GpoChange, t => t.Gpo = [new GpioState(2, true)]);
        await PeripheralRig.WaitFor(() => nur.Pins[5]);

        // The change on input 3 becomes a GpiChange action because the settings enable GPI change
        // actions.
        await nur.SendIoChange(3, rising: true);
        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.GpiChange) != null);
        var gpi = rig.Seen(ReadPointActionType.GpiChange)!.Gpi.Single();
        Assert.Equal((3, true), (gpi.PortNumber, gpi.Level));

        rig.Trigger(ReadPointTriggerType.SoundPlay, t => t.Sound = new SoundParameters { FrequencyInHz = 800 });
        // The beep is checked through the parameters of command 0x0D that the module received.
        await PeripheralRig.WaitFor(() => Sent(0x0D) != null);
        Assert.Equal([0x20, 3, 0, 0, 100, 0, 0, 0, 50], Sent(0x0D));
    }

    [Fact]
    public async Task FrGetsFirmwareAndMacOverRpcAndRebootsOverRpc()
    {
        fr = new SoltaLinFrRpcDevice();
        // The RPC server runs before the rig starts, because the next test shows the FR reader
        // does not connect without it.
        await fr.StartAsync();
        await Start(PeripheralType.SoltaLinFr);

        Assert.Equal("2.8.1", rig.Backend.ReaderFirmwareVersion);
        Assert.Equal("00:1B:C5:0A:12:34", HardwareInformation.MacAddress);

        rig.Trigger(ReadPointTriggerType.Reboot);
        await PeripheralRig.WaitFor(() => fr.Reboots == 1);
    }

    [Fact]
    public async Task FrWithoutItsRpcServerDoesNotConnect()
    {
        // Same NUR port, but no FR RPC server is running.
        var settings = PeripheralRig.For(PeripheralType.SoltaLinFr, "127.0.0.1", nur.Port);
        rig = new PeripheralRig(settings, app: true);

        // Once the peripheral exists, a further second shows it stays unconnected and never sends
        // anything to the NUR module.
        await PeripheralRig.WaitFor(() => rig.Peripheral != null);
        await Task.Delay(1000);
        Assert.NotEqual(HarmonyReaderCommon.Enums.ConnectionStateEnum.Connected, rig.Peripheral!.ConnectionState);
        Assert.Empty(nur.Received);
    }
}
