/*
 * Declares one settable flag, ReaderCanBeDirectlyControlledByGpi, that implementers store and
 * callers read.
 */
namespace HarmonyReaderCommon.Interfaces;

public interface IGpiProcessorInterface
{
    public bool ReaderCanBeDirectlyControlledByGpi { get; set; }
}
