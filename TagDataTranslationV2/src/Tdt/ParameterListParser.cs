/*
 * Turns a "key=value;key=value" string into a dictionary, rejecting malformed, empty or duplicate
 * entries and any dataToggle other than "0".
 */
using TagDataTranslationV2.Models;

namespace TagDataTranslationV2.Tdt;

internal static class ParameterListParser
{
    public static TdtResult<Dictionary<string, string>> Parse(string parameterList)
    {
        Dictionary<string, string> parameters = new();
        // A null or empty list is not an error; it gives an empty dictionary.
        if (string.IsNullOrEmpty(parameterList))
        {
            return TdtResult<Dictionary<string, string>>.Ok(parameters);
        }

        // Split the string into key-value pairs
        string[] pairs = parameterList.Split(';');
        foreach (var pair in pairs)
        {
            // A pair must contain exactly one '='. A value that itself contains '=' fails, and so
            // does the empty piece left by a trailing ';', as in "a=1;".
            string[] keyValue = pair.Split('=');
            if (keyValue.Length != 2)
            {
                return TdtResult<Dictionary<string, string>>.Failure($"Unable to parse {nameof(parameterList)}: {parameterList}, format should be <key1>=<value1>;<key2>=value2...");
            }
            
            string key = keyValue[0].Trim();
            string value = keyValue[1].Trim();
            // Keys and values are trimmed first, so " a = 1 " is stored as a→1, and whitespace
            // alone counts as empty.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value)) 
            {
                return TdtResult<Dictionary<string, string>>.Failure("Parameter name and value cannot be empty ()");
            }
            if (key == "dataToggle" && value != "0")
            {
                return TdtResult<Dictionary<string, string>>.Failure("Currently, dataToggle can only have a value of zero, because additional AIDC data is not supported.");
            }
            
            // Duplicate keys are compared after trimming, so "a=1;a =2" is rejected.
            if (!parameters.TryAdd(key, value))
            {
                return TdtResult<Dictionary<string, string>>.Failure("Duplicate parameter in parameter list: " + key);
            }
        }

        return TdtResult<Dictionary<string, string>>.Ok(parameters);
    }
    
}
