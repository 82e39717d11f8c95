using System;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Reader hardware and software versions. This type is decode-only.
/// </summary>
public class ImpinjDetailedVersionParameter: ImpinjCustomParameter
{
    /// <inheritdoc/>
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.DetailedVersion;

    /// <summary>
    /// Gets Reader model name.
    /// </summary>
    public String ModelName { get; }
        
    /// <summary>
    /// Gets Vendor specified serial number.
    /// </summary>
    public String SerialNumber { get; }

    /// <summary>
    /// Gets Software version.
    /// </summary>
    public String SoftwareVersion { get; }

    /// <summary>
    /// Gets Firmware version.
    /// </summary>
    public String FirmwareVersion { get; }

    /// <summary>
    /// Gets FPGA version.
    /// </summary>
    public String FpgaVersion { get; }

    /// <summary>
    /// Gets PCBA version.
    /// </summary>
    public String PcbaVersion { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjDetailedVersionParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    /// <exception cref="InvalidOperationException">Unable to decode Impinj Detailed Version parameter.</exception>
    public ImpinjDetailedVersionParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        // Each string is preceded by its own ushort length, which is passed to the string read.
        // The six strings must be read in this exact order.
        var modelNameLength = parameterValue.ToObject<ushort>(ref Cursor);
        ModelName = parameterValue.ToObject<string>(ref Cursor, modelNameLength);

        var serialNumberLength = parameterValue.ToObject<ushort>(ref Cursor);
        SerialNumber = parameterValue.ToObject<string>(ref Cursor, serialNumberLength);

        var softwareVersionLength = parameterValue.ToObject<ushort>(ref Cursor);
        SoftwareVersion = parameterValue.ToObject<string>(ref Cursor, softwareVersionLength);
            
        var firmwareVersionLength = parameterValue.ToObject<ushort>(ref Cursor);
        FirmwareVersion = parameterValue.ToObject<string>(ref Cursor, firmwareVersionLength);
            
        var fpgaVersionLength = parameterValue.ToObject<ushort>(ref Cursor);
        FpgaVersion = parameterValue.ToObject<string>(ref Cursor, fpgaVersionLength);
            
        var pcbaVersionLength = parameterValue.ToObject<ushort>(ref Cursor);
        PcbaVersion = parameterValue.ToObject<string>(ref Cursor, pcbaVersionLength);
            
        // Trailing nested parameters are parsed to advance Cursor, but the results are not kept.
        var parameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor);
    }
}
