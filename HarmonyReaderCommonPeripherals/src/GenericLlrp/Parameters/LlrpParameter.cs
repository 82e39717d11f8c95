/*
 * Base for LLRP parameters, plus the loop that splits a bit list into parameters by checking the
 * first bit of each one and handing off to the TV or TLV parser, which moves the shared cursor on.
 */
using System;
using System.Collections.Generic;

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

using Newtonsoft.Json;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters;

public abstract class LlrpParameter : LlrpObject
{
    [JsonIgnore]
    public abstract ParameterTypeEnum     ParameterType { get; }
    public abstract override LlrpListBool GetBoolList();

    /// <summary>
    /// The body after the header. Parse-only parameters keep the empty default.
    /// </summary>
    internal virtual LlrpListBool GetParameterValue() => new LlrpListBool();

    /// <summary>
    /// Reads until cursor reaches the end of messageValue, so each sub-parser must advance cursor
    /// past what it reads.
    /// </summary>
    internal static List<LlrpParameter> ParseLlrpParameters(LlrpListBool messageValue, ref int cursor)
    {
        var llrpParameters = new List<LlrpParameter>();
        while (cursor < messageValue.Length)
        {
            // A set leading bit marks a TV parameter and a clear one marks a TLV parameter.
            if (messageValue.Array[cursor])
            {
                var nextParameter = TvParameter.ParseTvParameter(messageValue, ref cursor);
                llrpParameters.Add(nextParameter);
            }
            else
            {
                var nextParameter = TlvParameter.ParseTlvParameter(messageValue, ref cursor);
                llrpParameters.Add(nextParameter);
            }
        }

        return llrpParameters;
    }
}
