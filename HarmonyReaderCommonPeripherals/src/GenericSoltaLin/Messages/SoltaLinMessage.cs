using System.Threading.Channels;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Notifications;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages;

/// <summary>
/// One message of the module's binary protocol. A frame is a 6-byte header (0xA5, payload length
/// u16, flags u16, header checksum) and a payload. Host to module the payload is the command byte
/// and its parameters; module to host it is the command byte, a status byte and data. Both end in a
/// CRC16 over the payload before it. All numbers are little-endian.
/// </summary>
public abstract class SoltaLinMessage
{
    private static readonly ILogger Log = Serilog.Log.ForContext<SoltaLinMessage>();

    public const byte StartByte = 0xA5;
    public const int HeaderLength = 6;

    /// <summary>
    /// Header flag of an unsolicited notification.
    /// </summary>
    public const ushort FlagUnsolicited = 0x0001;

    protected SoltaLinMessage()
    {
    }

    protected SoltaLinMessage(byte status)
    {
        Status = status;
    }

    /// <summary>
    /// Status byte of a received message; 0 is success.
    /// </summary>
    public byte Status { get; }

    protected abstract CommandEnum Command { get; }

    protected virtual List<byte> Parameters => new();

    /// <summary>
    /// The whole frame of this command as sent to the module.
    /// </summary>
    public byte[] Serialize()
    {
        var payload = new List<byte> { (byte)Command };
        payload.AddRange(Parameters);
        payload.AddRange(BitConverter.GetBytes(Crc16(payload)));

        var frame = new List<byte>(HeaderLength + payload.Count) { StartByte };
        frame.AddRange(BitConverter.GetBytes((ushort)payload.Count));
        frame.AddRange(BitConverter.GetBytes((ushort)0));
        frame.Add(HeaderChecksum(frame));
        frame.AddRange(payload);
        return frame.ToArray();
    }

    /// <summary>
    /// 0xFF XOR the first five header bytes.
    /// </summary>
    public static byte HeaderChecksum(IReadOnlyList<byte> header)
    {
        byte checksum = 0xFF;
        for (var i = 0; i < 5; i++)
            checksum ^= header[i];
        return checksum;
    }

    /// <summary>
    /// CRC16-CCITT: polynomial 0x1021, initial value 0xFFFF, most significant bit first.
    /// </summary>
    public static ushort Crc16(IEnumerable<byte> data)
    {
        ushort crc = 0xFFFF;
        foreach (var b in data)
        {
            crc ^= (ushort)(b << 8);
            for (var i = 0; i < 8; i++)
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
        }

        return crc;
    }

    /// <summary>
    /// Reads the next frame from the channel and returns it as its message class. Bytes before a
    /// start byte and frames with a bad header checksum are skipped. A bad CRC, a command without a
    /// message class or a payload its class cannot read gives null. Inventory notifications are read
    /// with the RFID settings, which tell whether tag data follows each EPC.
    /// </summary>
    public static async Task<SoltaLinMessage?> ParseFromChannel(ChannelReader<byte> reader,
        SettingsRfid? settingsRfid, CancellationToken cancellationToken)
    {
        var header = new byte[HeaderLength];
        do
        {
            header[0] = await reader.ReadAsync(cancellationToken);
            if (header[0] != StartByte)
                continue;
            for (var i = 1; i < HeaderLength; i++)
                header[i] = await reader.ReadAsync(cancellationToken);
            if (HeaderChecksum(header) == header[5])
                break;
            Log.Warning("Dropping frame with a bad header checksum");
        } while (true);

        var length = BitConverter.ToUInt16(header, 1);
        var payload = new List<byte>(length);
        for (var i = 0; i < length; i++)
            payload.Add(await reader.ReadAsync(cancellationToken));

        if (length < 4 || Crc16(payload.Take(length - 2)) != BitConverter.ToUInt16(payload.GetRange(length - 2, 2).ToArray()))
        {
            Log.Warning("Dropping frame with a bad CRC or length {Length}", length);
            return null;
        }

        var command = (CommandEnum)payload[0];
        var status = payload[1];
        var data = payload.GetRange(2, length - 4);
        try
        {
            return command switch
            {
                CommandEnum.CmdPing => new SoltaLinResponsePing(status, data),
                CommandEnum.CmdReset => new SoltaLinResponseReset(status, data),
                CommandEnum.CmdGetReaderInformation => new SoltaLinResponseGetReaderInformation(status, data),
                CommandEnum.CmdGetDeviceCapabilities => new SoltaLinResponseGetDeviceCapabilities(status, data),
                CommandEnum.CmdStopAllContinuousCommands => new SoltaLinResponseStopAllContinuousCommands(status, data),
                CommandEnum.CmdConfigureGpio => new SoltaLinResponseGpioConfiguration(status, data),
                CommandEnum.CmdGetGpio => new SoltaLinResponseGetGpio(status, data),
                CommandEnum.CmdSetGpio => new SoltaLinResponseSetGpio(status, data),
                CommandEnum.CmdLoadReadSetup => new SoltaLinResponseLoadReadSetup(status, data),
                CommandEnum.CmdSetCustomHopTableExtended => new SoltaLinResponseSetCustomHopTableExtended(status, data),
                CommandEnum.CmdInventory => new SoltaLinResponseInventory(status, data),
                CommandEnum.CmdWrite => new SoltaLinResponseWrite(status, data),
                CommandEnum.CmdInventoryStream => new SoltaLinResponseInventoryStream(status, data),
                CommandEnum.NotIoChange => new SoltaLinNotificationIoChange(status, data),
                CommandEnum.NotInventory => new SoltaLinNotificationInventory(status, data, settingsRfid),
                CommandEnum.NotWelbetoInternalIgnore => new SoltaLinNotificationWelbetoInternalIgnore(status, data),
                CommandEnum.NotExternalIn => new SoltaLinNotificationExternalInput(status, data),
                CommandEnum.NotDiagnoseReport => new SoltaLinNotificationDiagnoseReport(status, data),
                _ => LogUnhandled(command, status),
            };
        }
        catch (Exception ex)
        {
            Log.Warning("Unable to read {Command} with status {Status}: {Message}", command, status, ex.Message);
            return null;
        }
    }

    private static SoltaLinMessage? LogUnhandled(CommandEnum command, byte status)
    {
        Log.Debug("No message class for {Command} (status {Status})", command, status);
        return null;
    }
}
