/*
 * LLRP trigger choosing when AccessSpec results are reported.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum AccessReportTriggerEnum : byte
{
    WheneverRoReportIsGenerated,
    EndOfAccessSpec
}
