namespace Norrerel.Client.UI
{
    /// <summary>The glyphs <see cref="HudIcon"/> draws.</summary>
    public enum HudIconKind
    {
        Hamburger,
        Crosshair,
        Fire,
        Pilot,
        Galaxy,
        Map,
        Quest,
    }

    /// <summary>The corner <see cref="CutPanelBackground"/> takes off.</summary>
    public enum CutCorner
    {
        TopLeft,
        BottomRight,
    }

    /// <summary>What a <see cref="GroupActionRequest"/> asks of the group.</summary>
    public enum GroupActionKind
    {
        Invite,
        Accept,
        Decline,
        Leave,
        Kick,
        Disband,
    }
}
