namespace TagDataTranslationV2.Models;

/// <summary>
/// A TDS encoding table (E or F); each row holds columns a to o as strings, null where absent.
/// </summary>
public class EncodingTable
{
    public List<Row> Rows { get; set; } = [];
}

public class Row
{
    public string A { get; set; }
    public string B { get; set; }
    public string C { get; set; }
    public string D { get; set; }
    public string E { get; set; }
    public string F { get; set; }
    public string G { get; set; }
    public string H { get; set; }
    public string I { get; set; }
    public string J { get; set; }
    public string K { get; set; }
    public string L { get; set; }
    public string M { get; set; }
    public string N { get; set; }
    public string O { get; set; }
}
