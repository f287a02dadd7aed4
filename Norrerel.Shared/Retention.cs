/*
 * Plain data holders for daily tasks and achievements, each pairing an id, a target figure and a
 * label with a RetentionReward; none has behavior beyond field defaults.
 */
namespace Norrerel.Shared;


/// <summary>
/// The reward of a daily task or an achievement.
/// </summary>
public sealed class RetentionReward {
    public double Stars;
    public double Crystal;
    public double AmmoTier;
    public double Ammo;
    public double Rockets;

    public RetentionReward() {
    }
}

public sealed class TaskDef {
    public string Id = "";
    public string Kind = "";
    public double Target;
    public string Label = "";
    public RetentionReward Reward = new RetentionReward();

    public TaskDef() {
    }
}

public sealed class AchievementDef {
    public string Id = "";
    public string Stat = "";
    public double Target;
    /// <summary>
    /// Title alone has no default, so it is null unless set.
    /// </summary>
    public string Title;
    public string Label = "";
    public string Description = "";
    public RetentionReward Reward = new RetentionReward();

    public AchievementDef() {
    }
}
