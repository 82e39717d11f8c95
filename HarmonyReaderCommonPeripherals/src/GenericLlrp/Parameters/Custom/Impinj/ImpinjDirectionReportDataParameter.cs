using System;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Represents Direction report data as defined by Impinj LLRP extension.
/// </summary>
public class ImpinjDirectionReportDataParameter : ImpinjCustomParameter
{
    /// <inheritdoc/>
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.DirectionReportData;

    /// <summary>
    /// Gets or sets Report type
    /// </summary>
    public ImpinjDirectionReportTypeEnum Type { get; set; }
    
    /// <summary>
    /// Gets or sets Tag population status.
    /// </summary>
    public ImpinjDirectionTagPopulationStatusEnum TagPopulationStatus { get; set; }

    /// <summary>
    /// Gets or sets Sector ID of the first RF direction data measurement
    /// </summary>
    public byte FirstSeenSectorId { get; set; }

    /// <summary>
    /// Gets or sets UTC timestamp of the first RF direction data measurement
    /// </summary>
    public DateTime FirstSeenTimestampUtc { get; set; }

    /// <summary>
    /// Gets or sets Sector ID of the last RF direction data measurement
    /// </summary>
    public byte LastSeenSectorId { get; set; }

    /// <summary>
    /// Gets or sets UTC timestamp of the last RF direction data measurement
    /// </summary>
    public DateTime LastSeenTimestampUtc { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjDirectionReportDataParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    public ImpinjDirectionReportDataParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        // Decode-only direction report. Each field is read in wire order: type, status, then the
        // sector and timestamp for the first and last measurements.
        Type = parameterValue.ToObject<ImpinjDirectionReportTypeEnum>(ref Cursor);
        TagPopulationStatus = parameterValue.ToObject<ImpinjDirectionTagPopulationStatusEnum>(ref Cursor);
        FirstSeenSectorId = parameterValue.ToObject<byte>(ref Cursor);
        // The timestamp is microseconds since the Unix epoch.
        long firstSeenMicroseconds = parameterValue.ToObject<long>(ref Cursor);
        // Microseconds are multiplied by 10 to get 100 ns ticks and then offset from the epoch.
        // For example, 1,000,000 µs becomes one second after 1970-01-01 UTC.
        FirstSeenTimestampUtc = new DateTime(firstSeenMicroseconds * TimeSpan.TicksPerMicrosecond + DateTime.UnixEpoch.Ticks, DateTimeKind.Utc);
        LastSeenSectorId = parameterValue.ToObject<byte>(ref Cursor);
        long lastSeenMicroseconds = parameterValue.ToObject<long>(ref Cursor);
        LastSeenTimestampUtc = new DateTime(lastSeenMicroseconds * TimeSpan.TicksPerMicrosecond + DateTime.UnixEpoch.Ticks, DateTimeKind.Utc);
    }
}
