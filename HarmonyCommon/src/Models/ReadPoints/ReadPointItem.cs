using System;
using MongoDB.Bson.Serialization.Attributes;

namespace HarmonyCommon.Models.ReadPoints
{
    /// <summary>
    /// Basically just the ID of the ReadPoint. Base class for other readpoint elements like logs and observations.
    /// </summary>
    public class ReadPointItem : GenericModelBsonWithWorkspaceId
    {
        /// <summary>
        /// Identifies the ReadPoint this item belongs to.
        /// </summary>
        public string ReadPointId { get; set; }
        public DateTime? Timestamp { get; set; }
    }
}
