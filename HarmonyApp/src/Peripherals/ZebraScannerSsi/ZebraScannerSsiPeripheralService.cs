/*
 * Runs a barcode scanner over the SSI protocol through a byte transport: outgoing commands are
 * framed with a length header and a two-byte checksum, and a background loop rebuilds incoming
 * frames byte by byte and dispatches them by opcode. Connect starts that loop, asks for
 * capabilities and, only if a reply arrives, restores parameter defaults and sends an enable or
 * disable for every mapped symbology. messageSemaphore links the two directions: each framed send
 * waits up to one second for it, and every processed incoming frame releases it, so commands are
 * paced by replies. Decoded barcodes and scan timeouts are reported through the two events, after
 * BarcodeRead has armed a no-read timer and started a session.
 */
using System.Threading.Channels;
using HarmonyCommon;
using HarmonyCommon.Constants;
using HarmonyCommon.Extensions;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using Serilog;
using ILogger = Serilog.ILogger;

namespace HarmonyApp.Peripherals.ZebraScannerSsi;

/// <summary>
/// Connect, Disconnect and ApplySettings override the base peripheral lifecycle; BarcodeRead and
/// the two events implement the barcode interface.
/// </summary>
public class ZebraScannerSsiPeripheralService : GenericPeripheralService, IPeripheralBarcodeInterface
{
    private static readonly ILogger Log = Serilog.Log.ForContext<ZebraScannerSsiPeripheralService>();

    /// <summary>
    /// How long a scan started by BarcodeRead may run before OnNoBarcodeRead is raised.
    /// </summary>
    private readonly TimeSpan defaultScanTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Shared by sends and receives: SendMessageWithSemaphore waits on it and ProcessDecoderMessage
    /// releases it in its finally block for each frame, valid or not.
    /// </summary>
    private readonly HarmonySemaphore<ZebraScannerSsiPeripheralService> messageSemaphore = new(false);
    /// <summary>
    /// Serialises ApplySettings calls so two calls cannot interleave their updates of
    /// currentlyEnabledBarcodeTypes.
    /// </summary>
    private readonly HarmonySemaphore<ZebraScannerSsiPeripheralService> applySettingsSemaphore = new(false);

    /// <summary>
    /// Tracks which symbologies the scanner was last told to enable; Connect resets it to the
    /// defaults and ApplySettings diffs requests against it.
    /// </summary>
    private List<BarcodeType> currentlyEnabledBarcodeTypes = [];
    /// <summary>
    /// Parameter numbers that ParamSend encodes; a type missing here cannot be toggled and
    /// SetBarcodeEnabled only logs it.
    /// </summary>
    private readonly Dictionary<BarcodeType, int> barcodeTypeToParamNumber = new()
    {
        { BarcodeType.Aztec, 291 },
        { BarcodeType.Code128, 574 },
        { BarcodeType.DataMatrix, 408 },
        { BarcodeType.Code39, 7 },
        { BarcodeType.Code93, 10 },
        { BarcodeType.Codabar, 0 },
        { BarcodeType.Itf14, 9 },
        { BarcodeType.Ean8, 8 },
        { BarcodeType.Ean13, 342 },
        { BarcodeType.UpcA, 341 },
        { BarcodeType.Gs1DatabarOmni, 292 },
        { BarcodeType.Gs1Databar14, 5 },
        { BarcodeType.Gs1DataBar, 326 },
        { BarcodeType.Interleaved2Of5, 4 },
        { BarcodeType.Discrete2Of5, 3 },
        { BarcodeType.Upce13, 338 },
        { BarcodeType.UpcE0, 339 },
        { BarcodeType.UpcE1, 340 },
        { BarcodeType.Ean128, 6 },
        { BarcodeType.Pdf417, 290 },
        { BarcodeType.Trioptic3Of9, 581 },
        { BarcodeType.Tlc39, 618 },
        { BarcodeType.Matrix2Of5, 294 },
        { BarcodeType.UpcEanExtension, 227 },
        { BarcodeType.UsPostNet, 573 },
        { BarcodeType.AustralianPostal, 11 },
        { BarcodeType.UkPostal, 15 },
        { BarcodeType.Gs1DataBarLimited, 293 },
        { BarcodeType.Korean3Of5, 91 },
        { BarcodeType.KoreanPostalX2, 90 },
        { BarcodeType.KoreanPostalX3, 89 },
        { BarcodeType.DutchPostal, 1 },
        { BarcodeType.Msi, 2 },
        { BarcodeType.NecCode25, 12 },
        { BarcodeType.UkPlesseyLicensedForLetters, 592 },
        { BarcodeType.Us4StateFics, 611 },
    };

    public ZebraScannerSsiPeripheralService(ITransport transport) : base(transport)
    {
    }

    /// <summary>
    /// Raised from a thread-pool task when a scan's timer expires without a decode.
    /// </summary>
    public event Action? OnNoBarcodeRead;
    /// <summary>
    /// Raised from the background receive loop for each checksum-valid decode frame.
    /// </summary>
    public event Action<BarcodeActionParameters>? OnBarcodeRead;

    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        if (!await base.Connect(cancellationToken))
        {
            return false;
        }

        // Cancelling the token during this pause makes Task.Delay throw, so Connect exits before
        // the receiver is started.
        await Task.Delay(1000, cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();

        // Linked to the connect token, so cancelling either that token or this source (as
        // Disconnect does) ends the receive loop.
        backgroundReceiverCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        backgroundReceiverTask = BackgroundReceiver(backgroundReceiverCancellationTokenSource.Token);

        await SendMessageWithSemaphore(ZebraSsiOpcode.CapabilitiesRequest);
        // The reply sets receivedCapabilities and releases messageSemaphore; waiting for that
        // (one second at most, like the sends) lets the flag be checked after the reply.
        await messageSemaphore.WaitAsync(TimeSpan.FromSeconds(1), cancellationToken);
        // Released straight away so the next SendMessageWithSemaphore can take it without waiting
        // out its timeout.
        messageSemaphore.Release();
        if (receivedCapabilities)
        {
            // After the defaults are restored, every mapped type gets an explicit message, so the
            // scanner matches currentlyEnabledBarcodeTypes: default types on, all others off.
            await SendMessageWithSemaphore(ZebraSsiOpcode.ParamDefaults);
            currentlyEnabledBarcodeTypes = [];
            currentlyEnabledBarcodeTypes.AddRange(Barcode.DefaultTypes);
            foreach (var key in barcodeTypeToParamNumber.Keys)
            {
                await SetBarcodeEnabled(key, currentlyEnabledBarcodeTypes.Contains(key));
            }
        }
        else
        {
            Log.Information("Didn't receive capabilities, not progressing");
        }

        // Returns true even without capabilities; BarcodeRead then does nothing because
        // receivedCapabilities stays false.
        return true;
    }

    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        // The loop is cancelled and awaited first, so it has stopped reading the transport channel
        // before the base class disconnects.
        backgroundReceiverCancellationTokenSource?.Cancel();
        if (backgroundReceiverTask != null)
        {
            await backgroundReceiverTask;
        }

        await base.Disconnect(cancellationToken);
    }

    private CancellationTokenSource? backgroundReceiverCancellationTokenSource;
    private Task? backgroundReceiverTask;

    private async Task BackgroundReceiver(CancellationToken cancellationToken)
    {
        // The transport delivers single bytes through this channel; the loop below rebuilds whole
        // frames from them.
        var reader = Transport.ReceiveChannelReader;

        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                var hasData = await reader.WaitToReadAsync(cancellationToken);
                if (!hasData)
                {
                    continue;
                }

                // Gives the rest of each frame one second to arrive, combined with the loop's own
                // token.
                var dataReadCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(1));
                var cancellationTokenSourceWithTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, dataReadCancellationTokenSource.Token);

                if (reader.Count > 0)
                {
                    // The first byte is the frame length, which counts itself, the opcode, two
                    // header bytes and the data but not the two checksum bytes. With a length of
                    // 4, six bytes are read in total.
                    reader.TryRead(out var length);
                    var actualLength = length + 2;
                    List<byte> receivedBytes = new(actualLength)
                    {
                        length
                    };

                    while (!cancellationTokenSourceWithTimeout.IsCancellationRequested &&
                            receivedBytes.Count < actualLength)
                    {
                        // If the one-second budget runs out mid-frame, ReadAsync throws
                        // OperationCanceledException; the catch below logs it, the partial frame
                        // is dropped and the loop goes on.
                        var nextByte = await reader.ReadAsync(cancellationTokenSourceWithTimeout.Token);
                        receivedBytes.Add(nextByte);
                    }

                    // Awaited inline, so frames are processed one at a time in arrival order.
                    await ProcessDecoderMessage(receivedBytes.ToArray());
                }
                else
                {
                    Log.Information("Received zero-length SSI message");
                }
            }
            catch (OperationCanceledException)
            {
                // Both shutdown and the per-frame timeout land here; the while condition decides
                // whether the loop continues.
                Log.Information("TransportOnNewLineReceivedAsync is canceled");
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in TransportOnNewLineReceivedAsync");
            }
        }
    }

    private bool receivedCapabilities = false;

    private async Task ProcessDecoderMessage(byte[] bytes)
    {
        try
        {
            // Frame layout: length, opcode, two header bytes, data from index 4, then two checksum
            // bytes.
            var length = bytes[0];
            var opcode = (ZebraSsiOpcode)bytes[1];
            // A bad checksum is answered with a NAK carrying 0x01; the early return still passes
            // through the finally that releases messageSemaphore.
            if (!CheckMessage(bytes))
            {
                Log.Warning("Invalid CRC for message: {Bytes}", bytes.ToHexString());
                await SendMessage(ZebraSsiOpcode.CmdNak, [0x01]);
                return;
            }

            Log.Information("SSI RX: {Opcode}", opcode);

            switch (opcode)
            {
                case ZebraSsiOpcode.CmdNak:
                    // The reason is the first data byte.
                    var reason = bytes[4];
                    Log.Information("  because reason {Reason}", reason);
                    break;
                case ZebraSsiOpcode.DecodeData:
                    await SendMessage(ZebraSsiOpcode.CmdAck);
                    // Stops the no-read timer of the scan in progress, if one is armed.
                    noBarcodeReadCancellationTokenSource?.Cancel();
                    if (CheckMessage(bytes))
                    {
                        // Index 4 holds the symbology code, so the text runs from index 5 to the
                        // end of the length-counted part; a length of 10 yields the five
                        // characters at indexes 5 to 9.
                        var barcodeValue = System.Text.Encoding.ASCII.GetString(bytes, 5, length - 5);

                        // This code table is separate from barcodeTypeToParamNumber; any code not
                        // listed is reported as Undefined.
                        BarcodeType barcodeType = bytes[4] switch
                        {
                            0x01 => BarcodeType.Codabar,
                            0x02 => BarcodeType.Code39,
                            0x03 => BarcodeType.Ean8,
                            0x04 => BarcodeType.Gs1Databar14,
                            0x05 => BarcodeType.Iata2Of5,
                            0x06 => BarcodeType.Ean128,
                            0x07 => BarcodeType.Itf14,
                            0x08 => BarcodeType.DutchPostal,
                            0x09 => BarcodeType.Msi,
                            0x0A => BarcodeType.Interleaved2Of5,
                            0x0B => BarcodeType.Discrete2Of5,
                            0x0C => BarcodeType.Code93,
                            0x0D => BarcodeType.Code49,
                            0x0E => BarcodeType.AustralianPostal,
                            0x0F => BarcodeType.MicroPdf,
                            0x10 => BarcodeType.NecCode25,
                            0x11 => BarcodeType.UkPostal,
                            0x12 => BarcodeType.Code11,
                            0x13 => BarcodeType.Code39FullAscii,
                            0x14 => BarcodeType.MicroQr,
                            0x15 => BarcodeType.Chinese2Of5,
                            0x16 => BarcodeType.QrCode,
                            0x17 => BarcodeType.Coupon,
                            0x18 => BarcodeType.BooklandEan,
                            0x19 => BarcodeType.Isbt128,
                            0x1A => BarcodeType.UpcEanExtension,
                            0x1B => BarcodeType.Gs1DatabarOmni,
                            0x1C => BarcodeType.Gs1DataBarLimited,
                            0x1D => BarcodeType.Code16K,
                            0x1E => BarcodeType.UpcD,
                            0x30 => BarcodeType.Upce13,
                            0xc1 => BarcodeType.MaxiCode,
                            _ => BarcodeType.Undefined,
                        };

                        OnBarcodeRead?.Invoke(new BarcodeActionParameters
                        {
                            Value = barcodeValue,
                            Type = barcodeType
                        });
                    }
                    break;
                case ZebraSsiOpcode.CapabilitiesReply:
                    await SendMessage(ZebraSsiOpcode.CmdAck);
                    // Connect reads this flag after its capabilities wait, and BarcodeRead refuses
                    // to scan until it is set.
                    receivedCapabilities = true;
                    break;
                case ZebraSsiOpcode.Event:
                    await SendMessage(ZebraSsiOpcode.CmdAck);
                    break;
                case ZebraSsiOpcode.ParamSend:
                    // Skipping the four header bytes and taking Length minus 6 leaves exactly the
                    // length minus 4 data bytes, without the checksum.
                    var paramValues = bytes.Skip(4)
                        .Take(bytes.Length - 6);
                    Log.Information("  param values: {Data}", paramValues.ToHexString());
                    break;
                case ZebraSsiOpcode.CmdAck:
                    break;
                default:
                    Log.Warning("Received unknown opcode {OpCode}", opcode);
                    break;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception in parsing SSI message: {Bytes}", bytes?.ToHexString());
        }
        finally
        {
            // One release per processed frame lets one waiting send proceed.
            messageSemaphore.Release();
        }
    }

    private static bool CheckMessage(IReadOnlyList<byte> bytes)
    {
        // Skipping the length-counted bytes leaves the two trailing checksum bytes; a shorter
        // array makes the indexing throw, which the caller's catch logs.
        var messageCrc = bytes.Skip(bytes[0]).ToArray();
        var calculatedCrc = CalculateChecksum(bytes);
        return messageCrc[0] == calculatedCrc[0] && messageCrc[1] == calculatedCrc[1];
    }

    private static byte[] CalculateChecksum(IEnumerable<byte> bytes)
    {
        var bytesArray = bytes as byte[] ?? bytes.ToArray();
        // The checksum is the two's complement of the sum of the first length bytes, cut to 16
        // bits. For 04 10 04 00 the sum is 24 and the result is 0xFFE8.
        var crcWord = (ushort)(~bytesArray.Take(bytesArray.First())
            .Select(x => (int)x)
            .Sum() + 1);
        var bytesCrc = BitConverter.GetBytes(crcWord);
        // BitConverter returns the low byte first on a little-endian host, so swapping puts the
        // high byte first: 0xFF then 0xE8.
        return [bytesCrc[1], bytesCrc[0]];
    }

    private async Task SendMessageWithSemaphore(ZebraSsiOpcode opcode, IEnumerable<byte>? parameters = null)
    {
        var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(1));
        try
        {
            // Waits up to one second for the reply to the previous command to be processed.
            await messageSemaphore.WaitAsync(timeoutCts.Token);
        }
        catch (OperationCanceledException)
        {
            // On timeout the semaphore is released and the message is still sent, so an unanswered
            // command delays the next one by one second rather than blocking it.
            messageSemaphore.Release();
        }

        await SendMessage(opcode, parameters?.ToList());
    }

    private async Task SendMessage(ZebraSsiOpcode opcode, List<byte>? parameters = null)
    {
        try
        {
            // The length counts the four header bytes plus the parameters, not the checksum.
            var messageLength = (byte)((parameters?.Count ?? 0) + 4);
            List<byte> bytes = new(messageLength + 2)
            {
                messageLength,
                (byte)opcode,
                0x04,
                0x00
            };

            if (parameters != null)
            {
                bytes.AddRange(parameters);
            }

            // The checksum covers the first messageLength bytes, making the frame two bytes longer
            // than its length byte.
            bytes.AddRange(CalculateChecksum(bytes.GetRange(0, messageLength).ToArray()));

            Log.Information("SSI TX: {Opcode}", opcode);

            await Transport.WriteToTransmitChannel(bytes);
        }
        catch (Exception e)
        {
            // Errors are only logged; callers are not told that the send failed.
            Log.Error(e, "Exception in SendMessage");
        }
    }

    private async Task SetBarcodeEnabled(BarcodeType barcodeType, bool enabled)
    {
        // Unmapped types send nothing but stay wherever the caller has put them in
        // currentlyEnabledBarcodeTypes.
        if (barcodeTypeToParamNumber.TryGetValue(barcodeType, out var parameterNumber))
        {
            await ParamSend(parameterNumber, enabled);
        }
        else
        {
            Log.Warning("Unknown barcode type: {BarcodeType}", barcodeType);
        }
    }

    private async Task ParamSend(int paramNumber, bool value)
    {
        // Every parameter message starts with a fixed 0xFF byte, followed by the number and then
        // the value byte.
        List<byte> bytes = [0xFF];

        // Numbers up to 239 take one byte; higher ones use a prefix of 240, 241 or 242 plus an
        // offset byte. For example, 291 becomes 240, 35 and 574 becomes 241, 62.
        if (paramNumber <= 239)
        {
            bytes.Add((byte)paramNumber);
        }
        else if (paramNumber <= 495)
        {
            bytes.Add(240);
            bytes.Add((byte)(paramNumber - 256));
        }
        else if (paramNumber <= 751)
        {
            bytes.Add(241);
            bytes.Add((byte)(paramNumber - 512));
        }
        else if (paramNumber <= 1007)
        {
            bytes.Add(242);
            bytes.Add((byte)(paramNumber - 768));
        }
        else
        {
            // No number bytes are added in this case; only the log entry marks it.
            Log.Warning("Unsupported parameter number: {ParameterNumber}", paramNumber);
        }

        bytes.Add((byte)(value ? 0x01 : 0x00));
        await SendMessageWithSemaphore(ZebraSsiOpcode.ParamSend, bytes);
    }

    public override async Task ApplySettings(SettingsRoot? settings)
    {
        // When not connected, both the scanner and the tracked list are left as they are.
        if (ConnectionState != HarmonyReaderCommon.Enums.ConnectionStateEnum.Connected)
        {
            return;
        }

        try
        {
            var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            await applySettingsSemaphore.WaitAsync(timeoutCts.Token);
        }
        catch (OperationCanceledException)
        {
            // After a ten-second wait the update goes ahead anyway, and the finally still releases
            // the semaphore.
            Log.Warning("Waiting for applySettingsSemaphore was canceled");
        }

        try
        {
            // Any running scan session is stopped before parameters are changed.
            await SendMessageWithSemaphore(ZebraSsiOpcode.StopSession);

            // Null settings or no configured types fall back to the default set.
            var requestedTypes = settings?.Barcode?.Types ?? Barcode.DefaultTypes;
            try
            {
                foreach (var requestedType in requestedTypes)
                {
                    // Only types not already tracked are sent, and each is added to the list
                    // before its message goes out.
                    if (!currentlyEnabledBarcodeTypes.Contains(requestedType))
                    {
                        Log.Information("Enabling {Type}", requestedType);
                        currentlyEnabledBarcodeTypes.Add(requestedType);
                        await SetBarcodeEnabled(requestedType, true);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in iterating requested types, from settings {@TypesFromSettings} default types {@DefaultTypes}", settings?.Barcode?.Types, Barcode.DefaultTypes);
            }

            try
            {
                var toRemove = new List<BarcodeType>();
                // The Where clause reads the list lazily, and removing items while enumerating it
                // would throw, so removals are collected and applied after the loop.
                foreach (var notRequestedType in currentlyEnabledBarcodeTypes.Where(barcodeType =>
                             !requestedTypes.Contains(barcodeType)))
                {
                    Log.Information("Disabling {Type}", notRequestedType);
                    toRemove.Add(notRequestedType);
                    await SetBarcodeEnabled(notRequestedType, false);
                }

                toRemove.ForEach(t => currentlyEnabledBarcodeTypes.Remove(t));
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in removing not requested types, currently enabled {@CurrentlyEnabled} requested {@RequestedTypes}", currentlyEnabledBarcodeTypes, requestedTypes);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception in ApplySettings");
        }
        finally
        {
            applySettingsSemaphore.Release();
        }
    }

    private CancellationTokenSource? noBarcodeReadCancellationTokenSource;

    public async Task BarcodeRead()
    {
        if (ConnectionState != HarmonyReaderCommon.Enums.ConnectionStateEnum.Connected)
        {
            return;
        }

        // Without a capabilities reply during Connect, no scan is started.
        if (!receivedCapabilities)
        {
            return;
        }
        
        await SendMessageWithSemaphore(ZebraSsiOpcode.StopSession);

        // The no-read timer runs for defaultScanTimeout and only a decode cancels it; the session
        // is stopped first so the timer covers only the new scan.
        var cancellationTokenSource = noBarcodeReadCancellationTokenSource = new CancellationTokenSource();
        // Not awaited: BarcodeRead returns once the session is started, and the outcome arrives
        // only through the events.
        Task.Run(async () =>
        {
            try
            {
                await Task.Delay(defaultScanTimeout, cancellationTokenSource.Token);
                Log.Information("No barcode was read");
                // Invoked on a thread-pool thread, not the caller's.
                OnNoBarcodeRead?.Invoke();
            }
            catch (OperationCanceledException)
            {
                // Do nothing, the task was canceled
            }
            finally
            {
                // The shared field is cleared when the timer ends, unless a later scan holds it, so
                // a later decode with no scan running finds null and cancels nothing.
                Interlocked.CompareExchange(ref noBarcodeReadCancellationTokenSource, null, cancellationTokenSource);
                cancellationTokenSource.Dispose();
            }
        });

        // The session starts only after the timer and its token are in place, so even a fast
        // decode finds a token to cancel.
        await SendMessageWithSemaphore(ZebraSsiOpcode.StartSession);
    }
}
