// Stand-in for TechnologySolutions.Rfid.AsciiProtocol.Commands: the ASCII 2 commands the TSL driver sends, each
// building its command line and taking the reply lines with its own headers. Only the members the driver calls.
using System.Globalization;
using System.Text;

namespace TechnologySolutions.Rfid.AsciiProtocol.Commands;

/// <summary>
/// Each command passes its command letters to AsciiCommandBase, appends in BuildParameters only the
/// switches that were set, and claims in ProcessLine only its own reply headers. So a command with
/// no switches set, such as a new InventoryCommand, sends the bare ".iv".
/// </summary>
public class FactoryDefaultsCommand() : AsciiCommandBase(".fd");

/// <summary>".vr": manufacturer, serial number, firmware and protocol versions.</summary>
public class VersionInformationCommand() : AsciiCommandBase(".vr")
{
    public string? Manufacturer { get; private set; }
    public string? SerialNumber { get; private set; }
    public string? FirmwareVersion { get; private set; }
    public string? AsciiProtocol { get; private set; }

    protected override bool ProcessLine(IAsciiResponseLine line)
    {
        switch (line.Header)
        {
            case "MF": Manufacturer = line.Value; return true;
            case "US": SerialNumber = line.Value; return true;
            case "FW": FirmwareVersion = line.Value; return true;
            case "PV": AsciiProtocol = line.Value; return true;
            default: return false;
        }
    }
}

/// <summary>".sr": the radio's region, e.g. "RG: eu".</summary>
public class ShowRegionCommand() : AsciiCommandBase(".sr")
{
    public string? Region { get; private set; }

    protected override bool ProcessLine(IAsciiResponseLine line)
    {
        if (line.Header != "RG") return false;
        Region = line.Value;
        return true;
    }
}

/// <summary>".tm hh:mm:ss": sets the reader's clock.</summary>
public class TimeCommand() : AsciiCommandBase(".tm")
{
    public DateTime? Time { get; set; }

    protected override void BuildParameters(StringBuilder line)
    {
        if (Time != null)
        {
            line.Append(' ').Append(Time.Value.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
        }
    }
}

/// <summary>".sa": what the trigger switch's single and double presses do.</summary>
public class SwitchActionCommand() : AsciiCommandBase(".sa")
{
    public TriState AsynchronousReportingEnabled { get; set; }
    public TriState IsHapticFeedbackEnabled { get; set; }
    public SwitchAction? SinglePressAction { get; set; }
    public SwitchAction? DoublePressAction { get; set; }
    public int? SinglePressRepeatDelay { get; set; }
    public int? DoublePressRepeatDelay { get; set; }

    protected override void BuildParameters(StringBuilder line)
    {
        Add(line, "-1", Name(SinglePressAction));
        Add(line, "-2", Name(DoublePressAction));
        Add(line, "-1r", SinglePressRepeatDelay);
        Add(line, "-2r", DoublePressRepeatDelay);
        Add(line, "-asr", AsynchronousReportingEnabled);
        Add(line, "-hf", IsHapticFeedbackEnabled);
    }

    private static string? Name(SwitchAction? action) => action switch
    {
        SwitchAction.NoAction => "off",
        SwitchAction.Inventory => "inv",
        SwitchAction.Barcode => "bar",
        _ => null
    };
}

/// <summary>".al": the buzzer and vibrator; with TakeNoAction the settings are only stored.</summary>
public class AlertCommand() : AsciiCommandBase(".al")
{
    public TriState BuzzerEnabled { get; set; }
    public TriState VibrateEnabled { get; set; }
    public BuzzerTone? BuzzerTone { get; set; }
    public bool TakeNoAction { get; set; }

    protected override void BuildParameters(StringBuilder line)
    {
        Add(line, "-b", BuzzerEnabled);
        Add(line, "-v", VibrateEnabled);
        Add(line, "-t", BuzzerTone?.ToString()[..1].ToLowerInvariant());
        Add(line, "-n", TakeNoAction);
    }
}

/// <summary>".bl": battery level ("BP: 85%") and charge state ("CH: charging").</summary>
public class BatteryStatusCommand() : AsciiCommandBase(".bl")
{
    public int BatteryLevel { get; private set; }
    public ChargeStatus ChargeStatus { get; private set; }

    protected override bool ProcessLine(IAsciiResponseLine line)
    {
        switch (line.Header)
        {
            case "BP":
                BatteryLevel = int.Parse(line.Value.TrimEnd('%'), CultureInfo.InvariantCulture);
                return true;
            case "CH":
                ChargeStatus = Enum.Parse<ChargeStatus>(line.Value, true);
                return true;
            default:
                return false;
        }
    }
}

/// <summary>".bc": one barcode scan; "BC: code" when a label is decoded.</summary>
public class BarcodeCommand() : AsciiCommandBase(".bc")
{
    public TriState UseAlert { get; set; }
    public TriState IncludeDateTime { get; set; }
    public int? ScanTime { get; set; }
    public TriState IsBarcodeEscaped { get; set; }
    public event EventHandler<BarcodeEventArgs>? BarcodeReceived;

    protected override void BuildParameters(StringBuilder line)
    {
        Add(line, "-al", UseAlert);
        Add(line, "-dt", IncludeDateTime);
        Add(line, "-t", ScanTime);
        Add(line, "-e", IsBarcodeEscaped);
    }

    protected override bool ProcessLine(IAsciiResponseLine line)
    {
        switch (line.Header)
        {
            case "BC":
                BarcodeReceived?.Invoke(this, new BarcodeEventArgs(line.Value));
                return true;
            case "DT":
                return true;
            default:
                return false;
        }
    }
}

/// <summary>
/// ".iv": one inventory round, or with TakeNoAction only the stored inventory parameters. Each transponder's lines
/// (PC, EP, RI, CF, DT) are reported as one TransponderReceived once its next line or the end of the reply comes.
/// </summary>
public class InventoryCommand() : AsciiCommandBase(".iv")
{
    private TransponderData? transponder;

    public TriState IncludeTransponderRssi { get; set; }
    public TriState IncludeChannelFrequency { get; set; }
    public TriState IncludePC { get; set; }
    public TriState IncludeDateTime { get; set; }
    public TriState InventoryOnly { get; set; }
    public QAlgorithm? QAlgorithm { get; set; }
    public QuerySession? QuerySession { get; set; }
    public QueryTarget? QueryTarget { get; set; }
    public int? OutputPower { get; set; }
    public bool TakeNoAction { get; set; }
    public event EventHandler<TransponderDataEventArgs>? TransponderReceived;

    protected override void BuildParameters(StringBuilder line)
    {
        Add(line, "-r", IncludeTransponderRssi);
        Add(line, "-cf", IncludeChannelFrequency);
        Add(line, "-p", IncludePC);
        Add(line, "-dt", IncludeDateTime);
        Add(line, "-io", InventoryOnly);
        Add(line, "-qa", QAlgorithm?.ToString()[..1].ToLowerInvariant());
        Add(line, "-qs", QuerySession?.ToString().ToLowerInvariant());
        Add(line, "-qt", QueryTarget?.ToString().ToLowerInvariant());
        Add(line, "-o", OutputPower);
        Add(line, "-n", TakeNoAction);
    }

    protected override bool ProcessLine(IAsciiResponseLine line)
    {
        transponder ??= new TransponderData();
        switch (line.Header)
        {
            case "EP" when transponder.Epc == null:
                transponder.Epc = line.Value;
                return true;
            case "PC" when transponder.Pc == null:
                transponder.Pc = int.Parse(line.Value, NumberStyles.HexNumber);
                return true;
            case "RI" when transponder.Rssi == null:
                transponder.Rssi = int.Parse(line.Value, CultureInfo.InvariantCulture);
                return true;
            case "CF" when transponder.ChannelFrequency == null:
                transponder.ChannelFrequency = int.Parse(line.Value, CultureInfo.InvariantCulture);
                return true;
            case "DT" when transponder.Timestamp == null:
                transponder.Timestamp = DateTime.Parse(line.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                return true;
            case "EP" or "PC" or "RI" or "CF" or "DT":
                // The header repeats: the previous transponder is complete, this line starts the next.
                Finish();
                return ProcessLine(line);
            default:
                return false;
        }
    }

    protected override void Finish()
    {
        if (transponder?.Epc != null)
        {
            TransponderReceived?.Invoke(this, new TransponderDataEventArgs(transponder));
        }

        transponder = null;
    }
}
