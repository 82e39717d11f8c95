namespace HarmonyCommon.Models.ReadPoints.Actions;

/// <summary>
/// The type of a barcode, using the enum names defined by the Zebra drivers
/// Note that if connected drivers add new types, those types will not be validated against in read point action configurations
/// and they will not work
/// </summary>
// ReSharper disable InconsistentNaming
public enum BarcodeType
// ReSharper restore InconsistentNaming
{
    /// <summary>
    /// Names follow the Zebra driver enum so they can be matched by name; renaming one breaks that
    /// match for action configurations.
    /// </summary>
    AustralianPostal,
    Aztec,
    BooklandEan,
    CanadianPostal,
    Chinese2Of5,
    Codabar,
    Code11,
    Code128,
    Code16K,
    Code32,
    Code39,
    Code39FullAscii,
    Code49,
    Code93,
    CompositeAb,
    CompositeC,
    Coupon,
    Discrete2Of5,
    DatabarCoupon,
    DataMatrix,
    DotCode,
    DutchPostal,
    Ean128,
    Ean13,
    Ean8,
    FinnishPostal4s,
    GridMatrix,
    Gs1DataBar,
    Gs1DataBarExpanded,
    Gs1DataBarLimited,
    Gs1DataMatrix,
    Gs1QrCode,
    /// <summary>
    /// Values are implicit and alphabetical, so inserting a new type in order renumbers every later
    /// entry.
    /// </summary>
    Hanxin,
    Interleaved2Of5,
    Iata2Of5,
    Isbt128,
    JapanesePostal,
    Korean3Of5,
    Mailmark,
    Matrix2Of5,
    MaxiCode,
    MicroPdf,
    MicroPdfCca,
    MicroQr,
    Msi,
    Nw7,
    Ocr,
    Pdf417,
    PostnetUs,
    QrCode,
    Signature,
    Tlc39,
    Trioptic3Of9,
    UkPostal,
    /// <summary>
    /// Undefined sits inside the alphabetical list and is not zero, so default(BarcodeType) is
    /// AustralianPostal, not Undefined.
    /// </summary>
    Undefined,
    UpcA,
    UpcD,
    UpcE0,
    UpcE1,
    Us4State,
    Us4StateFics,
    UsPlanet,
    UsPostNet,
    Webcode,
    /// <summary>
    /// Appended after the alphabetical list so existing numeric values keep their meaning: types
    /// that scanners (SSI parameters, Keyence codes) decode separately from the members above.
    /// </summary>
    Itf14,
    Gs1Databar14,
    Gs1DatabarOmni,
    Upce13,
    UpcEanExtension,
    KoreanPostalX2,
    KoreanPostalX3,
    NecCode25,
    UkPlesseyLicensedForLetters,
    Code2of5Coopletter,
}
