/*
 * Builds the parameter block for a beep. The Parameters getter checks frequency, duration and duty
 * cycle against fixed ranges and throws SoltaLinException on the first value out of range, then
 * packs them into nine bytes: four for frequency, four for duration and one for duty cycle.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandBeep : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdBeep;

    public uint FrequencyInHz { get; set; }

    public uint DurationInMs { get; set; }

    public byte DutyCycle { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte>();

            // All three checks run before any byte is added, so an invalid value never produces a
            // partial block.
            if (FrequencyInHz is < 500 or > 1300)
            {
                throw new SoltaLinException("Frequency should be between 500..1300");
            }

            if (DurationInMs is < 20 or > 1000)
            {
                throw new SoltaLinException("Duration should be between 20..1000");
            }

            if (DutyCycle is < 5 or > 95)
            {
                throw new SoltaLinException("Duty cycle should be between 5..95");
            }

            // BitConverter uses host byte order, so 1000 Hz becomes E8 03 00 00 on a little-endian
            // host.
            var frequency = BitConverter.GetBytes(FrequencyInHz);
            var duration = BitConverter.GetBytes(DurationInMs);

            parameters.AddRange(frequency);
            parameters.AddRange(duration);
            parameters.Add(DutyCycle);

            return parameters;
        }
    }
}
