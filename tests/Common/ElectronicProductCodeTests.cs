/*
 * Unit tests for the hexadecimal tag memory models: TID and XTID fields decoded from hex strings,
 * the PC word built for EPC writes, value equality of EPCs and RFID tags as collection keys, and
 * the validators for write parameters. No device or connection is involved.
 */
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace Harmony.Tests.Common;

public class ElectronicProductCodeTests
{
    /// <summary>
    /// 24 hex digits, so 96 bits or six 16-bit words.
    /// </summary>
    private const string Epc96 = "3034257BF7194E4000001A85";

    [Fact]
    public void Tid_DecodesMakerModelAndXtidSerial()
    {
        // The second argument is the word offset the data starts at, and decoding only happens
        // from word 0.
        var tid = new Tid("E2801105200038E3C4A20000", 0);

        // XtidPresent is a nullable bool, hence the comparison with true instead of Assert.True.
        Assert.Equal(true, tid.XtidPresent);
        Assert.Equal(1u, tid.ManufacturerNumber);
        Assert.Equal(0x105u, tid.ModelNumber);
        Assert.Equal("Impinj", tid.ManufacturerName);
        Assert.Equal("Monza 4QT", tid.ModelName);
        // A 48-bit serial is 12 hex digits, which is exactly the tail of this TID after its first
        // three words.
        Assert.Equal(48u, tid.Xtid!.SerialisationLengthInBits);
        Assert.Equal("38E3C4A20000", tid.Xtid.SerialHexadecimal);
        Assert.Equal(0x38E3C4A20000ul, tid.Xtid.SerialDecimal);
    }

    [Fact]
    public void Tid_GivesNullOutsideWordZeroOrPastTheData()
    {
        // Lower-case hex (as some readers report it) decodes the same way.
        Assert.Equal(0x105u, new Tid("e2801105", 0).ModelNumber);
        Assert.Null(new Tid("E2801105", 2).ManufacturerNumber);
        Assert.Null(new Tid("E2801105", 2).XtidPresent);
        // One word is too short for the manufacturer field, and two hex digits are too short even
        // for the XTID flag, so both come back null instead of throwing.
        Assert.Null(new Tid("E280", 0).ManufacturerNumber);
        Assert.Null(new Tid("E2", 0).XtidPresent);
    }

    [Fact]
    public void Xtid_AddressesBitsMostSignificantFirst()
    {
        // The flag sits in the last bit of the word: 0001 sets it, while 8000 sets only the first
        // bit.
        Assert.Equal(true, new Xtid("0001").ExtendedHeaderPresent);
        Assert.Equal(false, new Xtid("8000").ExtendedHeaderPresent);
        Assert.Equal(true, new Xtid("0400").UserMemoryAndBlockPermaLockSegmentPresent);
        // Less than a word of data yields null.
        Assert.Null(new Xtid("00").ExtendedHeaderPresent);
        Assert.Equal(80u, new Xtid("6000").SerialisationLengthInBits);
        // A 64-bit serial needs 16 serial digits; four are missing here.
        Assert.Null(new Xtid("4000AABBCCDDEEFF").SerialHexadecimal);
    }

    [Fact]
    public void Xtid_WithSerialisationBits000_HasNoSerial()
    {
        // Serialisation bits 000 mean there is no serial, so the trailing data is ignored and both
        // representations are null.
        Assert.Null(new Xtid("0000AABBCCDDEEFF").SerialHexadecimal);
        Assert.Null(new Xtid("0000AABBCCDDEEFF").SerialDecimal);
    }

    [Fact]
    public void Epc_WordOneForWrite_HasPcWithEpcLength()
    {
        // Six words of EPC give PC 3000 ahead of the EPC.
        Assert.Equal("3000" + Epc96, new Epc(Epc96).GetEpcMemoryBankFromWordOne());
        // 128 bits = 8 words; the tag's other PC bits (here UMI) are kept.
        var epc128 = Epc96 + "ABCD0123";
        Assert.Equal("4400" + epc128, new Epc(epc128, new PcWord(0x3400)).GetEpcMemoryBankFromWordOne());
    }

    [Fact]
    public void Epc_AndRfidTag_CompareByValueAsDictionaryKeys()
    {
        // Hex comparison ignores case: the lower-case key finds the upper-case entry, so the count
        // becomes 2.
        var counts = new Dictionary<Epc, int> { [new Epc(Epc96)] = 1 };
        counts[new Epc(Epc96.ToLowerInvariant())]++;
        Assert.Equal(2, Assert.Single(counts).Value);
        // The same hex in a UserMemory is not equal to an Epc, so the concrete type takes part in
        // equality.
        Assert.NotEqual<HexadecimalEntity>(new Epc(Epc96), new UserMemory(Epc96, 0));

        var tags = new HashSet<RfidTag>
        {
            new(new Epc(Epc96), new Tid("E2801105", 0), new UserMemory("AAAA", 0)),
            new(new Epc(Epc96), new Tid("E2801105", 0), null),
            new(new Epc(Epc96), new Tid("E2801160", 0), null),
        };
        // For the set to hold two, exactly one pair of the three tags must compare equal and hash
        // alike.
        Assert.Equal(2, tags.Count);
    }

    [Fact]
    public void WriteParameters_ValidateTheEpc()
    {
        var validator = new RfidWriteParametersValidator();

        // A kill password alone passes, so an EPC is optional. When one is set it must be
        // well-formed hex, and an empty EPC still counts as set and fails.
        Assert.True(validator.Validate(new RfidWriteParameters { Epc = new Epc(Epc96) }).IsValid);
        Assert.True(validator.Validate(new RfidWriteParameters { KillPassword = "12345678" }).IsValid);
        Assert.False(validator.Validate(new RfidWriteParameters { Epc = new Epc("30342") }).IsValid);
        Assert.False(validator.Validate(new RfidWriteParameters { Epc = new Epc("3034257BF7194E4G") }).IsValid);
        Assert.False(validator.Validate(new RfidWriteParameters { Epc = new Epc("") }).IsValid);
        Assert.False(new CustomWriteParametersValidator().Validate(new CustomWriteParameters { Data = "ABC" }).IsValid);
    }
}
