using System;
using HarmonyCommon.Extensions;
using MessagePack;

namespace HarmonyCommon.Models.ElectronicProductCode;

/// <summary>
/// A block of tag memory as hex. Bits are addressed from the most significant bit of the first hex
/// digit, and two entities are equal when they are of the same type and hold the same hex (case
/// is ignored), so they can serve as dictionary keys.
/// </summary>
[MessagePackObject]
public class HexadecimalEntity
{
    public HexadecimalEntity() { }
    public HexadecimalEntity(string hexadecimal)
    {
        Hexadecimal = hexadecimal;
    }

    [Key(0)]
    public string Hexadecimal { get; set; }

    /// <summary>
    /// Null when the bit lies outside the data.
    /// </summary>
    protected virtual bool? GetBool(int pointer)
    {
        if (Hexadecimal == null || pointer < 0 || pointer >= Hexadecimal.Length * 4) return null;
        return Hexadecimal.ToBitArray()[pointer];
    }

    /// <summary>
    /// Reads length bits (at most 32) most significant first; null when they run past the data.
    /// </summary>
    protected uint? GetUInt(int pointer, int length)
    {
        if (Hexadecimal == null || pointer < 0 || length > 32 || pointer + length > Hexadecimal.Length * 4) return null;
        return Hexadecimal.ToBitArray().ToUInt(pointer, length);
    }

    public override bool Equals(object? obj)
    {
        return obj is HexadecimalEntity other && other.GetType() == GetType() &&
               string.Equals(Hexadecimal, other.Hexadecimal, StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode()
    {
        return Hexadecimal == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Hexadecimal);
    }

    public override string ToString() => Hexadecimal;
}
