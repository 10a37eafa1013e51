/*
 * Scoring models for a cricket match. Each MatchPlayer owns a list of Overs, each Over owns a list
 * of Balls, and all scores are recomputed by LINQ over those lists instead of being kept as
 * counters. Team.DoABall builds a Ball from the runs, the extras and the dismissal text, files it
 * in the bowler's open over, and then calls TeamOvers to decide whether that over is finished.
 * PerformRuns files a ball under a given player and over id. Player and MyTeam are LiteDB
 * documents keyed by their BsonId and compared by that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYRATO.Utilities;

namespace CricApp.Data
{
	public class MatchPlayer
	{
		public override string ToString()
		{
			// Appends " (c)" for the captain and " †" when IsWk is set, so a player with both
			// flags reads "Name (c) †".
			return Player.Name + (IsCaptain ? " (c)" : "") + (IsWk ? " †" : "");
		}

		public static int CountCatchesByWk(long WkId, List<MatchPlayer> matchPlayers)
		{
			// Counts every ball whose CatchBy equals WkId, across all players' overs and all
			// innings; players whose Overs is null are skipped.
			return matchPlayers.Where(q => q.Overs != null).SelectMany(f => f.Overs).SelectMany(f => f.Balls.Where(k => k.CatchBy == WkId)).ToList().Count();
		}

		public decimal CalculateEconomy(string inningId)
		{
			// Replaces a null Overs with an empty list on the instance itself, so the queries
			// below cannot throw.
			Overs = Overs ?? new List<Over>();
			// Gives runs conceded per six legal balls in one innings: BowlRun of every ball (no
			// balls and wides included) times 6, divided by the count of balls that are neither no
			// balls nor wides. For example, 15 runs over 10 legal balls gives 15 * 6 / 10 = 9.
			// With no legal balls it returns 0 rather than dividing by zero.
			if (Overs.SelectMany(f => f.Balls).Where(q => q.InningId == inningId && q.IsNo == false && q.IsWide == false).Count() > 0)
				return (decimal)Overs.SelectMany(f => f.Balls).Where(q => q.InningId == inningId).Sum(q => q.BowlRun) * 6 / Overs.SelectMany(f => f.Balls).Where(q => q.InningId == inningId).Where(q => q.IsNo == false && q.IsWide == false).Count();
			return new decimal(0.00);
		}

		public string Score(string inningId, IPlayerRepo rp)
		{
			try
			{
				// Only balls flagged IsBat add to the runs, so wides, byes and leg byes add
				// nothing here.
				int Runs = Overs.SelectMany(f => f.Balls)
					.Where(f => f.InningId == inningId)
					.Where(f => f.IsBat == true)
					.Sum(q => q.BatRun);
				// Balls faced include no balls but exclude wides and sub balls.
				int Balls = Overs.SelectMany(f => f.Balls)
					.Where(f => f.InningId == inningId)
					.Where(q => q.IsWide == false && q.IsSubBall == false)
					.Count();
				int Fours = Overs.SelectMany(f => f.Balls)
					.Where(f => f.InningId == inningId)
					.Where(q => q.IsFour == true)
					.Count();
				int Sixs = Overs.SelectMany(f => f.Balls)
					.Where(f => f.InningId == inningId)
					.Where(q => q.IsSix == true)
					.Count();
				Ball outwaliball = Overs.SelectMany(f => f.Balls).Where(f => f.InningId == inningId && f.Out == true).FirstOrDefault() ?? new Ball();
				string wktstring = "";
				// A batter who is not out gets a blank ball, so the dismissal part stays empty.
				if (outwaliball.IsBowled == true)
				{
					wktstring = "b " + outwaliball.PlayerName;
				}
				else if (outwaliball.IsCatch == true)
				{
					// Catcher, run-out and stumping names are looked up in rp by GroupId and the
					// stored player id, while the bowler's name comes from the ball itself.
					wktstring = "c " + rp.FirstOrDefaultX(f => f.GroupId == rp.GroupId && f.PlayerId == outwaliball.CatchBy).Name + " b " + outwaliball.PlayerName;
				}
				else if (outwaliball.IsRunout == true)
				{
					wktstring = "runout by " + rp.FirstOrDefaultX(f => f.GroupId == rp.GroupId && f.PlayerId == outwaliball.RunoutBy).Name;
				}
				else if (outwaliball.IsStumped == true)
				{
					wktstring = "st " + rp.FirstOrDefaultX(f => f.GroupId == rp.GroupId && f.PlayerId == outwaliball.StumpedBy).Name + " b " + outwaliball.PlayerName;
				}
				else if (outwaliball.IsLBW == true)
				{
					wktstring = "lbw b " + outwaliball.PlayerName;
				}
				else if (outwaliball.IsHitWkt == true)
				{
					wktstring = "ht b " + outwaliball.PlayerName;
				}
				// A caught batter reads like "c Fielder b Bowler 23 (18b 2x4s 1x6s) " with a
				// trailing space; a not-out line starts with a space.
				return string.Format("{0} {1} ({2}b {3}x4s {4}x6s) ", wktstring, Runs, Balls, Fours, Sixs);
			}
			catch (Exception)
			{
				// Any exception, such as a null Overs or a fielder id with no match in rp, yields
				// an empty string instead of a partial line.
				return "";
			}
		}
		public long PlayerId { get; set; }
		public Player Player { get; set; }
		/// <summary>
		/// Holds balls filed by DoABall for this player as bowler and by PerformRuns for this
		/// player id.
		/// </summary>
		public List<Over> Overs { get; set; }
		public bool IsCaptain { get; set; }
		public bool Out { get; set; }
		public int PlayingPosition { get; set; }
		public bool AmBalling { get; set; }
		public string BowlerOvers { get; set; }
		public bool SentBack { get; set; }
		public bool Striker { get; set; }
		public int OutPosition { get; set; }
		public int InningOverNumber { get; set; }
		public int AllPoints { get; set; }
		public int BatPoints { get; set; }
		public int BowlPoints { get; set; }
		public int FieldPoints { get; set; }
		public int BatRun { get; set; }
		public bool IsRunout { get; set; }
		public bool IsBat { get; set; }
		public int Runs { get; set; }
		public string TeamName { get; set; }
		public int BowlingPosition { get; set; }
		public bool IsWk { get; set; }
	}

	public class MyTeam
	{
		[LiteDB.BsonId]
		public long MyTeamId { get; set; }
		public string Name { get; set; }
		public int GroupId { get; set; }
		public int RemoteId { get; set; }
		public string DataType { get; set; }
		public string AdminPIN { get; set; }
		public bool SyncIt { get; set; }

		public override bool Equals(object obj)
		{
			// Equality holds only for the exact MyTeam runtime type with the same MyTeamId; all
			// other fields are ignored.
			return typeof(MyTeam) == obj.GetType() && (obj as MyTeam).MyTeamId == this.MyTeamId;
		}
	}

	public class Partnership
	{
		public long MatchId { get; set; }
		public long Partner1 { get; set; }
		public long Partner2 { get; set; }
		public string Partner1Name { get; set; }
		public string Partner2Name { get; set; }
		public int Runs { get; set; }
		public string Team { get; set; }
		public int Balls { get; set; }
		public string MatchNumber { get; set; }
		public int PartnerShipNumber { get; set; }
	}

	public class Player
	{
		[LiteDB.BsonId]
		public long PlayerId { get; set; }
		public int GroupId { get; set; }
		public long TeamId { get; set; }
		public int RemoteId { get; set; }
		public string Name { get; set; }
		public bool ShowImageActive { get; set; }
		public bool ShowImageInactive { get; set; }
		public string City { get; set; }
		public string Country { get; set; }
		public DateTime BirthDate { get; set; }
		public string PlayingRole { get; set; }
		public string BattingStyle { get; set; }
		public string BowlingStyle { get; set; }
		public string EmailId { get; set; }
		public string ShirtNumber { get; set; }
		public string ProfilePic { get; set; }
		public decimal Run { get; set; }
		public decimal Ball { get; set; }
		public decimal Fours { get; set; }
		public decimal Six { get; set; }
		public decimal Dot { get; set; }
		public decimal StrikeRate { get; set; }
		public int PlayerRank { get; set; }
		public int TTenRank { get; set; }
		public int TTwentyRank { get; set; }
		public int OdiRank { get; set; }
		public string DataType { get; set; }
		public string AdminPIN { get; set; }
		public bool SyncItAlso { get; set; }
		public bool Hasplayed { get; set; }

		public override bool Equals(object obj)
		{
			// Same id-only rule as MyTeam, compared on PlayerId.
			return typeof(Player) == obj.GetType() && (obj as Player).PlayerId == this.PlayerId;
		}
	}

	public class Team
	{
		public int Id { get; set; }
		public string TeamName { get; set; }
		public List<MatchPlayer> Players { get; set; }
		public bool IsBatting { get; set; }
		/// <summary>
		/// Set by DoABall from the first innings string it receives and kept after that.
		/// </summary>
		public string InningId { get; set; }
		public int Penalty { get; set; }
		public long TournamentId { get; set; }

		/// <summary>
		/// A TeamId of 0 returns every player, a positive id filters by TeamId, and a negative id
		/// returns an empty list.
		/// </summary>
		public static List<Player> GetPlayersOfTeam(long TeamId, List<Player> players) => players.Where(f => TeamId == 0 || (TeamId > 0 && f.TeamId == TeamId)).ToList();

		/// <summary>
		/// Keeps a player's over when at least one of its balls has that player as BatPlayerId,
		/// then adds Runs plus Extra for every ball in the kept overs. Penalty is added once at the
		/// end, and players with null Overs are skipped.
		/// </summary>
		public int TeamTotal() =>
			 (Players
			 .Where(q => !q.Overs.IsNull())
			 .SelectMany(f => f.Overs.Select(o => new { o, f })).Where(q => q.o.Balls.Any(b => b.BatPlayerId == q.f.PlayerId))
			 .SelectMany(f => f.o.Balls).ToList().Sum(q => q.Runs + q.Extra)) + this.Penalty;

		public bool LastBallFinished { get; set; }


		public Tuple<int, int, bool> TeamOvers()
		{
			// Counts only balls whose PlayerId equals the owning player's id, which are the balls
			// DoABall files under the bowler.
			var allballs = Players.Where(q => !q.Overs.IsNull()).SelectMany(p => p.Overs.SelectMany(o => o.Balls.Where(b => b.PlayerId == p.PlayerId)));
			var LastBall = allballs.OrderByDescending(f => f.BallSequence).FirstOrDefault();
			var validBalls = allballs.Where(q => q.IsWide == false && q.IsNo == false && q.IsSubBall == false).Count();
			// Fourteen legal balls give 2 completed overs and 2 balls in the current one; wides,
			// no balls and sub balls never advance the count.
			int completedovers = validBalls / 6;
			int ballinover = validBalls - (6 * completedovers);

			bool overcompleted = false;

			// With no balls yet, LastBall is null and the result is (0, 0, false).
			if (LastBall.IsNull() == false)
			{
				// Finds the over holding the latest ball through the player whose overs contain
				// that ball, then by the ball's OverId.
				var overobj = Players.FirstOrDefault(q => q.PlayerId == LastBall.PlayerId && q.Overs.IsNull() == false && q.Overs.Any(f => f.Balls.Any(b => b == LastBall))).Overs.FirstOrDefault(f => f.Id == LastBall.OverId);
				// If only no ball extra is there then it may not come as a over finished. so do not count that.
				overcompleted = ((validBalls % 6) == 0) && overobj.Balls.Where(q => q.IsWide == false && q.IsNo == false && q.IsSubBall == false).Count() != 0;
			}

			return new Tuple<int, int, bool>(completedovers, ballinover, overcompleted);
		}

		public bool PerformRuns(long? playerid, Ball ball, Over overId)
		{
			// playerid must match an entry in Players, and overId supplies the over's Id, Bowler
			// and Completed state.
			var player = Players.FirstOrDefault(f => f.PlayerId == playerid);
			player.Overs = player.Overs ?? new List<Over>();
			var over = player.Overs.FirstOrDefault(d => d.Id == overId.Id);
			// An unknown over id creates a new over under this player, copying Id and Bowler; a
			// known one takes only the Completed flag.
			if (over.IsNull())
			{
				over = new Over() { Id = overId.Id };
				over.Bowler = overId.Bowler;
				over.Balls = over.Balls ?? new List<Ball>();
				player.Overs.Add(over);
			}
			else
			{
				over.Completed = overId.Completed;
			}
			over.Balls = over.Balls ?? new List<Ball>();
			over.Balls.Add(ball);
			player.Out = ball.Out;
			// OutPosition is one more than the number of other players already out, or 0 when nobody
			// is out yet.
			player.OutPosition = Players.Any(f => f.Out == true) ? Players.Count(f => f.Out == true && f != player) + 1 : 0;

			// For balls built by DoABall, Extra minus one is the runs run on a wide, so this is
			// true when the runs run are odd. One run gives true, while a wide with 2 runs (Extra
			// 3) gives false.
			if (ball.Runs % 2 != 0 || (ball.Extra > 0 && (ball.Extra - 1) % 2 != 0))
			{
				return true;
			}
			return false;
		}

		public Tuple<Ball, Over> DoABall(string innings, int ballsequence, long? playerid, int runs, dynamic extra = null, string outstring = "")
		{
			InningId = InningId ?? innings;
			var player = Players.FirstOrDefault(f => f.PlayerId == playerid);
			player.Overs = player.Overs ?? new List<Over>();
			// The bowler's current over is the first uncompleted one that already holds a ball of
			// this innings; failing that, a new over with a Guid id is started.
			var over = player.Overs.Where(f => f.Completed == false && f.Balls.IsNull() == false && f.Balls.Any(q => q.InningId == innings)).FirstOrDefault();
			if (over == null)
			{
				over = new Over() { Completed = false, Balls = new List<Ball>(), Bowler = player.PlayerId, Id = Guid.NewGuid().ToString() };
				player.Overs.Add(over);
			}
			var ball = new Ball() { BallSequence = ballsequence, InningId = innings, PlayerId = player.PlayerId, PlayerName = player.Player.Name, OverId = over.Id };
			// A null extra leaves all four flags false, because the null-conditional read yields
			// null, which is not equal to true.
			ball.IsWide = extra?.IsWide == true;
			ball.IsNo = extra?.IsNo == true;
			ball.IsBye = extra?.IsBye == true;
			ball.IsLegBye = extra?.IsLegBye == true;
			// A 4 or 6 on a wide counts as extras, not as a four or a six.
			ball.IsFour = ball.IsWide == false && runs == 4;
			ball.IsSix = ball.IsWide == false && runs == 6;
			// Byes and leg byes count as dots, as does any non-wide ball with 0 runs.
			ball.IsDot = ball.IsLegBye || ball.IsBye || (ball.IsWide == false && runs == 0);

			// Wides and no balls carry a one-run extra, and on a wide the runs move into Extra. A
			// wide with 2 runs becomes Extra 3 and Runs 0, while a no ball hit for 4 is Extra 1
			// and Runs 4.
			if (ball.IsWide || ball.IsNo)
			{
				ball.Extra = 1;
			}
			if (ball.IsWide)
			{
				ball.Extra += runs;
				ball.Runs = 0;
			}
			else
			{
				ball.Runs = runs;
			}
			// Both helpers read Runs, Extra and the extra flags, so they must run after those
			// values are set above.
			computeBatRuns(ball);
			computeBowlRun(ball);

			// A no ball carries no dismissal, and outstring must match one of these exact words;
			// run outs are not set here.
			ball.IsBowled = ball.IsNo == false && outstring == "Bowled";
			ball.IsCatch = ball.IsNo == false && outstring == "Catch";
			ball.IsHitWkt = ball.IsNo == false && outstring == "HitWicket";
			ball.IsLBW = ball.IsNo == false && outstring == "LBW";
			ball.IsStumped = ball.IsNo == false && outstring == "Stumped";
			ball.Out = ball.IsBowled || ball.IsCatch || ball.IsHitWkt || ball.IsLBW || ball.IsStumped;
			over.Balls.Add(ball);
			// The ball is added first so that TeamOvers counts it. When the over completes, it is
			// closed and the bowler's AmBalling is cleared, so the next call opens a new over.
			if (TeamOvers().Item3)
			{
				over.Completed = true;
				player.AmBalling = false;
			}
			return new Tuple<Ball, Over>(ball, over);
		}

		private void computeBatRuns(Ball ball)
		{
			// A no ball with runs is marked as batted; for byes and leg byes this branch leaves
			// BatRun unassigned.
			if (ball.IsNo && ball.Runs > 0)
			{
				ball.IsBat = true;
				if (!(ball.IsBye || ball.IsLegBye))
					ball.BatRun = ball.Runs;
			}
			else if (ball.IsNo)
			{
				ball.BatRun = 0;
				ball.IsBat = false;
			}
			else
			{
				// On a legal ball or a wide only runs off the bat count, so wides, byes and leg
				// byes give IsBat false and BatRun 0.
				ball.IsBat = ball.IsWide == false && ball.IsLegBye == false && ball.IsBye == false;
				ball.BatRun = ball.IsBat ? ball.Runs : 0;
			}
		}
		private void computeBowlRun(Ball ball)
		{
			// A no ball costs the bowler Runs plus Extra, so 4 + 1 = 5 when hit for four. It costs
			// only 1 when the runs are byes or leg byes or when no run is made.
			if (ball.IsNo)
			{
				if (ball.Runs > 0)
				{
					ball.BowlRun = ball.Runs + ball.Extra;
					if (ball.IsBye || ball.IsLegBye)
					{
						ball.BowlRun = 1;
					}
				}
				else
				{
					ball.BowlRun = 1;
				}
			}
			else if (ball.IsBye || ball.IsLegBye)
			{
				// Byes and leg byes on a legal ball cost the bowler nothing.
				ball.BowlRun = 0;
			}
			else
			{
				// Covers legal balls and wides; a wide with 2 runs run costs 0 + 3 = 3.
				ball.BowlRun = ball.Runs + ball.Extra;
			}
		}
	}
}
