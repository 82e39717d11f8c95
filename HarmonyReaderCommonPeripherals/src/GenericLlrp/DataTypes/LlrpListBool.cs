/*
 * Holds a message as a flat sequence of bits and converts between those bits and typed values,
 * most significant bit first. Writers build it by appending: AppendObject passes nested lists and
 * LlrpObject values straight through, turns other values into fixed-width bit runs via FromObject,
 * and AppendReservedBits pads with zeros. Readers pass a shared cursor by reference to the To*
 * methods, and each one consumes bits and advances it, so a message is parsed by reading fields in
 * the order they were written. Every append allocates a new array and copies, so an array obtained
 * earlier from Array stops reflecting later appends.
 */
using System.Collections;
using System.Text;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;

public class LlrpListBool
{
    /// <summary>
    /// Backing bits, replaced rather than grown on each append; index 0 is the first bit written or
    /// read.
    /// </summary>
    private bool[] boolArray;

    public LlrpListBool()
    {
        boolArray = System.Array.Empty<bool>();
    }

    /// <summary>
    /// Keeps the given array itself, not a copy, so the caller's later changes to it show up here
    /// until the next append replaces the field.
    /// </summary>
    public LlrpListBool(bool[] newBoolArray)
    {
        boolArray = newBoolArray;
    }

    /// <summary>
    /// Copies the sequence into a new array, enumerating it once here.
    /// </summary>
    public LlrpListBool(IEnumerable<bool> bitArray)
    {
        boolArray = bitArray.ToArray();
    }

    public int Length => boolArray.Length;
    /// <summary>
    /// Returns the live backing array; after any Add or AddRange this instance holds a new array
    /// and the one returned earlier is no longer updated.
    /// </summary>
    public bool[] Array => boolArray;

    /// <summary>
    /// The range slice copies bits index through index+count-1 into a new array; out-of-range
    /// arguments throw.
    /// </summary>
    public LlrpListBool GetRange(int index, int count)
    {
        return new LlrpListBool(boolArray[index..(index + count)]);
    }

    public void Add(bool bit)
    {
        // Allocates Length+1 and copies; Length still reads the old array here, so the new bit
        // lands just past the old end.
        var tempArray = new bool[Length + 1];
        boolArray.CopyTo(tempArray, 0);
        tempArray[Length] = bit;
        boolArray = tempArray;
    }

    public void AddRange(LlrpListBool llrpListBool)
    {
        // Appending a list to itself also works, because both Lengths and both arrays are read
        // before the field is replaced.
        var tempArray = new bool[Length + llrpListBool.Length];
        boolArray.CopyTo(tempArray, 0);
        llrpListBool.boolArray.CopyTo(tempArray, Length);
        boolArray = tempArray;
    }

    public void AddRange(bool[] bits)
    {
        var tempArray = new bool[Length + bits.Length];
        boolArray.CopyTo(tempArray, 0);
        bits.CopyTo(tempArray, Length);
        boolArray = tempArray;
    }

    public void AppendObject<T>(List<T>? o)
    {
        // Each element goes through the object overload in list order with its type's default
        // width; a null list adds nothing.
        o?.ForEach(l => AppendObject(l));
    }

    public void AppendObject(object? o, int? length = null)
    {
        // Null adds nothing.
        if (o is null)
            return;

        switch (o)
        {
            // Lists and LlrpObject values supply their own bits and ignore length; everything else
            // is encoded by FromObject, where length overrides the type's default width.
            case LlrpListBool temp:
                AddRange(temp);
                return;
            case LlrpObject llrpObject:
                AddRange(llrpObject.GetBoolList());
                return;
        }

        var llrpListBool = FromObject(o, length);
        AddRange(llrpListBool);
    }

    public void AppendReservedBits(int length)
    {
        // A new bool array is all false, so this appends length zero bits; a length of 0 appends
        // nothing.
        var array = new bool[length];

        AddRange(array);
    }

    //the cursor is incremented
    private ulong CalculateValue(ref int cursor, int length)
    {
        // A run that would pass the end yields 0 and leaves cursor where it was.
        if (cursor + length > boolArray.Length)
            return 0;
        ulong sum = 0;

        // Shifts left before adding each bit, so the first bit read ends up most significant: bits
        // 1,0,1 with length 3 give 0b101 = 5.
        for (var i = 0; i < length; i++)
        {
            sum <<= 1;
            sum += boolArray[cursor++] ? (ulong)1 : 0;
        }

        return sum;
    }

    /// <summary>
    /// These readers narrow by cast, keeping the low bits with no sign extension from length: an
    /// 8-bit read of 11001000 (200) gives sbyte -56, but a 4-bit ToShort of 1111 gives 15, not -1.
    /// </summary>
    public sbyte ToSbyte(ref int cursor, int? length = null)
    {
        length ??= 8;
        return (sbyte)CalculateValue(ref cursor, length.Value);
    }

    public ushort ToUshort(ref int cursor, int? length = null)
    {
        length ??= 16;
        return (ushort)CalculateValue(ref cursor, length.Value);
    }

    public short ToShort(ref int cursor, int? length = null)
    {
        length ??= 16;
        return (short)CalculateValue(ref cursor, length.Value);
    }

    public uint ToUint(ref int cursor, int? length = null)
    {
        length ??= 32;
        return (uint)CalculateValue(ref cursor, length.Value);
    }

    public int ToInt(ref int cursor, int? length = null)
    {
        length ??= 32;
        return (int)CalculateValue(ref cursor, length.Value);
    }

    public long ToLong(ref int cursor, int? length = null)
    {
        length ??= 64;
        return (long)CalculateValue(ref cursor, length.Value);
    }

    public ulong ToUlong(ref int cursor, int? length = null)
    {
        length ??= 64;
        return CalculateValue(ref cursor, length.Value);
    }

    public byte[] ToByteArray(ref int cursor, int? length = null)
    {
        // Here length counts bytes, not bits: each element consumes 8 bits, so length 4 advances
        // cursor by 32.
        if (length is null)
            throw new Exception("Length should be specified for type LlrpListByte");

        var array = new byte[length.Value];

        for (var i = 0; i < length; i++)
        {
            array[i] = (byte)CalculateValue(ref cursor, 8);
        }

        return array;
    }

    public BitArray ToBitArray(ref int cursor, int? length = null)
    {
        if (length is null)
            throw new Exception("Length should be specified for type BitArray");

        // Copies length bits starting at cursor into a BitArray with index 0 as the first bit,
        // then advances cursor by length; a run past the end throws from the slice instead of
        // returning zeros.
        var bitArray = new BitArray(boolArray[cursor..(cursor + length.Value)]);
        cursor += length.GetValueOrDefault();
        return bitArray;
    }

    /// <summary>
    /// For enums the boxed underlying integer unboxes to T, because the runtime allows unboxing to
    /// an enum with the same underlying type.
    /// </summary>
    public T ToObject<T>(ref int cursor, int? length = null) => (T)ToBoxedObject<T>(ref cursor, length);

    private object ToBoxedObject<T>(ref int cursor, int? length = null)
    {
        Type type = typeof(T);
        // Enums are read as their underlying integer type, so their default width is that type's
        // size.
        if (type.IsEnum)
            type = Enum.GetUnderlyingType(type);

        if (type == typeof(byte))
            return (byte)CalculateValue(ref cursor, length ?? 8);

        if (type == typeof(sbyte))
            return ToSbyte(ref cursor, length);

        if (type == typeof(ushort))
            return ToUshort(ref cursor, length);

        if (type == typeof(short))
            return ToShort(ref cursor, length);

        if (type == typeof(uint))
            return ToUint(ref cursor, length);

        if (type == typeof(int))
            return ToInt(ref cursor, length);

        if (type == typeof(ulong))
            return ToUlong(ref cursor, length);

        if (type == typeof(long))
            return ToLong(ref cursor, length);

        // A bool consumes exactly one bit and ignores length; unlike CalculateValue, this throws
        // when cursor is already at the end.
        if (type == typeof(bool))
            return boolArray[cursor++];

        if (type == typeof(string))
        {
            // For strings, length is a byte count and each byte consumes 8 bits.
            if (length is null)
                throw new Exception($"Length should be specified for type {type}");

            var sb = new StringBuilder();
            var encoding = new UTF8Encoding();

            for (var i = 0; i < length; i++)
            {
                var value = (byte)CalculateValue(ref cursor, 8);
                // Zero bytes are dropped, so zero padding in a fixed-width field does not end up
                // in the string.
                if (value != 0)
                    sb.Append(encoding.GetString(new[] { value }));
            }
            return sb.ToString();
        }

        if (type == typeof(LlrpTwoBits))
            return new LlrpTwoBits(boolArray[cursor++], boolArray[cursor++]);

        if (type == typeof(byte[]))
            return ToByteArray(ref cursor, length);

        if (type == typeof(BitArray))
            return ToBitArray(ref cursor, length);

        throw new Exception("Unknown type");
    }

    internal static LlrpListBool FromByteArray(byte[] data)
    {
        // Unpacks each byte MSB first, 8 bools per byte, e.g. 0xA0 becomes 1,0,1,0,0,0,0,0.
        var boolArray = new bool[data.Length * 8];
        var i = 0;

        foreach (var b in data)
        {
            var bitMask = 128;
            for (var j = 0; j < 8; j++)
            {
                boolArray[i++] = (b & bitMask) == bitMask;
                bitMask >>= 1;
            }
        }

        return new LlrpListBool(boolArray);
    }

    private static LlrpListBool FromObject(object obj, int? length = null)
    {
        // Enum values are converted to their underlying integer so that they match the numeric
        // cases below.
        if (obj.GetType().IsEnum)
        {
            var type = Enum.GetUnderlyingType(obj.GetType());
            obj = Convert.ChangeType(obj, type);
        }
        switch (obj)
        {
            case bool b:
                return new LlrpListBool(new[] { b });
            case LlrpTwoBits twoBits:
                return new LlrpListBool(new[] { twoBits[0], twoBits[1] });
            // Each numeric case writes the value's base-2 digits left-padded with zeros to len,
            // e.g. byte 5 with length 3 gives 1,0,1 and with the default 8 gives 00000101.
            case byte b:
                {
                    var len = length ?? 8;
                    var boolArray = new bool[len];
                    var bits = Convert.ToString(b, 2).PadLeft(len, '0');
                    for (var i = 0; i < len; i++)
                    {
                        boolArray[i] = bits[i] == '1';
                    }
                    return new LlrpListBool(boolArray);
                }
            case sbyte b:
                {
                    var len = length ?? 8;
                    var boolArray = new bool[len];
                    var bits = Convert.ToString(b, 2).PadLeft(len, '0');
                    // Convert.ToString has no sbyte overload, so a negative sbyte comes back as a
                    // wider two's-complement string; this tail slice keeps its low len bits,
                    // making -1 into 11111111.
                    bits = bits[^len..];
                    for (var i = 0; i < len; i++)
                    {
                        boolArray[i] = bits[i] == '1';
                    }
                    return new LlrpListBool(boolArray);
                }
            case ushort b:
                {
                    var len = length ?? 16;
                    var boolArray = new bool[len];
                    var bits = Convert.ToString(b, 2).PadLeft(len, '0');
                    for (var i = 0; i < len; i++)
                    {
                        boolArray[i] = bits[i] == '1';
                    }
                    return new LlrpListBool(boolArray);
                }
            case short b:
                {
                    var len = length ?? 16;
                    var boolArray = new bool[len];
                    var bits = Convert.ToString(b, 2).PadLeft(len, '0');
                    for (var i = 0; i < len; i++)
                    {
                        boolArray[i] = bits[i] == '1';
                    }
                    return new LlrpListBool(boolArray);
                }
            case uint i:
                {
                    var len = length ?? 32;
                    var boolArray = new bool[len];
                    var bits = Convert.ToString(i, 2).PadLeft(len, '0');
                    for (var j = 0; j < len; j++)
                    {
                        boolArray[j] = bits[j] == '1';
                    }
                    return new LlrpListBool(boolArray);
                }
            // Negative ints come back from Convert.ToString as 32 two's-complement digits, so with
            // the default width -1 becomes 32 one bits.
            case int i:
                {
                    var len = length ?? 32;
                    var boolArray = new bool[len];
                    var bits = Convert.ToString(i, 2).PadLeft(len, '0');
                    for (var j = 0; j < len; j++)
                    {
                        boolArray[j] = bits[j] == '1';
                    }
                    return new LlrpListBool(boolArray);
                }
            case ulong l:
                {
                    var len = length ?? 64;
                    var boolArray = new bool[len];
                    // Written at width len, like the other types. A value wider than len keeps only
                    // its leftmost bits.
                    var bits = Convert.ToString((long)l, 2).PadLeft(len, '0');
                    for (var j = 0; j < len; j++)
                    {
                        boolArray[j] = bits[j] == '1';
                    }
                    return new LlrpListBool(boolArray);
                }
            case long l:
                {
                    var len = length ?? 64;
                    var boolArray = new bool[len];
                    var bits = Convert.ToString(l, 2).PadLeft(len, '0');
                    for (var j = 0; j < len; j++)
                    {
                        boolArray[j] = bits[j] == '1';
                    }
                    return new LlrpListBool(boolArray);
                }
            // Each character becomes one 8-bit group from its code value, e.g. 'A' (65) gives
            // 01000001; there is no terminator or length prefix.
            case string s:
                {
                    var boolArray = new bool[s.Length * 8];
                    for (var i = 0; i < s.Length; i++)
                    {
                        var bits = Convert.ToString((int)s[i], 2).PadLeft(8, '0');
                        for (var j = 0; j < 8; j++)
                        {
                            boolArray[i * 8 + j] = bits[j] == '1';
                        }
                    }
                    return new LlrpListBool(boolArray);
                }
            // Copied in BitArray index order, so index 0 becomes the first bit, matching how
            // ToBitArray reads it back.
            case BitArray bitArray:
                {
                    var len = bitArray.Length;
                    var boolArray = new bool[len];
                    for (var i = 0; i < bitArray.Length; i++)
                    {
                        boolArray[i] = bitArray[i];
                    }
                    return new LlrpListBool(boolArray);
                }
            default:
                // Any other type throws, so a value passed to AppendObject must be one of these, a
                // list or an LlrpObject.
                throw new Exception("Unexpected type");
        }
    }
}
