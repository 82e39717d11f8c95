/*
 * Four reader kinds valued 0 (Fixed) to 3 (ThirdParty).
 */
namespace HarmonyCommon.Models.Readers;

public enum ReaderType
{
    Fixed, 
    App,
    Printer, 
    ThirdParty,
}
