/*
 * Empty base class that lets RoSpecParameter collect every spec kind by its type.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation
{
    public abstract class SpecParameter : TlvParameter
    {

    }
}
