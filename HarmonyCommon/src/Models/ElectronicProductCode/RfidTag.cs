namespace HarmonyCommon.Models.ElectronicProductCode;

/// <summary>
/// One physical tag: its EPC and, when read, its TID. Tags are equal when EPC and TID are equal;
/// the user memory is carried along but takes no part in equality.
/// </summary>
public class RfidTag
{
    public RfidTag(Epc epc, Tid? tid, UserMemory? userMemory)
    {
        Epc = epc;
        Tid = tid;
        UserMemory = userMemory;
    }

    public Epc Epc { get; }
    public Tid? Tid { get; }
    public UserMemory? UserMemory { get; }

    public override bool Equals(object? obj)
    {
        return obj is RfidTag other && Equals(Epc, other.Epc) && Equals(Tid, other.Tid);
    }

    public override int GetHashCode() => HashCode.Combine(Epc, Tid);
}
