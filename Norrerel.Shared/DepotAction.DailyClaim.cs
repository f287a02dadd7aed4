namespace Norrerel.Shared;

/// <summary>
/// Claims the daily reward.
/// </summary>
public sealed class DepotActionDailyClaim : DepotAction {
    /// <summary>
    /// Carries no fields: the action name alone identifies the daily claim.
    /// </summary>
    public DepotActionDailyClaim()
        : base("daily-claim") {
    }
}
