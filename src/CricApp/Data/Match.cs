/*
 * Keeps the state of one cricket match stored with LiteDB: both teams, the toss, inning ids, the
 * running ball sequence, the target and the result, with each delivery held as Ball records inside
 * the players' Over lists. BattingSide and BowlingSide decide which team is which from the teams'
 * IsBatting flags, falling back to the toss and setting a flag, and most other methods start from
 * them. SelectBatsman, SelectBowler, RemovePlayer, Undo and StartSecondInnings change player flags
 * and positions as play goes on, while CheckMatchStatus and FinishMatch turn totals into a result
 * string. ComputeManOfTheMatch scores players with one of three point tables chosen by OverCount,
 * and the remaining methods build summaries from the same ball data.
 */
using SYRATO.Utilities;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CricApp.Data;


/// <summary>
/// A match document: team rosters with their balls, toss choice, inning ids, scoring counters and
/// the stored result text.
/// </summary>
public class Match
{
    /// <summary>
    /// Two matches are equal when their MatchId values match; an object of any other runtime type,
    /// a subclass included, is never equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj != null && obj.GetType() == typeof(Match))
        {
            return (obj as Match).MatchId == MatchId;
        }

        return false;
    }

    /// <summary>
    /// LiteDB uses MatchId as the document key, the same value Equals compares.
    /// </summary>
    [BsonId]
    public long MatchId { get; set; }
    public int GroupId { get; set; }
    public DateTime MatchDateTime { get; set; }
    public int MatchNumber { get; set; }
    /// <summary>
    /// ComputeManOfTheMatch overwrites this from OverCount before choosing a point table.
    /// </summary>
    public string MatchNo { get; set; } // T10/T20/ODI
    public Team TeamA { get; set; }
    public Team TeamB { get; set; }
    public int OverCount { get; set; }
    public Ground GroundName { get; set; }
    public GroupTournament TournamentName { get; set; }
    public bool IsTeamABatting { get; set; }
    public bool IsWide { get; set; }
    public bool IsNoBall { get; set; }
    public bool IsBye { get; set; }
    public bool IsLegbye { get; set; }
    public string TossWon { get; set; }
    public string ElectedTo { get; set; }
    /// <summary>
    /// Set with ManOfTheMatch only when a result other than "No Result" exists; holds the chosen
    /// player's PlayerId.
    /// </summary>
    public long ManOfTheMatchId { get; set; }
    public string ManOfTheMatch { get; set; }
    public string? TeamATotal { get; set; }
    public string? TeamBTotal { get; set; }
    /// <summary>
    /// Runs the side batting second must reach; set by StartSecondInnings as first-innings total
    /// plus penalty plus one.
    /// </summary>
    public int Target { get; set; }
    /// <summary>
    /// Id of the inning in play; balls are tagged with it through InningId, and Undo, RemovePlayer
    /// and CheckMatchStatus filter on it.
    /// </summary>
    public string CurrentInning { get; set; }
    public bool TTen { get; set; }
    public bool TTwenty { get; set; }
    public bool ODI { get; set; }
    /// <summary>
    /// Inning ids in the order they were started; StartSecondInnings appends to it, so it must not
    /// be null by then.
    /// </summary>
    public List<string> Innings { get; set; }
    /// <summary>
    /// Sequence number the next ball will take; Undo treats MatchBallSeq - 1 as the last ball and
    /// MatchBallSeq - 2 as the one before it.
    /// </summary>
    public int MatchBallSeq { get; set; }
    /// <summary>
    /// Result text such as "X won by 3 wickets", "Y won by 12 runs" or "Match Tied", as built by
    /// CheckMatchStatus.
    /// </summary>
    public string Result { get; set; }
    public string SuperOverResult { get; set; }
    /// <summary>
    /// Set by FinishMatch and cleared again by Undo, so undoing a ball reopens a finished match.
    /// </summary>
    public bool WasSaved { get; set; }
    /// <summary>
    /// When true, CheckMatchStatus settles the result from the runs even though overs remain.
    /// </summary>
    public bool EarlyTerminated { get; set; }
    /// <summary>
    /// True when the bowling side's first TeamOvers value equals OverCount; a MatchNumber of -22
    /// gives false without that check.
    /// </summary>
    public bool OverFinished
    {
        get
        {
            try
            {
                // BowlingSide() can set a team's IsBatting flag as a side effect, and any
                // exception from it or TeamOvers is turned into false.
                return MatchNumber != -22 ? BowlingSide().TeamOvers().Item1 == OverCount : false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
    public bool UndoChangeStrike { get; set; }
    public int RemoteId { get; set; }
    public string DataType { get; set; }
    public string AdminPIN { get; set; }

    /// <summary>
    /// Rebuilds every player's BatPoints, BowlPoints, FieldPoints and AllPoints from the recorded
    /// balls, then picks the top player for ManOfTheMatch; each call resets the four totals first,
    /// so it can be rerun after further balls or an undo.
    /// </summary>
    public void ComputeManOfTheMatch()
    {
        // OverCount 10 or less gives T10, 11 to 20 gives T20, anything larger ODI; MatchNo is not
        // changed inside the branches, so only one of the three blocks below runs.
        MatchNo = OverCount <= 10 ? "T10" : OverCount <= 20 ? "T20" : "ODI";
        if (MatchNo == "T10")
        {
            // Both squads combined; the field-point counts below scan all of these players' overs
            // for each player.
            var aps = TeamA.Players.Union(TeamB.Players).ToList();
            foreach (MatchPlayer Player in aps)
            {
                // A player's Overs hold balls they faced and balls they bowled, so the PlayerId
                // filters split them: BatPlayerId for batting, PlayerId for bowling.
                IEnumerable<Ball> batBalls = Player.Overs?.SelectMany(f => f.Balls).Where(q => q.BatPlayerId == Player.PlayerId);
                IEnumerable<Ball> bowlBalls = Player.Overs?.SelectMany(f => f.Balls).Where(p => p.PlayerId == Player.PlayerId);
                // Overs in which this player bowled at least one ball; used for the completed
                // zero-run over bonus.
                List<Over> bowlOvers = Player.Overs?.Where(f => f.Balls.Any(q => q.PlayerId == Player.PlayerId))?.ToList();
                // Totals are reset before scoring so a repeat call does not add onto old values.
                Player.AllPoints = 0;
                Player.BatPoints = 0;
                Player.BowlPoints = 0;
                Player.FieldPoints = 0;
                // A player with no Overs list gets empty sequences, so the Count checks below skip
                // them and they score only field points.
                batBalls = batBalls ?? new List<Ball>();
                bowlOvers = bowlOvers ?? new List<Over>();
                bowlBalls = bowlBalls ?? new List<Ball>();
                if (batBalls.Count() != 0)
                {
                    // T10 batting base: runs, plus 2 per four and 3 per six, minus 1 per dot.
                    // Example: 15 runs from 10 balls with 2 fours and 4 dots gives 15 + 4 - 4 =
                    // 15.
                    Player.BatPoints = batBalls.Sum(f => f.BatRun);
                    Player.BatPoints += batBalls.Count(f => f.IsFour) * 2;
                    Player.BatPoints += batBalls.Count(f => f.IsSix) * 3;
                    Player.BatPoints -= batBalls.Count(f => f.IsDot) * 1;
                    // Runs per ball faced times 100, where every ball with this batter counts,
                    // wides included. Continuing the example: 15 / 10 × 100 = 150, above 149.99
                    // and not above 199.99, so +6 makes 21.
                    decimal SR = ((decimal)batBalls.Sum(f => f.BatRun) / batBalls.Count()) * 100;
                    if (SR <= 49.99m)
                    {
                        Player.BatPoints += -5;
                    }
                    else if (SR <= 99.99m)
                    {
                        Player.BatPoints += 0;
                    }
                    else if (SR <= 149.99m)
                    {
                        Player.BatPoints += 5;
                    }
                    else if (SR <= 199.99m)
                    {
                        Player.BatPoints += 6;
                    }
                    else if (SR <= 249.99m)
                    {
                        Player.BatPoints += 7;
                    }
                    else if (SR <= 299.99m)
                    {
                        Player.BatPoints += 8;
                    }
                    else if (SR <= 349.99m)
                    {
                        Player.BatPoints += 9;
                    }
                    else if (SR <= 399.99m)
                    {
                        Player.BatPoints += 10;
                    }
                    else if (SR <= 449.99m)
                    {
                        Player.BatPoints += 11;
                    }
                    else if (SR <= 499.99m)
                    {
                        Player.BatPoints += 12;
                    }
                    else if (SR <= 549.99m)
                    {
                        Player.BatPoints += 13;
                    }
                    else if (SR > 549.99m)
                    {
                        Player.BatPoints += 14;
                    }

                    // r is the batter's runs; a duck costs 5 only when the player is marked Out.
                    var r = batBalls.Sum(f => f.BatRun);
                    if (r == 0)
                    {
                        Player.BatPoints += Player.Out ? -5 : 0;
                    }

                    // r is an integer, so the decimal upper bounds act as whole-number bands:
                    // 10–19 gives +3, 20–29 +8, 30–49 +12, 50–69 +25, 70–99 +30, 100 or more +35.
                    // In the example 15 runs adds 3, for 24.
                    Player.BatPoints += r >= 10 && r <= 19.99 ? 3 : 0;
                    Player.BatPoints += r >= 20 && r <= 29.99 ? 8 : 0;
                    Player.BatPoints += r >= 30 && r <= 49.99 ? 12 : 0;
                    Player.BatPoints += r >= 50 && r <= 69.99 ? 25 : 0;
                    Player.BatPoints += r >= 70 && r <= 99.99 ? 30 : 0;
                    Player.BatPoints += r >= 100 ? 35 : 0;
                }

                if (bowlBalls.Count() != 0)
                {
                    // T10 bowling base: 8 per wicket that is not a run out, 1 per dot, -2 per
                    // four, -3 per six, -1 per wide and per no-ball.
                    Player.BowlPoints += bowlBalls.Count(q => q.Out && !q.IsRunout) * 8;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsDot) * 1;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsFour) * -2;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsSix) * -3;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsWide) * -1;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsNo) * -1;
                    // f.Balls is the whole over, not only this bowler's balls, and the over must
                    // be marked Completed; each such over with no BowlRun adds 10.
                    Player.BowlPoints += bowlOvers.Count(f => f.Completed && f.Balls.Sum(q => q.BowlRun) == 0) * 10;



                    // Counts groups of three wicket balls, run outs excluded, from
                    // FindConsecutiveGroups; the balls of a found group are removed before
                    // searching again, so no ball is counted in two groups.
                    int hatrickCount = 0;
                    // Wides and no-balls are dropped and the rest ordered by BallSequence, so an
                    // illegal delivery between two wickets does not break a chain.
                    var nonWidesAndNoBalls = bowlBalls.Where(d => !d.IsWide && !d.IsNo).OrderBy(q => q.BallSequence).ToList();
                    while (true)
                    {
                        // Call the function to find a chain of 3 balls with f.Out
                        var foundBalls = nonWidesAndNoBalls.FindConsecutiveGroups(f => f.Out && !f.IsRunout, 3).FirstOrDefault();
                        if (foundBalls.IsNull())
                        {
                            break; // No more chains of 3 found
                        }

                        hatrickCount++;

                        // Remove the found balls from the list to avoid infinite loop
                        nonWidesAndNoBalls.RemoveAll(b => foundBalls.Any(fb => fb.Equals(b)));
                    }

                    // Each group adds 40 in T10.
                    Player.BowlPoints += (hatrickCount * 40);

                    // Only legal deliveries form the divisor, but BowlRun below is summed over all
                    // balls, wides and no-balls included.
                    var validBalls = (decimal)bowlBalls.Count(f => !f.IsWide && !f.IsNo);
                    // Runs per six legal balls; with no legal balls it is 0 and lands in the top
                    // band. Example: 24 runs off 12 legal balls gives 24 / 12 × 6 = 12, which
                    // falls in the band up to 14.99 and adds 0.
                    var ER = validBalls > 0 ? (bowlBalls.Sum(f => f.BowlRun) / validBalls) * 6 : 0;
                    if (ER <= 1.9900m)
                    {
                        Player.BowlPoints += 15;
                    }
                    else if (ER <= 5.9900m)
                    {
                        Player.BowlPoints += 10;
                    }
                    else if (ER <= 9.9900m)
                    {
                        Player.BowlPoints += 5;
                    }
                    else if (ER <= 14.9900m)
                    {
                        Player.BowlPoints += 0;
                    }
                    else if (ER <= 19.9900m)
                    {
                        Player.BowlPoints += -5;
                    }
                    else if (ER <= 24.9900m)
                    {
                        Player.BowlPoints += -8;
                    }
                    else if (ER <= 29.9900m)
                    {
                        Player.BowlPoints += -11;
                    }
                    else if (ER <= 34.9900m)
                    {
                        Player.BowlPoints += -14;
                    }
                    else if (ER <= 39.9900m)
                    {
                        Player.BowlPoints += -17;
                    }
                    else if (ER >= 40)
                    {
                        Player.BowlPoints += -20;
                    }

                    // Bonus on top of the per-wicket points for two or more wickets; one wicket
                    // adds nothing here. In the example, 2 wickets, 5 dots and 1 four give 16 + 5
                    // - 2 = 19, ER 12 adds 0, and 2 wickets add 15, so 34.
                    var wickets = bowlBalls.Count(q => q.Out && !q.IsRunout);

                    if (wickets == 2)
                    {
                        Player.BowlPoints += 15;
                    }
                    else if (wickets == 3)
                    {
                        Player.BowlPoints += 20;
                    }
                    else if (wickets == 4)
                    {
                        Player.BowlPoints += 30;
                    }
                    else if (wickets == 5)
                    {
                        Player.BowlPoints += 35;
                    }
                    else if (wickets == 6)
                    {
                        Player.BowlPoints += 40;
                    }
                    else if (wickets == 7)
                    {
                        Player.BowlPoints += 45;
                    }
                    else if (wickets == 8)
                    {
                        Player.BowlPoints += 50;
                    }
                    else if (wickets == 9)
                    {
                        Player.BowlPoints += 55;
                    }
                    else if (wickets == 10)
                    {
                        Player.BowlPoints += 60;
                    }
                }
                
                // field points

                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => f.CatchBy == Player.PlayerId).Count() * 6) / 2;
                // Non-sub run outs follow the catch rule above: the count is over all players'
                // over lists, where a ball can be held in both the batter's and the bowler's copy,
                // and the product is halved with integer division. Example: one catch seen twice
                // gives 2 × 6 / 2 = 6.
                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => !f.IsSubBall && f.RunoutBy == Player.PlayerId).Count() * 7) / 2;
                // Run outs on balls flagged IsSubBall are counted at the full 7 without halving.
                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => f.IsSubBall && f.RunoutBy == Player.PlayerId).Count() * 7);
                // Stumpings: 8 per counted ball, halved the same way as catches.
                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => f.StumpedBy == Player.PlayerId).Count() * 8) / 2;

                // Total used for ranking; any part can be negative.
                Player.AllPoints = Player.BatPoints + Player.BowlPoints + Player.FieldPoints;
            }

            // A missing Result is filled from CheckMatchStatus, with "No Result" passed as the
            // StringValue fallback; that text then blocks the award below.
            if (Result.IsNullOrEmpty())
            {
                Result = CheckMatchStatus().StringValue("No Result");
            }

            // TeamA only when the result names it as the winner; any other text, ties and "No
            // Result" included, picks TeamB.
            var winningTeam = Result.Contains($"{TeamA.TeamName} won") ? TeamA : TeamB;

            // ordered is the highest scorer on the winning side, ordered2 the highest scorer
            // overall; on equal points the earlier player in aps comes first.
            var ordered = aps.Where(q => winningTeam.Players.Any(w => w.PlayerId == q.PlayerId)).OrderByDescending(f => f.AllPoints).FirstOrDefault();
            var ordered2 = aps.OrderByDescending(f => f.AllPoints).FirstOrDefault();
            MatchPlayer finalOrdered;
            // The overall leader wins the award only with a lead of 20 or more points, or when the
            // match is tied. Example: 80 against the winners' best of 65 is a lead of 15, so the
            // winning side's player gets it.
            if (ordered2.AllPoints - ordered.AllPoints >= 20)
            {
                finalOrdered = ordered2;
            }
            else
            {
                if (this.Result.ToLower().Contains("tied"))
                {
                    finalOrdered = ordered2;
                }
                else
                {
                    finalOrdered = ordered;
                }
            }

            // ManOfTheMatch reads like "MOM: Name (34pts)".
            if (this.Result != "No Result")
            {
                ManOfTheMatch = $"MOM: {finalOrdered.Player.Name} ({finalOrdered.AllPoints}pts)";
                ManOfTheMatchId = finalOrdered.PlayerId;
            }
        }

        // T20 uses the same steps as T10 with smaller batting bonuses, a larger duck penalty and
        // different bowling bands.
        if (MatchNo == "T20")
        {

            var aps = TeamA.Players.Union(TeamB.Players).ToList();
            foreach (MatchPlayer Player in aps)
            {
                IEnumerable<Ball> batBalls = Player.Overs?.SelectMany(f => f.Balls).Where(q => q.BatPlayerId == Player.PlayerId);
                IEnumerable<Ball> bowlBalls = Player.Overs?.SelectMany(f => f.Balls).Where(p => p.PlayerId == Player.PlayerId);
                List<Over> bowlOvers = Player.Overs?.Where(f => f.Balls.Any(q => q.PlayerId == Player.PlayerId))?.ToList();
                Player.AllPoints = 0;
                Player.BatPoints = 0;
                Player.BowlPoints = 0;
                Player.FieldPoints = 0;
                batBalls = batBalls ?? new List<Ball>();
                bowlOvers = bowlOvers ?? new List<Over>();
                bowlBalls = bowlBalls ?? new List<Ball>();
                if (batBalls.Count() != 0)
                {
                    // T20 batting base: runs, +1 per four, +2 per six, -1 per dot. Example: 15
                    // runs from 10 balls with 2 fours and 4 dots gives 15 + 2 - 4 = 13, then
                    // strike rate 150 adds 5.
                    Player.BatPoints = batBalls.Sum(f => f.BatRun);
                    Player.BatPoints += batBalls.Count(f => f.IsFour) * 1;
                    Player.BatPoints += batBalls.Count(f => f.IsSix) * 2;
                    Player.BatPoints -= batBalls.Count(f => f.IsDot) * 1;
                    decimal SR = ((decimal)batBalls.Sum(f => f.BatRun) / batBalls.Count()) * 100;
                    if (SR <= 49.99m)
                    {
                        Player.BatPoints += 0;
                    }
                    else if (SR <= 99.99m)
                    {
                        Player.BatPoints += 2;
                    }
                    else if (SR <= 149.99m)
                    {
                        Player.BatPoints += 4;
                    }
                    else if (SR <= 199.99m)
                    {
                        Player.BatPoints += 5;
                    }
                    else if (SR <= 249.99m)
                    {
                        Player.BatPoints += 6;
                    }
                    else if (SR <= 299.99m)
                    {
                        Player.BatPoints += 7;
                    }
                    else if (SR <= 349.99m)
                    {
                        Player.BatPoints += 8;
                    }
                    else if (SR <= 399.99m)
                    {
                        Player.BatPoints += 9;
                    }
                    else if (SR <= 449.99m)
                    {
                        Player.BatPoints += 10;
                    }
                    else if (SR <= 499.99m)
                    {
                        Player.BatPoints += 11;
                    }
                    else if (SR <= 549.99m)
                    {
                        Player.BatPoints += 12;
                    }
                    else if (SR > 549.99m)
                    {
                        Player.BatPoints += 13;
                    }

                    var r = batBalls.Sum(f => f.BatRun);
                    if (r == 0)
                    {
                        // A duck costs 10 in T20, again only when the player is Out.
                        Player.BatPoints += Player.Out ? -10 : 0;
                    }

                    Player.BatPoints += r >= 10 && r <= 19.99 ? 2 : 0;
                    Player.BatPoints += r >= 20 && r <= 29.99 ? 5 : 0;
                    Player.BatPoints += r >= 30 && r <= 49.99 ? 8 : 0;
                    Player.BatPoints += r >= 50 && r <= 69.99 ? 15 : 0;
                    Player.BatPoints += r >= 70 && r <= 99.99 ? 20 : 0;
                    Player.BatPoints += r >= 100 ? 25 : 0;
                }

                if (bowlBalls.Count() != 0)
                {
                    // T20 bowling base: 6 per wicket that is not a run out, +1 per dot, -1 per
                    // four, -2 per six, -1 per wide and per no-ball, and 8 per completed over with
                    // no BowlRun.
                    Player.BowlPoints += bowlBalls.Count(q => q.Out && !q.IsRunout) * 6;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsDot) * 1;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsFour) * -1;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsSix) * -2;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsWide) * -1;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsNo) * -1;
                    Player.BowlPoints += bowlOvers.Count(f => f.Completed && f.Balls.Sum(q => q.BowlRun) == 0) * 8;

                    // Same three-wicket chain search as in T10; each group is worth 35 here.
                    int hatrickCount = 0;
                    var nonWidesAndNoBalls = bowlBalls.Where(d => !d.IsWide && !d.IsNo).OrderBy(q => q.BallSequence).ToList();
                    while (true)
                    {
                        // Call the function to find a chain of 3 balls with f.Out
                        var foundBalls = nonWidesAndNoBalls.FindConsecutiveGroups(f => f.Out && !f.IsRunout, 3).FirstOrDefault();
                        if (foundBalls.IsNull())
                        {
                            break; // No more chains of 3 found
                        }

                        hatrickCount++;

                        // Remove the found balls from the list to avoid infinite loop
                        nonWidesAndNoBalls.RemoveAll(b => foundBalls.Any(fb => fb.Equals(b)));
                    }

                    Player.BowlPoints += (hatrickCount * 35);

                    var validBalls = (decimal)bowlBalls.Count(f => !f.IsWide && !f.IsNo);
                    // Example: 24 runs off 12 legal balls gives 12, in the band up to 14.99, which
                    // costs 5 in T20.
                    var ER = validBalls > 0 ? (bowlBalls.Sum(f => f.BowlRun) / validBalls) * 6 : 0;
                    if (ER <= 1.9900m)
                    {
                        Player.BowlPoints += 10;
                    }
                    else if (ER <= 5.9900m)
                    {
                        Player.BowlPoints += 8;
                    }
                    else if (ER <= 9.9900m)
                    {
                        Player.BowlPoints += 4;
                    }
                    else if (ER <= 14.9900m)
                    {
                        Player.BowlPoints += -5;
                    }
                    else if (ER <= 19.9900m)
                    {
                        Player.BowlPoints += -10;
                    }
                    else if (ER <= 24.9900m)
                    {
                        Player.BowlPoints += -13;
                    }
                    else if (ER <= 29.9900m)
                    {
                        Player.BowlPoints += -16;
                    }
                    else if (ER <= 34.9900m)
                    {
                        Player.BowlPoints += -19;
                    }
                    else if (ER <= 39.9900m)
                    {
                        Player.BowlPoints += -22;
                    }
                    else if (ER >= 40)
                    {
                        Player.BowlPoints += -25;
                    }

                    var wickets = bowlBalls.Count(q => q.Out && !q.IsRunout);

                    // Wicket bonus from 2 wickets (10) rising by steps to 10 wickets (55); 0, 1 or
                    // more than 10 add nothing.
                    if (wickets == 2)
                    {
                        Player.BowlPoints += 10;
                    }
                    else if (wickets == 3)
                    {
                        Player.BowlPoints += 15;
                    }
                    else if (wickets == 4)
                    {
                        Player.BowlPoints += 25;
                    }
                    else if (wickets == 5)
                    {
                        Player.BowlPoints += 30;
                    }
                    else if (wickets == 6)
                    {
                        Player.BowlPoints += 35;
                    }
                    else if (wickets == 7)
                    {
                        Player.BowlPoints += 40;
                    }
                    else if (wickets == 8)
                    {
                        Player.BowlPoints += 45;
                    }
                    else if (wickets == 9)
                    {
                        Player.BowlPoints += 50;
                    }
                    else if (wickets == 10)
                    {
                        Player.BowlPoints += 55;
                    }
                }


                // field points

                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => f.CatchBy == Player.PlayerId).Count() * 7) / 2;
                // T20 field values: 7 per catch and 8 per non-sub run out, both halved with
                // integer division, 8 per sub-ball run out in full, and 9 per stumping halved.
                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => !f.IsSubBall && f.RunoutBy == Player.PlayerId).Count() * 8) / 2;
                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => f.IsSubBall && f.RunoutBy == Player.PlayerId).Count() * 8);
                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => f.StumpedBy == Player.PlayerId).Count() * 9) / 2;

                Player.AllPoints = Player.BatPoints + Player.BowlPoints + Player.FieldPoints;
            }
            // T20 and ODI take the overall top scorer with no winning-side preference, and Result
            // is not recomputed here, so an empty Result still passes the check below.
            var ordered = aps.OrderByDescending(f => f.AllPoints).FirstOrDefault();
            if (this.Result != "No Result")
            {
                ManOfTheMatch = $"MOM: {ordered.Player.Name} ({ordered.AllPoints}pts)";
                ManOfTheMatchId = ordered.PlayerId;
            }
        }

        // ODI scoring: strike rate includes Extra, several terms are multiplied by zero, and all
        // bonuses are smaller than T20.
        if (MatchNo == "ODI")
        {
            var aps = TeamA.Players.Union(TeamB.Players).ToList();
            foreach (MatchPlayer Player in aps)
            {
                IEnumerable<Ball> batBalls = Player.Overs?.SelectMany(f => f.Balls).Where(q => q.BatPlayerId == Player.PlayerId);
                IEnumerable<Ball> bowlBalls = Player.Overs?.SelectMany(f => f.Balls).Where(p => p.PlayerId == Player.PlayerId);
                List<Over> bowlOvers = Player.Overs?.Where(f => f.Balls.Any(q => q.PlayerId == Player.PlayerId))?.ToList();
                Player.AllPoints = 0;
                Player.BatPoints = 0;
                Player.BowlPoints = 0;
                Player.FieldPoints = 0;
                batBalls = batBalls ?? new List<Ball>();
                bowlOvers = bowlOvers ?? new List<Over>();
                bowlBalls = bowlBalls ?? new List<Ball>();
                if (batBalls.Count() != 0)
                {
                    // ODI batting base: runs plus 1 per four and 1 per six; dots are multiplied by
                    // 0 and change nothing.
                    Player.BatPoints = batBalls.Sum(f => f.BatRun);
                    Player.BatPoints += batBalls.Count(f => f.IsFour) * 1;
                    Player.BatPoints += batBalls.Count(f => f.IsSix) * 1;
                    Player.BatPoints -= batBalls.Count(f => f.IsDot) * 0;
                    // Unlike the other tables, Extra is added to BatRun for the strike rate.
                    // Example: 10 runs plus 2 extras over 10 balls gives 120, adding 2.
                    decimal SR = ((decimal)batBalls.Sum(f => f.BatRun + f.Extra) / batBalls.Count()) * 100;
                    if (SR <= 49.99m)
                    {
                        Player.BatPoints += 0;
                    }
                    else if (SR <= 99.99m)
                    {
                        Player.BatPoints += 1;
                    }
                    else if (SR <= 149.99m)
                    {
                        Player.BatPoints += 2;
                    }
                    else if (SR <= 199.99m)
                    {
                        Player.BatPoints += 4;
                    }
                    else if (SR <= 249.99m)
                    {
                        Player.BatPoints += 5;
                    }
                    else if (SR <= 299.99m)
                    {
                        Player.BatPoints += 6;
                    }
                    else if (SR <= 349.99m)
                    {
                        Player.BatPoints += 7;
                    }
                    else if (SR <= 399.99m)
                    {
                        Player.BatPoints += 8;
                    }
                    else if (SR <= 449.99m)
                    {
                        Player.BatPoints += 9;
                    }
                    else if (SR <= 499.99m)
                    {
                        Player.BatPoints += 10;
                    }
                    else if (SR <= 549.99m)
                    {
                        Player.BatPoints += 11;
                    }
                    else if (SR > 549.99m)
                    {
                        Player.BatPoints += 12;
                    }

                    var r = batBalls.Sum(f => f.BatRun);
                    if (r == 0)
                    {
                        // A duck costs 15 in ODI when the player is Out.
                        Player.BatPoints += Player.Out ? -15 : 0;
                    }

                    Player.BatPoints += r >= 10 && r <= 19.99 ? 1 : 0;
                    Player.BatPoints += r >= 20 && r <= 29.99 ? 2 : 0;
                    Player.BatPoints += r >= 30 && r <= 49.99 ? 5 : 0;
                    Player.BatPoints += r >= 50 && r <= 69.99 ? 10 : 0;
                    Player.BatPoints += r >= 70 && r <= 99.99 ? 15 : 0;
                    Player.BatPoints += r >= 100 ? 20 : 0;
                }

                if (bowlBalls.Count() != 0)
                {
                    // ODI bowling base: 3 per wicket that is not a run out and -1 per six; dots,
                    // fours, wides and no-balls are multiplied by 0, and each completed over with
                    // no BowlRun adds 3.
                    Player.BowlPoints += bowlBalls.Count(q => q.Out && !q.IsRunout) * 3;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsDot) * 0;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsFour) * 0;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsSix) * -1;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsWide) * 0;
                    Player.BowlPoints += bowlBalls.Count(f => f.IsNo) * 0;
                    Player.BowlPoints += bowlOvers.Count(f => f.Completed && f.Balls.Sum(q => q.BowlRun) == 0) * 3;

                    int hatrickCount = 0;
                    var nonWidesAndNoBalls = bowlBalls.Where(d => !d.IsWide && !d.IsNo).OrderBy(q => q.BallSequence).ToList();
                    while (true)
                    {
                        // Call the function to find a chain of 3 balls with f.Out
                        var foundBalls = nonWidesAndNoBalls.FindConsecutiveGroups(f => f.Out && !f.IsRunout, 3).FirstOrDefault();
                        if (foundBalls.IsNull())
                        {
                            break; // No more chains of 3 found
                        }

                        hatrickCount++;

                        // Remove the found balls from the list to avoid infinite loop
                        nonWidesAndNoBalls.RemoveAll(b => foundBalls.Any(fb => fb.Equals(b)));
                    }

                    // Each three-wicket group adds 30 in ODI.
                    Player.BowlPoints += (hatrickCount * 30);

                    var validBalls = (decimal)bowlBalls.Count(f => !f.IsWide && !f.IsNo);
                    // Example: 30 runs off 36 legal balls gives 30 / 36 × 6 = 5, in the band up to
                    // 5.99, adding 3.
                    var ER = validBalls > 0 ? (bowlBalls.Sum(f => f.BowlRun) / validBalls) * 6 : 0;
                    if (ER <= 1.9900m)
                    {
                        Player.BowlPoints += 5;
                    }
                    else if (ER <= 5.9900m)
                    {
                        Player.BowlPoints += 3;
                    }
                    else if (ER <= 9.9900m)
                    {
                        Player.BowlPoints += 0;
                    }
                    else if (ER <= 14.9900m)
                    {
                        Player.BowlPoints += -10;
                    }
                    else if (ER <= 19.9900m)
                    {
                        Player.BowlPoints += -15;
                    }
                    else if (ER <= 24.9900m)
                    {
                        Player.BowlPoints += -18;
                    }
                    else if (ER <= 29.9900m)
                    {
                        Player.BowlPoints += -21;
                    }
                    else if (ER <= 34.9900m)
                    {
                        Player.BowlPoints += -24;
                    }
                    else if (ER <= 39.9900m)
                    {
                        Player.BowlPoints += -27;
                    }
                    else if (ER >= 40)
                    {
                        Player.BowlPoints += -30;
                    }

                    var wickets = bowlBalls.Count(q => q.Out && !q.IsRunout);

                    // Wicket bonus from 2 wickets (5) rising by fives to 10 wickets (45).
                    if (wickets == 2)
                    {
                        Player.BowlPoints += 5;
                    }
                    else if (wickets == 3)
                    {
                        Player.BowlPoints += 10;
                    }
                    else if (wickets == 4)
                    {
                        Player.BowlPoints += 15;
                    }
                    else if (wickets == 5)
                    {
                        Player.BowlPoints += 20;
                    }
                    else if (wickets == 6)
                    {
                        Player.BowlPoints += 25;
                    }
                    else if (wickets == 7)
                    {
                        Player.BowlPoints += 30;
                    }
                    else if (wickets == 8)
                    {
                        Player.BowlPoints += 35;
                    }
                    else if (wickets == 9)
                    {
                        Player.BowlPoints += 40;
                    }
                    else if (wickets == 10)
                    {
                        Player.BowlPoints += 45;
                    }
                }

                // field points
                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => f.CatchBy == Player.PlayerId).Count() * 8) / 2;
                // ODI field values: 8 per catch, 9 per non-sub run out, 10 per stumping, each
                // halved with integer division; sub-ball run outs add 9 in full.
                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => !f.IsSubBall && f.RunoutBy == Player.PlayerId).Count() * 9) / 2;
                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => f.IsSubBall && f.RunoutBy == Player.PlayerId).Count() * 9);
                Player.FieldPoints += (aps.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(q => q.Balls).Where(f => f.StumpedBy == Player.PlayerId).Count() * 10) / 2;

                Player.AllPoints = Player.BatPoints + Player.BowlPoints + Player.FieldPoints;
            }

            // As in T20, the highest AllPoints across both squads gets the award.
            var ordered = aps.OrderByDescending(f => f.AllPoints).FirstOrDefault();
            if (this.Result != "No Result")
            {
                ManOfTheMatch = $"MOM: {ordered.Player.Name} ({ordered.AllPoints}pts)";
                ManOfTheMatchId = ordered.PlayerId;
            }
        }


    }

    /// <summary>
    /// Returns one or two lines like "Name 45* (30)" for the team's two highest run scorers, or an
    /// empty string when none of its players has faced a ball.
    /// </summary>
    public string GetTopTwo(Team team)
    {
        // Groups all balls in the team's over lists by batter and keeps only groups whose batter
        // belongs to this team, which drops balls the team's bowlers delivered to the other side;
        // groups are ranked by the sum of BatRun.
        var first2 = team.Players.Where(p => p.Overs != null).SelectMany(p => p.Overs).Where(q => q.Balls != null).SelectMany(q => q.Balls).ToList().GroupBy(b => b.BatPlayerId).Where(j => team.Players.Any(l => l.PlayerId == j.Key)).OrderByDescending(g => g.Sum(b => b.BatRun)).Take(2).ToList();
        if (first2.Count > 0)
        {
            // Retrieve top batsman and their score
            var top1Batsman = first2.FirstOrDefault();
            // Groups have distinct keys, so this is simply the second group, or null when only one
            // batter qualifies.
            var top2Batsman = first2.FirstOrDefault(q => q.Key != top1Batsman.Key);

            if (top2Batsman != null)
            {
                return $"{FormatPlayerRuns(top1Batsman)}{Environment.NewLine}{FormatPlayerRuns(top2Batsman)}";
            }
            else
            {
                return FormatPlayerRuns(top1Batsman);
            }

            // The asterisk marks a batter with no Out ball in the group; the ball count leaves out
            // wides and sub balls.
            string FormatPlayerRuns(IGrouping<long, Ball> playerGroup)
            {
                // Extract the player name and runs
                var name = playerGroup.FirstOrDefault().BatPlayerName;
                var runs = playerGroup.Sum(b => b.BatRun);

                // Check for a wicket
                var isOut = playerGroup.Any(b => b.Out);
                var balls = playerGroup.Count(b => !b.IsWide && !b.IsSubBall);
                // Return the formatted string
                return $"{name} {runs}{(isOut ? "" : "*")} ({balls})";
            }
        }

        return "";
    }

    /// <summary>
    /// Returns one or two lines like "Name 18/3 (4.0)" for the team's best bowlers: most wickets
    /// that are not run outs first, fewer runs conceded breaking ties; empty when the team has
    /// bowled no ball.
    /// </summary>
    public string GetTopTwoBowlers(Team team)
    {
        // Get the list of top 2 bowlers
        var first2 = team.Players
            .Where(p => p.Overs != null) // Filter players with overs
            .SelectMany(p => p.Overs) // Flatten the list of overs
            .Where(q => q.Balls != null) // Filter overs with balls
            .SelectMany(q => q.Balls) // Flatten the list of balls
            .ToList()
            .GroupBy(b => b.PlayerId) // Group by bowler ID
            .Where(j => team.Players.Any(l => l.PlayerId == j.Key)) // Filter for valid bowlers in the team
            .Select(f => new
            {
                BowlerGroup = f,
                Wickets = f.Count(q => q.Out && !q.IsRunout),
                RunsConceded = f.Sum(b => b.BowlRun),
                ValidDeliveries = f.Count(b => !b.IsWide && !b.IsNo)
            })
            .OrderByDescending(g => g.Wickets)
            .ThenBy(g => g.RunsConceded)
            .Take(2)
            .ToList();

        // Runs come before wickets in the text. Overs are shown as whole overs and leftover legal
        // balls.
        string FormatBowler(IGrouping<long, Ball> bowlerGroup, int runsConceded, int wickets, int validDeliveries)
        {
            var name = bowlerGroup.FirstOrDefault().PlayerName; // Get the bowler's name
            // Example: 20 legal deliveries give 20 / 6 = 3 and 20 % 6 = 2, shown as "3.2".
            var overs = validDeliveries / 6; // Calculate overs bowled
            var balls = validDeliveries % 6; // Calculate remaining balls in the current over
            return $"{name} {runsConceded}/{wickets} ({overs}.{balls})";
        }

        // With only one qualifying bowler, only one line is returned.
        if (first2.Count > 0)
        {
            // Retrieve top bowlers
            var top1Bowler = first2.FirstOrDefault();
            // Bowler groups have distinct keys, so this picks the second entry when there is one.
            var top2Bowler = first2.FirstOrDefault(q => q.BowlerGroup.Key != top1Bowler.BowlerGroup.Key);

            if (top2Bowler != null)
            {
                return $"{FormatBowler(top1Bowler.BowlerGroup, top1Bowler.RunsConceded, top1Bowler.Wickets, top1Bowler.ValidDeliveries)}{Environment.NewLine}{FormatBowler(top2Bowler.BowlerGroup, top2Bowler.RunsConceded, top2Bowler.Wickets, top2Bowler.ValidDeliveries)}";
            }
            else
            {
                return FormatBowler(top1Bowler.BowlerGroup, top1Bowler.RunsConceded, top1Bowler.Wickets, top1Bowler.ValidDeliveries);
            }
        }

        return "";
    }

    /// <summary>
    /// The team whose IsBatting is set, TeamA checked first; when neither flag is set the toss
    /// decides and that team's flag is set, so calling it can change state.
    /// </summary>
    public Team BattingSide()
    {
        if (TeamA.IsBatting)
        {
            return TeamA;
        }
        else if (TeamB.IsBatting)
        {
            return TeamB;
        }

        // TeamA bats when it won the toss and chose "BAT" or TeamB won and chose "BOWL"; every
        // other combination, unmatched strings included, makes TeamB bat.
        if (TossWon == TeamA.TeamName && ElectedTo == "BAT" || TossWon == TeamB.TeamName && ElectedTo == "BOWL")
        {
            TeamA.IsBatting = true;
            return TeamA;
        }

        TeamB.IsBatting = true;
        return TeamB;
    }

    /// <summary>
    /// Puts a batter in: selectedId must match a player on the batting side, since the result of
    /// the lookup is used without a check.
    /// </summary>
    public void SelectBatsman(long? selectedId, bool striker = false)
    {
        BattingSide().IsBatting = true;
        var p = BattingSide().Players.FirstOrDefault(f => f.PlayerId == selectedId);
        p.Striker = striker;
        p.SentBack = false;
        // The new batter takes the next position after those already given one. Example: with both
        // openers at 1 and 2, the next selected batter gets 3.
        p.PlayingPosition = BattingSide().Players.Count(f => f.PlayingPosition > 0) + 1;
    }

    /// <summary>
    /// Mirror of BattingSide: returns the team not batting and, when no flag is set, sets the
    /// batting team's flag from the toss the same way.
    /// </summary>
    public Team BowlingSide()
    {
        if (TeamA.IsBatting)
        {
            return TeamB;
        }
        else if (TeamB.IsBatting)
        {
            return TeamA;
        }

        if (TossWon == TeamA.TeamName && ElectedTo == "BAT" || TossWon == TeamB.TeamName && ElectedTo == "BOWL")
        {
            TeamA.IsBatting = true;
            return TeamB;

        }

        TeamB.IsBatting = true;
        return TeamA;
    }

    /// <summary>
    /// Makes the chosen player the only active bowler on the bowling side and records which inning
    /// over they take; selectedId must match a bowling-side player.
    /// </summary>
    public void SelectBowler(long? selectedId, int nextover)
    {
        BowlingSide().IsBatting = false;
        BowlingSide().Players.ForEach(f => f.AmBalling = false);
        var p = BowlingSide().Players.FirstOrDefault(f => f.PlayerId == selectedId);
        p.AmBalling = true;
        p.InningOverNumber = nextover;
        // BowlingPosition is fixed by the first over bowled. Example: a bowler first used in over
        // 3 keeps position 3 when later chosen for over 7.
        p.BowlingPosition = p.BowlingPosition > 0 ? p.BowlingPosition : nextover;
    }

    /// <summary>
    /// Takes a batter off: one who has faced a ball in the current inning is only flagged SentBack
    /// and keeps their position, while one who has not loses the position as if never sent in.
    /// </summary>
    public void RemovePlayer(long? id)
    {
        var pe = BattingSide().Players.FirstOrDefault(f => f.PlayerId == id);
        // Both ball and over lists are checked for the current inning; a player with no Overs list
        // counts as having faced nothing.
        if (pe.Overs?.Any(f => f.Balls.Any(b => b.InningId == CurrentInning)) ?? false)
        {
            pe.SentBack = true;
            return;
        }

        pe.PlayingPosition = 0;
    }

    /// <summary>
    /// Reverses the last recorded ball of the current inning: restores a dismissed batter and the
    /// striker, reopens or drops the over and bowler state, removes the ball from both the batter's
    /// and the bowler's over, and lowers MatchBallSeq; returns false when there is nothing to undo.
    /// </summary>
    public bool Undo()
    {
        // MatchBallSeq of 0 means no ball has been recorded.
        if (MatchBallSeq == 0)
        {
            return false;
        }
        // Only balls in the batting side's over lists tagged with CurrentInning are searched, so
        // an undo cannot step back into the previous inning.
        var LastBall = BattingSide().Players.Where(q => !q.Overs.IsNull()).SelectMany(f => f.Overs).SelectMany(f => f.Balls.Where(q => q.InningId == CurrentInning)).FirstOrDefault(f => f.BallSequence == MatchBallSeq - 1);
        if (LastBall.IsNull())
        {
            return false;
        }
        // A run out can share its sequence number with a second ball that carries RunOutBall; when
        // one exists that ball is the one undone.
        if (LastBall.IsRunout)
        {
            var RunOutBall = BattingSide().Players.Where(q => !q.Overs.IsNull()).SelectMany(f => f.Overs).SelectMany(f => f.Balls.Where(q => q.InningId == CurrentInning)).FirstOrDefault(f => f.BallSequence == LastBall.BallSequence && f.RunOutBall != null);
            if (!RunOutBall.IsNull())
            {
                LastBall = RunOutBall;
            }
        }

        if (LastBall.IsNull())
        {
            return false;
        }

        MatchPlayer bowler = null;
        var Player = BattingSide().Players.FirstOrDefault(d => LastBall.BatPlayerId == d.PlayerId);
        bowler = BowlingSide().Players.FirstOrDefault(d => LastBall.PlayerId == d.PlayerId);
        // Undoing any ball reopens a match that FinishMatch had closed.
        if (WasSaved)
        {
            WasSaved = false;
        }

        // Reverse a dismissal: the batter who came in after it, the highest-positioned player, has
        // their position cleared, unless all but one batter are out, the dismissed player is that
        // highest one, or no more than two players hold positions.
        if (LastBall.Out)
        {
            var didBatsmanFin = BattingSide().Players.Count(f => f.Out) == BattingSide().Players.Count - 1;
            var highestPositioned = BattingSide().Players.OrderByDescending(q => q.PlayingPosition).FirstOrDefault();
            if (!didBatsmanFin)
            {
                if (highestPositioned.PlayerId != Player.PlayerId)
                {
                    if (BattingSide().Players.Count(f => f.PlayingPosition > 0) > 2)
                    {
                        highestPositioned.PlayingPosition = 0;
                    }
                }
            }

            // The dismissed batter becomes not out with no out position and is made the only
            // striker.
            if (OverFinished)
            {
                Player.Out = false;
                Player.OutPosition = 0;
                BattingSide().Players.ForEach(p => p.Striker = false);
                Player.Striker = true;
            }
            else
            {
                Player.Out = false;
                Player.OutPosition = 0;
                BattingSide().Players.ForEach(p => p.Striker = false);
                Player.Striker = true;
            }
        }
        else if (!LastBall.RunOutBall.IsNull())
        {
            // For a ball with RunOutBall, the batter run out is the one in RunOutBall, who may not
            // be the batter who faced the ball.
            MatchPlayer outPlayer = BattingSide().Players.FirstOrDefault(d => d.PlayerId == LastBall.RunOutBall.BatPlayerId);
            var didBatsmanFin = BattingSide().Players.Count(f => f.Out) == BattingSide().Players.Count - 1;
            var highestPositioned = BattingSide().Players.OrderByDescending(q => q.PlayingPosition).FirstOrDefault();
            // Here the incoming batter's position is cleared without the more-than-two-positions
            // check used above.
            if (!didBatsmanFin)
            {
                if (highestPositioned.PlayerId != outPlayer.PlayerId)
                {
                    highestPositioned.PlayingPosition = 0;
                }
            }

            // The run-out batter is restored, loses the strike, and the RunOutBall entry is
            // removed from their over with the same OverId.
            if (OverFinished)
            {
                outPlayer.Out = false;
                outPlayer.OutPosition = 0;
                outPlayer.Striker = false;
                outPlayer.Overs.FirstOrDefault(d => d.Id == LastBall.OverId).Balls.Remove(LastBall.RunOutBall);
            }
            else
            {
                outPlayer.Out = false;
                outPlayer.OutPosition = 0;
                outPlayer.Striker = false;
                outPlayer.Overs.FirstOrDefault(d => d.Id == LastBall.OverId).Balls.Remove(LastBall.RunOutBall);
            }
        }
        else
        {
            // A plain ball just gives the strike back to the batter who faced it.
            BattingSide().Players.ForEach(p => p.Striker = false);
            Player.Striker = true;
        }

        // Both over records share the ball's OverId: one in the batter's list, one in the
        // bowler's.
        var batterOver = Player.Overs.FirstOrDefault(d => d.Id == LastBall.OverId);
        var bowlerOver = bowler.Overs.FirstOrDefault(d => d.Id == LastBall.OverId);
        // This must run before the ball is removed, because a count of 1 here means the undone
        // ball opened the over.
        if (!bowlerOver.Completed)
        {
            // Undoing an over's first ball takes the bowler off; a bowler whose only over this was
            // also loses BowlingPosition, and the bowler of the ball before (MatchBallSeq - 2)
            // becomes active again.
            if (bowlerOver.Balls.Count == 1)
            {
                bowler.AmBalling = false;
                if (bowler.Overs.Count == 1)
                {
                    bowler.BowlingPosition = 0;
                }

                var pBall = BattingSide().Players.Where(q => !q.Overs.IsNull()).SelectMany(f => f.Overs).SelectMany(f => f.Balls.Where(q => q.InningId == CurrentInning)).FirstOrDefault(f => f.BallSequence == MatchBallSeq - 2);
                if (pBall.IsNotNull())
                {
                    var bow = BowlingSide().Players.FirstOrDefault(d => pBall.PlayerId == d.PlayerId);
                    bow.AmBalling = true;
                }
            }
        }
        else
        {
            // Undoing the last ball of a completed over reopens it in both lists and makes its
            // bowler the only active one.
            bowlerOver.Completed = false;
            batterOver.Completed = false;
            BowlingSide().Players.ToList().ForEach(f =>
            {
                f.AmBalling = false;
                if (f.PlayerId == bowler.PlayerId)
                {
                    f.AmBalling = true;
                }
            });
        }

        // The batter's over loses the ball object itself, while the bowler's over loses every ball
        // with the same sequence number, which also covers a run-out pair.
        batterOver.Balls.Remove(LastBall);
        bowlerOver.Balls.RemoveAll(q => q.BallSequence == LastBall.BallSequence);
        // After this, MatchBallSeq - 1 points at the ball before the one undone, so repeated calls
        // walk backwards.
        MatchBallSeq--;
        // Over records left with no balls are removed so later over counts do not include them.
        if (bowlerOver.Balls.Count == 0)
        {
            bowler.Overs.Remove(bowlerOver);
        }

        if (batterOver.Balls.Count == 0)
        {
            Player.Overs.Remove(batterOver);
        }


        // At most two not-out batters keep a position; if more remain, the one with the highest
        // position is taken off again.
        if (BattingSide().Players.Count(d => !d.Out && d.PlayingPosition > 0) > 2)
        {
            BattingSide().Players.Where(d => !d.Out && d.PlayingPosition > 0).OrderByDescending(d => d.PlayingPosition).FirstOrDefault().PlayingPosition = 0;
        }

        return true;
    }

    /// <summary>
    /// Player ids from both squads with duplicates removed.
    /// </summary>
    public List<long> GetAllPlayerIds()
    {
        var batsmanIds = BattingSide().Players.Select(f => f.PlayerId);
        var bowlerIds = BowlingSide().Players.Select(f => f.PlayerId);
        return batsmanIds.Union(bowlerIds).ToList();
    }

    /// <summary>
    /// Ends the first innings: sets Target from its runs, starts a new inning id, swaps the batting
    /// flags and sends in the first two unused batters of the new batting side, the first one on
    /// strike.
    /// </summary>
    public void StartSecondInnings()

    {
        // Target is the first-innings runs plus extras from balls tagged CurrentInning, plus the
        // batting side's penalty runs, plus one. Example: 142 runs with 3 penalty runs gives a
        // target of 146.
        Target = BattingSide().Players.Where(q => !q.Overs.IsNull()).SelectMany(f => f.Overs).SelectMany(f => f.Balls.Where(q => q.InningId == CurrentInning)).Sum(f => f.Runs + f.Extra);
        Target += BattingSide().Penalty;
        Target += 1;
        // A fresh GUID becomes the second inning's id, so balls recorded from now on are told
        // apart from first-innings balls.
        CurrentInning = Guid.NewGuid().ToString();
        if (!Innings.Any(d => d == CurrentInning))
        {
            Innings.Add(CurrentInning);
        }

        BowlingSide().Players.ForEach(f => f.AmBalling = false);
        // The BattingSide call above guarantees one flag is set, so exactly one branch swaps the
        // sides.
        if (TeamA.IsBatting)
        {
            TeamA.IsBatting = false;
            TeamB.IsBatting = true;
        }
        else if (TeamB.IsBatting)
        {
            TeamA.IsBatting = true;
            TeamB.IsBatting = false;
        }

        // Needs at least two players who are not out and have no position; the first becomes the
        // striker.
        SelectBatsman(BattingSide().Players.FirstOrDefault(d => !d.Out && d.PlayingPosition <= 0).PlayerId, true);
        // The first selection has given its player a position, so this lookup returns a different
        // player.
        SelectBatsman(BattingSide().Players.FirstOrDefault(d => !d.Out && d.PlayingPosition <= 0).PlayerId);
    }

    /// <summary>
    /// Fills an empty Result from CheckMatchStatus, which may still be null, and marks the match as
    /// saved; Undo clears that mark.
    /// </summary>
    public void FinishMatch()
    {
        if (Result.IsNullOrEmpty())
        {
            Result = CheckMatchStatus();
        }

        WasSaved = true;
    }

    /// <summary>
    /// Works out the result text from the batting side's runs, the target and wickets left; returns
    /// null while the match is undecided or when the batting side's balls carry a single inning id.
    /// </summary>
    public string? CheckMatchStatus()
    {
        // The batting side's over lists hold both balls they faced and balls they bowled in the
        // other inning, so during the second innings two inning ids appear here.
        var balls = BattingSide().Players.Where(q => !q.Overs.IsNull()).Select(f => f.Overs.SelectMany(j => j.Balls)).SelectMany(f => f).ToList();
        var matchBalls = balls.Where(q => q.InningId == CurrentInning).ToList();
        var totalRuns = BattingSide().TeamTotal();
        // A single distinct inning id is taken as the first innings still running, with no result
        // yet.
        if (balls.Select(f => f.InningId).Distinct().Count() == 1)
        {
            return null;
        }
        // Reaching the target wins by the number of not-out batters minus one. Example: 11 players
        // with 3 out leaves 8 not out, giving "won by 7 wickets".
        if (totalRuns >= Target)
        {
            return $"{BattingSide().TeamName} won by {(BattingSide().Players.Count(f => !f.Out) - 1)} wickets";
        }
        else
        {
            // With overs finished or only one batter left, being exactly one run short of the
            // target is a tie.
            if (OverFinished || BattingSide().Players.Count(f => !f.Out) == 1)
            {
                var notOutCount = BattingSide().Players.Count(f => !f.Out);
                if (notOutCount == 1 && totalRuns == Target - 1)
                {
                    return $"Match Tied";
                }
            }

            // With one batter left, the bowling side wins by the shortfall minus one. Example:
            // target 151 and total 140 gives "won by 10 runs".
            if (BattingSide().Players.Count(f => !f.Out) == 1 && Target != totalRuns)
            {
                return $"{BowlingSide().TeamName} won by {(Target - totalRuns - 1)} runs";
            }

            // When overs are done or play was ended early, one run short is again a tie.
            if (EarlyTerminated || OverFinished)
            {
                if (totalRuns == Target - 1)
                {
                    return $"Match Tied";
                }
            }

            // Otherwise, under the same conditions, the bowling side wins by the shortfall minus
            // one.
            if (EarlyTerminated || OverFinished)
            {
                if (Target != totalRuns)
                {
                    return $"{BowlingSide().TeamName} won by {(Target - totalRuns - 1)} runs";
                }
            }
        }

        // Null means the chase is still in progress.
        return null;
    }

    /// <summary>
    /// Collects balls from every player of both sides, keeps one ball per BallSequence, and
    /// enriches each with this match's details through Ball.AddFields.
    /// </summary>
    public List<Ball> GetMatchBalls()
    {
        List<Ball> battingSideBalls = BattingSide().Players.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(f => f.Balls).ToList();
        List<Ball> bowlingSideBalls = BowlingSide().Players.Where(f => f.Overs != null).SelectMany(f => f.Overs).SelectMany(f => f.Balls).ToList();
        battingSideBalls.AddRange(bowlingSideBalls);
        List<Ball> lsToUpdate = new();
        // A ball can be held in both the batter's and the bowler's over list; grouping by sequence
        // and taking the first keeps a single copy.
        battingSideBalls.GroupBy(f => f.BallSequence).ToList().ForEach(b =>
        {
            var ball = b.FirstOrDefault();
            Ball.AddFields(ball, this);
            lsToUpdate.Add(ball);
        });

        return lsToUpdate;
    }

    /// <summary>
    /// Rebuilds partnerships for both innings by replaying the balls faced in BallSequence order
    /// and tracking the two batters in; each pair gets one Partnership record whose Runs and Balls
    /// are overwritten as play goes on.
    /// </summary>
    public List<Partnership> GetPartnerships()
    {
        // Each row holds a player's faced balls, their position and out position, and a team tag,
        // so the replay can tell the two sides apart.
        var ts = TeamA.Players.Select(p => new { Balls = p.Overs?.SelectMany(f => f.Balls.Where(q => q.BatPlayerId == p.PlayerId)), p.PlayerId, p.Player.Name, p.PlayingPosition, Team = "TeamA", p.OutPosition, MatchId }).ToList();
        var ts2 = TeamB.Players.Select(p => new { Balls = p.Overs?.SelectMany(f => f.Balls.Where(q => q.BatPlayerId == p.PlayerId)), p.PlayerId, p.Player.Name, p.PlayingPosition, Team = "TeamB", p.OutPosition, MatchId }).ToList();
        var batsmen = ts.Union(ts2).Distinct().ToList();
        var runs = 0;
        var ballCount = 0;
        // The first pair is the lowest-positioned player overall and the next-positioned player of
        // the same team, which assumes at least one player holds a position.
        var partner1 = batsmen.Where(f => f.PlayingPosition > 0).OrderBy(f => f.PlayingPosition).FirstOrDefault();
        var partner2 = batsmen.Where(q => q.PlayerId != partner1.PlayerId && q.PlayingPosition >= partner1.PlayingPosition && q.Team == partner1.Team).OrderBy(f => f.PlayingPosition).FirstOrDefault();
        var partnerships = new List<Partnership>();
        // Balls faced across both teams in sequence order; players with no balls add none.
        var matchBalls = batsmen.SelectMany(f => f.Balls ?? new List<Ball>()).ToList().OrderBy(f => f.BallSequence).ToList();
        int maxPlayingPosition = 0;
        var currentteam = partner1.Team;
        var pNumber = 1;
        // Each ball is credited through the row of the batter who faced it.
        foreach (var ball in matchBalls)
        {
            var mplayer = batsmen.FirstOrDefault(f => f.PlayerId == ball.BatPlayerId);
            // When the batting team changes, the pair resets to that team's two lowest positions,
            // counters restart with this ball's runs, and partnership numbering starts again at 1.
            if (currentteam != mplayer.Team)
            {
                partner1 = batsmen.Where(f => f.PlayingPosition > 0 && f.Team == mplayer.Team).OrderBy(f => f.PlayingPosition).FirstOrDefault();

                partner2 = batsmen.Where(q => q.PlayerId != partner1.PlayerId && q.PlayingPosition >= partner1.PlayingPosition && q.Team == partner1.Team).OrderBy(f => f.PlayingPosition).FirstOrDefault();

                maxPlayingPosition = 0;
                runs = ballCount = 0;
                runs += ball.Runs + ball.Extra;
                currentteam = mplayer.Team;
                pNumber = 1;
            }
            else
            {
                // Runs on a non-dismissal ball add to the current stand; a dismissal ball's runs
                // are added in the partner checks below.
                if (!ball.Out)
                {
                    runs += ball.Runs + ball.Extra;
                }
            }

            // The higher position of the current pair is the floor when picking the next batter
            // in.
            if (partner1.IsNotNull() && partner2.IsNotNull())
            {
                maxPlayingPosition = partner1.PlayingPosition > partner2.PlayingPosition ? partner1.PlayingPosition : partner2.PlayingPosition;
            }

            if (!mplayer.IsNull() && !partner1.IsNull() && !partner2.IsNull())
            {
                var team = mplayer.Team;
                // A ball where partner1 faced or was the one run out counts here; a dismissal
                // closes the stand and brings in the next batter.
                if (ball.BatPlayerId == partner1?.PlayerId || ball.RunOutBall?.BatPlayerId == partner1?.PlayerId)
                {
                    if (ball.Out)
                    {
                        runs += ball.Runs + ball.Extra;
                        if (!ball.IsWide)
                        {
                            ballCount++;
                        }

                        // The closing runs and balls are written to the existing record for this
                        // pair before the pair changes.
                        var oldObj = partnerships.FirstOrDefault(f => f.Partner1 == partner1.PlayerId && f.Partner2 == partner2.PlayerId);
                        if (oldObj != null)
                        {
                            oldObj.Runs = runs;
                            oldObj.Balls = ballCount;
                        }

                        // The replacement is the lowest-positioned team-mate not in the current
                        // pair at or above the floor; counters restart for the new stand.
                        partner1 = batsmen.Where(f => f.Team == team && f.PlayerId != partner1.PlayerId && f.PlayerId != partner2.PlayerId && f.PlayingPosition >= maxPlayingPosition).OrderBy(f => f.PlayingPosition).FirstOrDefault();

                        runs = ballCount = 0;

                    }
                }

                // The same handling when partner2 is the dismissed batter, replacing partner2
                // instead.
                if (ball.BatPlayerId == partner2?.PlayerId || ball.RunOutBall?.BatPlayerId == partner2?.PlayerId)
                {
                    if (ball.Out)
                    {
                        runs += ball.Runs + ball.Extra;
                        if (!ball.IsWide)
                        {
                            ballCount++;
                        }
                        var oldObj = partnerships.FirstOrDefault(f => f.Partner1 == partner1.PlayerId && f.Partner2 == partner2.PlayerId);
                        if (oldObj != null)
                        {
                            oldObj.Runs = runs;
                            oldObj.Balls = ballCount;
                        }

                        partner2 = batsmen.Where(f => f.Team == team && f.PlayerId != partner1.PlayerId && f.PlayerId != partner2.PlayerId && f.PlayingPosition >= maxPlayingPosition).OrderBy(f => f.PlayingPosition).FirstOrDefault();

                        runs = ballCount = 0;
                    }
                }

                // With a full pair, a legal ball that is not a dismissal counts toward the stand's
                // balls.
                if (!mplayer.IsNull() && !partner1.IsNull() && !partner2.IsNull())
                {
                    if (!ball.IsWide && !ball.Out)
                    {
                        ballCount++;
                    }

                    // Records are keyed by the ordered pair (Partner1, Partner2). Example: after
                    // the opener at position 1 is out, the batter at position 3 joins position 2
                    // and a new record numbered 2 is added on that same ball with 0 runs.
                    if (!partnerships.Any(f => f.Partner1 == partner1.PlayerId && f.Partner2 == partner2.PlayerId))
                    {
                        partnerships.Add(new Partnership
                        {
                            Partner1 = partner1.PlayerId,
                            Partner2 = partner2.PlayerId,
                            Partner1Name = partner1.Name,
                            Partner2Name = partner2.Name,
                            Runs = runs,
                            MatchNumber = MatchNumber.ToString(),
                            MatchId = MatchId,
                            Team = partner1.Team,
                            Balls = ballCount,
                            PartnerShipNumber = pNumber++
                        });
                    }
                    else
                    {
                        // An existing pair gets the current running totals, not an added amount.
                        var oldObj = partnerships.FirstOrDefault(f => f.Partner1 == partner1.PlayerId && f.Partner2 == partner2.PlayerId);
                        oldObj.Runs = runs;
                        oldObj.Balls = ballCount;
                    }
                }
            }
        }

        // Records are in the order the stands began, first innings then second.
        return partnerships;
    }


}
