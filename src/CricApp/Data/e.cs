namespace CricApp.Data
{
    /// <summary>
    /// Pairs an over with the player who holds it, for Team.TeamTotal.
    /// </summary>
    public record e<T1, T2>(T1 o, T2 f);
}
