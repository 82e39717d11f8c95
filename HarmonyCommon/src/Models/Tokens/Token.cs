/*
 * Stored API token record scoped to a workspace: the JWT, its id, scope strings, description,
 * expiry and revocation flag. BsonRequired makes deserialisation fail when that element is
 * missing.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace HarmonyCommon.Models.Tokens;

public class Token : GenericModelBsonWithWorkspaceId
{
    [BsonRequired] 
    public string? Jwt { get; set; }

    [BsonRequired, BsonRepresentation(MongoDB.Bson.BsonType.String)] 
    public Guid? JwtId { get; set; }

    public List<string>? HarmonyScopes { get; set; }

    [BsonRequired]
    public string? Description { get; set; }

    [BsonRequired]
    public DateTime? ExpirationDate { get; set; }

    public bool? Revoked { get; set; }
}
