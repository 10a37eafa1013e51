/*
 * Builds test matches and plays deliveries through Match, Team and Over in the same order the
 * scorer uses. Player ids are derived from the team id, so a test can name a player from either
 * side by number. With open set, each match starts ready to bowl: 11 is on strike, 12 is the
 * non-striker, and 21 bowls over 1. A dismissed batter is replaced automatically by the next
 * unpicked player, so a test controls how long an innings lasts through the players count.
 */
using CricApp.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CricApp.Tests
{
    /// <summary>
    /// Builds a match of sides "A" (players 11, 12, ...) and "B" (21, 22, ...) and plays deliveries
    /// the way the app's scorer does.
    /// </summary>
    internal static class Play
    {
        /// <summary>
        /// These shared template balls are passed to DoABall as the extra argument. Each marks a
        /// wide, a no-ball or a bye.
        /// </summary>
        public static readonly Ball Wide = new() { IsWide = true };
        public static readonly Ball NoBall = new() { IsNo = true };
        public static readonly Ball Bye = new() { IsBye = true };

        public static Match NewMatch(int players = 4, int overCount = 2, string tossWon = "A", string electedTo = "BAT", bool open = true)
        {
            // Ids run from id * 10 + 1, so side 2 with 4 players gets 21 to 24. Get needs the two
            // ranges not to overlap, and that holds for up to ten players a side.
            Team side(int id, string name) => new()
            {
                Id = id,
                TeamName = name,
                Players = Enumerable.Range(id * 10 + 1, players)
                    .Select(p => new MatchPlayer { PlayerId = p, TeamName = name, Player = new Player { PlayerId = p, GroupId = 1, TeamId = id, Name = name + p } })
                    .ToList(),
            };
            var inning = Guid.NewGuid().ToString();
            var match = new Match
            {
                MatchId = 7,
                GroupId = 1,
                MatchNumber = 3,
                MatchDateTime = new DateTime(2026, 12, 1),
                OverCount = overCount,
                TeamA = side(1, "A"),
                TeamB = side(2, "B"),
                TossWon = tossWon,
                ElectedTo = electedTo,
                CurrentInning = inning,
                Innings = new List<string> { inning },
            };
            // Passing open as false leaves the batters and the bowler unpicked, so a test can
            // choose them after a toss that changes which side bats.
            if (open)
            {
                match.SelectBatsman(11, true);
                match.SelectBatsman(12);
                match.SelectBowler(21, 1);
            }
            return match;
        }

        /// <summary>
        /// Single throws unless exactly one player on either side has this id.
        /// </summary>
        public static MatchPlayer Get(this Match match, long id) =>
            match.TeamA.Players.Concat(match.TeamB.Players).Single(p => p.PlayerId == id);

        /// <summary>
        /// This throws unless exactly one batter at the crease who is not out is marked as striker.
        /// </summary>
        public static long Striker(this Match match) =>
            match.BattingSide().Players.Single(p => p.Striker && !p.Out && p.PlayingPosition > 0).PlayerId;

        /// <summary>
        /// One delivery to the striker; a dismissed batter is followed by the next unpicked one.
        /// </summary>
        public static (Ball ball, Over over) Ball(this Match match, long bowler, int runs, Ball extra = null, string outstring = "", long fielder = 0)
        {
            // The striker is resolved before the delivery, because runs and wickets change it.
            var striker = match.Get(match.Striker());
            var (ball, over) = match.BowlingSide().DoABall(match.CurrentInning, match.MatchBallSeq, bowler, runs, extra, outstring);
            ball.BatPlayerId = striker.PlayerId;
            ball.BatPlayerName = striker.Player.Name;
            // The fielder is stored only for a catch or a stumping. Every other ball gets 0,
            // whatever fielder is passed.
            ball.CatchBy = ball.IsCatch ? fielder : 0;
            ball.StumpedBy = ball.IsStumped ? fielder : 0;
            if (match.BattingSide().PerformRuns(striker.PlayerId, ball, over))
            {
                match.BattingSide().Players.Where(p => p.PlayingPosition > 0 && !p.Out).ToList().ForEach(p => p.Striker = !p.Striker);
            }
            // The ball sequence must advance before a new batter is selected, so that the
            // numbering runs in step with the scorer.
            match.MatchBallSeq++;
            // If no unpicked batter who is not out remains, nobody is sent in and the side is all
            // out.
            var next = match.BattingSide().Players.FirstOrDefault(p => !p.Out && p.PlayingPosition <= 0);
            if (ball.Out && next != null)
            {
                match.SelectBatsman(next.PlayerId, true);
            }
            return (ball, over);
        }

        /// <summary>
        /// Plays plain deliveries with no extra and no dismissal, one for each value. For example,
        /// Balls(21, 0, 0) is two dot balls from bowler 21.
        /// </summary>
        public static void Balls(this Match match, long bowler, params int[] runs)
        {
            foreach (var r in runs)
            {
                match.Ball(bowler, r);
            }
        }
    }
}
