namespace HarmonyCommon.Helpers;

public static class HarmonyConstants
{
    /// <summary>
    /// One memory word is 16 bits, written as four hexadecimal digits.
    /// </summary>
    public const int HexDigitsPerWord = 4;
}
