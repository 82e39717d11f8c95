using System;

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjMultiAckSequenceReportDataParameter.
    /// </summary>
    public class ImpinjMultiAckSequenceReportDataParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjMultiAckSequenceReportDataParameter" /> class.
        /// </summary>
        public ImpinjMultiAckSequenceReportDataParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The timestamp is a count of microseconds since the Unix epoch.
            var microseconds = parameterValue.ToLong(ref Cursor);

            // Multiplying by 10 turns microseconds into 100 ns ticks; for example 1,000,000 µs
            // becomes 10,000,000 ticks, which is one second after the epoch. A wire value that
            // pushes the tick count outside the range DateTime allows makes this constructor
            // throw.
            UtcTimeStamp = new DateTime((microseconds * TimeSpan.TicksPerMicrosecond) + DateTime.UnixEpoch.Ticks, DateTimeKind.Utc);
            AntennaId = parameterValue.ToObject<byte>(ref Cursor);
            ChannelIndex = parameterValue.ToObject<byte>(ref Cursor);
            // The RSSI is read last, as a signed 16-bit value, after the two single-byte antenna
            // and channel fields.
            Rssi = parameterValue.ToObject<short>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.MultiAckSequenceReportData;

        /// <summary>
        ///     Gets or sets the UTC time stamp.
        /// </summary>
        public DateTime UtcTimeStamp { get; set; }

        /// <summary>
        ///     Gets or sets the antenna id.
        /// </summary>
        public byte AntennaId { get; set; }

        /// <summary>
        ///     Gets or sets the channel index.
        /// </summary>
        public byte ChannelIndex { get; set; }

        /// <summary>
        ///     Gets or sets the RSSI.
        /// </summary>
        public short Rssi { get; set; }

        #endregion
    }
}
