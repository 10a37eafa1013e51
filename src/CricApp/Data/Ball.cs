using LiteDB;
using System;

using static SYRATO.Utilities.Extensions;
namespace CricApp.Data
{
    public class Ball
    {
        [BsonId]
        /// <summary>
        /// Id to identify the ball
        /// </summary>
        public Guid BallId { get; set; }
        /// <summary>
        /// OverId to identify the over
        /// </summary>
        public string OverId { get; set; }
        /// <summary>
        /// Runs for this ball
        /// </summary>
        public int Runs { get; set; }
        /// <summary>
        /// Extra runs if any
        /// </summary>
        public int Extra { get; set; }
        /// <summary>
        /// It is a no-ball
        /// </summary>
        public bool IsNo { get; set; }
        /// <summary>
        /// It is a wide ball
        /// </summary>
        public bool IsWide { get; set; }
        /// <summary>
        /// batsman has hit the ball
        /// </summary>
        public bool IsBat { get; set; }
        /// <summary>
        /// Batsmen has not hit the ball but he ran
        /// </summary>
        public bool IsLegBye { get; set; }
        /// <summary>
        /// Batsman neither hit the ball and nor ran for run
        /// </summary>
        public bool IsBye { get; set; }
        /// <summary>
        /// Batsman is out bowled
        /// </summary>
        public bool IsBowled { get; set; }
        /// <summary>
        /// Batsmen is out through edged catch
        /// </summary>
        public bool IsCatch { get; set; }
        /// <summary>
        /// Id of the player who caught the bowled ball
        /// </summary>
        public long CatchBy { get; set; }
        /// <summary>
        /// Batsmen is out by run-out
        /// </summary>
        public bool IsRunout { get; set; }
        /// <summary>
        /// Id of the player who ran the wicket
        /// </summary>
        public long RunoutBy { get; set; }
        /// <summary>
        /// Batsmen is stumped
        /// </summary>
        public bool IsStumped { get; set; }
        /// <summary>
        /// Id of the player who stumped the batsmen
        /// </summary>
        public long StumpedBy { get; set; }
        /// <summary>
        /// Batsmen hits the wicket
        /// </summary>
        public bool IsHitWkt { get; set; }
        /// <summary>
        /// Batsman is out by LBW
        /// </summary>
        public bool IsLBW { get; set; }
        /// <summary>
        /// Counting the 3 consecutive wickets
        /// </summary>
        public bool IsHatTrick { get; set; }
        /// <summary>
        /// If is out by other ways
        /// </summary>
        public bool OutOtherWay { get; set; }
        /// <summary>
        /// id of the bowler
        /// </summary>
        public long PlayerId { get; set; }
        public string PlayerName { get; set; }
        /// <summary>
        /// player id of the batsman
        /// </summary>
        public long BatPlayerId { get; set; }
        public string BatPlayerName { get; set; }
        /// <summary>
        /// it is a dot ball, no run was scored off it
        /// </summary>
        public bool IsDot { get; set; }
        public bool Out { get; set; }
        public bool IsFour { get; set; }
        public bool IsSix { get; set; }
        /// <summary>
        /// index number of the ball within over
        /// </summary>
        public int BallSequence { get; set; }
        /// <summary>
        /// id to identify which inning this ball belongs to
        /// </summary>
        public string InningId { get; set; }
        /// <summary>
        /// runs scored by the batsman
        /// </summary>
        public int BatRun { get; set; }
        /// <summary>
        /// runs conceded by the bowler
        /// </summary>
        public int BowlRun { get; set; }
        /// <summary>
        /// it is a run-out ball
        /// </summary>
        public Ball RunOutBall { get; set; }
        /// <summary>
        /// These match-level fields are filled in by AddFields, not by the scorer.
        /// </summary>
        public bool IsSubBall { get; set; }
        public string Team { get; set; }
        public long MatchId { get; set; }
        public DateTime MatchDate { get; set; }
        public int MatchNumber { get; set; }
        public int GroupId { get; set; }
        public int OverCount { get; set; }
        public bool IsLast { get; set; }
        public int Over { get; set; }

        /// <summary>
        /// Stamps a raw ball document with the match's id, date, TeamA name, number, over count and
        /// group, and gives it a fresh id. It overwrites any fields that already exist.
        /// </summary>
        public static void AddFields(BsonDocument balldoc, BsonDocument doc)
        {
            // A new id is issued on every call, so stamping the same ball twice stores it as two
            // different records.
            balldoc["_id"] = Guid.NewGuid();
            if (balldoc.ContainsKey("MatchId"))
                balldoc["MatchId"] = doc["_id"];
            else
                balldoc.Add("MatchId", doc["_id"]);
            if (balldoc.ContainsKey("MatchDate"))
                balldoc["MatchDate"] = doc["MatchDateTime"];
            else
                balldoc.Add("MatchDate", doc["MatchDateTime"]);
            // Team always comes from TeamA, whichever side actually batted.
            if (balldoc.ContainsKey("Team"))
                balldoc["Team"] = doc["TeamA"]["TeamName"];
            else
                balldoc.Add("Team", doc["TeamA"]["TeamName"]);
            if (balldoc.ContainsKey("MatchNumber"))
                balldoc["MatchNumber"] = doc["MatchNumber"];
            else
                balldoc.Add("MatchNumber", doc["MatchNumber"]);
            if (balldoc.ContainsKey("OverCount"))
                balldoc["OverCount"] = doc["OverCount"];
            else
                balldoc.Add("OverCount", doc["OverCount"]);
            if (balldoc.ContainsKey("GroupId"))
                balldoc["GroupId"] = doc["GroupId"];
            else
                balldoc.Add("GroupId", doc["GroupId"]);
            // The nested run-out ball gets its own new id too, so it never shares an id with the
            // ball that holds it.
            if (!balldoc["RunOutBall"].IsNull)
            {
                balldoc["RunOutBall"]["_id"] = Guid.NewGuid();
            }
        }
        /// <summary>
        /// This is the typed form of the document overload and sets the same fields. doc.TeamA must
        /// not be null.
        /// </summary>
        public static void AddFields(Ball balldoc, Match doc)
        {
            balldoc.BallId = Guid.NewGuid();
            balldoc.MatchId = doc.MatchId;
            balldoc.MatchDate = doc.MatchDateTime;
            balldoc.Team = doc.TeamA.TeamName;
            balldoc.MatchNumber = doc.MatchNumber;
            balldoc.OverCount = doc.OverCount;
            balldoc.GroupId = doc.GroupId;
            // Only a ball that has a run-out record gets a second id. Otherwise RunOutBall stays
            // null.
            if (balldoc.RunOutBall.IsNotNull())
            {
                balldoc.RunOutBall.BallId = Guid.NewGuid();
            }
        }
    }
}
