/*
 * Uint vendor identifiers for the three vendors whose custom enums sit in the sibling namespaces.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom;

// https://www.iana.org/assignments/enterprise-numbers/enterprise-numbers (or http://www.orcina.com/SoftwareProducts/QuickGuides/EnterpriseNumbers.txt)

public enum VendorIdentifierEnum : uint
{
    Zebra = 161,
    Impinj = 25882,
    Jadak = 26554
}
