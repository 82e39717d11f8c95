using MessagePack;

namespace HarmonyCommon.Models.ElectronicProductCode;

/// <summary>
/// Hex read from a memory bank starting at WordPointer (in 16-bit words).
/// </summary>
[MessagePackObject]
public class HexadecimalEntityWithPointer : HexadecimalEntity
{
    public HexadecimalEntityWithPointer() { }
    public HexadecimalEntityWithPointer(string hexadecimal, ushort wordPointer) : base(hexadecimal)
    {
        WordPointer = wordPointer;
    }

    [Key(1)]
    public ushort WordPointer { get; set; }
}
