/*
 * Exposes one public event per kind of server message, each with an internal Raise method that
 * invokes it only when it has subscribers, so raising an event nobody listens to does nothing.
 * Only code in this assembly can raise; interface code can only subscribe. Session subscribes to
 * Token, Roster and Closed: it stores each token, treats the first roster after a knock as signed
 * in, and reads a close before that roster as a sign-in refusal.
 */
using System;
using System.Collections.Generic;
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    /// <summary>Typed outputs of the link — one per server message that reaches interface code, so a
    /// subscriber never parses the wire.</summary>
    public sealed class LinkEvents
    {
        /// <summary>
        /// Carries the close reason; before the roster arrives, Session uses it to choose the
        /// character screen, the update prompt or the account screen, and it ignores closes after
        /// that.
        /// </summary>
        public event Action<string> Closed;
        /// <summary>A reconnect token sent by the server.</summary>
        public event Action<string> Token;
        public event Action<string, SectorCause> Sector;
        public event Action<string, string> Identity;
        public event Action<IReadOnlyList<string>> Looks;
        public event Action<bool> Admin;
        /// <summary>
        /// Handler delegates carry several values in one call, as the matching Raise methods show;
        /// Outfit delivers inventory, loadout, ledger and outcome together.
        /// </summary>
        public event OutfitHandler Outfit;
        /// <summary>
        /// Gives the player's own id with the full player list; Session takes its first arrival
        /// after a knock as the moment the player is in the room.
        /// </summary>
        public event RosterHandler Roster;
        public event Action<PlayerInfo> Join;
        public event Action<int> Leave;
        public event Action<int, string> Restyle;
        public event Action<int, string, string> Reskin;
        public event Action<int, int> Rank;
        public event Action<ClanInfoMessage> ClanInfo;
        public event Action<BazaarInfoMessage> BazaarInfo;
        public event Action<int, string> ClanTag;
        /// <summary>
        /// Each Raise checks for subscribers before invoking; a handler that throws passes the
        /// exception back to whoever raised the event.
        /// </summary>
        internal void RaiseClanInfo(ClanInfoMessage info) { if (ClanInfo != null) ClanInfo(info); }
        internal void RaiseBazaarInfo(BazaarInfoMessage info) { if (BazaarInfo != null) BazaarInfo(info); }
        internal void RaiseClanTag(int id, string tag) { if (ClanTag != null) ClanTag(id, tag); }
        public event Action<BoardMessage> Board;
        internal void RaiseBoard(BoardMessage board) { if (Board != null) Board(board); }
        public event GroupHandler Group;
        public event Action<GroupPingMessage> GroupPing;
        public event WorldHandler World;
        public event CombatHandler Combat;
        public event EconomyHandler Economy;
        public event Action<DrillSpec> Drill;
        public event Action<PortalMessage> Portal;
        public event Action<CatalogueRows> Catalogue;
        public event Action<string> UpdateRequired;

        /// <summary>An admin restart, in seconds.</summary>
        public event Action<double> Restart;

        internal void RaiseClosed(string reason) { if (Closed != null) Closed(reason); }
        internal void RaiseToken(string token) { if (Token != null) Token(token); }
        internal void RaiseSector(string id, SectorCause cause) { if (Sector != null) Sector(id, cause); }
        internal void RaiseIdentity(string race, string shipClass) { if (Identity != null) Identity(race, shipClass); }
        internal void RaiseAdmin(bool admin) { if (Admin != null) Admin(admin); }
        /// <summary>
        /// Looks is the only raise that replaces a null argument, here with an empty list, so its
        /// subscribers never get null; every other raise passes its arguments through as given.
        /// </summary>
        internal void RaiseLooks(IReadOnlyList<string> looks) { if (Looks != null) Looks(looks ?? (IReadOnlyList<string>)Array.Empty<string>()); }
        internal void RaiseOutfit(Inventory inventory, Loadout loadout, CombatLedger ledger, OutfitOutcome outcome) { if (Outfit != null) Outfit(inventory, loadout, ledger, outcome); }
        internal void RaiseRoster(int self, IReadOnlyList<PlayerInfo> players) { if (Roster != null) Roster(self, players); }
        internal void RaiseJoin(PlayerInfo player) { if (Join != null) Join(player); }
        internal void RaiseLeave(int id) { if (Leave != null) Leave(id); }
        internal void RaiseRestyle(int id, string look) { if (Restyle != null) Restyle(id, look); }
        internal void RaiseReskin(int id, string ship, string skin) { if (Reskin != null) Reskin(id, ship, skin); }
        internal void RaiseRank(int id, int rank) { if (Rank != null) Rank(id, rank); }
        internal void RaiseGroup(GroupView group, GroupInvite invite, string refused) { if (Group != null) Group(group, invite, refused); }
        internal void RaiseGroupPing(GroupPingMessage ping) { if (GroupPing != null) GroupPing(ping); }
        /// <summary>
        /// Delivers one tick's ship and hostile snapshots in a single call, so a subscriber sees
        /// both lists for the same tick.
        /// </summary>
        internal void RaiseWorld(int tick, IReadOnlyList<ShipSnapshot> ships, IReadOnlyList<HostileSnapshot> hostiles) { if (World != null) World(tick, ships, hostiles); }
        internal void RaiseCombat(IReadOnlyList<ShotEvent> shots, IReadOnlyList<HitEvent> hits, VitalsSnapshot vitals, IReadOnlyList<EffectView> fx) { if (Combat != null) Combat(shots, hits, vitals, fx); }
        internal void RaiseEconomy(IReadOnlyList<LootSnapshot> loot, PurseSnapshot purse, HaulEvent haul, bool full) { if (Economy != null) Economy(loot, purse, haul, full); }
        internal void RaiseDrill(DrillSpec spec) { if (Drill != null) Drill(spec); }
        internal void RaisePortal(PortalMessage portal) { if (Portal != null) Portal(portal); }
        internal void RaiseCatalogue(CatalogueRows rows) { if (Catalogue != null) Catalogue(rows); }
        internal void RaiseUpdateRequired(string version) { if (UpdateRequired != null) UpdateRequired(version); }
        internal void RaiseRestart(double seconds) { if (Restart != null) Restart(seconds); }
    }
}
