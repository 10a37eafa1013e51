// Plays a short match through the library the way the app's scorer does, then prints the summary.
using CricApp.Data;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// The players, the match and the PlayerRepo all carry this one group id.
const int groupId = 1;
// A new GUID in the file name gives each run its own empty database, so players and balls from an
// earlier run are never counted again.
var dbPath = Path.Combine(Path.GetTempPath(), $"cricapp-example-{Guid.NewGuid()}.db");
using var db = new LiteDatabase(dbPath);

var players = new List<Player>
{
    new() { PlayerId = 1, Name = "Asha", TeamId = 1, GroupId = groupId },
    new() { PlayerId = 2, Name = "Bilal", TeamId = 1, GroupId = groupId },
    new() { PlayerId = 3, Name = "Chen", TeamId = 1, GroupId = groupId },
    new() { PlayerId = 4, Name = "Dev", TeamId = 1, GroupId = groupId },
    new() { PlayerId = 5, Name = "Eli", TeamId = 2, GroupId = groupId },
    new() { PlayerId = 6, Name = "Farid", TeamId = 2, GroupId = groupId },
    new() { PlayerId = 7, Name = "Gita", TeamId = 2, GroupId = groupId },
    new() { PlayerId = 8, Name = "Hugo", TeamId = 2, GroupId = groupId },
};
// The players are stored so that the repo passed to Score in the printout below has them to look
// up.
db.GetCollection<Player>().InsertBulk(players);
var repo = new PlayerRepo(db, groupId);

// Builds a side from the players whose TeamId equals id. Each player is wrapped in a MatchPlayer
// that keeps the side's name, which is the string that TossWon is compared against.
Team MakeTeam(int id, string name) => new()
{
    Id = id,
    TeamName = name,
    Players = Team.GetPlayersOfTeam(id, players).Select(p => new MatchPlayer { PlayerId = p.PlayerId, Player = p, TeamName = name }).ToList(),
};

// An inning is identified by a new GUID string. The match starts with one entry in Innings, and
// StartSecondInnings adds the second entry and moves CurrentInning to it.
var firstInning = Guid.NewGuid().ToString();
var match = new Match
{
    MatchId = 1,
    GroupId = groupId,
    MatchNumber = 1,
    MatchDateTime = DateTime.Now,
    OverCount = 2,
    TeamA = MakeTeam(1, "Lions"),
    TeamB = MakeTeam(2, "Tigers"),
    TossWon = "Lions",
    ElectedTo = "BAT",
    CurrentInning = firstInning,
    Innings = new List<string> { firstInning },
};

// Extras are passed to DoABall as template balls. The flag that is set on each template marks the
// kind of extra.
var wide = new Ball { IsWide = true };
var noBall = new Ball { IsNo = true };
var bye = new Ball { IsBye = true };

// Plays one delivery in the scorer's order: take the striker, let the bowling side record the
// ball, stamp the batter and fielder, apply the runs, swap ends if needed, advance the ball
// sequence, then send in the next batter after a wicket.
void Bowl(long bowlerId, int runs, Ball extra = null, string outstring = "", long fielderId = 0)
{
    // The striker must be read before the ball is played, because runs or a wicket change who is
    // on strike. First throws if no batter at the crease who is not out is on strike.
    var striker = match.BattingSide().Players.First(p => p.Striker && !p.Out && p.PlayingPosition > 0);
    var (ball, over) = match.BowlingSide().DoABall(match.CurrentInning, match.MatchBallSeq, bowlerId, runs, extra, outstring);
    ball.BatPlayerId = striker.PlayerId;
    ball.BatPlayerName = striker.Player.Name;
    // Only a catch or a stumping records the fielder. For every other ball fielderId stays at its
    // default of 0.
    if (ball.IsCatch) ball.CatchBy = fielderId;
    if (ball.IsStumped) ball.StumpedBy = fielderId;
    // When PerformRuns returns true, Striker is flipped on both batters who are still in, and this
    // swaps their ends.
    if (match.BattingSide().PerformRuns(striker.PlayerId, ball, over))
    {
        match.BattingSide().Players.Where(p => p.PlayingPosition > 0 && !p.Out).ToList().ForEach(p => p.Striker = !p.Striker);
    }
    // MatchBallSeq numbers the deliveries across the whole match. Incrementing it here, before a
    // batter is replaced, gives the next ball the next number.
    match.MatchBallSeq++;
    // The next batter is the first player in list order who is not out and has not been picked. If
    // no one is left, the side is all out and nobody comes in.
    var next = match.BattingSide().Players.FirstOrDefault(p => !p.Out && p.PlayingPosition <= 0);
    if (ball.Out && next != null)
    {
        match.SelectBatsman(next.PlayerId, true);
    }
}

// TeamOvers().Item1 counts the completed overs. Before the first ball it is 0, so this opens over
// 1; after six legal balls it is 1, so the next bowler opens over 2.
void NewOver(long bowlerId) => match.SelectBowler(bowlerId, match.BowlingSide().TeamOvers().Item1 + 1);

// First innings: the Lions bat.
match.SelectBatsman(1, true);
// Player 2 comes in as the non-striker.
match.SelectBatsman(2);
NewOver(5);
Bowl(5, 1);
Bowl(5, 0, wide);
Bowl(5, 3);
// This takes back the 3 just bowled, so the 4 that follows replaces it in the over.
match.Undo();
Bowl(5, 4);
Bowl(5, 2, noBall);
Bowl(5, 1, bye);
// The "Catch" outstring makes Bowl record fielder 7 in CatchBy.
Bowl(5, 0, null, "Catch", 7);
Bowl(5, 2);
Bowl(5, 0);
NewOver(6);
Bowl(6, 6);
Bowl(6, 0, null, "Bowled");
Bowl(6, 1);
Bowl(6, 0);
Bowl(6, 1);
Bowl(6, 2);

// Second innings: the Tigers chase.
match.StartSecondInnings();
// The chase is scripted as a queue. The loop stops as soon as CheckMatchStatus reports a result,
// so the entries left over are never bowled.
var chase = new Queue<(int runs, Ball extra, string outstring)>(new (int, Ball, string)[]
{
    (4, null, ""), (0, null, "Bowled"), (1, null, ""), (6, null, ""), (0, wide, ""), (2, null, ""),
    (1, null, ""), (4, null, ""), (0, null, "Catch"), (6, null, ""), (1, null, ""), (4, null, ""),
});
// A new over is taken from this queue only when no bowler on the fielding side has AmBalling set,
// which happens once an over closes.
var bowlers = new Queue<long>(new long[] { 1, 3 });
while (match.CheckMatchStatus() == null && chase.Count > 0)
{
    if (!match.BowlingSide().Players.Any(p => p.AmBalling)) NewOver(bowlers.Dequeue());
    var (runs, extra, outstring) = chase.Dequeue();
    // Player 2 is credited as the fielder for any catch in the chase.
    Bowl(match.BowlingSide().Players.First(p => p.AmBalling).PlayerId, runs, extra, outstring, 2);
}
match.FinishMatch();
match.ComputeManOfTheMatch();

Console.WriteLine($"Target: {match.Target}");
Console.WriteLine($"Result: {match.Result}");
Console.WriteLine(match.ManOfTheMatch);
// Each side is paired with the inning it batted in. The Lions batted first, so they take
// Innings[0] and the Tigers take Innings[1].
foreach (var (team, inning) in new[] { (match.TeamA, match.Innings[0]), (match.TeamB, match.Innings[1]) })
{
    Console.WriteLine($"{team.TeamName} {team.TeamTotal()}");
    Console.WriteLine($"Top batters:{Environment.NewLine}{match.GetTopTwo(team)}");
    Console.WriteLine($"Top bowlers:{Environment.NewLine}{match.GetTopTwoBowlers(team)}");
    foreach (var batter in team.Players.Where(p => p.PlayingPosition > 0))
    {
        Console.WriteLine($"  {batter}: {batter.Score(inning, repo)}");
    }
    // A bowler is listed if any of their Overs has them as bowler. The ?. and == true skip players
    // who have no Overs list.
    foreach (var bowler in team.Players.Where(p => p.Overs?.Any(o => o.Bowler == p.PlayerId) == true))
    {
        // Economy is measured in the inning in which this side bowled, which is the other inning.
        Console.WriteLine($"  {bowler} economy {bowler.CalculateEconomy(match.Innings.First(i => i != inning)):0.00}");
    }
}
foreach (var partnership in match.GetPartnerships())
{
    Console.WriteLine($"Partnership {partnership.Team} #{partnership.PartnerShipNumber}: {partnership.Partner1Name} & {partnership.Partner2Name} {partnership.Runs} ({partnership.Balls})");
}
// The balls of both innings are stored so that the printed count shows how many were saved.
var balls = match.GetMatchBalls();
db.GetCollection<Ball>().InsertBulk(balls);
Console.WriteLine($"Balls: {balls.Count}, stored: {db.GetCollection<Ball>().Count()}");
