/*
 * Two XML namespace URNs for RFID reader-management documents, held as compile-time constants.
 */
namespace HarmonyReaderCommon.Peripherals.Zebra.FxRfid.RM;

public static class ReaderManagementConstants
{
    public const string NamespaceMotoRfid = "urn:motorfid:rm:xsd:1";
    public const string NamespaceEpcGlobal = "urn:epcglobal:rm:xsd:1";
}
