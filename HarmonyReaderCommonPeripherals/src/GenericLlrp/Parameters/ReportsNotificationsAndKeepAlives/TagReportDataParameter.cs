/*
 * Parses one tag report entry, which has no fixed fields: its whole body is a sequence of nested
 * parameters sorted into properties by runtime type. Single-valued parameters such as the EPC,
 * antenna ID, RSSI, timestamps and seen count each go to their own property. Air protocol tag
 * data, OpSpec results and custom extensions collect into lists. Which parameters appear depends
 * on what the reader was told to include, so every property may be null. Only a parsing
 * constructor is defined, so instances come from received data.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

using System.Collections.Generic;
using System.Text.Json.Serialization;

using Enums;

using AirProtocol;
using Custom;

using DataTypes;


/// <summary>
/// 16.2.1.1.45 TagReportData Parameter
/// </summary>
public class TagReportDataParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.TagReportData;

    public EpcDataParameter? EpcData { get; private set; }

    public Epc96Parameter? Epc96 { get; private set; }

    public RoSpecIdParameter? RoSpecId { get; private set; }

    public SpecIndexParameter? SpecIndex { get; private set; }

    public InventoryParameterSpecIdParameter? InventoryParameterSpecId { get; private set; }

    public AntennaIdParameter? AntennaId { get; private set; }

    public PeakRssiParameter? PeakRssi { get; private set; }

    public ChannelIndexParameter? ChannelIndex { get; private set; }

    public FirstSeenTimestampUtcParameter? FirstSeenTimestampUtc { get; private set; }

    public FirstSeenTimestampUptimeParameter? FirstSeenTimestampUptime { get; private set; }

    public LastSeenTimestampUtcParameter? LastSeenTimestampUtc { get; private set; }

    public LastSeenTimestampUptimeParameter? LastSeenTimestampUptime { get; private set; }

    public TagSeenCountParameter? TagSeenCount { get; private set; }

    public List<AirProtocolTagDataParameter>? AirProtocolTagData { get; private set; }

    public AccessSpecIdParameter? AccessSpecId { get; set; }

    public List<OpSpecResultParameter>? OpSpecResultList { get; set; }

    public List<CustomParameter>? CustomExtensionPointList { get; set; }
   
    public TagReportDataParameter(LlrpListBool parameterValue)
    {
        // Parsing begins at the start of the body, because no fixed fields come before the nested
        // parameters.
        var parameters = ParseLlrpParameters(parameterValue, ref this.Cursor);

        // Parameters are handled in wire order, so if a single-valued type appears twice, the
        // later one overwrites the earlier.
        foreach (var parameter in parameters)
        {
            // A parameter of any type not listed here matches no case and is dropped without
            // error.
            switch (parameter)
            {
                // The EPC may arrive as EpcData or as Epc96, so callers should check both
                // properties.
                case EpcDataParameter epcData:
                    this.EpcData = epcData;
                    break;

                case Epc96Parameter epc96:
                    this.Epc96 = epc96;
                    break;

                case RoSpecIdParameter roSpecId:
                    this.RoSpecId = roSpecId;
                    break;

                case SpecIndexParameter specIndex:
                    this.SpecIndex = specIndex;
                    break;

                case InventoryParameterSpecIdParameter inventoryParameterSpecId:
                    this.InventoryParameterSpecId = inventoryParameterSpecId;
                    break;

                case AntennaIdParameter antennaId:
                    this.AntennaId = antennaId;
                    break;

                case PeakRssiParameter peakRssi:
                    this.PeakRssi = peakRssi;
                    break;

                case ChannelIndexParameter channelIndex:
                    this.ChannelIndex = channelIndex;
                    break;

                case FirstSeenTimestampUtcParameter firstSeenTimestampUtc:
                    this.FirstSeenTimestampUtc = firstSeenTimestampUtc;
                    break;

                case FirstSeenTimestampUptimeParameter firstSeenTimestampUptime:
                    this.FirstSeenTimestampUptime = firstSeenTimestampUptime;
                    break;

                case LastSeenTimestampUtcParameter lastSeenTimestampUtc:
                    this.LastSeenTimestampUtc = lastSeenTimestampUtc;
                    break;

                case LastSeenTimestampUptimeParameter lastSeenTimestampUptime:
                    this.LastSeenTimestampUptime = lastSeenTimestampUptime;
                    break;

                case TagSeenCountParameter tagSeenCount:
                    this.TagSeenCount = tagSeenCount;
                    break;

                case AirProtocolTagDataParameter airProtocolTagData:
                    // The list is created on the first match, so it stays null rather than empty
                    // when the report holds no tag data. The same holds for OpSpec results and
                    // custom extensions.
                    this.AirProtocolTagData ??= [];

                    this.AirProtocolTagData.Add(airProtocolTagData);
                    break;

                case AccessSpecIdParameter accessSpecId:
                    this.AccessSpecId = accessSpecId;
                    break;

                case OpSpecResultParameter opSpecResult:
                    this.OpSpecResultList ??= [];

                    // Results keep wire order, with one entry for each OpSpec result parameter
                    // received.
                    this.OpSpecResultList.Add(opSpecResult);
                    break;

                case CustomParameter customParameter:
                    this.CustomExtensionPointList ??= [];

                    this.CustomExtensionPointList.Add(customParameter);
                    break;
            }
        }
    }
}
