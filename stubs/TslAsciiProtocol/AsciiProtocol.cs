// Stand-in for TechnologySolutions.Rfid.AsciiProtocol (TSL's ASCII 2 protocol library): response lines ("XX: value"),
// the synchronous responder that routes a command's reply lines to it, and the command base that builds the
// ".xx -switch value" command line. Only the members the TSL driver calls.
using System.Text;

namespace TechnologySolutions.Rfid.AsciiProtocol;

public enum TriState
{
    NotSpecified,
    Enable,
    Disable
}

public enum SwitchAction
{
    NoAction,
    Inventory,
    Barcode
}

public enum BuzzerTone
{
    Low,
    Medium,
    High
}

public enum QAlgorithm
{
    Fixed,
    Dynamic
}

public enum QuerySession
{
    S0,
    S1,
    S2,
    S3
}

public enum QueryTarget
{
    A,
    B
}

public enum ChargeStatus
{
    Off,
    Charging,
    Complete,
    Error
}

public interface IAsciiResponseLine
{
    string Header { get; }
    string Value { get; }
    string FullLine { get; }
}

/// <summary>One line from the reader: a two-letter header, a colon and the value, e.g. "EP: 3000E2...".</summary>
public class AsciiResponseLine : IAsciiResponseLine
{
    public AsciiResponseLine(string line)
    {
        FullLine = line;
        var colon = line.IndexOf(':');
        Header = colon < 0 ? string.Empty : line[..colon];
        Value = colon < 0 ? line : line[(colon + 1)..].Trim();
    }

    public string Header { get; }
    public string Value { get; }
    public string FullLine { get; }
}

public interface IAsciiCommandSynchronousResponder
{
    /// <summary>Takes one reply line of the command in flight; returns whether the command used it.</summary>
    bool ProcessReceivedLine(IAsciiResponseLine line, bool moreLinesAvailable);
}

/// <summary>The state of a command's reply: "CS:" starts it, "OK:" or "ER: nnn" ends it.</summary>
public class AsciiCommandResponse
{
    public List<string> AcceptedHeaders { get; } = new();
    public bool IsSuccessful { get; internal set; }
    public string? ErrorCode { get; internal set; }
    public List<string> Messages { get; } = new();
    public event EventHandler? CommandComplete;

    internal void Complete() => CommandComplete?.Invoke(this, EventArgs.Empty);
}

public abstract class AsciiCommandBase : IAsciiCommandSynchronousResponder
{
    private readonly string command;

    protected AsciiCommandBase(string command)
    {
        this.command = command;
    }

    public IAsciiCommandSynchronousResponder Responder => this;
    public AsciiCommandResponse Response { get; } = new();

    /// <summary>The ASCII 2 command line, e.g. ".iv -o 29 -qs s1 -n".</summary>
    public string CommandLine()
    {
        var line = new StringBuilder(command);
        BuildParameters(line);
        return line.ToString();
    }

    protected virtual void BuildParameters(StringBuilder line)
    {
    }

    /// <summary>A line with a header only this command understands; true when it is one.</summary>
    protected virtual bool ProcessLine(IAsciiResponseLine line) => false;

    bool IAsciiCommandSynchronousResponder.ProcessReceivedLine(IAsciiResponseLine line, bool moreLinesAvailable)
    {
        switch (line.Header)
        {
            case "CS":
                Response.AcceptedHeaders.Add(line.Header);
                return true;
            case "OK":
                Response.AcceptedHeaders.Add(line.Header);
                Finish();
                Response.IsSuccessful = true;
                Response.Complete();
                return true;
            case "ER":
                Response.AcceptedHeaders.Add(line.Header);
                Finish();
                Response.ErrorCode = line.Value;
                Response.Complete();
                return true;
            case "ME":
                Response.Messages.Add(line.Value);
                return true;
        }

        if (!ProcessLine(line))
        {
            return false;
        }

        Response.AcceptedHeaders.Add(line.Header);
        return true;
    }

    /// <summary>Runs before the command completes (e.g. to report the last transponder).</summary>
    protected virtual void Finish()
    {
    }

    protected static void Add(StringBuilder line, string parameter, TriState value)
    {
        if (value != TriState.NotSpecified)
        {
            line.Append(' ').Append(parameter).Append(value == TriState.Enable ? " on" : " off");
        }
    }

    protected static void Add(StringBuilder line, string parameter, object? value)
    {
        if (value != null)
        {
            line.Append(' ').Append(parameter).Append(' ').Append(value);
        }
    }

    protected static void Add(StringBuilder line, string parameter, bool present)
    {
        if (present)
        {
            line.Append(' ').Append(parameter);
        }
    }
}

public class TransponderData
{
    public string? Epc { get; set; }
    public int? Pc { get; set; }
    public int? Rssi { get; set; }
    public int? ChannelFrequency { get; set; }
    public DateTime? Timestamp { get; set; }
}

public class TransponderDataEventArgs(TransponderData transponder) : EventArgs
{
    public TransponderData Transponder { get; } = transponder;
}

public class BarcodeEventArgs(string barcode) : EventArgs
{
    public string Barcode { get; } = barcode;
}
