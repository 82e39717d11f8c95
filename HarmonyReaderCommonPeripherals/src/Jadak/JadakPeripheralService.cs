using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HarmonyCommon.Models.ReadPoints;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Peripherals.GenericLlrp;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Jadak;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Jadak;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

namespace HarmonyReaderCommon.Peripherals.Jadak;

/// <summary>
/// Jadak (ThingMagic Sargas/Izar) fixed readers: plain LLRP. Their only vendor parameter is the
/// protocol id a tag report may carry, so nothing Jadak-specific is sent.
/// </summary>
public class JadakPeripheralService(ITransport transport) : GenericLlrpPeripheralService(transport)
{
    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        if (!await base.Connect(cancellationToken))
            return false;

        var capabilities = await SendAndReceiveSpecificMessage<GetReaderCapabilitiesResponseMesssage>(
            new GetReaderCapabilitiesMessage { RequestedData = RequestedDataCapabilitiesEnum.GeneralDeviceCapabilities },
            cancellationToken);
        var configuration = await SendAndReceiveSpecificMessage<GetReaderConfigResponseMessage>(
            new GetReaderConfigMessage { RequestedData = RequestedDataConfigEnum.Identification }, cancellationToken);

        // LLRP carries no serial number; the MAC address identifies the reader.
        var macAddress = configuration?.Identification?.MacAddress ?? "";
        HardwareInformation.SetHardwareInformation("Jadak",
            capabilities?.GeneralDeviceCapabilities?.ModelName.ToString() ?? "", macAddress, macAddress);
        return true;
    }

    /// <summary>
    /// Tags of other protocols (ISO 18000-6B, IPX, ATA) carry no EPC and are not observations.
    /// </summary>
    internal override ReadPointObservation? ProcessTagReportData(TagReportDataParameter tagReportData)
    {
        var protocol = tagReportData.CustomExtensionPointList?.OfType<JadakCustomProtocolIdParameter>().FirstOrDefault();
        if (protocol != null && protocol.CustomProtocolEnumId != JadakCustomProtocolEnum.Gen2)
            return null;

        return base.ProcessTagReportData(tagReportData);
    }
}
