/*
 * Builds the inventory-plus-read configuration. The enable byte always comes first, then each
 * optional field that is set is appended in a fixed order, so the block is one to eight bytes
 * long.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandConfigureInventoryPlusRead : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdConfigureInventoryPlusRead;

    public bool Enabled { get; set; }

    public InventoryPlusReadTypeEnum? Type { get; set; }

    public InventoryPlusReadMemoryBankEnum? MemoryBank { get; set; }

    public ushort? WordPointer { get; set; }

    public byte? WordCount { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte> { (byte)(this.Enabled ? 1 : 0) };

            // Fields carry no tags, only positions, so leaving Type null while MemoryBank is set
            // moves the memory bank byte into the type's slot.
            if (this.Type != null)
            {
                parameters.Add((byte)this.Type.Value);
            }

            if (this.MemoryBank != null)
            {
                parameters.Add((byte)this.MemoryBank.Value);
            }

            if (this.WordPointer != null)
            {
                // The 16-bit pointer is widened to uint and sent as four bytes; pointer 2 becomes
                // 02 00 00 00 on a little-endian host.
                var wordPointer = BitConverter.GetBytes((uint)this.WordPointer.Value);
                parameters.AddRange(wordPointer);
            }

            if (this.WordCount != null)
            {
                parameters.Add(this.WordCount.Value);
            }

            return parameters;
        }
    }
}
