/*
 * Turns the reader's configuration reply into typed properties. The constructor parses the payload
 * into a flat list of LLRP parameters, advancing the shared Cursor. It then sorts the list by
 * runtime type. Single-valued properties take the first match and stay null when the reply lacks
 * one. List properties gather every match in payload order and are empty when none occur. Only the
 * status parameter is required for construction to succeed.
 */
using System.Buffers.Binary;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceConfiguration;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

// 11.1.11 GET_READER_CONFIG
// Reports the current reader operational parameters as per Table 99.
// At write – ALL or ANT_CONFIG.
// Impinj ReaderConfig is these plus Impinj-specific parameters per Table 140.

/// <summary>
///     <inheritdoc />
///     Unset parameters are null.
///     5.4.5 READER_CONFIG.Response
///     READER_CONFIG.Response followed by LLRP Status Parameter
///     202.5 READER_CONFIG.Response Impinj reports the requested Impinj Extensions parameters
/// </summary>

public class GetReaderConfigResponseMessage : LlrpResponseMessage
{
    public override MessageTypeEnum MessageType => MessageTypeEnum.GetReaderConfigResponse;

    /// <summary>
    /// Filled by FirstOrDefault in the constructor, so it is null if the reply carries no
    /// identification parameter.
    /// </summary>
    public IdentificationParameter Identification { get; set; } // shall be present
    /// <summary>
    /// One entry per antenna parameter found, in the order the reader sent them.
    /// </summary>
    public List<AntennaPropertiesParameter> AntennaProperties { get; set; }
    public List<AntennaConfigurationParameter> AntennaConfiguration { get; set; }
    public ReaderEventNotificationSpecParameter ReaderEventNotificationSpec { get; set; }
    public RoReportSpecParameter RoReportSpec { get; set; }
    public AccessReportSpecParameter AccessReportSpec { get; set; }
    /// <summary>
    /// Like KeepaliveSpec, this is read with FirstOrDefault and can be null when the reader omits
    /// it.
    /// </summary>
    public LlrpConfigurationStateValueParameter LlrpConfigurationStateValue { get; set; } // shall be present
    public KeepaliveSpecParameter KeepaliveSpec { get; set; } // shall be present
    public List<GpiPortCurrentStateParameter> GpiPortCurrentState { get; set; }
    public List<GpoWriteDataParameter> GpoWriteData { get; set; }
    public EventsAndReportsParameter EventsAndReports { get; set; }

    /// <summary>
    /// Version and message id go to the base constructor, and only messageValue is parsed here.
    /// </summary>
    public GetReaderConfigResponseMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version, messageId)
    {
        // Cursor is passed by ref so the parser can move the base message's read position past
        // each parameter it decodes.
        var parameterList = LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor);

        // First throws InvalidOperationException when no LlrpStatusParameter is present, so a
        // reply without status cannot be constructed.
        LlrpStatus = (LlrpStatusParameter)parameterList.First(p => p is LlrpStatusParameter);
        Identification = (IdentificationParameter)parameterList.FirstOrDefault(p => p is IdentificationParameter);
        // Where plus Cast keeps only matching parameters, so a reply with no antenna properties
        // yields an empty list rather than null.
        AntennaProperties = parameterList?.Where(p => p is AntennaPropertiesParameter).Cast<AntennaPropertiesParameter>().ToList();
        AntennaConfiguration = parameterList?.Where(p => p is AntennaConfigurationParameter).Cast<AntennaConfigurationParameter>().ToList();
        ReaderEventNotificationSpec = (ReaderEventNotificationSpecParameter)parameterList?.FirstOrDefault(p => p is ReaderEventNotificationSpecParameter);
        RoReportSpec = (RoReportSpecParameter)parameterList.FirstOrDefault(p => p is RoReportSpecParameter);
        AccessReportSpec = (AccessReportSpecParameter)parameterList.FirstOrDefault(p => p is AccessReportSpecParameter);
        LlrpConfigurationStateValue = (LlrpConfigurationStateValueParameter)parameterList.FirstOrDefault(p => p is LlrpConfigurationStateValueParameter);
        KeepaliveSpec = (KeepaliveSpecParameter)parameterList.FirstOrDefault(p => p is KeepaliveSpecParameter);
        GpiPortCurrentState = parameterList.Where(p => p is GpiPortCurrentStateParameter).Cast<GpiPortCurrentStateParameter>().ToList();
        GpoWriteData = parameterList?.Where(p => p is GpoWriteDataParameter).Cast<GpoWriteDataParameter>().ToList();
        // If several such parameters arrive, only the first is kept and the rest are ignored.
        EventsAndReports = (EventsAndReportsParameter)parameterList.FirstOrDefault(p => p is EventsAndReportsParameter);
        // Vendor extensions are collected into the base class list, so callers find them alongside
        // other messages' custom parameters.
        CustomExtensionPointList = parameterList?.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
    }
}
