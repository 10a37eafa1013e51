/*
 * Checks how a match is decided and summarised: result text from CheckMatchStatus and FinishMatch,
 * player-of-the-match choice and points from ComputeManOfTheMatch, and the top-two and partnership
 * summaries. The Chase and SixesChased helpers finish a one-over first innings and open the
 * second, so each test plays only the deciding balls. With three players a side, two wickets end
 * an innings.
 */
using CricApp.Data;
using System;
using System.Linq;
using Xunit;

namespace CricApp.Tests
{
    public class ResultTests
    {
        // Side A makes 4 off a one-over innings (target 5); side B, three players, starts its chase.
        private static Match Chase()
        {
            var m = Play.NewMatch(players: 3, overCount: 1);
            m.Ball(21, 4);
            // One ball into the first innings nothing is decided yet, so the status is null.
            Assert.Null(m.CheckMatchStatus());
            // The five dots complete the one-over innings at 4.
            m.Balls(21, 0, 0, 0, 0, 0);
            m.StartSecondInnings();
            // A's player 11 bowls the only over of the chase.
            m.SelectBowler(11, 1);
            return m;
        }

        // Side A's opener hits six sixes (target 37); side B chases with five no-balls hit for six.
        private static Match SixesChased()
        {
            var m = Play.NewMatch(players: 3, overCount: 1);
            // 36 off six balls completes the first innings.
            m.Balls(21, 6, 6, 6, 6, 6, 6);
            m.StartSecondInnings();
            m.SelectBowler(11, 1);
            for (var i = 0; i < 5; i++)
            {
                // Each no-ball hit for six is expected to add 7 to B's total: 6 runs and 1 extra.
                // Five of them make 35, and because no-balls are not legal deliveries the over
                // stays open.
                m.Ball(11, 6, Play.NoBall);
            }
            return m;
        }

        [Fact]
        public void A_chase_that_passes_the_target_is_won_by_wickets()
        {
            var m = Chase();
            // The six passes the target of 5 with no wicket lost. Two of B's three players could
            // still be out, which gives the 2 wickets in the result.
            m.Ball(11, 6);
            m.FinishMatch();

            Assert.Equal("B won by 2 wickets", m.Result);
            Assert.True(m.WasSaved);
        }

        [Fact]
        public void Results_by_runs_and_ties_come_when_the_chase_is_all_out_or_the_overs_run_out()
        {
            var allOut = Chase();
            allOut.Ball(11, 1);
            // B is at 1 after the single. Two bowled leave B all out 3 short of A's 4.
            allOut.Ball(11, 0, null, "Bowled");
            allOut.Ball(11, 0, null, "Bowled");
            Assert.Equal("A won by 3 runs", allOut.CheckMatchStatus());

            var allOutLevel = Chase();
            // B's 4 equals A's 4, and with B then all out the match is tied.
            allOutLevel.Ball(11, 4);
            allOutLevel.Ball(11, 0, null, "Bowled");
            allOutLevel.Ball(11, 0, null, "Bowled");
            Assert.Equal("Match Tied", allOutLevel.CheckMatchStatus());

            var oversLevel = Chase();
            // The over ends with B level on 4, so the match is a tie even though B still has
            // wickets.
            oversLevel.Balls(11, 4, 0, 0, 0, 0, 0);
            Assert.True(oversLevel.OverFinished);
            Assert.Equal("Match Tied", oversLevel.CheckMatchStatus());

            var oversShort = Chase();
            oversShort.Ball(11, 1);
            // One run into an over that is still open, the chase is undecided.
            Assert.Null(oversShort.CheckMatchStatus());
            oversShort.Balls(11, 0, 0, 0, 0, 0);
            Assert.Equal("A won by 3 runs", oversShort.CheckMatchStatus());
        }

        [Fact]
        public void Player_of_the_match_is_the_winning_sides_best_within_20_points()
        {
            var m = SixesChased();
            // Two more runs bring B from 35 to exactly 37 with no wicket down.
            m.Ball(11, 2);
            m.ComputeManOfTheMatch();

            Assert.Equal("T10", m.MatchNo);
            Assert.Equal("B won by 2 wickets", m.Result);
            // A11's points are pinned here so that the choice of the winning side's player below
            // can be compared with them.
            Assert.Equal((80, -40), (m.Get(11).BatPoints, m.Get(11).BowlPoints));
            Assert.Equal("MOM: B21 (37pts)", m.ManOfTheMatch);
            Assert.Equal(21, m.ManOfTheMatchId);
        }

        [Fact]
        public void Overall_best_leading_by_20_is_named_and_no_result_names_nobody()
        {
            var m = SixesChased();
            // A sixth no-ball six takes B to 42 instead, and this time the overall leader from the
            // losing side is named.
            m.Ball(11, 6, Play.NoBall);
            m.ComputeManOfTheMatch();
            Assert.Equal("MOM: A11 (71pts)", m.ManOfTheMatch);

            // Only one ball is bowled, so neither innings finishes. The match has no result and
            // nobody is named.
            var unfinished = Play.NewMatch(overCount: 1);
            unfinished.Ball(21, 4);
            unfinished.ComputeManOfTheMatch();
            Assert.Equal("No Result", unfinished.Result);
            Assert.Null(unfinished.ManOfTheMatch);
        }

        [Fact]
        public void Four_wickets_in_a_row_past_a_wide_count_one_hat_trick()
        {
            // Six players let four wickets fall without ending the innings. The wide between the
            // first and second wickets does not break the run.
            var m = Play.NewMatch(players: 6, overCount: 1);
            m.Ball(21, 0, null, "Bowled");
            m.Ball(21, 0, Play.Wide);
            m.Ball(21, 0, null, "Bowled");
            m.Ball(21, 0, null, "Bowled");
            m.Ball(21, 0, null, "Bowled");
            // Four wickets plus these two dots make six legal balls, which closes the over.
            m.Balls(21, 0, 0);

            m.ComputeManOfTheMatch();

            Assert.Equal(122, m.Get(21).BowlPoints);
        }

        [Fact]
        public void T20_and_ODI_points_name_the_best_player_with_MOM()
        {
            // The labels show the format boundary: 20 overs counts as T20 and 21 as ODI.
            var t20 = Play.NewMatch(overCount: 20);
            t20.Ball(21, 4);
            t20.ComputeManOfTheMatch();
            Assert.Equal(("T20", "MOM: A11 (15pts)"), (t20.MatchNo, t20.ManOfTheMatch));

            var odi = Play.NewMatch(overCount: 21);
            odi.Ball(21, 4);
            odi.ComputeManOfTheMatch();
            Assert.Equal(("ODI", "MOM: A11 (14pts)"), (odi.MatchNo, odi.ManOfTheMatch));
        }

        [Fact]
        public void Top_two_batters_and_bowlers_summarise_a_side()
        {
            var m = Play.NewMatch();
            // A11 scores 4, then 1 and crosses. A12 takes 2, so A12 stays on strike for the wicket
            // that follows.
            m.Balls(21, 4, 1, 2);
            m.Ball(21, 0, null, "Bowled");
            // A13 faces two dots, and with the wicket that makes six legal balls, so 21's over
            // closes at 7 runs for 1.
            m.Balls(21, 0, 0);
            m.SelectBowler(22, 2);
            // The wide gives 22 a run against him but no legal ball, which is why his line shows
            // 0.0 overs.
            m.Ball(22, 0, Play.Wide);

            Assert.Equal($"A11 5* (2){Environment.NewLine}A12 2 (2)", m.GetTopTwo(m.TeamA));
            Assert.Equal($"B21 7/1 (1.0){Environment.NewLine}B22 1/0 (0.0)", m.GetTopTwoBowlers(m.TeamB));
            // Side B has not batted, so it has no top batters and the text is empty.
            Assert.Equal("", m.GetTopTwo(m.TeamB));
        }

        [Fact]
        public void Partnerships_close_on_a_wicket_and_count_each_ball_once()
        {
            var m = Play.NewMatch();
            // A11's single crosses, A12 hits 4 and is then bowled. The first stand is 5 off 3
            // balls.
            m.Balls(21, 1, 4);
            m.Ball(21, 0, null, "Bowled");
            m.Ball(21, 2);
            // A13's 2 plus the wide's 1 make 3 runs, but only the 2 counts as a ball faced. The
            // wide adds no ball.
            m.Ball(21, 0, Play.Wide);

            var partnerships = m.GetPartnerships();

            Assert.Equal(
                new[] { ("A11", "A12", 5, 3, 1), ("A11", "A13", 3, 1, 2) },
                partnerships.Select(p => (p.Partner1Name, p.Partner2Name, p.Runs, p.Balls, p.PartnerShipNumber)));
            Assert.All(partnerships, p => Assert.Equal((7L, "3", "TeamA"), (p.MatchId, p.MatchNumber, p.Team)));
        }
    }
}
