using HarmonyCommon.Models.ElectronicProductCode;

namespace HarmonyCommon.Models.ReadPoints.Actions;

public class RfidEnabledParameters
{
    public bool Enabled { get; set; }
}

/// <summary>
/// The outcome of one access operation on the tag with AccessedEpc.
/// </summary>
public class RfidAccessResultParameters
{
    public Epc? AccessedEpc { get; set; }
    public RfidAccessOperationType Operation { get; set; }
    public RfidAccessResultType Result { get; set; }
    /// <summary>
    /// The tag's reply to an Authenticate, as hex.
    /// </summary>
    public string? AuthenticationResponse { get; set; }
}

/// <summary>
/// Sent when reading has started; carries no data of its own.
/// </summary>
public class RfidStartReadingResultParameters
{
}

public class BarcodeActionParameters
{
    public BarcodeType Type { get; set; }
    public string? Value { get; set; }
}

public class HandheldTriggerParameters
{
    public bool Pressed { get; set; }
    public string? Description { get; set; }
}

/// <summary>
/// Printer state reported to the backend; no state fields are defined yet.
/// </summary>
public class PrinterStateParameters
{
}
