using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.Settings;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages;

/// <summary>
/// Reads the tag entries of an ID buffer with metadata. Each entry is: length of the rest of the
/// entry u8, RSSI s8, scaled RSSI s8, timestamp u16, frequency in kHz u32, [data length u8], PC
/// u16, channel u8, antenna u8 (0-based), EPC, [data]. The bracketed parts are present when
/// inventory-plus-read is on, which the service switches on when the settings include TID or User
/// memory; the data is then TID memory, or User memory when no TID is asked for.
/// </summary>
public class IdBufferParser
{
    public IdBufferParser(List<byte> buffer, SettingsRfid? settingsRfid)
    {
        var tidMemory = settingsRfid?.IncludeTidMemory;
        var userMemory = settingsRfid?.IncludeUserMemory;
        var withData = tidMemory != null || userMemory != null;

        var index = 0;
        while (index < buffer.Count)
        {
            var entryLength = buffer[index];
            var entry = buffer.GetRange(index + 1, entryLength).ToArray();
            index += 1 + entryLength;

            var position = 8;
            var dataLength = withData ? entry[position++] : 0;
            var pc = BitConverter.ToUInt16(entry, position);
            var antennaId = entry[position + 3];
            position += 4;
            var epcLength = entryLength - position - dataLength;

            var observation = new ReadPointObservation
            {
                Epc = new Epc(Convert.ToHexString(entry, position, epcLength), new PcWord(pc)),
                Rssi = (sbyte)entry[0],
                Antenna = antennaId + 1,
                Frequency = BitConverter.ToUInt32(entry, 4) / 1000m,
                Timestamp = DateTime.UtcNow,
            };

            if (dataLength > 0)
            {
                var data = Convert.ToHexString(entry, position + epcLength, dataLength);
                if (tidMemory != null)
                    observation.Tid = new Tid(data, tidMemory.WordPointer);
                else
                    observation.UserMemory = new UserMemory(data, userMemory!.WordPointer);
            }

            Observations.Add(observation);
        }
    }

    public List<ReadPointObservation> Observations { get; } = new();
}
