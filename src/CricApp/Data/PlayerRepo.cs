/*
 * Wraps LiteDB's Player collection: both lookups pass the caller's predicate straight to FindOne
 * or Find, and the class itself never uses GroupId, so a caller who wants one group must filter on
 * it in the predicate.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace CricApp.Data
{
    /// <summary>
    /// Looks players up in LiteDB's Player collection for one group.
    /// </summary>
    public class PlayerRepo : IPlayerRepo
    {
        private readonly ILiteDatabase db;

        public PlayerRepo(ILiteDatabase db, int groupId)
        {
            this.db = db;
            GroupId = groupId;
        }

        public int GroupId { get; }

        /// <summary>
        /// The lookup test shows that this returns null when no player matches.
        /// </summary>
        public Player FirstOrDefaultX(Expression<Func<Player, bool>> p) => db.GetCollection<Player>().FindOne(p);

        public IEnumerable<Player> WhereX(Expression<Func<Player, bool>> p) => db.GetCollection<Player>().Find(p);
    }
}
