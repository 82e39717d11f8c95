/*
 * Base document shapes for MongoDB storage. The ObjectId lives in _id but is hidden from JSON and
 * MessagePack, and StoredIdAsString exposes it to JSON as "id". Subclasses add a workspace id, an
 * expiry, or a type and reference.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace HarmonyCommon.Models;

public class GenericModelBson
{
    [BsonElement("_id"), BsonId, JsonIgnore, BsonIgnoreIfNull, BsonIgnoreIfDefault, MessagePack.IgnoreMember]
    public ObjectId StoredId { get; set; }
    
    [BsonIgnore, JsonProperty("id", Order = -999)]
    public string? StoredIdAsString
    {
        // An unset (empty) ObjectId reads back as null, never as a string of zeros.
        get => StoredId == ObjectId.Empty ? null : StoredId.ToString();
        set
        {
            // Null or empty input leaves the id unchanged; any other text must parse as an
            // ObjectId.
            if (!string.IsNullOrEmpty(value))
            {
                StoredId = new ObjectId(value);
            }
        }
    }

    [JsonIgnore, JsonProperty(Order = 999)]
    public DateTime? DeletedAt { get; set; }
    
    public DateTime? LastModification { get; set; }
    
    [JsonIgnore, JsonProperty(Order = 998)]
    public bool? Deleted { get; set; } = false;
}
public class GenericModelBsonWithWorkspaceId : GenericModelBson
{
    /// <summary>
    /// The Guid is stored as a string in BSON and left out of JSON.
    /// </summary>
    [BsonRepresentation(BsonType.String), JsonIgnore]
    public Guid? WorkspaceId { get; set; }
    
    public bool? Test { get; set; }
}

public class GenericModelBsonWithWorkspaceIdAndExpiration : GenericModelBsonWithWorkspaceId
{
    /// <summary>
    /// 365 × 3 = 1095 days, with no leap days added; this is a public mutable static and is not
    /// applied to Expiration here.
    /// </summary>
    public static TimeSpan DefaultExpiration = TimeSpan.FromDays(365 * 3);
    
    public DateTime? Expiration { get; set; }
}

public class GenericModelBsonWithWorkspaceIdAndTypeReference : GenericModelBsonWithWorkspaceId
{
    public string? Type { get; set; }
    public string? Reference { get; set; }
}
