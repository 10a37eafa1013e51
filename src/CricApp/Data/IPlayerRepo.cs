/*
 * Declares player lookups tied to a GroupId, taking LINQ expression predicates for single and
 * multiple results.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace CricApp.Data
{
    public interface IPlayerRepo
    {
        public int GroupId { get; }
        public Player FirstOrDefaultX(Expression<Func<Player, bool>> p);
        public IEnumerable<Player> WhereX(Expression<Func<Player, bool>> p);
    }
}
