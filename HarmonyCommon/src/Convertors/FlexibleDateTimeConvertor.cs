using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace HarmonyCommon.Convertors;

public class FlexibleDateTimeConvertor : UnixDateTimeConverter
{
    /// <summary>
    /// Passing true to the base converter lets it accept dates before the Unix epoch.
    /// </summary>
    public FlexibleDateTimeConvertor()
        : base(true)
    {
    }

    //
    // Summary:
    //     Reads the JSON representation of the object.
    //
    // Parameters:
    //   reader:
    //     The Newtonsoft.Json.JsonReader to read from.
    //
    //   objectType:
    //     Type of the object.
    //
    //   existingValue:
    //     The existing value of object being read. If there is no existing value then null
    //     will be used.
    //
    //   serializer:
    //     The calling serializer.
    //
    // Returns:
    //     The object value.
    public override object? ReadJson(JsonReader reader, Type objectType,
        object? existingValue, JsonSerializer serializer)
    {
        // A reader that already parsed the token as a date hands it over unchanged.
        if (reader.TokenType == JsonToken.Date)
        {
            return (DateTime?)reader.Value;

        }

        // Text that parses as a date wins; text that does not parse falls through to the base Unix
        // reading.
        if (
            reader.TokenType == JsonToken.String &&
            DateTime.TryParse((string?)reader.Value, out DateTime time))
        {
            return time;
        }

        return base.ReadJson(reader, objectType, existingValue, serializer);
    }
}
