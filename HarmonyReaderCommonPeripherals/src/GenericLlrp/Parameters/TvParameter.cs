using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters
{
	/// <summary>
	/// 10.2.1.1 TV (Type-Value) Parameters
	/// </summary>
	public abstract class TvParameter : LlrpParameter
	{
		private static readonly Serilog.ILogger Log = Serilog.Log.ForContext<TvParameter>();

		private static int BaseLengthInBits => 8;

		/// <summary>
		/// Encodes the 1-bit TV marker, the 7-bit type and then the value, so ParameterType must
		/// fit in 7 bits.
		/// </summary>
		public override LlrpListBool GetBoolList()
		{
			var boolList = new LlrpListBool();

			// [Reserved]
			// see 10.2.1.1 TV (Type-Value) Parameters
			boolList.Add(true);
			// Parameter Type
			boolList.AppendObject(ParameterType, 7);
			// Parameter Value
			boolList.AppendObject(GetParameterValue());

			return boolList;
		}

		/// <summary>
		/// Returns the total size in bits of a TV parameter, header included. TV parameters carry
		/// no length field on the wire, so this table is the only source of their size; every type
		/// decoded in ParseTvParameter needs a matching entry here.
		/// </summary>
		private static int GetParameterLength(ParameterTypeEnum parameterType)
		{
			switch (parameterType)
			{
				// Reports, Notifications, and Keep Alives
				case ParameterTypeEnum.Epc96:
					return BaseLengthInBits + 96;
				case ParameterTypeEnum.AntennaId:
					return BaseLengthInBits + 16;
				case ParameterTypeEnum.PeakRssi:
					return BaseLengthInBits + 8;
				case ParameterTypeEnum.FirstSeenTimestampUtc:
				case ParameterTypeEnum.LastSeenTimestampUtc:
					return BaseLengthInBits + 64;
				case ParameterTypeEnum.ChannelIndex:
					return BaseLengthInBits + 16;
				case ParameterTypeEnum.C1G2Pc:
					return BaseLengthInBits + 16;
				case ParameterTypeEnum.RoSpecId:
					return BaseLengthInBits + 32;
				case ParameterTypeEnum.SpecIndex:
					return BaseLengthInBits + 16;
				case ParameterTypeEnum.InventoryParameterSpecId:
					return BaseLengthInBits + 16;
				case ParameterTypeEnum.TagSeenCount:
					return BaseLengthInBits + 16;
				case ParameterTypeEnum.AccessSpecId:
					return BaseLengthInBits + 32;
				default:
					Log.Warning("Warning: TV Parameter length not defined for {ParameterType}", parameterType);
					// Unknown types are treated as having no value beyond the 8-bit header, so the
					// skip in ParseTvParameter moves the cursor by zero bits for them.
					return BaseLengthInBits;
			}
		}

		/// <summary>
		/// Decodes one TV parameter starting at cursor and leaves cursor just past it. Throws when
		/// the leading bit is 0 or the buffer is too short; returns null for unknown types or
		/// decode failures.
		/// </summary>
		internal static LlrpParameter ParseTvParameter(LlrpListBool parameterValue, ref int cursor)
		{
			// first bit must always be 1 (from spec)
			var initialCursor = cursor;
			var mustBeOne = parameterValue.Array[cursor];
			// A leading 0 bit marks a TLV parameter, not a TV one, so reaching here with 0 means
			// the caller chose the wrong parser.
			if (mustBeOne == false)
			{
				throw new Exception("First bit of a TvParameter SHALL be set to 1");
			}

			cursor++;

			// parse TV parameter type
			var tvParameterType = (ParameterTypeEnum)parameterValue.ToUshort(ref cursor, 7);

			// determine how long the parameter is an check if its too short
			var totalLength = parameterValue.Length;
			var parameterLength = GetParameterLength(tvParameterType);
			// The length check is measured from initialCursor, so parameterLength includes the
			// 8-bit header. Example: an Epc96 starting at bit 40 needs 40 + 104 = 144 bits
			// available, otherwise the whole buffer is rejected with an exception rather than a
			// null.
			if (parameterLength + initialCursor > totalLength)
			{
				throw new Exception("Parameter length is shorter than expected");
			}

			// Value length excludes the header already consumed (1 reserved bit plus 7 type bits).
			// For AntennaId this is 24 - 8 = 16 bits, which is how far the cursor is advanced when
			// the type is unknown or its decoding fails.
			var currentParameterValueLength = parameterLength - BaseLengthInBits;

			// Parse TV parameters
			var lastGoodCursor = cursor;
			try
			{
				switch (tvParameterType)
				{
					// Reports, Notifications, and Keep Alives
					case ParameterTypeEnum.Epc96:
						return new Epc96Parameter(parameterValue, ref cursor);
					case ParameterTypeEnum.AntennaId:
						return new AntennaIdParameter(parameterValue, ref cursor);
					case ParameterTypeEnum.PeakRssi:
						return new PeakRssiParameter(parameterValue, ref cursor);
					case ParameterTypeEnum.FirstSeenTimestampUtc:
						return new FirstSeenTimestampUtcParameter(parameterValue, ref cursor);
					case ParameterTypeEnum.LastSeenTimestampUtc:
						return new LastSeenTimestampUtcParameter(parameterValue, ref cursor);
					case ParameterTypeEnum.ChannelIndex:
						return new ChannelIndexParameter(parameterValue, ref cursor);
					case ParameterTypeEnum.C1G2Pc:
						return new C1G2PcParameter(parameterValue, ref cursor);
					case ParameterTypeEnum.RoSpecId:
						return new RoSpecIdParameter(parameterValue, ref cursor);
					case ParameterTypeEnum.SpecIndex:
						return new SpecIndexParameter(parameterValue, ref cursor);
					case ParameterTypeEnum.InventoryParameterSpecId:
						return new InventoryParameterSpecIdParameter(parameterValue, ref cursor);
					case ParameterTypeEnum.TagSeenCount:
						return new TagSeenCountParameter(parameterValue, ref cursor);
					case ParameterTypeEnum.AccessSpecId:
						return new AccessSpecIdParameter(parameterValue, ref cursor);
					default:
						Log.Warning("TV parameter not found: {ParameterType}", tvParameterType);
						// move cursor param length
						cursor += currentParameterValueLength;
						// parameter not found
						return null;
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Error in parsing TV parameter: {ParameterType}", tvParameterType);
				// On a decode failure the cursor is moved to the end of this parameter's value by
				// the length from GetParameterLength, not left where the failing constructor
				// stopped, so parsing of the following parameters stays aligned; the parameter
				// itself is dropped and null is returned.
				cursor = lastGoodCursor + currentParameterValueLength;
				return null;
			}
		}
	}

	namespace ReportsNotificationsAndKeepAlives
	{
		/// <summary>
		/// 12.2.3.1.2.1.8 AccessReportSpec Parameter
		/// </summary>
		public class AccessReportSpecParameter : TlvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.AccessReportSpec;

			public AccessReportTriggerEnum AccessReportTrigger { get; set; }

			public AccessReportSpecParameter()
			{

			}

			public AccessReportSpecParameter(LlrpListBool parameterValue)
			{
				AccessReportTrigger = parameterValue.ToObject<AccessReportTriggerEnum>(ref Cursor);
			}

			internal override LlrpListBool GetParameterValue()
			{
				var list = new LlrpListBool();
				// AccessReportTrigger 8
				list.AppendObject(AccessReportTrigger);
				return list;
			}
		}

		/// <summary>
		/// 9.2.3.1.2.23 AccessSpecId Parameter
		/// </summary>
		public class AccessSpecIdParameter : TvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.AccessSpecId;

			/// <summary>
			/// This field is a 32-bit unsigned integer.
			/// </summary>
			public uint AccessSpecId { get; set; }

			public AccessSpecIdParameter(LlrpListBool parameterValue, ref int cursor)
			{
				AccessSpecId = parameterValue.ToUint(ref cursor);
			}
		}

		/// <summary>
		/// 12.2.4.4.4 AiSpec Event
		/// </summary>
		public class AiSpecEventParameter : EventParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.AiSpecEvent;

			/// <summary>
			/// 13.2.7.10 AiSpec Event Type
			/// </summary>
			public AiSpecEventEventTypeEnum EventType { get; set; }

			/// <summary>
			/// 13.2.5.3 RoSpec ID
			/// </summary>
			public uint RoSpecId { get; set; }

			/// <summary>
			/// 13.2.5.4 SpecIndex
			/// </summary>
			public ushort SpecIndex { get; set; }

			// ---- custom parameters ---- //
			public Parameters.AirProtocol.AirProtocolSingulationDetailsParameter AirProtocolSingulationDetailsParameter { get; set; }

			public AiSpecEventParameter(LlrpListBool parameterValue)
			{
				EventType = parameterValue.ToObject<AiSpecEventEventTypeEnum>(ref Cursor);

				RoSpecId = parameterValue.ToObject<uint>(ref Cursor);

				SpecIndex = parameterValue.ToObject<ushort>(ref Cursor);

				// Only the first AirProtocolSingulationDetails sub-parameter is kept; the property
				// stays null when none is present.
				var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
				
				AirProtocolSingulationDetailsParameter = (Parameters.AirProtocol.AirProtocolSingulationDetailsParameter)
					parameters.FirstOrDefault(p => p is Parameters.AirProtocol.AirProtocolSingulationDetailsParameter);
			}
		}

		/// <summary>
		/// 12.2.4.4.1 Antenna Event
		/// 
		/// This event is generated when an antenna port changes state.
		/// </summary>
		public class AntennaEventParameter : EventParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.AntennaEvent;

			public AntennaEventEventTypeEnum EventType { get; set; }

			/// <summary>
			/// 13.2.5.1 Antenna ID
			/// </summary>
			public ushort AntennaId { get; set; }

			public AntennaEventParameter(LlrpListBool parameterValue)
			{
				EventType = parameterValue.ToObject<AntennaEventEventTypeEnum>(ref Cursor);

				AntennaId = parameterValue.ToObject<ushort>(ref Cursor);
			}
		}

		/// <summary>
		/// 12.2.3.2.2.3 AntennaId Parameter
		/// </summary>
		public class AntennaIdParameter : TvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.AntennaId;

			/// <summary>
			/// This field is an unsigned integer value. It identifies an antenna associated with an observation.
			/// The value zero is reserved to mean “all antennas”.
			/// </summary>
			public ushort AntennaId { get; private set; }

			public AntennaIdParameter(LlrpListBool parameterValue, ref int cursor)
			{
				AntennaId = parameterValue.ToUshort(ref cursor);
			}
		}

		/// <summary>
		/// 12.2.3.2.2.1 ChannelIndex Parameter
		/// </summary>
		public class ChannelIndexParameter : TvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.ChannelIndex;

			/// <summary>
			/// This field is a 16-bit unsigned integer.
			/// It represents an index on the channel that was used to receive the air observation
			/// </summary>
			public ushort ChannelIndex { get; set; }

			public ChannelIndexParameter(LlrpListBool parameterValue, ref int cursor)
			{
				ChannelIndex = parameterValue.ToUshort(ref cursor);
			}
		}

		/// <summary>
		/// 12.2.4.4.3 Connection Attempt Event
		/// 
		/// The LLRP Reader Client transmits this event if he fails to connect to the reader with the message reason
		/// value. See § 12.2.2.1.
		/// </summary>
		public class ConnectionAttemptEventParameter : EventParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.ConnectionAttemptEvent;

			/// <summary>
			/// 13.2.7.8 Status
			/// 
			/// This field indicates the attempted connection status.
			/// 
			/// Missing in 1.0.1
			/// </summary>
			public StatusEnum Status { get; set; }

			public ConnectionAttemptEventParameter(LlrpListBool parameterValue)
			{
				Status = parameterValue.ToObject<StatusEnum>(ref Cursor);
			}
		}

		/// <summary>
		/// 12.2.4.4.5 Connection Close Event
		/// 
		/// The reader notifies the LLRP Client of this event if he has initiated the close of the connection.
		/// </summary>
		public class ConnectionCloseEventParameter : EventParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.ConnectionCloseEvent;

			public ConnectionCloseEventParameter(LlrpListBool parameterValue)
			{
				// this parameter has no parameter value
			}
		}

		/// <summary>
		/// 12.2.3.10.2.1 EPC-96 Parameter
		/// </summary>
		public class Epc96Parameter : TvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.Epc96;

			/// <summary>
			/// This field is the binary encoding of the (hexadecimal representation of the) EPC-96
			/// memory contents of the Tag. Since the Tag is only accessed when the PC bits indicate a
			/// length of 6 words, only tag memory at and beyond word 2 is represent
			/// </summary>
			public byte[] Epc96 { get; private set; }

			public Epc96Parameter(LlrpListBool parameterValue, ref int cursor)
			{
				// 12 bytes is the 96 bits that GetParameterLength reserves for Epc96.
				Epc96 = parameterValue.ToByteArray(ref cursor, 12);
			}
		}

		/// <summary>
		/// 12.2.6.10.3 EPCData Parameter
		/// </summary>
		public class EpcDataParameter : TlvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.EpcData;

			/// <summary>
			/// This field is the EPC-96 or longer memory contents from a tag. The length is variable. In an
			/// EPC-96 selection, the Reader SHALL return an EPC-96 memory contents worth (i.e. 6
			/// words) of data in this field regardless of whether the Tag actually has 6 words of data (per
			/// section 6.3.2.1.2.2 of [Gen2]).
			/// </summary>
			public byte[] Epc { get; set; }

			public EpcDataParameter(LlrpListBool parameterValue)
			{
				// The length field counts bits; dividing by 8 gives bytes, so a 96-bit EPC reads
				// 12 bytes. Any remainder bits past a whole byte are not read.
				var epcLength = parameterValue.ToUshort(ref Cursor) / BitsInByte;
				Epc = parameterValue.ToByteArray(ref Cursor, epcLength);
			}
		}

		/// <summary>
		/// 12.2.1.1.1 EventNotificationState Parameter
		/// 
		/// This parameter declares the Reader Event Notification Mask by defining whether the reader generates an
		/// event notification to the LLRP client when a specified event occurs.
		/// </summary>
		public class EventNotificationStateParameter : TlvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.EventNotificationState;

			public EventTypeEnum EventType { get; set; }

			/// <summary>
			/// TRUE if the reader sends an asynchronous message upon the event. FALSE otherwise.
			/// </summary>
			public bool NotificationState { get; set; }

			public EventNotificationStateParameter()
			{

			}

			public EventNotificationStateParameter(LlrpListBool parameterValue)
			{
				EventType = parameterValue.ToObject<EventTypeEnum>(ref Cursor);

				NotificationState = parameterValue.ToObject<bool>(ref Cursor);

				// skip reserved bits
				Cursor += 7;
			}

			internal override LlrpListBool GetParameterValue()
			{
				var list = new LlrpListBool();
				list.AppendObject(EventType);
				list.AppendObject(NotificationState);
				list.AppendReservedBits(7);
				return list;
			}
		}

		/// <summary>
		/// 12.2.4.4 Any Event
		/// 
		/// This parameter defines events.
		/// </summary>
		public abstract class EventParameter : TlvParameter
		{
		}

		/// <summary>
		/// 12.2.1.1.3 EventsAndReports Parameter
		/// 
		/// This parameter is used to instruct the reader to hold event and tag report data until reader receives a
		/// ENABLE_EVENTS_AND_REPORTS message.
		/// </summary>
		public class EventsAndReportsParameter : TlvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.EventsAndReports;

			/// <summary>
			/// TRUE means if the connection is lost with the LLRP client and the client reconnects to the reader,
			/// reader does not send event or inventory reports in the current response message.
			///
			/// FALSE, hold reports in the current response
			/// </summary>
			public bool HoldEventsAndReportsUponReconnect { get; set; }

			public EventsAndReportsParameter()
			{
			}

			public EventsAndReportsParameter(LlrpListBool parameterValue)
			{
				HoldEventsAndReportsUponReconnect = parameterValue.ToObject<bool>(ref Cursor);

				// skip reserved bits
				Cursor += 7;
			}

			internal override LlrpListBool GetParameterValue()
			{
				var list = new LlrpListBool();
				list.AppendObject(HoldEventsAndReportsUponReconnect);
				list.AppendReservedBits(7);
				return list;
			}
		}

		/// <summary>
		/// 12.2.3.9.2.1 FirstSeenTimestampUp Parameter
		/// </summary>
		public class FirstSeenTimestampUptimeParameter : TvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.FirstSeenTimestampUptime;

			public ulong Microseconds { get; set; }

			/// <summary>
			/// This constructor uses the instance Cursor rather than a shared cursor, and these
			/// uptime types have no case in ParseTvParameter or GetParameterLength.
			/// </summary>
			public FirstSeenTimestampUptimeParameter(LlrpListBool parameterValue)
			{
				Microseconds = parameterValue.ToUlong(ref Cursor);
			}
		}

		/// <summary>
		/// 12.2.3.9.2.2 FirstSeenTimestampUtc Parameter
		/// </summary>
		public class FirstSeenTimestampUtcParameter : TvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.FirstSeenTimestampUtc;

			/// <summary>
			/// This parameter CONTAINS the first seen UTC timestamp of the observed TAG.
			///
			/// This field is a 64-bit unsigned integer.It represents the number of microseconds since Midnight January 1,
			/// 1970 UTC.
			/// </summary>
			public DateTime UtcTimestamp { get; private set; }

			public FirstSeenTimestampUtcParameter(LlrpListBool parameterValue, ref int cursor)
			{
				var result = parameterValue.ToLong(ref cursor);

				// Wire value is microseconds since the Unix epoch; multiplying by 10 gives
				// 100-nanosecond ticks. Example: 1,000,000 µs becomes 10,000,000 ticks, one second
				// after the epoch. The value is read as signed, so it must be at most
				// long.MaxValue / 10 minus the epoch ticks or the DateTime constructor throws.
				UtcTimestamp = new DateTime(result*TimeSpan.TicksPerMicrosecond + DateTime.UnixEpoch.Ticks, DateTimeKind.Utc);
			}
		}

		/// <summary>
		/// 12.2.4.4.2 GPI Event
		/// 
		/// This event notifies a state change of general purpose input port of reader device.
		/// </summary>
		public class GpiEventParameter : EventParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.GpiEvent;

			/// <summary>
			/// This field is an unsigned integer data. It identifies the general purpose input port of the reader device.The
			/// value zero is reserved
			/// </summary>
			public ushort GpiPortNumber { get; set; }

			/// <summary>
			/// The value TRUE means that the event is detected. FALSE otherwise
			/// </summary>
			public bool GpiEvent { get; set; }

			public GpiEventParameter(LlrpListBool parameterValue)
			{
				GpiPortNumber = parameterValue.ToObject<ushort>(ref Cursor);

				GpiEvent = parameterValue.ToObject<bool>(ref Cursor);

				// skip reserved bits
				Cursor += 7;
			}
		}

		/// <summary>
		/// 12.2.4.4.6 Hopping Event
		/// 
		/// This event notifies a hopping event while the hopping of the RF carrier is enabled. Frequency reported in
		/// this event SHOULD be in the channel list of frequency hop table.
		/// </summary>
		public class HoppingEventParameter : EventParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.HoppingEvent;

			/// <summary>
			/// 13.2.5.5 Hop Table ID
			/// 
			/// This field is a 16-bit unsigned int data.
			/// </summary>
			public ushort HopTableId { get; set; }

			/// <summary>
			/// 13.2.5.6 Next Channel Index
			/// 
			/// This field is a 16-bit unsigned int data.
			/// </summary>
			public ushort NextChannelIndex { get; set; }

			public HoppingEventParameter(LlrpListBool parameterValue)
			{
				HopTableId = parameterValue.ToUshort(ref Cursor);
				NextChannelIndex = parameterValue.ToUshort(ref Cursor);
			}
		}

		/// <summary>
		/// 12.2.3.8.2.4 InventoryParameterSpecId Parameter
		/// </summary>
		public class InventoryParameterSpecIdParameter : TvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.InventoryParameterSpecId;

			/// <summary>
			/// This field contains an identifier of an InventoryParameterSpec that produced this observation.
			/// </summary>
			public ushort InventoryParameterSpecId { get; private set; }

			public InventoryParameterSpecIdParameter(LlrpListBool parameterValue, ref int cursor)
			{
				InventoryParameterSpecId = parameterValue.ToUshort(ref cursor);
			}
		}
		
		/// <summary>
		/// 12.2.3.9.2.3 LastSeenTimestampUp Parameter
		/// </summary>
		public class LastSeenTimestampUptimeParameter : TvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.LastSeenTimestampUptime;

			public ulong Microseconds { get; set; }

			public LastSeenTimestampUptimeParameter(LlrpListBool parameterValue)
			{
				Microseconds = parameterValue.ToUlong(ref Cursor);
			}
		}

		/// <summary>
		/// 12.2.3.9.2.4 LastSeenTimestampUtc Parameter
		/// </summary>
		public class LastSeenTimestampUtcParameter : TvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.LastSeenTimestampUtc;

			/// <summary>
			/// This parameter CONTAINS the last seen UTC timestamp of the observed TAG.
			///
			/// This field is a 64-bit unsigned integer.It represents the number of microseconds since Midnight January 1,
			/// 1970 UTC.
			/// </summary>
			public DateTime UtcTimestamp { get; private set; }

			public LastSeenTimestampUtcParameter(LlrpListBool parameterValue, ref int cursor)
			{
				var result = parameterValue.ToLong(ref cursor);

				// Same conversion as the first-seen timestamp: microseconds times 10 gives ticks,
				// added to the Unix epoch ticks.
				UtcTimestamp = new DateTime(result * TimeSpan.TicksPerMicrosecond + DateTime.UnixEpoch.Ticks, DateTimeKind.Utc);
			}
		}

		/// <summary>
		/// 12.2.3.1.1.2 PeakRSSI Parameter
		/// </summary>
		public class PeakRssiParameter : TvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.PeakRssi;

			/// <summary>
			/// This field is an integer value in decibel-milliwatts (dBm). It is used to represent the peak received signal
			/// strength.
			/// </summary>
			public sbyte PeakRssi { get; private set; }

			public PeakRssiParameter(LlrpListBool parameterValue, ref int cursor)
			{
				// In Llrp Specification only signed byte
				PeakRssi = parameterValue.ToSbyte(ref cursor);
			}
		}

		/// <summary>
		/// 12.2.4.2.1 ReaderEventNotificationData Parameter
		/// </summary>
		public class ReaderEventNotificationDataParameter : TlvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.ReaderEventNotificationData;

			/// <summary>
			/// 13.2.5.2 Timestamp
			/// </summary>
			public Parameters.General.TimestampParameter Timestamp { get; set; }

			public List<EventParameter> Events { get; set; }

			public List<Parameters.Custom.CustomParameter> CustomExtensionPointList { get; private set; }

			public ReaderEventNotificationDataParameter(LlrpListBool parameterValue)
			{
				// Only the last Timestamp found is kept. Events and CustomExtensionPointList stay
				// null, not empty, when no matching parameter is present.
				var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
                
				foreach (var llrpParameter in parameters)
				{
					switch (llrpParameter)
					{
						case Parameters.General.TimestampParameter parameter:
							Timestamp = parameter;
							break;
						case EventParameter parameter:
							Events ??= new List<EventParameter>();
							Events.Add(parameter);
							break;
						case Parameters.Custom.CustomParameter parameter:
							CustomExtensionPointList ??= new List<Parameters.Custom.CustomParameter>();
							CustomExtensionPointList.Add(parameter);
							break;
						default:
							// ignore unsupported
							break;
					}
				}
			}
		}

		/// <summary>
		/// 12.2.1.1.2 ReaderEventNotificationSpec Parameter
		/// 
		/// This parameter defines Reader event notification specification. Reader Event Notification State Table is
		/// set of Event and Notification State pairs.
		/// </summary>
		public class ReaderEventNotificationSpecParameter : TlvParameter
		{
			public override ParameterTypeEnum ParameterType => ParameterTypeEnum.ReaderEventNotificationSpec;

			public List<EventNotificationStateParameter> EventNotificationSpecTable { get; set; }

			public ReaderEventNotificationSpecParameter()
			{
			}

			public ReaderEventNotificationSpecParameter(LlrpListBool parameterValue)
			{
				var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
				// Sub-parameters of other types are dropped; an empty list results when none are
				// EventNotificationState.
				EventNotificationSpecTable = parameters.Where(p => p is EventNotificationStateParameter)
					.Cast<EventNotificationStateParameter>()
					.ToList();
			}

			internal override LlrpListBool GetParameterValue()
			{
				var list = new LlrpListBool();
				list.AppendObject(EventNotificationSpecTable);
				return list;
			}
		}
	}
}
