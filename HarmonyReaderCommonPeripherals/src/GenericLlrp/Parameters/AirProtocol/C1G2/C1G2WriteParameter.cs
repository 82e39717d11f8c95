/*
 * Encodes and decodes a C1G2 write: op spec id, access password, memory bank, word pointer and a
 * counted list of 16-bit words. The parsing constructor and GetParameterValue walk the same field
 * order, which differs from the property declaration order, so these two methods alone define the
 * layout.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public class C1G2WriteParameter : C1G2OpSpecParameter
{
    /// <inheritdoc />
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2Write;
    
    public ushort OpSpecId { get; set; }

    public MemoryBankEnum Mb { get; set; }

    public ushort WordPointer { get; set; }

    /// <summary>
    /// List of WriteData
    /// </summary>
    public List<ushort> WriteData { get; set; }

    public uint AccessPassword { get; set; }

    public C1G2WriteParameter()
    {
    }

    public C1G2WriteParameter(LlrpListBool parameterValue)
    {
        OpSpecId = parameterValue.ToObject<ushort>(ref Cursor);
        AccessPassword = parameterValue.ToObject<uint>(ref Cursor);
        // The memory bank is read as 2 bits and the next 6 reserved bits are skipped, so together
        // they take 8 bits before WordPointer.
        Mb = parameterValue.ToObject<MemoryBankEnum>(ref Cursor, 2);
        Cursor += 6;
        WordPointer = parameterValue.ToObject<ushort>(ref Cursor);
        // The count comes before the words. A count of 3 makes the loop read three ushort values,
        // and a count of 0 leaves WriteData empty rather than null.
        var itemCount = parameterValue.ToObject<ushort>(ref Cursor);
        
        WriteData = new List<ushort>();
        for (var i = 0; i < itemCount; i++)
        {
            WriteData.Add(parameterValue.ToObject<ushort>(ref Cursor));
        }
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AppendObject(OpSpecId);
        parameterValue.AppendObject(AccessPassword);
        parameterValue.AppendObject(Mb, 2);
        parameterValue.AppendReservedBits(6);
        parameterValue.AppendObject(WordPointer);
        // The count goes first so that the parser knows how many words follow. WriteData must be
        // non-null here because its Count is read.
        parameterValue.AppendObject((ushort)WriteData.Count);
        parameterValue.AppendObject<ushort>(WriteData);
        return parameterValue;
    }
}
