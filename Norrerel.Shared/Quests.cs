namespace Norrerel.Shared;

using System.Collections.Generic;

/// <summary>
/// One goal of a quest.
/// </summary>
public sealed class QuestGoal {
    /// <summary>
    /// Every string starts empty rather than null on a new goal.
    /// </summary>
    public string Key = "";
    public string Kind = "";
    public string Subject = "";
    public string Map = "";
    public string Label = "";
    public bool HomeMap;
    public double Count;

    public QuestGoal() {
    }
}

/// <summary>
/// A quest in the catalogue: its goals, minimum level and rewards.
/// </summary>
public sealed class QuestDef {
    public string Id = "";
    public string Title = "";
    /// <summary>
    /// Defaults to 1, not 0, when no minimum is set.
    /// </summary>
    public double MinLevel = 1;
    public List<QuestGoal> Goals = new List<QuestGoal>();
    public double Stars;
    public double Xp;

    public QuestDef() {
    }
}
