using MongoDB.Bson;

namespace HarmonyCommon.Models;

/// <summary>
/// This duplicates the behaviour of Bson Timestamp but is readable by humans.
/// </summary>
public class OperationLogTime
{
    public int UnixTimeSeconds { get; set; }
    public int Increment { get; set; }

    /// <summary>
    /// Copies the seconds and the increment one to one, so a round trip keeps ordering.
    /// </summary>
    public static OperationLogTime FromBsonTimestamp(BsonTimestamp bsonTimestamp)
    {
        return new OperationLogTime
        {
            UnixTimeSeconds = bsonTimestamp.Timestamp,
            Increment = bsonTimestamp.Increment
        };
    }
    
    public BsonTimestamp ToBsonTimestamp()
    {
        return new BsonTimestamp(UnixTimeSeconds, Increment);
    }
}
