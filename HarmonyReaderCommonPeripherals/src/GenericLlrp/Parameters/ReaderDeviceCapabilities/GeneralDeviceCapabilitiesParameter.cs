using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.1.1 General Device Capabilities
// This parameter returns information about the device’s general, high-level capabilities. This parameter has
// the following format: Parameter Type; Length; MaximumNumberOfAntennasSupported;
// CanSetAntennaProperties; HasUTCClockCapability; Reserved; DeviceManufacturerName; ModelName;
// FirmwareVersion; {ReceiveSensitivityTable}; [{PerAntennaReceiveSensitivityRange} …];
// [{GpioCapabilities}]; [{PerAntennaAirProtocol}…]; MaximumReceiveSensitivity
public class GeneralDeviceCapabilitiesParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.GeneralDeviceCapabilities;
    
    public ushort MaximumNumberOfAntennasSupported { get; private set; }
    
    // When False (0), indicates that SET_READER_CONFIG message shall not be used to set
    // antenna properties. Attempting to send a SET_READER_CONFIG message with an
    // AntennaConfiguration shall be rejected by the reader with an appropriate ERROR_MESSAGE
    // response.
    public bool CanSetAntennaProperties { get; private set; }
    
    // When True (1) indicates that the reader can maintain a Utc clock and perform. Utc
    // timestamps. When True GET_READER_CONFIG_RESPONSE shall contain a
    // UtcTimestamp parameter.
    public bool HasUtcClockCapability { get; private set; }

    // This table shall return an entry for each value of ReceiveSensitivityIndex.
    public List<ReceiveSensitivityTableEntryParameter> ReceiveSensitivityTable { get; private set; }
    
    // If present the reader shall look to this information for the valid values of
    // ReceiveSensitivityIndex per antenna instead of ReceiveSensitivityTable.
    public List<PerAntennaReceiveSensitivityRangeParameter> PerAntennaReceiveSensitivityRange { get; private set; }
    
    public GpioCapabilitiesParameter GpioSupport { get; private set; }

    public List<PerAntennaAirProtocolParameter> AirProtocolSupportedPerAntenna { get; private set; }
    
    public MaximumReceiveSensitivityParameter MaximumReceiveSensitivity { get; private set; }
    
    public uint DeviceManufacturerName { get; private set; }
    
    public uint ModelName { get; private set; }
    
    public string FirmwareVersion { get; private set; }

    /// <summary>
    /// Fields are read in strict wire order; the sub-parameters can only be parsed once the cursor
    /// has passed the variable-length firmware string.
    /// </summary>
    public GeneralDeviceCapabilitiesParameter(LlrpListBool parameterValue)
    {
        MaximumNumberOfAntennasSupported = parameterValue.ToObject<ushort>(ref Cursor);
        CanSetAntennaProperties = parameterValue.ToObject<bool>(ref Cursor);
        HasUtcClockCapability = parameterValue.ToObject<bool>(ref Cursor);
        // 1 + 1 + 14 bits fill the 16 bits after the antenna count, so the manufacturer field
        // starts on a word boundary.
        Cursor += 14; // 16.2.1.7 Reserved Fields
        DeviceManufacturerName = parameterValue.ToObject<uint>(ref Cursor);
        ModelName = parameterValue.ToObject<uint>(ref Cursor);
        var lengthOfFirmwareVersion = parameterValue.ToObject<ushort>(ref Cursor);
        // A zero length leaves FirmwareVersion null and reads nothing, so the sub-parameters start
        // right after the length field.
        if (lengthOfFirmwareVersion > 0)
        {
            FirmwareVersion = parameterValue.ToObject<string>(ref Cursor, lengthOfFirmwareVersion);
        }

        // The sub-parameters are sorted by type, not by position, so their order on the wire does
        // not matter here.
        var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
        
        // These lines assume the parser returns a list; repeated entries are kept in list form,
        // and single optional ones become null when absent.
        ReceiveSensitivityTable = parameters!
            .Where(p => p is ReceiveSensitivityTableEntryParameter).Cast<ReceiveSensitivityTableEntryParameter>().ToList();
        
        PerAntennaReceiveSensitivityRange = parameters!.Where(p => p is PerAntennaReceiveSensitivityRangeParameter)
            .Cast<PerAntennaReceiveSensitivityRangeParameter>().ToList();

        // Only the first GPIO block is used; any later ones are ignored.
        GpioSupport = (GpioCapabilitiesParameter)parameters!.FirstOrDefault(p => p is GpioCapabilitiesParameter);

        AirProtocolSupportedPerAntenna = parameters!.Where(p => p is PerAntennaAirProtocolParameter)
            .Cast<PerAntennaAirProtocolParameter>().ToList();

        MaximumReceiveSensitivity =
            (MaximumReceiveSensitivityParameter)parameters!.FirstOrDefault(p => p is MaximumReceiveSensitivityParameter);
    }
}
