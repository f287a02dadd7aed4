namespace Norrerel.Shared;

/// <summary>
/// Claims one achievement.
/// </summary>
public sealed class DepotActionAchievementClaim : DepotAction {
    /// <summary>
    /// Starts empty rather than null, so an unset claim still carries a string.
    /// </summary>
    public string Id = "";

    /// <summary>
    /// Passes the action name "achievement-claim" to the base; Id stays empty until set.
    /// </summary>
    public DepotActionAchievementClaim()
        : base("achievement-claim") {
    }
}
