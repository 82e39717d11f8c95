/*
 * Holds a two-bit field as a pair of flags, with index 0 as the high bit (value 2) and index 1 as
 * the low bit (value 1); LlrpListBool reads and writes it as two consecutive bits in that order.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;

public class LlrpTwoBits
{
    private bool[] bits = new bool[2];

    public LlrpTwoBits(bool bit1, bool bit2)
    {
        bits = new bool[2];
        bits[0] = bit1;
        bits[1] = bit2;
    }

    public LlrpTwoBits(ushort data)
    {
        // Only the low two bits of data are used, e.g. 6 (110) gives high true, low false.
        bits[0] = (data & 2) == 2;
        bits[1] = (data & 1) == 1;
    }

    public bool this[int index]
    {
        get
        {
            // Only 0 and 1 are accepted here; a negative index passes this check and throws from
            // the array access instead.
            if (index > 1)
                throw new Exception("Index is out of range!");
            return bits[index];
        }
        set
        {
            if (index > 1)
                throw new Exception("Index is out of range!");
            bits[index] = value;
        }
    }

    public override string ToString()
    {
        // Prints the numeric value 0 to 3, not the two flags.
        return (ushort)((bits[0] ? 2 : 0) + (bits[1] ? 1 : 0)) + "";
    }
}
