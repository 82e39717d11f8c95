namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration;

/// <summary>
/// Named by the <c>Human</c> alias in the air-protocol parameter files; it carries no members.
/// </summary>
public static class HumanReadableParameter
{
}
