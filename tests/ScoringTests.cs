/*
 * Checks the delivery mechanics behind the scorer: how extras split into Extra, Runs, BatRun and
 * BowlRun, when an over closes, when batters cross, how the toss picks the batting side, and how
 * RemovePlayer, Undo and StartSecondInnings restore or reset state. Most tests start from
 * Play.NewMatch with its default opening.
 */
using CricApp.Data;
using System;
using System.Linq;
using Xunit;

namespace CricApp.Tests
{
    public class ScoringTests
    {
        [Fact]
        public void Deliveries_add_up_to_the_team_total_and_overs()
        {
            var m = Play.NewMatch();
            m.Ball(21, 1);
            m.Ball(21, 4);
            m.Ball(21, 0, Play.Wide);
            m.Ball(21, 0, null, "Bowled");

            // 1 + 4 + the wide's 1 make 6. The wide does not count toward the 3 legal balls that
            // TeamOvers reports.
            Assert.Equal(6, m.BattingSide().TeamTotal());
            Assert.Equal(Tuple.Create(0, 3, false), m.BowlingSide().TeamOvers());
            Assert.True(m.Get(12).Out);
            Assert.Equal(1, m.Get(12).OutPosition);
            // The single put 12 on strike and 12 was bowled, so 13 comes in on strike.
            Assert.Equal(13, m.Striker());
        }

        [Fact]
        public void Extras_split_runs_between_extra_bat_and_bowl()
        {
            var m = Play.NewMatch();
            var (wide, _) = m.Ball(21, 2, Play.Wide);
            // A wide run for 2 is expected to put all 3 runs, the 2 plus 1 for the wide, into
            // Extra and against the bowler, with nothing to the batter.
            Assert.Equal((3, 0, 0, 3, false), (wide.Extra, wide.Runs, wide.BatRun, wide.BowlRun, wide.IsDot));

            var (noBall, _) = m.Ball(21, 2, Play.NoBall, "Bowled");
            // A no-ball gives 1 extra, and its 2 runs count to the batter. The "Bowled" outstring
            // does not dismiss the batter.
            Assert.Equal((1, 2, 2, 3, false), (noBall.Extra, noBall.Runs, noBall.BatRun, noBall.BowlRun, noBall.Out));

            var (bye, _) = m.Ball(21, 1, Play.Bye);
            // Byes add to the team total but not to the batter or the bowler, and the bowler
            // records the ball as a dot. The three balls total 3 + 3 + 1 = 7.
            Assert.Equal((0, 1, 0, 0, true), (bye.Extra, bye.Runs, bye.BatRun, bye.BowlRun, bye.IsDot));
            Assert.Equal(7, m.BattingSide().TeamTotal());
        }

        [Fact]
        public void Over_closes_after_six_legal_balls_and_not_on_extras()
        {
            var m = Play.NewMatch();
            m.Balls(21, 0, 0, 0, 0, 0);
            var (_, over) = m.Ball(21, 0, Play.Wide);
            m.Ball(21, 0, Play.NoBall);
            // The wide and the no-ball add no legal balls, so the over is still at five.
            Assert.False(over.Completed);

            m.Ball(21, 0);
            Assert.True(over.Completed);
            Assert.False(m.Get(21).AmBalling);
            // Item3 is true right after an over closes.
            Assert.Equal(Tuple.Create(1, 0, true), m.BowlingSide().TeamOvers());

            m.SelectBowler(22, 2);
            var (_, next) = m.Ball(22, 0, Play.Wide);
            Assert.NotEqual(over.Id, next.Id);
            // Item3 goes back to false as soon as the next over has any delivery, even an illegal
            // one.
            Assert.False(m.BowlingSide().TeamOvers().Item3);
        }

        [Fact]
        public void Batters_cross_on_odd_runs_and_a_wide_run_once()
        {
            var m = Play.NewMatch();
            m.Ball(21, 1);
            Assert.Equal(12, m.Striker());
            m.Ball(21, 2);
            Assert.Equal(12, m.Striker());
            // A wide on which the batters run once still crosses them, even though Extra counts 2.
            m.Ball(21, 1, Play.Wide);
            Assert.Equal(11, m.Striker());
            m.Ball(21, 2, Play.Wide);
            Assert.Equal(11, m.Striker());
        }

        [Fact]
        public void Sides_come_from_the_toss_and_players_are_picked()
        {
            var m = Play.NewMatch(tossWon: "B", electedTo: "BAT", open: false);
            // B won the toss and chose to bat, so B bats first.
            Assert.Same(m.TeamB, m.BattingSide());
            Assert.Same(m.TeamA, m.BowlingSide());

            m.SelectBatsman(21, true);
            m.SelectBatsman(22);
            m.SelectBowler(11, 1);
            // Picking 12 for over 2 makes 11 stop bowling, so only one bowler is active at a time.
            m.SelectBowler(12, 2);
            Assert.Equal((1, true, 2, false), (m.Get(21).PlayingPosition, m.Get(21).Striker, m.Get(22).PlayingPosition, m.Get(22).Striker));
            Assert.Equal(new long[] { 12 }, m.TeamA.Players.Where(p => p.AmBalling).Select(p => p.PlayerId));
            Assert.Equal(2, m.Get(12).BowlingPosition);
            // Both sides have the default four players, giving 8 ids in total.
            Assert.Equal(8, m.GetAllPlayerIds().Count);


            var bBowls = Play.NewMatch(tossWon: "B", electedTo: "BOWL", open: false);
            // Choosing to bowl after winning the toss gives the bat to the other side.
            Assert.Same(bBowls.TeamA, bBowls.BattingSide());
        }

        [Fact]
        public void RemovePlayer_unpicks_a_batter_who_has_not_faced_and_sends_back_one_who_has()
        {
            var m = Play.NewMatch();
            m.Ball(21, 0);
            m.SelectBatsman(13);
            // 13 was picked but never faced a ball, so removing him just unpicks him.
            m.RemovePlayer(13);
            // 11 has faced a ball, so he keeps his position and is marked as sent back.
            m.RemovePlayer(11);

            Assert.Equal((0, false), (m.Get(13).PlayingPosition, m.Get(13).SentBack));
            Assert.Equal((1, true), (m.Get(11).PlayingPosition, m.Get(11).SentBack));
        }

        [Fact]
        public void Undo_takes_back_the_last_delivery()
        {
            var m = Play.NewMatch();
            // With no delivery bowled, Undo has nothing to take back and returns false.
            Assert.False(m.Undo());

            m.Ball(21, 1);
            m.Ball(21, 4);
            Assert.True(m.Undo());

            Assert.Equal(1, m.BattingSide().TeamTotal());
            Assert.Equal(1, m.MatchBallSeq);
            // Undoing the 4 leaves the earlier single, so the batters stay crossed and 12 is still
            // on strike.
            Assert.Equal(12, m.Striker());
        }

        [Fact]
        public void Undo_of_a_wicket_gives_the_batter_back_and_unpicks_the_one_who_came_in()
        {
            var m = Play.NewMatch();
            m.Ball(21, 0);
            m.Ball(21, 0, null, "Bowled");
            // After 11 is bowled, 13 comes in third.
            Assert.Equal(3, m.Get(13).PlayingPosition);

            m.Undo();

            Assert.False(m.Get(11).Out);
            Assert.Equal(11, m.Striker());
            // Undoing the wicket also unpicks 13.
            Assert.Equal(0, m.Get(13).PlayingPosition);
        }

        [Fact]
        public void Undo_of_the_last_ball_of_an_over_reopens_it()
        {
            var m = Play.NewMatch();
            m.Balls(21, 0, 0, 0, 0, 0);
            var (_, over) = m.Ball(21, 2);

            m.Undo();

            Assert.False(over.Completed);
            Assert.True(m.Get(21).AmBalling);
            // Undoing the sixth ball reopens the over at five legal balls, with 21 bowling again.
            Assert.Equal(Tuple.Create(0, 5, false), m.BowlingSide().TeamOvers());
        }

        [Fact]
        public void Second_innings_sets_the_target_and_flips_the_sides()
        {
            var m = Play.NewMatch();
            m.Ball(21, 2);
            m.Ball(21, 0, Play.Wide);
            m.Ball(21, 1, Play.NoBall);
            // The deliveries make 2 + 1 + 2 = 5 runs. With TeamA's Penalty of 5 this test expects
            // a target of 11.
            m.TeamA.Penalty = 5;

            m.StartSecondInnings();

            Assert.Equal(11, m.Target);
            Assert.Equal(2, m.Innings.Count);
            Assert.Equal(m.Innings[1], m.CurrentInning);
            Assert.NotEqual(m.Innings[0], m.CurrentInning);
            Assert.Same(m.TeamB, m.BattingSide());
            // The sides swap: B bats with 21 on strike and 22 second, and 21 is no longer bowling.
            Assert.False(m.Get(21).AmBalling);
            Assert.Equal(21, m.Striker());
            Assert.Equal(2, m.Get(22).PlayingPosition);
        }
    }
}
