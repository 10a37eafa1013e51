/*
 * Holds a tournament record stored by LiteDB under TournamentId. GetTeamsOfTournament filters a
 * team list by that id, and Equals compares records by id alone. TournamentTeam pairs an id with a
 * name.
 */
using LiteDB;
using System.Linq;
using System.Collections.Generic;

namespace CricApp.Data
{
    public class GroupTournament
    {
        /// <summary>
        /// LiteDB uses this as the document key, and Equals relies on it too.
        /// </summary>
        [BsonId]
        public long TournamentId { get; set; }

        public string Name { get; set; }
        public int GroupId { get; set; }
        public int RemoteId { get; set; }
        public string DataType { get; set; }
        public string AdminPIN { get; set; }
        public bool SyncIt { get; set; }


        public static List<Team> GetTeamsOfTournament(long TournamentId, List<Team> teams)
        {
            // Passing 0 returns every team, a positive id keeps only matching teams, and a
            // negative id yields an empty list.
            return teams.Where(f => TournamentId == 0 || (TournamentId > 0 && f.TournamentId == TournamentId)).ToList();

        }
        public override bool Equals(object obj)
        {
            // Other fields are ignored, and a subclass instance never counts as equal.
            return obj != null
                && typeof(GroupTournament) == obj.GetType()
                && (obj as GroupTournament).TournamentId == this.TournamentId;
        }
    }

    public class TournamentTeam
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

}
