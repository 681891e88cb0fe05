/*
 * MongoDB document for one node in a hierarchy. The node name is the document id, and the node
 * also stores its type, display name, parent name and ancestor names.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace Telvalor.Techno.Shared
{
    [BsonDiscriminator("HierarchyDetailsDocument")]
    public class HierarchyDetailsDocument
    {
        [BsonId]
        public string Name { get; set; }
        public string Type { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Starts as an empty array, so a new document has no null ancestor list.
        /// </summary>
        public string[] Ancestors { get; set; } = Array.Empty<string>();
        public string ParentName { get; set; }
    }
}
