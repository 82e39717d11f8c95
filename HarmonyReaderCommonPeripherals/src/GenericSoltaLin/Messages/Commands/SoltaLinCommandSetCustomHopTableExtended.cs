/*
 * Builds a custom hop table. Unless ReceiveExistingHopTable requests an empty block, it writes
 * seven uint32 header fields and then one uint32 per frequency. Along the way it checks the
 * channel count, channel time, silent time and each frequency, throwing SoltaLinException on any
 * failed check.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandSetCustomHopTableExtended : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdSetCustomHopTableExtended;

    public bool ReceiveExistingHopTable { get; set; }

    public uint SilentTimeInMs { get; set; }

    public uint LbtThreshold { get; set; }

    public uint MaximumTxLevel { get; set; }

    public uint ChannelTimeInMs { get; set; } = 3900;

    public LinkFrequencyEnum LinkFrequency { get; set; } = LinkFrequencyEnum.Lf256KHz;

    public TariEnum Tari { get; set; } = TariEnum.T12dot5Us;

    public List<int>? FrequenciesInKHz { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte>();

            // When this flag is set, an empty block is sent and every check and field is skipped.
            if (ReceiveExistingHopTable)
            {
                return parameters;
            }

            // A null list passes this check and sends a channel count of 0 with no frequencies,
            // whereas an empty list or more than 100 entries throws.
            if (FrequenciesInKHz?.Count == 0 || FrequenciesInKHz?.Count > 100)
            {
                throw new SoltaLinException("Channel count should be larger than 0, and not larger than 100");
            }

            // With three frequencies the block is 7 × 4 + 3 × 4 = 40 bytes.
            var channelCount = BitConverter.GetBytes((uint)(FrequenciesInKHz?.Count ?? 0));
            //Number of channels
            parameters.AddRange(channelCount);

            if (ChannelTimeInMs < 100)
            {
                throw new SoltaLinException("Channel time should not be less than 100ms");
            }

            var channelTimeInMs = BitConverter.GetBytes(ChannelTimeInMs);
            //Time for each channel (in ms)
            parameters.AddRange(channelTimeInMs);

            if (SilentTimeInMs > 1000)
            {
                throw new SoltaLinException("Silent time should not be more than 1000ms");
            }

            var silentTimeInMs = BitConverter.GetBytes(SilentTimeInMs);
            //Hop and wait time (in ms)
            parameters.AddRange(silentTimeInMs);

            var lf = BitConverter.GetBytes((uint)LinkFrequency);
            //Link frequency (LF_40, LF_80, LF_160, or LF_256*) in uint32
            parameters.AddRange(lf);

            var tari = BitConverter.GetBytes((uint)Tari);
            //Tari (Tari_6_25us, Tari_12_5us*, or Tari_25us) in uint32
            parameters.AddRange(tari);

            // LbtThreshold and MaximumTxLevel are written unchanged, with no range check here.
            var lbtThreshold = BitConverter.GetBytes(LbtThreshold);
            //Target RX noise threshold (dBm, between -80 ... -100, or -100 to disable) in uint32
            parameters.AddRange(lbtThreshold);
            var maximumTxLevel = BitConverter.GetBytes(MaximumTxLevel);
            //Default Max Tx (dBm) in uint32
            parameters.AddRange(maximumTxLevel);

            //Frequencies are specified in units 25kHz apart from 840,000 to 960,000
            FrequenciesInKHz?.ForEach((f) =>
            {
                // Each frequency must be a multiple of 25 kHz within the range, so 915250 passes
                // while 915260 fails this check.
                if (f % 25 != 0)
                {
                    throw new SoltaLinException("Frequency should be divisible by 25");
                }

                if (f is < 840_000 or > 960_000)
                {
                    throw new SoltaLinException("Frequency should be in the range of 840000..960000");
                }

                // Checks run per element, so a bad frequency throws after earlier ones were
                // appended, and the partly filled list is lost with the exception.
                var buf = BitConverter.GetBytes(f);
                parameters.AddRange(buf);
            });

            return parameters;
        }
    }
}
