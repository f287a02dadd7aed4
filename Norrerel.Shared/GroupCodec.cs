/*
 * Defines the group messages as plain objects. Each GroupAction subclass fixes its verb in Do
 * through the base constructor and adds only the fields that verb needs, such as a name to invite,
 * a member id to kick or an X/Z point to ping. GroupView describes the group with each member's
 * ship, hull, shield, position and sector, and GroupInvite names the sender of an invite.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Norrerel.Shared
{
    public abstract class GroupAction
    {
        /// <summary>
        /// Verb tag, set only by the constructor; JsonPropertyOrder(-1) places it ahead of the
        /// subclass's members when serialized.
        /// </summary>
        [JsonPropertyOrder(-1)] public string Do;
        protected GroupAction(string @do) { Do = @do; }
    }
    public sealed class GroupActionInvite : GroupAction
    {
        public string Name = "";
        public GroupActionInvite() : base("invite") { }
    }
    public sealed class GroupActionAccept : GroupAction
    {
        public GroupActionAccept() : base("accept") { }
    }
    public sealed class GroupActionDecline : GroupAction
    {
        public GroupActionDecline() : base("decline") { }
    }
    public sealed class GroupActionLeave : GroupAction
    {
        public GroupActionLeave() : base("leave") { }
    }
    public sealed class GroupActionKick : GroupAction
    {
        public int Id;
        public GroupActionKick() : base("kick") { }
    }
    public sealed class GroupActionDisband : GroupAction
    {
        public GroupActionDisband() : base("disband") { }
    }
    public sealed class GroupActionPing : GroupAction
    {
        public double X;
        public double Z;
        public GroupActionPing() : base("ping") { }
    }

    public sealed class GroupMember
    {
        public int Id;
        public string Name = "";
        public string ShipClass = "";
        public double Hull;
        public double Shield;
        public double X;
        public double Z;
        public string SectorId = "";
    }

    public sealed class GroupView
    {
        public int Leader;
        public List<GroupMember> Members = new List<GroupMember>();
        public List<string> Away = new List<string>();
    }

    public sealed class GroupInvite
    {
        public int From;
        public string FromName = "";
    }
}
