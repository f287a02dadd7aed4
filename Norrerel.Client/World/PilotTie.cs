namespace Norrerel.Client.World
{
    /// <summary>How a remote pilot stands to the one we control: in our group, of our own
    /// side, or a foe.</summary>
    public enum PilotTie { Wing, Own, Foe }
}
