using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses;

/// <summary>
/// Reply to the device capabilities query: size u32, flag sets 1 and 2 u32, maximum TX level in
/// dBm i32, attenuation per step in dB i32, maximum TX in mW u16, TX steps u16, tag buffer size
/// u16, antennas u16, GPIO pins u16, chip version u16, module type u16, configuration flags u32.
/// Properties stay at their defaults unless the status is zero.
/// </summary>
public class SoltaLinResponseGetDeviceCapabilities : SoltaLinMessage
{
    public SoltaLinResponseGetDeviceCapabilities(byte status, List<byte> payload) : base(status)
    {
        if (Status != 0)
            return;

        var data = payload.ToArray();
        Flags = (DeviceCapabilitiesFlag)BitConverter.ToUInt32(data, 4);
        MaximumTxLevelInDbm = BitConverter.ToInt32(data, 12);
        TxAttenuationStepInDb = BitConverter.ToInt32(data, 16);
        TxSteps = BitConverter.ToUInt16(data, 22);
        MaximumAntennas = BitConverter.ToUInt16(data, 26);
        MaximumGpios = BitConverter.ToUInt16(data, 28);
        ChipVersion = (ReaderChipVersion)BitConverter.ToUInt16(data, 30);
        ModuleType = (ModuleType)BitConverter.ToUInt16(data, 32);
        ConfigurationFlags = (ConfigurationFlags)BitConverter.ToUInt32(data, 34);
    }

    protected override CommandEnum Command => CommandEnum.CmdGetDeviceCapabilities;

    public DeviceCapabilitiesFlag Flags { get; }

    public int MaximumTxLevelInDbm { get; }

    public int TxAttenuationStepInDb { get; }

    public int TxSteps { get; }

    public int MaximumAntennas { get; }

    public int MaximumGpios { get; }

    public ReaderChipVersion ChipVersion { get; }

    public ModuleType ModuleType { get; }

    public ConfigurationFlags ConfigurationFlags { get; }

    /// <summary>
    /// The lowest level: the maximum minus every attenuation step but the first.
    /// </summary>
    public int MinimumTxLevelInDbm => MaximumTxLevelInDbm - (TxSteps - 1) * TxAttenuationStepInDb;
}
