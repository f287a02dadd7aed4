namespace Norrerel.Shared;

using System.Text.Json.Serialization;

/// <summary>
/// A command to the engine, named by <see cref="CommandName"/>, which is fixed
/// per class and ordered first.
/// </summary>
public abstract class Command
{
    /// <summary>
    /// Order -1 sorts ahead of the default 0, so the name is written before every other member.
    /// </summary>
    [JsonPropertyOrder(-1)]
    public string CommandName;

    protected Command(string c) => CommandName = c;
}

/// <summary>
/// Steer toward a point on the plane.
/// </summary>
public sealed class CourseCommand : Command
{
    public double TargetX, TargetZ;
    public CourseCommand() : base("course") { }
}

/// <summary><c>{ c: "stop" }</c> carries no other fields.</summary>
public sealed class StopCommand : Command
{
    public StopCommand() : base("stop") { }
}

/// <summary>
/// Face a yaw; <see cref="Yaw"/> is null when there is none, and is always
/// written.
/// </summary>
public sealed class FaceCommand : Command
{
    /// <summary>
    /// Never overrides any serializer-wide setting that drops nulls, so a missing yaw still appears
    /// as null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? Yaw;

    public FaceCommand() : base("face") { }
}
