using System.Diagnostics.CodeAnalysis;
using HarmonyCommon.Extensions;

namespace HarmonyCommon.Models.ElectronicProductCode;

/// <summary>
/// Bit addresses here are relative to the start of the extended block, not to the whole identity
/// memory.
/// </summary>
public class Xtid : HexadecimalEntity
{
    private const int ExtendedHeaderPresentAddress = 15;
    private const int UserMemoryAndBlockPermaLockSegmentPresentAddress = 5;
    private const int BlockWriteAndBlockEraseSegmentPresentAddress = 4;
    private const int OptionalCommandSupportSegmentPresentAddress = 3;
    private const int SerialisationLengthInBitsAddress = 0;
    private const int SerialisationLengthInBitsLength = 3;

    public Xtid(string hexadecimal) : base(hexadecimal) { }

    public bool? ExtendedHeaderPresent => GetBool(ExtendedHeaderPresentAddress);

    public bool? UserMemoryAndBlockPermaLockSegmentPresent => GetBool(UserMemoryAndBlockPermaLockSegmentPresentAddress);

    public bool? BlockWriteAndBlockEraseSegmentPresent => GetBool(BlockWriteAndBlockEraseSegmentPresentAddress);

    public bool? OptionalCommandSupportSegmentPresent => GetBool(OptionalCommandSupportSegmentPresentAddress);

    /// <summary>
    /// Three bits give a serial length: value 1 gives 48 bits, 2 gives 64, 3 gives 80. A value of 0
    /// (no serial) gives uint.MaxValue, which the serial getters reject as over 64.
    /// </summary>
    public uint? SerialisationLengthInBits => GetUInt(SerialisationLengthInBitsAddress, SerialisationLengthInBitsLength) is > 0 and var n ? (n - 1) * 16 + 48 : uint.MaxValue;
    /// <summary>
    /// Returns the serial number in hex format.
    /// </summary>
    public string? SerialHexadecimal
    {
        get
        {
            if (SerialisationLengthInBits > 64) return null;
            // Four hex characters of header precede the serial; 48 bits gives 12 serial
            // characters, so l is 16.
            var l = SerialisationLengthInBits / 4 + 4;
            if (l > Hexadecimal.Length) return null;
            return Hexadecimal.Substring(4, (int)l - 4);
        }
    }

    /// <summary>
    /// Returns the serial number in ulong format.
    /// </summary>
    public ulong? SerialDecimal
    {
        get
        {
            if (SerialisationLengthInBits > 64) return null;
            var l = SerialisationLengthInBits / 4 + 4;
            if (l > Hexadecimal.Length) return null;
            var bits = Hexadecimal.ToBitArray();
            // Bit 16 is the first bit after the 4 hex header characters.
            const int pointer = 16;
            return bits.ToULong(pointer, (int)SerialisationLengthInBits);
        }
    }
}
