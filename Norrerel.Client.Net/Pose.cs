namespace Norrerel.Client.Net
{
    /// <summary>Where one ship is and how it is moving.</summary>
    public sealed class Pose
    {
        /// <summary>
        /// Only X and Z are held, so a position has two coordinates, with no third axis.
        /// </summary>
        public double X, Z, Heading, Yaw, Vel, TurnRate;
    }
}
