/*
 * Holds the enums for device and reader settings. Each member carries a Display ShortName for its
 * short label, and many also carry a Description for longer help text. Values are implicit from 0
 * in every type except Sl, so the first member of each such type is also its default. Sl sets
 * explicit values that leave 1 unused, and the last three Target members add a GroupName.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

// ReSharper disable InconsistentNaming

namespace HarmonyCommon.Models.Settings;

/// <summary>
/// Three levels valued 0 to 2; nothing is defined above Information.
/// </summary>
public enum HarmonyLogLevel
{
    [Display(ShortName = "Verbose")]
    Verbose,

    [Display(ShortName = "Debug")]
    Debug,

    [Display(ShortName = "Information")]
    Information,
}

// inconsistent with XML capitalisations to provide nicer C# enum names

public enum MediaType
{
    /// <summary>
    /// For GapNotch and Mark the Description repeats the ShortName word for word; only Continuous
    /// has longer help text.
    /// </summary>
    [Description("This media has no physical characteristic (such as a web, notch, perforation, black mark) to separate labels. Label length is determined by the ^LL command")]
    [Display(ShortName = "Continuous media")]
    Continuous,
    
    [Description("Non-continuous media with gap and/or notch")]
    [Display(ShortName = "Non-continuous media with gap and/or notch")]
    GapNotch,
    
    [Description("Non-continuous media with mark")]
    [Display(ShortName = "Non-continuous media with mark")]
    Mark,
}

/// <summary>
/// Values 0 to 3 in this order match the four Gen2 memory bank numbers, so Epc is 1 and User is 3
/// only while the order is kept.
/// </summary>
public enum MemoryBank
{
    [Display(ShortName = "Reserved (FileType)")] 
    Reserved,
    [Display(ShortName = "EPC")] 
    Epc,
    [Display(ShortName = "TID")] 
    Tid,
    [Display(ShortName = "User (File_0)")] 
    User,
}

/// <summary>
/// NotReading is 0, the default when no mode is set.
/// </summary>
public enum Mode
{
    [Description("The reader is not reading")]
    [Display(ShortName = "Not reading")]
    NotReading,

    [Description("The reader is reading continuously")]
    [Display(ShortName = "Continuous")]
    Continuous,

    [Description("The reader is only reading when triggered")]
    [Display(ShortName = "Triggered")]
    Triggered,
    
    [Description(
        "Make the reader automatically detect nearby RFID tags and starts reading when they are present, stopping when they are removed")]
    [Display(ShortName = "Auto-Triggered")]
    AutoTriggered,
}

/// <summary>
/// Thirteen models valued 0 to 12. ShortName is a short family label and Description names the
/// concrete models. The two Transition members differ only in which session the Select targets
/// before each Query, per their Descriptions. The last two are barcode readers rather than RFID
/// readers.
/// </summary>
public enum PeripheralType
{
    [Display(ShortName = "Zebra FXxx00")]
    [Description("Zebra FX7500/FX9600")]
    Zebra,

    [Display(ShortName = "Zebra FXRxxxx")] 
    [Description("Zebra FXR")]
    ZebraFxr,

    [Display(ShortName = "Impinj Rxxx")]
    [Description("Impinj R700, Speedway Revolution")]
    Impinj,

    [Display(ShortName = "Impinj Rxxx Stock")]
    [Description("Impinj R700 which sends Select Session3 -> B, before every Query Session2 -> B")]
    ImpinjTransitionStock,

    [Display(ShortName = "Impinj Rxxx Sales")]
    [Description("Impinj R700 which sends Select Session2 -> B, before every Query Session3 -> B")]
    ImpinjTransitionSales,

    [Display(ShortName = "SoltaLin Sampo")]
    [Description("SoltaLin Sampo S2 and AR series")]
    SoltaLin,
    
    [Display(ShortName = "SoltaLin FR")]
    [Description("SoltaLin FR22")]
    SoltaLinFr,

    [Display(ShortName = "Jadak")]
    [Description("Jadak ThingMagic Sargas/Izar")]
    Jadak,
    
    [Display(ShortName = "Kathrein")]
    [Description("Kathrein")]
    Kathrein,
    
    [Display(ShortName = "Chainway")]
    [Description("Chainway fixed RFID reader")]
    Chainway,
    
    [Display(ShortName = "Obrovan ID POS 2")]
    [Description("Obrovan ID POS 2 fixed reader")]
    ObrovanIdPos2,
    
    [Display(ShortName = "Keyence BL")]
    [Description("Keyence BL-series")]
    KeyenceBl,
    
    [Display(ShortName = "Zebra FS")]
    [Description("Zebra FS-series industrial barcode reader")]
    ZebraFs,
}

/// <summary>
/// ThermalTransfer is 0, so an unset print method reads as thermal transfer.
/// </summary>
public enum PrintMethod
{
    [Description("This media uses a high-carbon black or colored ribbon. The ink on the ribbon is bonded to the media")]
    [Display(ShortName = "Thermal Transfer media")]
    ThermalTransfer,
    [Description("This media is heat sensitive and requires no ribbon")]
    [Display(ShortName = "Direct Thermal media")]
    DirectThermal,
}

/// <summary>
/// Auto is 0 and the default. The two throughput modes differ only by the encoding named in their
/// Descriptions.
/// </summary>
public enum RadioMode
{
    [Display(ShortName = "Auto")]
    [Description("Best for typical, static use cases")]
    Auto,

    [Display(ShortName = "Auto for fast moving tags")]
    [Description("Best for fast moving tags, automatically balancing throughput with resilience")]
    AutoFast,
    
    [Display(ShortName = "High throughput")]
    [Description("Fastest observation throughput, but less resilient (M2)")]
    HighThroughput,
    
    [Display(ShortName = "Highest throughput")]
    [Description("Fastest observation throughput, but less resilient (FM0)")]
    HighestThroughput,
}

/// <summary>
/// Auto is 0, so an unset sensor type means automatic selection.
/// </summary>
public enum SensorType
{
    [Description("Auto select")]
    [Display(ShortName = "Auto")]
    Auto,
    [Description("Reflective sensor")]
    [Display(ShortName = "Reflective")]
    Reflective,
    [Description("Transmissive sensor")]
    [Display(ShortName = "Transmissive")]
    Transmissive,
}

/// <summary>
/// Session2 and Session3 share the same Description, so only the ShortName or value tells them
/// apart.
/// </summary>
public enum Session
{
    [Display(ShortName = "Session 0")]
    [Description("Tags will switch from B to A as soon as they leave the field")]
    Session0,

    [Display(ShortName = "Session 1")]
    [Description("Tags will switch from B to A after one second")]
    Session1,

    [Display(ShortName = "Session 2")]
    [Description("Tags will switch from B to A after leaving the field for more than 5 seconds")]
    Session2,

    [Display(ShortName = "Session 3")]
    [Description("Tags will switch from B to A after leaving the field for more than 5 seconds")]
    Session3,
}

/// <summary>
/// SL takes 0, which shifts each session up by one compared with Session. InventoriedS2 is 3 while
/// Session2 is 2, so a cast between the two types picks the wrong session.
/// </summary>
public enum SessionWithSl
{
    [Display(ShortName = "SL flag")]
    SL,
    
    [Display(ShortName = "Session 0")]
    InventoriedS0,
    
    [Display(ShortName = "Session 1")] 
    InventoriedS1,
    
    [Display(ShortName = "Session 2")] 
    InventoriedS2,
    
    [Display(ShortName = "Session 3")] 
    InventoriedS3,
}

/// <summary>
/// Each name and ShortName gives the effect on matching tags, then on non-matching ones: ✓ means
/// assert, ✗ deassert, ! negate and … no change. Values run 0 to 7; for example, 5 deasserts
/// matching tags to B and leaves the rest alone.
/// </summary>
public enum SelectAction
{
    [Display(ShortName = "Matching: SL✓ →A, Not matching: SL✗ →B")]
    MatchingAssertSlInventoriedToAAndNotMatchingDeassertSlInventoriedToB,
    
    [Display(ShortName = "Matching: SL✓ →A, Not matching: …")]
    MatchingAssertSlInventoriedToAAndNotMatchingDoNothing,

    [Display(ShortName = "Matching: …, Not matching: SL✗ →B")]
    MatchingDoNothingAndNotMatchingDeassertSlOrInventoriedToB,
    
    [Display(ShortName = "Matching: !SL A→B/B→A, Not matching: …")]
    MatchingNegateSlOrInventoriedAToBBtoAAndNotMatchingDoNothing,
    
    [Display(ShortName = "Matching: SL✗ →B, Not matching: SL✓ →A")]
    MatchingDeassertSlOrInventoriedToBAndNotMatchingAssertSlOrInventoriedToA,
    
    [Display(ShortName = "Matching: SL✗ →B, Not matching: …")]
    MatchingDeassertSlOrInventoriedToBAndNotMatchingDoNothing,
    
    [Display(ShortName = "Matching: …, Not matching: SL✓ →A")]
    MatchingDoNothingAndNotMatchingAssertSlOrInventoriedToA,
    
    [Display(ShortName = "Matching: …, Not matching: !SL A→B/B→A")]
    MatchingDoNothingNotMatchingNegateSlOrInventoriedAtoBBtoA,
}

/// <summary>
/// Explicit values leave 1 unused: All is 0, Deasserted is 2 and Asserted is 3, so casting 1 yields
/// a value that Enum.IsDefined rejects.
/// </summary>
public enum Sl
{
    [Display(ShortName = "All")]
    [Description("All tags will respond")]
    All,
    [Display(ShortName = "Deasserted")]
    [Description("Only deasserted tags will respond")]
    Deasserted = 2,
    [Display(ShortName = "Asserted")]
    [Description("Only asserted tags will respond")]
    Asserted = 3,
}

/// <summary>
/// A, B and Ab are 0 to 2. The three later members, 3 to 5, set GroupName and have no Description.
/// </summary>
public enum Target
{
    [Display(ShortName = "Target A")]
    [Description("Only tags that have their session in A-state will reply")]
    A,
    [Display(ShortName = "Target B")]
    [Description("Only tags that have their session in B-state will reply")]
    B,
    [Display(ShortName = "Target A and B")]
    [Description("The reader will switch from targeting A-state to B-state and back")]
    Ab,

    [Display(ShortName = "TagFocus", GroupName = "Impinj")]
    TagFocus,
    
    [Display(ShortName = "Single target reset", GroupName = "Impinj")]
    SingleTargetReset,
    
    [Display(ShortName = "Dual target B to A select", GroupName = "Impinj")]
    DualTargetBToASelect,
}
