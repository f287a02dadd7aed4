namespace Norrerel.Client.Core.Combat
{
    /// What the cursor is over: nothing to pick, a foe, or a friendly pilot.
    public enum AimKind
    {
        /// <summary>
        /// None leaves the system arrow, unless a bonus box is under the pointer.
        /// </summary>
        None,
        Foe,
        Friend,
    }
}
