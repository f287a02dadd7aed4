namespace Norrerel.Client.UI
{
/// <summary>
/// What a minimap blip stands for, and so how it is drawn.
/// </summary>
public enum BlipKind
{
    Creature,
    Elite,
    Boss,
    Pilot,
    Criminal,
    GroupMember,
    Hostile,
    Fading,
    Ping,
    Portal,
    PortalLocked,
    PortalGate,
    PortalGateOutOfReach,
    BaseCore,
}
}
