/*
 * Builds a read-setup request. In read mode it sends only the requested SetupFlags as four bytes.
 * In write mode it rebuilds SetupFlags from whichever optional properties are set, appends each
 * value in flag order, always adds a selected-antenna byte of 0xFF, and places the four-byte flag
 * word before those values. Reading Parameters in write mode therefore overwrites SetupFlags, and
 * a bad Session, InventoryRounds or antenna value throws SoltaLinException.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandLoadReadSetup : SoltaLinMessage
{
    /// <summary>
    /// Byte length of the value each setup flag carries: 4 for LinkFrequency and OperationFlags, 2
    /// for the two timeouts, and 1 for the rest.
    /// </summary>
    public static readonly Dictionary<SetupFlagsEnum, int> SetupFlagsLength = new()
    {
        { SetupFlagsEnum.LinkFrequency, 4 },
        { SetupFlagsEnum.RxDecoding, 1 },
        { SetupFlagsEnum.TxLevel, 1 },
        { SetupFlagsEnum.TxModulation, 1 },
        { SetupFlagsEnum.Region, 1 },
        { SetupFlagsEnum.InventoryQ, 1 },
        { SetupFlagsEnum.InventorySession, 1 },
        { SetupFlagsEnum.InventoryRounds, 1 },
        { SetupFlagsEnum.AntennaMask, 1 },
        { SetupFlagsEnum.SingleScanTimeout, 2 },
        { SetupFlagsEnum.InventoryTimeout, 2 },
        { SetupFlagsEnum.SelectedAntenna, 1 },
        { SetupFlagsEnum.OperationFlags, 4 },
        { SetupFlagsEnum.InventoryTarget, 1 }
    };

    protected override CommandEnum Command => CommandEnum.CmdLoadReadSetup;

    public ReadWriteEnum ReadWrite { get; set; }

    /// <summary>
    /// In read mode this selects what to read; in write mode any value the caller set is replaced
    /// by flags derived from the set properties.
    /// </summary>
    public SetupFlagsEnum SetupFlags { get; set; }

    public int? OutputPowerAdjusted { get; set; }

    public SoltaLinRegionEnum? Region { get; set; }

    public byte? InventoryQ { get; set; }

    public byte? Session { get; set; }

    public byte? InventoryRounds { get; set; }

    public TargetEnum? Target { get; set; }

    public List<int>? Antennas { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var data = new List<byte>();

            // Read mode ignores every value property, so the payload is exactly four bytes.
            if (this.ReadWrite == ReadWriteEnum.Read)
            {
                data = new List<byte>(BitConverter.GetBytes((uint)this.SetupFlags));
            }
            else
            {
                // Starting from zero keeps flags from the caller or from an earlier read of
                // Parameters out of the request.
                this.SetupFlags = (SetupFlagsEnum)0;
                // With only Region and Session 1 set, setupValues becomes the region byte, 01 and
                // FF, and the flags gain Region, InventorySession and SelectedAntenna.
                var setupValues = new List<byte>();

                if (this.OutputPowerAdjusted != null)
                {
                    this.SetupFlags |= SetupFlagsEnum.TxLevel;
                    // The value is cast through sbyte, so -5 is sent as 0xFB and 10 as 0x0A.
                    setupValues.Add((byte)(sbyte)this.OutputPowerAdjusted.Value);
                }

                if (this.Region != null)
                {
                    this.SetupFlags |= SetupFlagsEnum.Region;
                    setupValues.Add((byte)this.Region.Value);
                }

                // Values go in flag bit order (Q 0x20 before Session 0x40), as the module and the
                // reply parser read them. InventoryQ has no range check here, unlike Session and
                // InventoryRounds.
                if (this.InventoryQ != null)
                {
                    this.SetupFlags |= SetupFlagsEnum.InventoryQ;
                    setupValues.Add(this.InventoryQ.Value);
                }

                if (this.Session != null)
                {
                    if (this.Session.Value > 3)
                    {
                        throw new SoltaLinException("Session value should be between 0 and 3");
                    }

                    this.SetupFlags |= SetupFlagsEnum.InventorySession;
                    setupValues.Add(this.Session.Value);
                }

                if (this.InventoryRounds != null)
                {
                    if (this.InventoryRounds.Value > 10)
                    {
                        throw new SoltaLinException("InventoryRounds value should be between 0 and 10");
                    }

                    this.SetupFlags |= SetupFlagsEnum.InventoryRounds;
                    setupValues.Add(this.InventoryRounds.Value);
                }

                // The AntennaMask flag and its byte are sent only when antennas are given.
                if (Antennas != null && Antennas.Count > 0)
                {
                    this.SetupFlags |= SetupFlagsEnum.AntennaMask;
                    var antennaMask = 0;
                    foreach (var antenna in Antennas)
                    {
                        // Antennas are 1-based, so antennas 1 and 3 give mask 0x05, while antenna
                        // 9 maps to bit 8 and throws.
                        var bitIndex = antenna - 1;
                        if (bitIndex > 7)
                        {
                            throw new SoltaLinException("Antenna should not be larger than 7");
                        }
                        antennaMask |= (byte)(1 << bitIndex);
                    }
                    setupValues.Add((byte)(antennaMask & 0xFF));
                }

                // SelectedAntenna is always flagged with value 0xFF, even when no other field is
                // set.
                this.SetupFlags |= SetupFlagsEnum.SelectedAntenna;
                setupValues.Add(0xFF);

                if (this.Target != null)
                {
                    this.SetupFlags |= SetupFlagsEnum.InventoryTarget;
                    setupValues.Add((byte)this.Target);
                }

                // The flags word is built last but goes first, ahead of the values collected in
                // setupValues.
                var flags = BitConverter.GetBytes((uint)this.SetupFlags);
                data.AddRange(flags);
                data.AddRange(setupValues);
            }

            return data;
        }
    }
}
