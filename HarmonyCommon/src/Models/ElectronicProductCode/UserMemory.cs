/*
 * A user memory bank held as hex text plus a word pointer, with all behaviour inherited from
 * HexadecimalEntityWithPointer.
 */
using MessagePack;

namespace HarmonyCommon.Models.ElectronicProductCode;

[MessagePackObject]
public class UserMemory : HexadecimalEntityWithPointer
{
    public UserMemory() { }
    public UserMemory(string hexString, ushort wordPointer) : base(hexString, wordPointer) { }
}
