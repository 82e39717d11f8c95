namespace HarmonyCommon.Models.ElectronicProductCode;

/// <summary>
/// The protocol-control word (word 1 of the EPC bank). Its top five bits give the EPC length in
/// words; the rest are the UMI, XI, toggle and AFI/attribute bits.
/// </summary>
public class PcWord
{
    public PcWord() { }
    public PcWord(ushort value)
    {
        Value = value;
    }

    public ushort Value { get; set; }
}
