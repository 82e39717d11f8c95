/*
 * Checks TagDataTranslator against fixed GS1 results across binary, tag URI, pure identity,
 * Digital Link, bare identifier and AI JSON forms. Translate goes from one form to another in a
 * single call, while ParseInput followed by BuildOutput does the same in two steps, passing the
 * matched option and named fields between them. Parameters are semicolon-separated key=value
 * pairs. Results report IsSuccess or IsError with a Value or an Error, and the failure tests fix
 * only the start of each error message.
 */
using System.Text.RegularExpressions;
using TagDataTranslationV2;

namespace Harmony.Tests.Tdt;

// Expected values are GS1's reference results (hex padded to 16-bit words, lower case).
public class TagDataTranslatorTests
{
    /// <summary>
    /// A hex tag value and its tag URI, expected to translate into each other; Dl is the same item
    /// as a Digital Link, since the theory below encodes it back to this hex.
    /// </summary>
    private const string Sgtin96Hex = "3074257bf7194e4000001a85";
    private const string Sgtin96Tag = "urn:epc:tag:sgtin-96:3.0614141.812345.6789";
    private const string Dl = "https://id.gs1.org/01/80614141123458/21/6789";
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own translator.
    /// </summary>
    private readonly TagDataTranslator tdt = new();

    [Fact]
    public void Translate_Sgtin96_BinaryToTagUriAndBack()
    {
        // Translate reads binary input as a string of 0s and 1s, so the hex is expanded first, and
        // decoding needs no parameters.
        Assert.Equal(Sgtin96Tag, tdt.Translate(tdt.HexToBinary(Sgtin96Hex), "", "TAG_ENCODING").Value);
        // The final true makes BINARY output come back as hex, which is why it can equal the
        // constant.
        Assert.Equal(Sgtin96Hex, tdt.Translate(Sgtin96Tag, "", "BINARY", true).Value);
    }

    [Fact]
    public void ParseInput_Sgtin96Binary_GivesNamedFields()
    {
        // ParseInput returns the fields keyed by lower-case name together with the matched option,
        // which BuildOutput takes in the next test.
        var (fields, match) = tdt.ParseInput(tdt.HexToBinary(Sgtin96Hex), "").Value;
        Assert.Equal("SGTIN-96", match.Scheme.Name);
        // The fields are strings, so the company prefix keeps its leading zero.
        Assert.Equal(("3", "0614141", "812345", "6789"), (fields["filter"], fields["gs1companyprefix"], fields["itemref"], fields["serial"]));
    }

    [Fact]
    public void BuildOutput_DigitalLinkWithUriStem()
    {
        // As the expected output shows, uriStem replaces the default Digital Link host.
        var (fields, match) = tdt.ParseInput(Dl, "filter=3;dataToggle=0;uriStem=https://example.com").Value;
        Assert.Equal("https://example.com/01/80614141123458/21/6789", tdt.BuildOutput(match, fields, "GS1_DIGITAL_LINK").Value);
    }

    [Fact]
    public void HexAndBinary_ConvertInWholeWords()
    {
        // Eight bits make one hex byte, which is padded on the right with zeros to a full 16-bit
        // word, so 00111010 gives 3a and then 00.
        Assert.Equal("3a00", tdt.BinaryToHex("00111010"));
        // The reverse direction adds no padding and accepts upper-case digits.
        Assert.Equal("00111010", tdt.HexToBinary("3A"));
    }

    [Fact]
    public void GetGcpLength_FindsPrefixOrNothing()
    {
        var found = tdt.GetGcpLength("0614141812345");
        // For this 13-digit value the matched prefix is 06141 and the company prefix length is 7,
        // while an unmatched input such as 99 gives a null Prefix.
        Assert.Equal(("06141", 7), (found.Prefix, found.Length));
        Assert.Null(tdt.GetGcpLength("99").Prefix);
    }

    // Input given as lower-case hex is read as binary; BINARY output is compared as hex.
    [Theory]
    [InlineData(Sgtin96Hex, "", "BARE_IDENTIFIER", "gtin=80614141123458;serial=6789")] // partition table + FORMAT SUBSTR/CONCAT/GS1CHECKSUM
    [InlineData(Sgtin96Hex, "", "GS1_AI_JSON", "{\"01\":\"80614141123458\",\"21\":\"6789\"}")]
    [InlineData(Dl, "filter=3;tagLength=96;gs1companyprefixlength=7", "BINARY", Sgtin96Hex)] // EXTRACT SUBSTR by parameter
    [InlineData(Dl, "filter=3;gs1companyprefixlength=7", "BINARY", "3674257bf7194e5b3770e4000000000000000000000000000000")] // no tagLength: SGTIN-198
    [InlineData("urn:epc:id:sgtin:0614141.812345.6789", "filter=3;tagLength=96", "BINARY", Sgtin96Hex)]
    [InlineData("gtin=80614141123458;serial=6789", "gs1companyprefixlength=7;tagLength=96", "PURE_IDENTITY", "urn:epc:id:sgtin:0614141.812345.6789")]
    [InlineData("urn:epc:tag:sgtin-198:3.0614141.712345.32a%2Fb", "", "BINARY", "3674257bf6b7a659b2c2bf100000000000000000000000000000")] // 7-bit compaction, URNDECODE
    [InlineData("3674257bf6b7a659b2c2bf100000000000000000000000000000", "", "TAG_ENCODING", "urn:epc:tag:sgtin-198:3.0614141.712345.32a%2Fb")] // URNENCODE
    [InlineData("urn:epc:tag:sscc-96:2.0614141.1234567890", "", "GS1_DIGITAL_LINK", "https://id.gs1.org/00/106141412345678908")]
    [InlineData("urn:epc:tag:adi-var:3.35962.PQ7VZ4.M37GXB92", "", "BINARY", "3b0e0cf5e76c9047759ad00373dc7602e7200000")] // 6-bit compaction
    [InlineData("35ffffffffffffffffffffff", "", "TAG_ENCODING", "urn:epc:tag:gid-96:268435455.16777215.68719476735")]
    [InlineData(Dl, "filter=3;dataToggle=0", "BINARY", "f7380614141123458046a140")] // SGTIN+: integer serial
    [InlineData("f7380614141123458046a140", "", "BARE_IDENTIFIER", "gtin=80614141123458;serial=6789")]
    [InlineData("https://id.gs1.org/01/09506000134352/21/ABC-123", "filter=1;dataToggle=0", "BINARY", "f7109506000134352670010bed76dc00")] // base 64
    [InlineData("https://id.gs1.org/01/09506000134352/21/ABC", "filter=1;dataToggle=0", "BINARY", "f710950600013435223abc00")] // upper-case hex
    [InlineData("https://id.gs1.org/01/09506000134352/21/A%2FB", "filter=1;dataToggle=0", "BINARY", "f71095060001343528382be10000")] // URLDECODE, 7-bit ASCII
    [InlineData("https://id.gs1.org/01/09506000134352/21/ABCDEFGHIJKLMNOPQRS", "filter=1;dataToggle=0", "BINARY", "f7109506000134352b3069419cf2d0a4045538066bb76c10")] // URN Code 40
    [InlineData("f7109506000134352b3069419cf2d0a4045538066bb76c10", "", "GS1_AI_JSON", "{\"01\":\"09506000134352\",\"21\":\"ABCDEFGHIJKLMNOPQRS\"}")]
    [InlineData("https://id.gs1.org/00/106141412345678908", "filter=0;dataToggle=0", "BINARY", "f90106141412345678908000")] // SSCC+
    [InlineData("https://id.gs1.org/01/09506000134352/21/12345678?11=250315", "filter=3;dataToggle=0", "BINARY", "fb30326f0950600013435208178c29c0")] // DSGTIN+ date
    [InlineData("fb30326f0950600013435208178c29c0", "", "BARE_IDENTIFIER", "gtin=09506000134352;serial=12345678;prodDate=250315")]
    [InlineData("https://id.gs1.org/8004/06141411234", "filter=0;dataToggle=0", "BINARY", "fa006141411234f0")] // GIAI+ terminated
    [InlineData("fa00614141e26abc1230", "", "GS1_DIGITAL_LINK", "https://id.gs1.org/8004/0614141ABC123")] // GIAI+ delimited
    [InlineData("https://id.gs1.org/8003/006141411234525ABC", "filter=0;dataToggle=0", "BINARY", "f1000614141123452245abc0")] // GRAI+ two components
    [InlineData("f80406141411234541348000", "", "GS1_DIGITAL_LINK", "https://id.gs1.org/255/40614141123451234")] // SGCN+ integer without indicator
    [InlineData("https://id.gs1.org/8010/0614141ABC/8011/1234", "filter=0;dataToggle=0", "BINARY", "f000614141e23abc41348000")] // CPI+
    public void Translate_GivesGs1ReferenceResult(string input, string parameters, string format, string expected)
    {
        // Only inputs made entirely of lower-case hex are expanded to bits, while URIs, Digital
        // Links and key=value strings pass through unchanged. A string of 0s and 1s would also
        // match this pattern, so the malformed binary cases in the next test are passed to
        // Translate directly without this conversion.
        var epc = Regex.IsMatch(input, "^[0-9a-f]+$") ? tdt.HexToBinary(input) : input;
        var result = tdt.Translate(epc, parameters, format, true);
        // Passing the error text as the message shows why a translation failed rather than just a
        // false.
        Assert.True(result.IsSuccess, result.Error);
        Assert.Equal(expected, result.Value);
    }

    [Theory]
    [InlineData(Sgtin96Tag, "", "FOO", "Invalid outputFormat: FOO")]
    [InlineData("", "", "BINARY", "epcIdentifier cannot be empty")]
    [InlineData("urn:epc:tag:foo:1", "", "BINARY", "No scheme matches")]
    [InlineData(Sgtin96Tag, "filter", "BINARY", "Unable to parse parameterList")]
    [InlineData(Dl, "dataToggle=1", "BINARY", "Currently, dataToggle can only have a value of zero")]
    [InlineData(Sgtin96Tag, "", "ELEMENT_STRING", "Unable to find output level.")]
    [InlineData("urn:epc:tag:sgtin-96:8.0614141.812345.6789", "", "BINARY", "No Option could be found")]
    [InlineData("1111011100111000000001100001010000010100000100010010001101000101100001", "", "GS1_DIGITAL_LINK", "Unable to decode the encoding indicator")] // truncated SGTIN+
    [InlineData("1111011100111000000001100001010000010100000100010010001101000101100000001", "", "GS1_DIGITAL_LINK", "Unable to decode the length indicator")] // serial cut in its length
    public void Translate_MalformedInput_ReturnsFailure(string input, string parameters, string format, string error)
    {
        // This call omits the final argument, because only the failure and its message matter
        // here.
        var result = tdt.Translate(input, parameters, format);
        Assert.True(result.IsError);
        // Only the start of the message is fixed, so any detail appended after it does not break
        // the test.
        Assert.StartsWith(error, result.Error);
    }
}
