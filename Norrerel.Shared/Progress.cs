namespace Norrerel.Shared;

/// <summary>A position on a module's level line, for the HUD's XP
/// bar.</summary>
public sealed class ModuleProgress
{
    /// <summary>
    /// Same fields as LevelProgress, kept as a separate type.
    /// </summary>
    public double Level, Into, Span, Fraction;
}
