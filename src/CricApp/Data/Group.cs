/*
 * Holds a LiteDB group record keyed by Id, with pins, an optional remote id and update time, and
 * elements queued for deletion at the next sync.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace CricApp.Data
{
    public class Group
    {
        /// <summary>
        /// Equality checks the exact runtime type, then Id only.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == typeof(Group) && (obj as Group).Id == Id;
        }
        [BsonId]
        public int Id { get; set; }
        public string Name { get; set; }
        public string GroupPin { get; set; }
        public string AdminPin { get; set; }
        public int? RemoteId { get; set; }
        public DateTime? UpdateTimeUTC { get; set; }
        public List<DeletedElement> DeleteNextSync { get; set; }
    }
    public class DeletedElement
    {
        public string DataType { get; set; }
        public int RemoteId { get; set; }
    }
}
