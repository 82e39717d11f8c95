/*
 * Base for LLRP objects that can be shown two ways: subclasses supply their encoded bits through
 * GetBoolList, ToString gives indented JSON with enums written as names and null members dropped,
 * and ToBitString prints those bits beneath a column ruler.
 */
using System;

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp;

public abstract class LlrpObject
{
    protected int Cursor;

    protected const int BitsInByte = 8;
    protected const int BitsIn2Bytes = 16;

    public abstract LlrpListBool GetBoolList();

    public override string ToString() => JsonConvert.SerializeObject(this, Formatting.Indented,
                                             new JsonSerializerSettings
                                             {
                                                 NullValueHandling = NullValueHandling.Ignore,
                                                 Converters = { new StringEnumConverter() },
                                             });

    public string ToBitString() => ToBitString(GetBoolList());

    public static string ToBitString(LlrpListBool llrpListBool)
    {
        var result        = "";
        var newLineLength = 32;
        // The ruler reads column numbers vertically, with tens over units, from 0 to 31.
        result += "0         1         2         3 \n";
        result += "01234567890123456789012345678901\n";
        result += "--------------------------------\n";
        var i      = 0;
        var length = llrpListBool.Length;
        while (llrpListBool.Length > i)
        {
            // Each row holds 32 bits, and i carries over between rows, so 40 bits print indices
            // 0–31 and then 32–39, while an empty list yields only the header.
            for (var j = 0; i < length && j < newLineLength; i++, j++)
            {
                result += llrpListBool.Array[i] ? "1" : "0";
            }

            result += "\n";
        }

        return result;
    }
}
