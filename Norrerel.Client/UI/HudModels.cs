using System;
using System.Collections.Generic;
using UnityEngine;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// The portal's route card, in the order the player reads it.
    /// </summary>
    public sealed class PortalPrompt
    {
        /// <summary>
        /// Initialised empty rather than null, like the other string fields given a default in this
        /// file.
        /// </summary>
        public string Destination = "";

        public int Tier;

        public bool Ready;

        /// <summary>
        /// How long the hold has run, or <c>null</c> before it begins.
        /// </summary>
        public float? Focusing;

        public PortalBlock Blocked;

        /// <summary>
        /// The number that goes with <see cref="Blocked"/>, carried beside it rather than
        /// packed into it.
        /// </summary>
        public float BlockValue;

        /// <summary>
        /// An extra line for the card, or <c>null</c> when there is nothing to report.
        /// </summary>
        public string Note;
    }

    /// <summary>
    /// The HUD's star portal state, gathered for a fresh canvas.
    /// </summary>
    /// <remarks>
    /// Mutable rather than a value type because the presenter assembles it field by field.
    /// </remarks>
    public sealed class StarPortalHud
    {
        public string Phase = "";
        public string Tone = "";
        public string Title = "";
        public string Wave = "";
        public int Lives;
        /// <summary>
        /// Three when the presenter leaves it unset.
        /// </summary>
        public int MaxLives = 3;
        public bool LeaveHidden;
        public string Leave = "";
        /// <summary>
        /// Leaving asks for confirmation unless this is cleared.
        /// </summary>
        public bool LeaveConfirms = true;
        public string LeaveArmed = "";
        public bool BreakHidden;
    }

    /// <summary>
    /// One status effect on the targeted enemy, ready to paint.
    /// </summary>
    /// <remarks>
    /// Carries the icon id rather than its colours; where there is no icon for it the
    /// chip falls back to <c>FallbackLabel</c>.
    /// </remarks>
    public sealed class EffectChip
    {
        public string Id = "";

        /// <summary>
        /// A chip with no count set is a single stack.
        /// </summary>
        public int Stacks = 1;

        public float SecondsLeft;

        public bool Boon;

        /// <summary>
        /// May be null, unlike Id.
        /// </summary>
        public string FallbackLabel;
    }

    /// <summary>
    /// Everything the target readout paints, gathered in one place so a fresh canvas can
    /// rebuild the readout from nothing.
    /// </summary>
    public sealed class TargetReadout
    {
        public string Label = "";

        public string Stance = "";

        /// <summary>
        /// An unset readout shows a full bar and counts as in range.
        /// </summary>
        public float Fraction = 1f;

        public bool InRange = true;

        /// <summary>
        /// Nullable, so an absent value is kept apart from zero. The same holds for the shield and
        /// the maxima.
        /// </summary>
        public double? Health;

        public double? MaxHealth;

        public float ShieldFraction;

        public double? Shield;

        public double? MaxShield;

        public float Distance;

        /// <summary>
        /// Never null unless assigned so; the default is a shared empty array.
        /// </summary>
        public IReadOnlyList<EffectChip> Effects = Array.Empty<EffectChip>();
    }

    /// <summary>
    /// One ability button, with the timers the sweep and its label both read.
    /// </summary>
    /// <remarks>
    /// Cooldown and cast come plain, not normalised: the remaining time is what the label
    /// shows, and the total is what places the boundary.
    /// </remarks>
    public sealed class AbilitySlot
    {
        public string Id = "";

        public string FallbackLabel;

        public float Cooldown;

        public float CooldownTotal;

        public float Cast;

        public float CastTotal;
    }

    /// <summary>
    /// One side module's service pip and the text it shows.
    /// </summary>
    public sealed class SideModuleSlot
    {
        public bool Owned;

        public float WaitShare;

        public string TimeText = "";

        public string Short = "";

        public string Tip = "";
    }

    /// <summary>
    /// One line of a progress readout: a count with a reason can be said to be doing
    /// something, a bare count cannot.
    /// </summary>
    public sealed class HoldLine
    {
        public int Count;

        public string Label = "";

        public Color Colour = Color.white;
    }

    /// <summary>
    /// The identity and state of one group member.
    /// </summary>
    public sealed class GroupMemberView
    {
        public int Id;

        public string Name = "";

        /// <summary>
        /// Defaults to "warrior" when unset.
        /// </summary>
        public string ShipClass = "warrior";

        /// <summary>
        /// Where the member is, as the server reports it.
        /// </summary>
        public string SectorId = "";

        /// <summary>Empty when the sector id cannot be resolved.</summary>
        public string SectorLabel = "";

        /// <summary>
        /// Their hull and shield, 0–1.
        /// </summary>
        public float Hull = 1f;

        /// <summary>
        /// Full by default, like Hull.
        /// </summary>
        public float Shield = 1f;
    }

    /// <summary>
    /// A group, its members and the away-member rows shown beside it.
    /// </summary>
    public sealed class GroupView
    {
        public int Leader;

        /// <summary>
        /// Empty, not null, by default, as is Away.
        /// </summary>
        public IReadOnlyList<GroupMemberView> Members = Array.Empty<GroupMemberView>();

        public IReadOnlyList<string> Away = Array.Empty<string>();
    }

    public sealed class GroupInvite
    {
        public string FromName = "";
    }

    public sealed class GroupActionRequest
    {
        public GroupActionKind Kind;

        public string Name;

        public int Id;
    }

    /// <summary>
    /// What a training sortie has cost you.
    /// </summary>
    public sealed class DrillTally
    {
        public float Dealt;

        public float Taken;

        public int Alive;

        public int Total;

        public float Elapsed;
    }
}
