/*
 * Converts LLRP messages between the bit lists the parameter classes work on and the bytes carried
 * over a connection. ParseFromChannel reads a fixed-size header from a byte channel, checks it,
 * reads exactly the body length the header gives, and passes version, id and body bits to the
 * matching subclass constructor, which parses its own parameters. In the other direction,
 * GetBoolList puts the same header fields in front of the body a subclass builds in
 * GetMessageValue, and GetByteArray packs those bits into bytes. LlrpResponseMessage adds the
 * status parameter that response subclasses fill in while parsing.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Channels;
    using System.Threading.Tasks;
    using DataTypes;
    using Enums;
    using Enums.Custom;
    using Enums.Custom.Impinj;
    using Newtonsoft.Json;
    using Parameters;
    using Parameters.Custom;
    using Parameters.Errors;
    using Parameters.ReportsNotificationsAndKeepAlives;
    using Serilog;
    using HarmonyCommon.Extensions;
    using Custom.Impinj;

    /// <summary>
    /// Base for every message type: it owns the header fields and the wire framing, while
    /// subclasses supply only the MessageType and either a parsing constructor or a GetMessageValue
    /// body.
    /// </summary>
    public abstract class LlrpMessage : LlrpObject
    {
        /// <summary>
        /// JSON Order values sort the header-like properties ahead of unordered subclass
        /// properties: CustomExtensionPointList (-9999), then Version (-4), MessageType (-3),
        /// MessageId (-2).
        /// </summary>
        [JsonProperty(Order = -3)] public abstract MessageTypeEnum MessageType { get; }

        /// <summary>
        /// Header size in bits, ten bytes' worth; both parsing and serialising measure the body
        /// against it.
        /// </summary>
        private static int BaseLength => BitsInByte * 10;

        /// <summary>
        /// One generator shared by all instances, used to pick ids for messages built locally.
        /// </summary>
        private static readonly Random RandomNumberGenerator = new Random();

        private static readonly ILogger Log = Serilog.Log.ForContext<LlrpMessage>();

        /// <summary>
        /// Version stamped on messages created with the parameterless constructor, so it must be
        /// set before building outgoing messages.
        /// </summary>
        public static VersionEnum SupportedVersion { get; set; }

        [JsonProperty(Order = -4)] public VersionEnum Version { get; set; }

        [JsonProperty(Order = -2)] public uint MessageId { get; internal set; }

        [JsonProperty(Order = -9999)] public List<CustomParameter> CustomExtensionPointList { get; set; }

        protected LlrpMessage()
        {
            Version       = SupportedVersion;
            // Random.Next never returns a negative value, so generated ids lie between 0 and
            // int.MaxValue - 1.
            this.MessageId = (uint)RandomNumberGenerator.Next();
        }

        protected LlrpMessage(VersionEnum version)
        {
            Version       = version;
            MessageId = (uint)RandomNumberGenerator.Next();
        }

        /// <summary>
        /// Used by the parsing path so a received message keeps the id from its header.
        /// </summary>
        protected LlrpMessage(VersionEnum version, uint messageId)
        {
            Version       = version;
            this.MessageId = messageId;
        }

        /// <summary>
        /// Pulls exactly count bytes one at a time, awaiting each, and returns them in arrival
        /// order; a count of 0 returns an empty array without reading.
        /// </summary>
        private static async Task<byte[]> ReadFromChannel(ChannelReader<byte> channelReader, int count,
                                                          CancellationToken  cancellationToken)
        {
            var readCount = 0;
            try
            {
                var data = new List<byte>();

                while (readCount < count && !cancellationToken.IsCancellationRequested)
                {
                    data.Add(await channelReader.ReadAsync(cancellationToken));
                    readCount++;
                }

                return data.ToArray();
            }
            catch (OverflowException e)
            {
                Log.Warning(e, "Overflow exception in reading from channel, with count set to {Count} and readCount to {ReadCount}", count, readCount);
                throw;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in reading from channel");
                throw;
            }
        }

        /// <summary>
        /// Returns the parsed message, or null when the type or the custom vendor or subtype has no
        /// handler. Failures are logged and rethrown unchanged.
        /// </summary>
        public static async Task<LlrpMessage> ParseFromChannel(ChannelReader<byte> channelReader,
                                                               CancellationToken  cancellationToken)
        {
            try
            {
                var cursor  = 0;
                // The header is always read in full before anything is decoded, because its length
                // field decides how many more bytes belong to this message.
                var message = await ReadFromChannel(channelReader, BaseLength / BitsInByte, cancellationToken);
                var llrpListBool = LlrpListBool.FromByteArray(message);

                // Bits 0 to 2 are reserved and must be zero; any set bit aborts the parse. After
                // the loop the cursor is 3, where the version field starts.
                while (cursor < 3)
                {
                    if (llrpListBool.Array[cursor])
                        throw new Exception("First three bits should be set to zero.");

                    cursor++;
                }

                var version     = (VersionEnum)llrpListBool.ToUint(ref cursor, 3);
                var messageType = (MessageTypeEnum)llrpListBool.ToInt(ref cursor, 10);
                // The length field counts bytes for the whole message including the header; it is
                // widened to long before being converted to bits so a large value cannot overflow
                // uint.
                var messageLength = (long)llrpListBool.ToUint(ref cursor) * BitsInByte;
                var messageId = llrpListBool.ToUint(ref cursor);

                // A zero length, or one shorter than the header, would give a negative or
                // meaningless body size, so both are rejected before any body bytes are read.
                if (messageLength == 0)
                {
                    Log.Error("MessageLength is zero, {BaseBytes}", message.ToHexString());
                    throw new Exception("messageLength is zero");
                }

                if (messageLength < BaseLength)
                {
                    Log.Error("MessageLength is shorter than the header, {BaseBytes}", message.ToHexString());
                    throw new Exception("messageLength is shorter than the header");
                }

                // Body size in bytes once the header is taken off. Example with BitsInByte at 8: a
                // length field of 14 gives 112 bits, and (112 - 80) / 8 = 4 body bytes.
                var dataLength = (messageLength - BaseLength) / BitsInByte;

                // Guards the int cast below, which needs a value that fits in a single array.
                if (dataLength > Array.MaxLength)
                {
                    Log.Error("MessageLength is too large, {BaseBytes}", message.ToHexString());
                    throw new Exception("messageLength is too large");
                }

                // The whole body is read before the type is checked, so even when null is returned
                // for an unknown type the channel is left at the start of the next message.
                var dataByteArray = await ReadFromChannel(channelReader, (int)dataLength, cancellationToken);

                var messageValue = LlrpListBool.FromByteArray(dataByteArray);

                switch (messageType)
                {
                    case MessageTypeEnum.ReaderEventNotification:
                        return new ReaderEventNotificationMessage(version, messageId, messageValue);
                    case MessageTypeEnum.ErrorMessage:
                        return new ErrorMessage(version, messageId, messageValue);
                    case MessageTypeEnum.GetReaderCapabilitiesResponse:
                        return new GetReaderCapabilitiesResponseMesssage(version, messageId, messageValue);
                    case MessageTypeEnum.AddRospecResponse:
                        return new AddRoSpecResponseMessage(version, messageId, messageValue);
                    case MessageTypeEnum.GetRospecsResponse:
                        return new GetRoSpecsResponseMessage(version, messageId, messageValue);
                    case MessageTypeEnum.DeleteRospecResponse:
                        return new DeleteRoSpecResponseMessage(version, messageId, messageValue);
                    case MessageTypeEnum.RoAccessReport:
                        return new RoAccessReportMessage(version, messageId, messageValue);
                    case MessageTypeEnum.EnableRospecResponse:
                        return new EnableRoSpecResponseMessage(version, messageId, messageValue);
                    case MessageTypeEnum.DisableRospecResponse:
                        return new DisableRoSpecResponseMessage(version, messageId, messageValue);
                    case MessageTypeEnum.StartRospecResponse:
                        return new StartRoSpecResponseMessage(version, messageId, messageValue);
                    case MessageTypeEnum.StopRospecResponse:
                        return new StopRoSpecResponseMessage(version, messageId, messageValue);
                    case MessageTypeEnum.SetReaderConfigResponse:
                        return new SetReaderConfigResponseMessage(version, messageId, messageValue);
                    case MessageTypeEnum.GetReaderConfigResponse:
                        return new GetReaderConfigResponseMessage(version, messageId, messageValue);
                    case MessageTypeEnum.Keepalive:
                        return new KeepAliveMessage(version, messageId, messageValue);
                    case MessageTypeEnum.AddAccessspecResponse:
                        return new AddAccessSpecResponseMessage(version, messageId,
                                                                messageValue);
                    case MessageTypeEnum.EnableAccessspecResponse:
                        return new EnableAccessSpecResponseMessage(version, messageId,
                                                                   messageValue);
                    case MessageTypeEnum.DeleteAccessspecResponse:
                        return new DeleteAccessSpecResponseMessage(version, messageId,
                                                                   messageValue);
                    case MessageTypeEnum.GetAccessspecsResponse:
                        return new GetAccessSpecsResponseMessage(version, messageId,
                                                                 messageValue);
                    // The same body is parsed up to three times: as a generic custom message to
                    // get the vendor, as an Impinj message to get the subtype, and then as the
                    // concrete response type.
                    case MessageTypeEnum.CustomMessage:
                        var custom = new Custom.CustomMessage(version, messageId, messageValue);
                        if (custom.VendorId == VendorIdentifierEnum.Impinj)
                        {
                            var impinj = new ImpinjMessage(version, messageId, messageValue);

                            if (impinj.SubType == ImpinjMessageSubTypeEnum.ImpinjEnableExtensionsResponse)
                                return new ImpinjEnableExtensionsResponseMessage(version, messageId,
                                                                                       messageValue);

                            Log.Warning("No Impinj Custom LLRP message found for {SubType}", impinj.SubType);
                            // Unhandled Impinj subtypes, other vendors and unknown message types
                            // all give null rather than an exception, so callers must check for
                            // null.
                            return null;
                        }

                        Log.Warning("No Custom LLRP message found for {VendorId}", custom.VendorId);
                        return null;
                    default:
                        Log.Warning("No LLRP message found for {MessageType}", messageType);
                        return null;
                }
            }
            catch (OperationCanceledException)
            {
                Log.Information("Parsing from stream was canceled");
                throw;
            }
            catch (OverflowException e)
            {
                Log.Warning(e, "Overflow exception in parsing message from stream");
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in parsing message from stream");
                throw;
            }
        }

        /// <summary>
        /// Body bits for serialising; the base returns an empty list, so a message that does not
        /// override it is sent as a header only.
        /// </summary>
        internal virtual LlrpListBool GetMessageValue() => new LlrpListBool();

        /// <summary>
        /// Builds header and body in the same field order and widths that ParseFromChannel reads:
        /// reserved bits, version, type, length, id, then the body.
        /// </summary>
        public override LlrpListBool GetBoolList()
        {
            var messageBoolList = new LlrpListBool();
            var messageValue    = GetMessageValue();
            // Total length in bytes with the header included, matching how the parser reads the
            // field. Example: a 32-bit body gives (80 + 32) / 8 = 14.
            var messageLength   = (BaseLength + messageValue.Length) / BitsInByte;

            messageBoolList.AppendReservedBits(3);
            messageBoolList.AppendObject(Version, 3);
            messageBoolList.AppendObject(MessageType, 10);
            messageBoolList.AppendObject(messageLength);
            messageBoolList.AppendObject(MessageId);
            messageBoolList.AppendObject(messageValue);

            return messageBoolList;
        }

        public byte[] GetByteArray()
        {
            return ConvertLlrpListBoolToByteArray(GetBoolList());
        }

        /// <summary>
        /// Packs bits into bytes, first bit in the most significant position, after padding the
        /// list with zero bits to a whole byte. The padding is added to the list passed in, so that
        /// list is changed.
        /// </summary>
        private static byte[] ConvertLlrpListBoolToByteArray(LlrpListBool llrpListBool)
        {
            var arrayLength    = llrpListBool.Length;
            var remainder      = arrayLength % BitsInByte;
            // Rounds the bit count up to a multiple of BitsInByte. Example: 83 bits leave a
            // remainder of 3, so the length becomes 83 + 8 - 3 = 88, which is 11 bytes.
            var adjustedLength = remainder > 0 ? arrayLength + BitsInByte - remainder : arrayLength;

            // When the remainder is 0 this still appends a full byte of zero bits, but arraySize
            // comes from adjustedLength, so those extra bits are never packed.
            llrpListBool.AddRange(new bool[BitsInByte - remainder]);
            var arraySize = adjustedLength / BitsInByte;
            var byteArray = new byte[arraySize];

            try
            {
                for (var i = 0; i < arraySize; i++)
                {
                    byte value = 0;
                    for (var j = 0; j < BitsInByte; j++)
                    {
                        // Shift-then-add puts earlier bits in higher positions. Example: bits
                        // 1,0,0,0,0,0,1,0 give 130 (0x82).
                        value <<= 1;
                        value += (byte)(llrpListBool.Array[(i * BitsInByte) + j] ? 1 : 0);
                    }

                    byteArray[i] = value;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in converting llrpListBool to Byte Array");
            }

            return byteArray;
        }
    }

    /// <summary>
    /// Base for responses, which carry a status parameter found while parsing the body.
    /// </summary>
    public abstract class LlrpResponseMessage : LlrpMessage
    {
        /// <summary>
        /// Set by the subclass constructors from the parsed parameter list.
        /// </summary>
        public LlrpStatusParameter LlrpStatus { get; protected set; }

        protected LlrpResponseMessage(VersionEnum version, uint messageId) : base(version, messageId)
        {
        }

        /// <summary>
        /// Forwards to the shared parameter parser, advancing cursor past every parameter it reads.
        /// </summary>
        protected static List<LlrpParameter> ParseLlrpParameters(LlrpListBool messageValue, ref int cursor) =>
            LlrpParameter.ParseLlrpParameters(messageValue, ref cursor);
    }
}
