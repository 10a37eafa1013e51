/*
 * Holds a LiteDB ground record keyed by GroundId, with naming, group and remote data.
 */
using LiteDB;

namespace CricApp.Data
{
    public class Ground
    {
        [BsonId]
        public long GroundId { get; set; }
        public string Name { get; set; }
        public int GroupId { get; set; }
        public int RemoteId { get; set; }
        public string DataType { get; set; }
        public string AdminPIN { get; set; }

        /// <summary>
        /// Equality needs the exact runtime type and then compares GroundId only.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == typeof(Ground) && (obj as Ground).GroundId == GroundId;
        }
    }
}
