namespace Norrerel.Shared;

/// <summary>
/// Claims the reward of one daily task.
/// </summary>
public sealed class DepotActionTaskClaim : DepotAction {
    /// <summary>
    /// Starts empty, never null, until the task's id is assigned.
    /// </summary>
    public string Id = "";

    public DepotActionTaskClaim()
        : base("task-claim") {
    }
}
