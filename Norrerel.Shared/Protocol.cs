/*
 * Declares the message classes the client and server exchange as JSON, each concrete subclass
 * fixing its type tag by passing a literal to its base constructor. ClientMessage subclasses
 * travel to the server and ServerMessage subclasses come back. Credentials and DrillAction are
 * smaller unions of the same shape, keyed by Kind and Do, and Command subclasses take their tag
 * the same way. Every member is a public field, so it reaches the JSON only under serializer
 * options that include fields. Members marked JsonIgnore with Condition Never are written even
 * when null, whatever default ignore condition the options set.
 */
using System.Buffers;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Norrerel.Shared;

// The client's wire protocol, JSON both ways. Every message is an object
// with a type tag, serialized ahead of the rest of its payload.

/// <summary>A wire message: the type tag every frame carries.</summary>
public abstract class WireMessage
{
    /// <summary>
    /// Set only through the constructor below, so a concrete message's tag follows from its runtime
    /// type; the field is not readonly, so code can still overwrite it after construction.
    /// </summary>
    [JsonPropertyOrder(-1)] public string Tag;
    protected WireMessage(string t) => Tag = t;
}

/// <summary>
/// Base for the messages the client sends; ProtocolConverters registers a separate converter for
/// it, so a value typed as ClientMessage is read with the client-side reader.
/// </summary>
public abstract class ClientMessage : WireMessage
{
    protected ClientMessage(string t) : base(t) { }
}

/// <summary>
/// Base for the messages the server sends, read through its own converter in ProtocolConverters.
/// </summary>
public abstract class ServerMessage : WireMessage
{
    protected ServerMessage(string t) : base(t) { }
}

/// <summary>
/// Unlike every other message here, this one takes its tag from the caller instead of fixing a
/// literal.
/// </summary>
public sealed class UnreadMessage : WireMessage
{
    public UnreadMessage(string t) : base(t) { }
}

/// <summary>The first frame of a connection.</summary>
public sealed class HelloMessage : ClientMessage
{
    /// <summary>
    /// Auth is itself a union: a CredentialsRegister, CredentialsPassword or CredentialsToken, told
    /// apart by its Kind field.
    /// </summary>
    public HelloMessage() : base("hello") { }
    public double Version;
    public Credentials? Auth;
    public string? Name;
    public PilotChoice? Pilot;
    public string? Look;
    public double? Release;
}

/// <summary>One numbered, tick-stamped player command; the ack rides the snapshot.</summary>
public sealed class CommandMessage : ClientMessage
{
    /// <summary>
    /// Seq and Tick are doubles, like most numbers in this protocol, rather than integer types.
    /// </summary>
    public CommandMessage() : base("cmd") { }
    public double Seq;
    public double Tick;
    /// <summary>
    /// No initializer, so a default-constructed message holds a null command until one is assigned;
    /// the Command subclasses below each carry their own tag.
    /// </summary>
    public Command Cmd;
}

public sealed class PingMessage : ClientMessage
{
    public PingMessage() : base("ping") { }
    public double Sent;
}

public sealed class ClanMessage : ClientMessage
{
    public ClanMessage() : base("clan") { }
    /// <summary>
    /// Starts as an empty ClanAction, so a new message never carries a null action.
    /// </summary>
    public ClanAction Act = new ClanAction();
}

public sealed class LookMessage : ClientMessage
{
    /// <summary>
    /// Look is always written, so clearing it sends an explicit null rather than leaving the member
    /// out.
    /// </summary>
    public LookMessage() : base("look") { }
    /// <summary>A look id.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string? Look;
}

/// <summary>The motion half of a ship snapshot: where a ship is and how it is pointed.</summary>
public class MotionSnapshot
{
    public double Id;
    public double X;
    public double Z;
    public double Heading;
    public double Yaw;
    public double Vel;
}

/// <summary>One ship as the snapshot carries it.</summary>
public sealed class ShipSnapshot : ShipState
{
    /// <summary>
    /// Id here is an int, whereas MotionSnapshot and most other snapshots carry Id as a double.
    /// </summary>
    public int Id;
    public double Hull;
    public double Shield;
    public double Energy;
}

/// <summary>A hostile ship in the snapshot.</summary>
public sealed class HostileSnapshot : MotionSnapshot
{
    public double M;
    public double H;
    public double? S;
    public List<EffectView>? Fx;
    public double? O;
}

/// <summary>One shot fired this tick.</summary>
public sealed class ShotEvent
{
    public double X;
    public double Z;
    public double Yaw;
    public double Speed;
    public double Range;
    public double Len;
    public double? W;
    public double Team;
    public double By;
    public bool? Rk;
    public double? Lt;
    public double? Tk;
    public double? Tid;
}

/// <summary>One damage or kill event this tick.</summary>
public sealed class HitEvent
{
    public double K;
    public double Id;
    public double X;
    public double Z;
    public double D;
    public bool? Kill;
    public bool? Ms;
    public bool? Cr;
    public bool? Dr;
    public bool? Bn;
    public double By;
    public Bounty? Reward;
}

/// <summary>What a kill paid: credits and XP.</summary>
public sealed class HitReward
{
    public double Credits;
    public double Xp;
}

/// <summary>One loot crate. K is its kind.</summary>
public sealed class LootSnapshot
{
    public double Id;
    public double X;
    public double Z;
    public double K;
}

/// <summary>What a haul yielded.</summary>
public sealed class HaulEvent
{
    public double Stars;
    public double Repair;
    public double Charge;
    public double Crystal;
    /// <summary>
    /// All three lists start empty, so JSON that omits one of them still leaves an empty list
    /// rather than null.
    /// </summary>
    public List<double> Kinds = new List<double>();
    public List<HaulItem> Items = new List<HaulItem>();
    public List<HaulItem> Mat = new List<HaulItem>();
}

public sealed class HaulItem
{
    public double K;
    public double N;
}

/// <summary>A ring in the local sector: X/Z its center, R its radius, F its fill, T its kind.</summary>
public sealed class RingSnapshot
{
    public double X;
    public double Z;
    public double R;
    public double F;
    public double T;
}

public sealed class GhostSnapshot
{
    public double Id;
    public double X;
    public double Z;
}

/// <summary>The moving numbers of the local player's own vitals.</summary>
public sealed class VitalsSnapshot
{
    public double Hull;
    public double Shield;
    public double MaxHull;
    public double MaxShield;
    public double RespawnIn;
    public double JumpIn;
    public double GateLock;
}

/// <summary>The moving numbers of the player's purse.</summary>
public sealed class PurseSnapshot
{
    public double Stars;
    public double Xp;
    public double Level;
    public double Kills;
    public double Tier;
    public double Points;
    public double Flight;
    public double Crystal;
    public double Rank;
}

/// <summary>Who a player is.</summary>
public sealed class PlayerInfo
{
    public int Id;
    /// <summary>
    /// Name and Ship default to empty strings, so they are never null unless the JSON sets them so;
    /// the remaining members are nullable and optional.
    /// </summary>
    public string Name = "";
    public string Ship = "";
    public string? Race;
    /// <summary>A look id.</summary>
    public string? Look;
    public double? Rank;
    public double? Scale;
    public string? Skin;
    public string? Clan;
}

/// <summary>The catalogue.</summary>
public sealed class CatalogueMessage : ServerMessage
{
    public CatalogueMessage() : base("catalogue") { }
    /// <summary>
    /// Rows has no initializer and stays unset until assigned or read.
    /// </summary>
    public CatalogueRows Rows;
}

/// <summary>The server's answer to hello.</summary>
public sealed class WelcomeMessage : ServerMessage
{
    /// <summary>
    /// The list members start empty, except Looks, which is nullable, so an absent Looks stays
    /// distinct from an empty one.
    /// </summary>
    public WelcomeMessage() : base("welcome") { }
    public double Version;
    public string? Token;
    public string Race = "";
    public string ShipClass = "";
    public int You;
    public double Tick;
    public double TickRate;
    public bool? Admin;
    public bool? Warp;
    public string Sector = "";
    public List<PlayerInfo> Players = new List<PlayerInfo>();
    public List<string>? Looks;
    public List<ShipSnapshot> Ships = new List<ShipSnapshot>();
}

/// <summary>The per-tick world snapshot.</summary>
public sealed class SnapshotMessage : ServerMessage
{
    public double Tick;
    /// <summary>
    /// Ack sits beside Tick in every snapshot; per CommandMessage's summary, this is where command
    /// acknowledgement travels.
    /// </summary>
    public double Ack;
    public bool Full;
    public List<ShipSnapshot> Ships = new List<ShipSnapshot>();
    public List<HostileSnapshot> Hostiles = new List<HostileSnapshot>();
    public List<ShotEvent> Shots = new List<ShotEvent>();
    public List<HitEvent> Hits = new List<HitEvent>();
    /// <summary>
    /// Vitals and Purse start as empty objects, so a snapshot that omits them still holds zeroed
    /// values rather than null.
    /// </summary>
    public VitalsSnapshot Vitals = new VitalsSnapshot();
    public PurseSnapshot Purse = new PurseSnapshot();
    public List<LootSnapshot> Loot = new List<LootSnapshot>();
    /// <summary>
    /// Haul is always written, so a snapshot with no haul says so with an explicit null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public HaulEvent? Haul;
    /// <summary>
    /// Drill has no Never marker, so under options that drop nulls it simply disappears when unset.
    /// </summary>
    public DrillTally? Drill;
    public double Mob;
    public double Arena;
    public List<AbilityView> Abil = new List<AbilityView>();
    public List<MainView> Main = new List<MainView>();
    public List<double> Mcd = new List<double>();
    public List<EffectView> Fx = new List<EffectView>();
    public List<RingSnapshot> Rings = new List<RingSnapshot>();
    public List<GhostSnapshot> Gh = new List<GhostSnapshot>();
    /// <summary>
    /// Placing the constructor after the fields changes nothing: field initializers run before the
    /// base constructor sets Tag.
    /// </summary>
    public SnapshotMessage() : base("snap") { }
}

/// <summary>A peer entering the client's field.</summary>
public sealed class JoinMessage : ServerMessage
{
    public JoinMessage() : base("join") { }
    /// <summary>
    /// Player and Ship both start as empty objects, so neither is null on a default-constructed
    /// join.
    /// </summary>
    public PlayerInfo Player = new PlayerInfo();
    public ShipSnapshot Ship = new ShipSnapshot();
}

public sealed class SectorMessage : ServerMessage
{
    public SectorMessage() : base("sector") { }
    /// <summary>The destination sector's key.</summary>
    public string Id = "";
}

/// <summary>The outfit panel's answer.</summary>
public sealed class OutfitMessage : ServerMessage
{
    public OutfitMessage() : base("outfit") { }
    /// <summary>
    /// Inventory, Loadout, the module and ability lists, MainXp and Ledger all start non-null;
    /// Bought, Stowed, Refused, Spin and Spins are the optional parts of the answer.
    /// </summary>
    public Inventory Inventory = new Inventory();
    public Loadout Loadout = new Loadout();
    public string? Bought;
    public double? Stowed;
    public string? Refused;
    public PortalSpin? Spin;
    public List<PortalSpin>? Spins;
    public List<string> MainModules = new List<string>();
    /// <summary>
    /// MainXp is keyed by string and holds double values.
    /// </summary>
    public Dictionary<string, double> MainXp = new Dictionary<string, double>();
    public List<string> Abilities = new List<string>();
    public CombatLedger Ledger = new CombatLedger();
}

public sealed class PortalMessage : ServerMessage
{
    public PortalMessage() : base("portal") { }
    public string? Event;
    public string? Refused;
    public PortalRunView? Run;
    /// <summary>
    /// Gates starts empty; Event, Refused and Run are nullable and may be absent.
    /// </summary>
    public List<PortalGate> Gates = new List<PortalGate>();
}

/// <summary>A peer left the field.</summary>
public sealed class LeaveMessage : ServerMessage
{
    public LeaveMessage() : base("leave") { }
    public int Id;
}

public sealed class ClanInfoMessage : ServerMessage
{
    public ClanInfoMessage() : base("clanInfo") { }
    public bool Member;
    public ClanView? Mine;
    public List<ClanCard>? List;
    public ClanCard? Detail;
    public string? Done;
    public string? Refused;
    /// <summary>
    /// Applied is never null by default, while Mine, List and Detail are nullable and optional.
    /// </summary>
    public List<string> Applied = new List<string>();
}

/// <summary>One pilot's clan just changed.</summary>
public sealed class ClanTagMessage : ServerMessage
{
    public ClanTagMessage() : base("clanTag") { }
    public int Id;
    /// <summary>
    /// Clan is always written, so a pilot leaving a clan comes through as an explicit null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string? Clan;
}

/// <summary>One pilot's look or paint just changed.</summary>
public sealed class RestyleMessage : ServerMessage
{
    public RestyleMessage() : base("restyle") { }
    public int Id;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string? Look;
    /// <summary>
    /// Ship, unlike Look and Skin on either side of it, lacks the Never marker, so a null Ship can
    /// be omitted while Look and Skin are still written as null.
    /// </summary>
    public string? Ship;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string? Skin;
}

/// <summary>A pilot's rank changed.</summary>
public sealed class RankMessage : ServerMessage
{
    public RankMessage() : base("rank") { }
    public int Id;
    public double Rank;
}

public sealed class GroupMessage : ServerMessage
{
    public GroupMessage() : base("group") { }
    /// <summary>
    /// Both Group and Invite are always written, so a null in either reaches the receiver
    /// explicitly.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public GroupView? Group;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public GroupInvite? Invite;
    public string? Refused;
}

/// <summary>A group ping.</summary>
public sealed class GroupPingMessage : ServerMessage
{
    public GroupPingMessage() : base("groupPing") { }
    public double X;
    public double Z;
    public int From;
    public string SectorId = "";
    public string FromName = "";
}

public sealed class PongMessage : ServerMessage
{
    public PongMessage() : base("pong") { }
    public double Sent;
}

public sealed class RestartMessage : ServerMessage
{
    public RestartMessage() : base("restart") { }
    public double Seconds;
}

/// <summary>Goodbye, with the reason.</summary>
public sealed class ByeMessage : ServerMessage
{
    public ByeMessage() : base("bye") { }
    public string Reason = "";
}

public abstract class Credentials
{
    /// <summary>
    /// Kind plays the role of Tag for the credentials union and is likewise ordered ahead of the
    /// other members.
    /// </summary>
    [JsonPropertyOrder(-1)] public string Kind;
    protected Credentials(string kind) => Kind = kind;
}

public sealed class CredentialsRegister : Credentials
{
    public CredentialsRegister() : base("register") { }
    public AccountDetails? Details;
    public string Username = "";
    /// <summary>
    /// Username and Password default to empty strings; Details is optional.
    /// </summary>
    public string Password = "";
}

public sealed class CredentialsPassword : Credentials
{
    public CredentialsPassword() : base("password") { }
    public string Username = "";
    public string Password = "";
}

public sealed class CredentialsToken : Credentials
{
    public CredentialsToken() : base("token") { }
    /// <summary>
    /// Token defaults to an empty string rather than null.
    /// </summary>
    public string Token = "";
}

public sealed class FireCommand : Command
{
    public FireCommand() : base("fire") { }
    public bool On;
    /// <summary>
    /// On is required; Burst is nullable and optional.
    /// </summary>
    public double? Burst;
}

public sealed class LockCommand : Command
{
    public LockCommand() : base("lock") { }
    /// <summary>
    /// Target is always written, so sending null is how a lock command carries no target.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? Target;
    public bool? Pilot;
}

public sealed class DrillMessage : ServerMessage
{
    public DrillMessage() : base("drill") { }
    /// <summary>
    /// Spec is always written, null included.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public DrillSpec? Spec;
}

public sealed class DrillCommand : Command
{
    public DrillCommand() : base("drill") { }
    /// <summary>
    /// Act is a DrillAction union; its subclass is named by the Do field, as Tag names a message.
    /// </summary>
    public DrillAction Act;
}

public abstract class DrillAction
{
    [JsonPropertyOrder(-1)] public string Do;
    protected DrillAction(string @do) => Do = @do;
}

public sealed class DrillActionStart : DrillAction
{
    public DrillActionStart() : base("start") { }
    public bool Respawn;
    /// <summary>
    /// Entries starts empty; Pilot is optional.
    /// </summary>
    public List<DrillEntry> Entries = new List<DrillEntry>();
    public RivalPilot? Pilot;
}

public sealed class DrillActionStop : DrillAction
{
    /// <summary>
    /// A stop carries nothing but its Do value.
    /// </summary>
    public DrillActionStop() : base("stop") { }
}

public sealed class UseModuleCommand : Command
{
    public UseModuleCommand() : base("use") { }
    public double Slot;
}

public sealed class LaserCommand : Command
{
    public LaserCommand() : base("laser") { }
    public double Tier;
}

public sealed class PickCommand : Command
{
    public PickCommand() : base("pick") { }
    public double Id;
}

public sealed class JumpCommand : Command
{
    public JumpCommand() : base("jump") { }
    public string To = "";
}

public sealed class WarpCommand : Command
{
    public WarpCommand() : base("warp") { }
    public string To = "";
}

/// <summary>Stow and buy at the station.</summary>
public sealed class DepotCommand : Command
{
    public DepotCommand() : base("depot") { }
    /// <summary>
    /// Act has no initializer, so it stays null until set.
    /// </summary>
    public DepotAction Act;
}

/// <summary>Fire a held ability slot.</summary>
public sealed class CastCommand : Command
{
    public CastCommand() : base("cast") { }
    public double Slot;
    /// <summary>
    /// Aim is always written, so a cast with no aim sends an explicit null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public CastAim? Aim;
}

public sealed class GroupCommand : Command
{
    public GroupCommand() : base("group") { }
    public GroupAction Act;
}

public sealed class PortalCommand : Command
{
    public PortalCommand() : base("portal") { }
    /// <summary>
    /// Do here is a plain string, not a nested union like DrillCommand's Act.
    /// </summary>
    public string Do = "";
}
