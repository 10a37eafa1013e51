/*
 * Checks the scorecard text and the stored form of the data. The scorecard tests cover Score lines
 * for each dismissal kind, bowling economy, keeper catches and captain marks. The storage tests
 * cover ball stamping through GetMatchBalls and Ball.AddFields, LiteDB round trips, team and
 * tournament filters, PlayerRepo lookups and id-based equality. Each storage test opens its own
 * LiteDatabase over a MemoryStream, so tests neither share data nor write to disk.
 */
using CricApp.Data;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CricApp.Tests
{
    public class ScorecardTests
    {
        /// <summary>
        /// Every MatchPlayer's Player from both sides is stored. The repo uses group 1 because that
        /// is the GroupId NewMatch gives every player.
        /// </summary>
        private static PlayerRepo Repo(LiteDatabase db, Match m)
        {
            db.GetCollection<Player>().InsertBulk(m.TeamA.Players.Concat(m.TeamB.Players).Select(p => p.Player));
            return new PlayerRepo(db, 1);
        }

        [Fact]
        public void Scorecard_lines_name_the_fielder_and_give_not_out_batters_their_runs()
        {
            using var db = new LiteDatabase(new MemoryStream());
            var m = Play.NewMatch();
            var repo = Repo(db, m);
            m.Ball(21, 4);
            // A11 is caught by B22 after his 4 off the first ball. A13 comes in on strike, takes
            // 2, and then sees a wide.
            m.Ball(21, 0, null, "Catch", 22);
            m.Ball(21, 2);
            m.Ball(21, 0, Play.Wide);
            // The flags are set after the balls, so they change only the printed name and not the
            // scoring.
            m.Get(22).IsCaptain = true;
            m.Get(22).IsWk = true;

            Assert.Equal("c B22 b B21 4 (2b 1x4s 0x6s) ", m.Get(11).Score(m.CurrentInning, repo));
            // A not-out batter has no dismissal text, so the line starts with a space.
            Assert.Equal(" 2 (1b 0x4s 0x6s) ", m.Get(13).Score(m.CurrentInning, repo));
            // 4 + 0 + 2 + the wide's 1 make 7 runs off 3 legal balls, which is half an over. That
            // gives 7 / 0.5 = 14 an over.
            Assert.Equal(14m, m.Get(21).CalculateEconomy(m.CurrentInning));
            Assert.Equal(1, MatchPlayer.CountCatchesByWk(22, m.TeamA.Players));
            Assert.Equal("B22 (c) †", m.Get(22).ToString());
        }

        [Fact]
        public void Scorecard_lines_write_each_kind_of_dismissal()
        {
            using var db = new LiteDatabase(new MemoryStream());
            // Six players allow four wickets. The dots never cross the batters, so 12 stays at the
            // other end and 11, 13, 14 and 15 are the ones dismissed.
            var m = Play.NewMatch(players: 6);
            var repo = Repo(db, m);
            m.Ball(21, 0, null, "Bowled");
            m.Ball(21, 0, null, "LBW");
            m.Ball(21, 0, null, "HitWicket");
            m.Ball(21, 0, null, "Stumped", 22);

            Assert.Equal(
                new[] { "b B21", "lbw b B21", "ht b B21", "st B22 b B21" }.Select(s => s + " 0 (1b 0x4s 0x6s) "),
                new long[] { 11, 13, 14, 15 }.Select(id => m.Get(id).Score(m.CurrentInning, repo)));
        }

        [Fact]
        public void Match_balls_are_stamped_once_each_and_stored()
        {
            var m = Play.NewMatch();
            m.Balls(21, 1, 4);
            m.Ball(21, 0, Play.Wide);
            // The second innings continues the match-wide sequence, so 11's six is ball 3.
            m.StartSecondInnings();
            m.SelectBowler(11, 1);
            m.Ball(11, 6);

            var balls = m.GetMatchBalls();

            Assert.Equal(new[] { 0, 1, 2, 3 }, balls.Select(b => b.BallSequence).OrderBy(s => s));
            Assert.Equal(4, balls.Select(b => b.BallId).Distinct().Count());
            // Every ball, whichever innings it belongs to, is expected to carry the same
            // match-level fields.
            Assert.All(balls, b => Assert.Equal((7L, new DateTime(2026, 12, 1), "A", 3, 2, 1), (b.MatchId, b.MatchDate, b.Team, b.MatchNumber, b.OverCount, b.GroupId)));
            using var db = new LiteDatabase(new MemoryStream());
            db.GetCollection<Ball>().InsertBulk(balls);
            Assert.Equal(4, db.GetCollection<Ball>().Count());
            Assert.Equal(6, db.GetCollection<Ball>().FindOne(b => b.BallSequence == 3).Runs);
        }

        [Fact]
        public void AddFields_stamps_a_ball_document_from_the_match_document()
        {
            var m = Play.NewMatch();
            var (ball, _) = m.Ball(21, 1);
            ball.RunOutBall = new Ball();
            // Setting MatchNumber to a wrong value and removing GroupId shows that AddFields both
            // overwrites fields that are there and adds fields that are missing.
            var balldoc = BsonMapper.Global.ToDocument(ball);
            balldoc["MatchNumber"] = 99;
            balldoc.Remove("GroupId");

            Ball.AddFields(balldoc, BsonMapper.Global.ToDocument(m));

            Assert.Equal((7L, "A", 3, 2, 1), (balldoc["MatchId"].AsInt64, balldoc["Team"].AsString, balldoc["MatchNumber"].AsInt32, balldoc["OverCount"].AsInt32, balldoc["GroupId"].AsInt32));
            Assert.Equal(new DateTime(2026, 12, 1), balldoc["MatchDate"].AsDateTime);
            // AddFields gives the ball document a new _id, different from BallId and from the _id
            // of its nested RunOutBall.
            Assert.NotEqual(ball.BallId, balldoc["_id"].AsGuid);
            Assert.NotEqual(balldoc["_id"], balldoc["RunOutBall"]["_id"]);
        }

        [Fact]
        public void Entities_store_in_LiteDB_and_read_back()
        {
            using var db = new LiteDatabase(new MemoryStream());
            var m = Play.NewMatch();
            m.Ball(21, 4);
            db.GetCollection<Match>().Insert(m);
            db.GetCollection<Ground>().Insert(new Ground { GroundId = 3, Name = "Oval" });
            db.GetCollection<Group>().Insert(new Group { Id = 2, Name = "Club", DeleteNextSync = new() { new DeletedElement { DataType = "Player", RemoteId = 9 } } });
            db.GetCollection<GroupTournament>().Insert(new GroupTournament { TournamentId = 4, Name = "Cup" });
            db.GetCollection<MyTeam>().Insert(new MyTeam { MyTeamId = 5, Name = "Lions" });

            // A Match is keyed by its MatchId. Reading TeamTotal back confirms that the team's
            // players and deliveries survive storage.
            var stored = db.GetCollection<Match>().FindById(7);
            Assert.Equal(m, stored);
            Assert.Equal(4, stored.TeamA.TeamTotal());
            Assert.Equal("Oval", db.GetCollection<Ground>().FindById(3).Name);
            Assert.Equal(9, db.GetCollection<Group>().FindById(2).DeleteNextSync.Single().RemoteId);
            Assert.Equal("Cup", db.GetCollection<GroupTournament>().FindById(4).Name);
            Assert.Equal("Lions", db.GetCollection<MyTeam>().FindById(5).Name);
        }

        [Fact]
        public void Lists_and_lookups_filter_by_team_and_group()
        {
            var players = new List<Player>
            {
                new() { PlayerId = 1, TeamId = 1, GroupId = 1, Name = "Asha" },
                new() { PlayerId = 2, TeamId = 2, GroupId = 1, Name = "Bilal" },
                new() { PlayerId = 3, TeamId = 1, GroupId = 2, Name = "Chen" },
            };
            var teams = new List<Team> { new() { Id = 1, TournamentId = 4 }, new() { Id = 2, TournamentId = 5 } };
            using var db = new LiteDatabase(new MemoryStream());
            db.GetCollection<Player>().InsertBulk(players);
            var repo = new PlayerRepo(db, 1);

            // The team filter ignores the group, so player 3 from group 2 is included. Id 0
            // returns every player.
            Assert.Equal(new long[] { 1, 3 }, Team.GetPlayersOfTeam(1, players).Select(p => p.PlayerId));
            Assert.Equal(3, Team.GetPlayersOfTeam(0, players).Count);
            Assert.Equal(new[] { teams[0] }, GroupTournament.GetTeamsOfTournament(4, teams));
            // Tournament 0 likewise returns every team.
            Assert.Equal(teams, GroupTournament.GetTeamsOfTournament(0, teams));
            // Any group filter comes from the predicate. The repo's GroupId only supplies the
            // value.
            Assert.Equal("Asha", repo.FirstOrDefaultX(p => p.GroupId == repo.GroupId && p.TeamId == 1).Name);
            Assert.Null(repo.FirstOrDefaultX(p => p.GroupId == repo.GroupId && p.TeamId == 3));
            Assert.Equal(new long[] { 1, 2 }, repo.WhereX(p => p.GroupId == 1).Select(p => p.PlayerId).OrderBy(id => id));
        }

        /// <summary>
        /// This subclass shows that equality needs the exact runtime type and not just an equal id.
        /// </summary>
        private class LocalGround : Ground
        {
        }

        [Fact]
        public void Entities_are_equal_by_id_and_exact_type()
        {
            // Only the id decides equality. The differing Name is ignored.
            Assert.Equal(new Player { PlayerId = 1, Name = "Asha" }, new Player { PlayerId = 1 });
            Assert.NotEqual(new Player { PlayerId = 1 }, new Player { PlayerId = 2 });
            Assert.Equal(new Match { MatchId = 1 }, new Match { MatchId = 1 });
            Assert.Equal(new Group { Id = 1 }, new Group { Id = 1, Name = "Club" });
            Assert.Equal(new GroupTournament { TournamentId = 1 }, new GroupTournament { TournamentId = 1 });
            Assert.Equal(new MyTeam { MyTeamId = 1 }, new MyTeam { MyTeamId = 1 });
            Assert.Equal(new Ground { GroundId = 1 }, new Ground { GroundId = 1 });
            Assert.False(new Ground { GroundId = 1 }.Equals(new LocalGround { GroundId = 1 }));
            Assert.False(new Match { MatchId = 1 }.Equals(null));
        }
    }
}
