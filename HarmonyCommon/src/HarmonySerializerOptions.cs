/*
 * Central serializer settings shared by MessagePack, Newtonsoft JSON, MongoDB BSON and a Redis
 * JSON variant. Every getter builds a fresh object on each access, so callers can change what they
 * get without affecting others.
 */
using HarmonyCommon.Convertors;
using MongoDB.Bson.Serialization.Conventions;
using MessagePack;
using MessagePack.Resolvers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace HarmonyCommon;

public static class HarmonySerializerOptions
{
    /// <summary>
    /// Enums are written as strings, types need no attributes (contractless), nothing is
    /// compressed, and the security mode for untrusted data applies.
    /// </summary>
    public static MessagePackSerializerOptions GetMessagePackSerializerOptions =>
        MessagePackSerializerOptions.Standard.WithResolver(CompositeResolver.Create(
                DynamicEnumAsStringResolver.Instance,
                ContractlessStandardResolver.Instance))
            .WithCompression(MessagePackCompression.None)
            .WithSecurity(MessagePackSecurity.UntrustedData);

    /// <summary>
    /// CamelCase names, null members left out, indented output, enums as strings and ISO 8601
    /// dates.
    /// </summary>
    public static JsonSerializerSettings GetJsonSerializerOptions => new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        Formatting = Formatting.Indented,
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        Converters = new List<JsonConverter>
        {
            new StringEnumConverter(), 
            new IsoDateTimeConverter()
        }
    };

    public static ConventionPack GetBsonConventionPack
    {
        get
        {
            // Matching BSON rules: camelCase element names, enums stored as strings, unknown
            // elements ignored on read and null members left out on write.
            var conventionPack = new ConventionPack();
            conventionPack.Add(new CamelCaseElementNameConvention());
            conventionPack.Add(new EnumRepresentationConvention(MongoDB.Bson.BsonType.String));
            conventionPack.Add(new IgnoreExtraElementsConvention(true));
            conventionPack.Add(new IgnoreIfNullConvention(true));

            return conventionPack;
        }
    }
    
    /// <summary>
    /// Identical to the JSON settings except that FlexibleDateTimeConvertor replaces
    /// IsoDateTimeConverter.
    /// </summary>
    public static JsonSerializerSettings GetRedisJsonSerializerOptions => new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        Formatting = Formatting.Indented,
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        Converters = new List<JsonConverter>
        {
            new StringEnumConverter(), 
            new FlexibleDateTimeConvertor()
        }
    };
}
