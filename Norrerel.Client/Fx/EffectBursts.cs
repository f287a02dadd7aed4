/*
 * Holds a flash colour and a ring colour for one burst kind, each converted from hex by
 * FxColor.Linear. Two shared instances, Fire and Ability, are built once as statics.
 */
using UnityEngine;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// Per-kind tint for the two burst flavours.
    /// </summary>
    public readonly struct BurstTint
    {
        public readonly Color Flash;
        public readonly Color Ring;

        public BurstTint(string flash, string ring)
        {
            Flash = FxColor.Linear(flash);
            Ring = FxColor.Linear(ring);
        }

        public static readonly BurstTint Fire    = new BurstTint("#ffd9a8", "#ff9a5c");
        public static readonly BurstTint Ability = new BurstTint("#b8fff1", "#3ee6c8");
    }
}
