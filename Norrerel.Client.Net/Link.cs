/*
 * Keeps one pilot's connection to the game server and predicts that pilot's ship locally between
 * server snapshots. Intent changes become commands stamped with the next client tick and are held
 * until a snapshot acknowledges them. Each snapshot trims acknowledged commands and compares the
 * server's position with the recorded frame for that tick. If they disagree, the remaining
 * commands are replayed from the server's state up to the client tick, and the result is left as a
 * pending correction plus a render offset that decays over time. The client tick is kept a
 * round-trip-derived lead ahead of the server. A lost connection is retried with exponential
 * backoff unless the link was closed, never welcomed, or told goodbye for a reason other than a
 * restart.
 */
using System;
using System.Collections.Generic;
using Norrerel.Shared;
using Js = Norrerel.Shared.JsNumbers;

namespace Norrerel.Client.Net
{
    /// <summary>
    /// One bounded-history, bounded-step reconciliation: the reconnect window,
    /// the predict history, the safety lead, the agreement epsilon.
    /// </summary>
    public sealed class Link
    {
        /// <summary>
        /// Backoff delay is min(8000, 1000·2^retries), so retries 0, 1, 2 and 3 wait 1000, 2000,
        /// 4000 and 8000 ms, and every later retry also waits 8000 ms.
        /// </summary>
        public const double ReconnectBaseMs = 1000;
        public const double ReconnectMaxMs = 8000;
        /// <summary>
        /// Size of the frame ring, indexed by tick mod 128, and also the cap on held unacknowledged
        /// commands; a frame older than 128 ticks is overwritten, which is why every lookup checks
        /// frame.Tick.
        /// </summary>
        public const int History = 128;
        /// <summary>
        /// Added on top of the round trip in ticks, and the whole lead while no RTT has been
        /// measured yet.
        /// </summary>
        public const int LeadSafetyTicks = 2;

        // How much round trip the client may move the lead estimate without its
        // board changing.
        const double LeadMarginMs = 8;

        // Patience for moving a board: to a larger one quickly, to a smaller one
        // only after a sustained stretch.
        const int LeadRaisePatience = 10;
        /// <summary>
        /// Counted in Lead() calls: a larger candidate wins after 10 consecutive calls, a smaller
        /// one only after 60.
        /// </summary>
        const int LeadLowerPatience = 60;
        /// <summary>
        /// Number of snapshots in which the client must run more than one tick past its target
        /// before clientTick is pulled back by one.
        /// </summary>
        const int ClockLowerPatience = 20;

        // Below this, the prediction is taken to agree with the server.
        const double AgreementEpsilon = 0.05;

        // An error past this snaps instead of being smoothed away.
        const double SnapDistance = 120;
        /// <summary>
        /// The render offset is scaled by e^(-9·dt) each call; at dt = 1/60 that is about 0.86 per
        /// frame, and after 0.1 s about 0.41 of the offset remains.
        /// </summary>
        const double SmoothingRate = 9;
        /// <summary>
        /// Smaller facing changes than this, measured with Rules.AngleDelta, are not resent to the
        /// server.
        /// </summary>
        const double FacingEpsilon = 0.003;

        /// <summary>
        /// Predicted frames, one per client tick, filled by RecordTick and rewritten by ReplayFrom.
        /// </summary>
        readonly Frame[] history = new Frame[History];
        /// <summary>
        /// Kept in issue order; Reconcile trims from the front while Seq ≤ ack, so it expects Seq
        /// to rise along the list.
        /// </summary>
        readonly List<Unacked> unacked = new List<Unacked>();
        /// <summary>
        /// Workspace the replay steps the ship in.
        /// </summary>
        readonly ShipState scratch = Rules.CreateShipState(0, 0, 0);
        /// <summary>
        /// Holds the replayed result until TakeCorrection copies it out; hasPending says whether it
        /// is current.
        /// </summary>
        readonly ShipState pending = Rules.CreateShipState(0, 0, 0);

        string url;
        Identity identity;
        Connection connection;
        MovementConfig config;
        LinkEvents handlers;

        /// <summary>
        /// Set from the welcome and used by IdentityNow, so every reconnect after the first welcome
        /// resumes with it.
        /// </summary>
        string token;
        /// <summary>
        /// Set only by Close; once true it blocks every reconnect path.
        /// </summary>
        bool closing;
        /// <summary>
        /// Deadline on the Js.PerformanceNow clock; non-null means a retry is waiting, which
        /// Reconnecting reports.
        /// </summary>
        double? retryAt;
        /// <summary>
        /// Exponent of the backoff; reset to zero by each welcome.
        /// </summary>
        int retries;

        bool hasPending;
        /// <summary>
        /// The pilot id from the welcome; while it is 0, ScheduleReconnect refuses to retry.
        /// </summary>
        int you;

        // The last predicted tick; a command is stamped with the one after it.
        int clientTick;
        /// <summary>
        /// Server tick of the last snapshot used; a replay starts one tick after it.
        /// </summary>
        int lastServerTick;

        // The round trip in ticks the lead is held at, the candidate it may move
        // to, and how long each stretch has lasted.
        int? leadTrip;
        int leadCandidate;
        int leadCandidateFor;
        /// <summary>
        /// Counts snapshots with the client ahead of its band; it climbs by one when ahead and
        /// drains by one when in band.
        /// </summary>
        int aheadFor;
        string sectorId = "";
        Func<ISocketTransport> transportFactory;

        /// <summary>
        /// Set by the welcome and cleared on loss; RecordTick, SyncIntent and Reconcile do nothing
        /// without it.
        /// </summary>
        bool started;
        /// <summary>
        /// Set by the first snapshot after a welcome; player requests need both started and synced.
        /// </summary>
        bool synced;
        /// <summary>
        /// Set by Resync so the next snapshot rebases instead of replaying; Update clears it once
        /// resynced shows the rebase happened.
        /// </summary>
        bool stalled;
        bool resynced;

        /// <summary>
        /// What was last sent to the server; SyncIntent compares against these so only changes go
        /// out, and Reopen resets them so a fresh connection is sent the current intent again.
        /// </summary>
        double sentTargetX;
        double sentTargetZ;
        bool sentHasTarget;
        double? sentFaceYaw;
        bool sentFiring;
        int? sentLock;
        bool sentLockPilot;

        /// <summary>
        /// The visual offset between where the ship is drawn and where it is predicted; it decays
        /// in GetRenderOffset.
        /// </summary>
        double offsetX;
        double offsetZ;
        /// <summary>
        /// Offsets from replays since the last TakeCorrection; they are added to offsetX/offsetZ
        /// when the correction is taken.
        /// </summary>
        double pendingOffsetX;
        double pendingOffsetZ;
        /// <summary>
        /// A pending snap drops the existing offset instead of adding to it.
        /// </summary>
        bool pendingSnap;

        LinkStatus status;
        string byeReason;

        /// <summary>
        /// Counters reported only through Stats.
        /// </summary>
        int corrections;
        int resyncs;
        int snaps;
        int clockUp;
        int clockDown;
        double worstError;
        int population;

        // The live world's effects and the outfit's ability ids.
        IReadOnlyList<EffectView> effectRows = Array.Empty<EffectView>();
        IReadOnlyList<string> abilityIds = Array.Empty<string>();

        // The outfit's main modules and their XP.
        IReadOnlyList<string> mainIds = Array.Empty<string>();
        IReadOnlyDictionary<string, double> mainXpRows = new Dictionary<string, double>();

        // The live state of the same, from the snapshot.
        IReadOnlyList<AbilityView> abilityRows = Array.Empty<AbilityView>();
        IReadOnlyList<MainView> mainRows = Array.Empty<MainView>();

        // The boards the tick snapshot carries for this pilot, replaced
        // wholesale.
        int mainArena;
        IReadOnlyList<double> moduleCd = Array.Empty<double>();
        IReadOnlyList<GhostSnapshot> ghostRows = Array.Empty<GhostSnapshot>();
        IReadOnlyList<RingSnapshot> ringRows = Array.Empty<RingSnapshot>();

        // The drill run and its tally.
        DrillSpec drillSpec;
        DrillTally drillTally;
        /// <summary>
        /// Defaults to 1 so Flying returns the plain config until a snapshot says otherwise.
        /// </summary>
        double mobility = 1;

        /// <summary>
        /// Reused buffers for Flying, so no new objects are built when mobility is below one.
        /// </summary>
        readonly MovementConfig hindered = Rules.ScratchMovement();
        readonly EffectMods mods = Rules.ClearMods();

        // The reason of the last close, for the stats.
        string closedReason = "";

        /// <summary>
        /// Opens the connection straight away, and fills the ring first so no slot is null when
        /// frames arrive.
        /// </summary>
        public Link(string url, Identity identity, MovementConfig config, LinkEvents handlers, Func<ISocketTransport> transportFactory = null)
        {
            this.url = url;
            this.identity = identity;
            this.config = config;
            this.handlers = handlers;
            this.transportFactory = transportFactory;
            // Each new Frame starts at Tick -1, so no real tick matches a slot that was never
            // recorded.
            for (var i = 0; i < History; i += 1) history[i] = new Frame();
            connection = Connect();
        }

        Connection Connect()
        {
            // Receive handles every server message and Lost handles the close; both run against
            // this Link's state.
            var c = new Connection(url, IdentityNow(), Receive, Lost, transportFactory);
            c.Open();
            return c;
        }

        /// <summary>
        /// Before any welcome the original identity is sent; afterwards the stored token stands in
        /// for the credentials.
        /// </summary>
        Identity IdentityNow() =>
            token == null ? identity

            // A resumption still carries the pilot.
            : Identity.WithCredentials(new CredentialsToken { Token = token }, identity.Pilot);

        /// <summary>
        /// Pumps the connection, ends a finished stall, and fires a due retry.
        /// </summary>
        public void Update()
        {
            connection.Update();
            // resynced is set only by a stalled Reconcile, so seeing it here means the rebase has
            // happened and later snapshots can reconcile normally.
            if (resynced)
            {
                stalled = false;
                resynced = false;
            }
            // retryAt is left set while hidden, so the retry fires on the first Update after the
            // tab becomes visible.
            if (retryAt is double deadline && Js.PerformanceNow() >= deadline)
            {
                // A hidden tab keeps its retry pending.
                if (Hidden?.Invoke() == true) return;
                // Cleared before reopening, so a gated reopen is not fired a second time.
                retryAt = null;
                ReopenUnlessUpdated();
            }
        }

        /// <summary>
        /// Marks the link closed, maybe asks for an update, and schedules a retry where allowed.
        /// </summary>
        void Lost(string reason)
        {
            // The server's parting word wins over the socket's.
            var after = byeReason ?? reason;

            // A deploy that changed the wire asks for an update.
            var required = Freshness.MismatchVersion(after);
            if (required != null) handlers.RaiseUpdateRequired(required);

            // Read before started is cleared, to tell a lost live session from a failed reconnect
            // attempt.
            var wasLive = started;
            status = LinkStatus.Closed;

            closedReason = after;
            started = false;
            synced = false;
            var willRetry = ScheduleReconnect();
            // A reconnect attempt that fails and will be retried stays silent; Closed is raised
            // once for the live session, or when retrying stops.
            if (wasLive || !willRetry) handlers.RaiseClosed(after);
        }

        bool ScheduleReconnect()
        {
            // No retry after Close, or before any welcome gave the pilot an id.
            if (closing || you == 0) return false;
            if (byeReason is string reason)
            {
                // A goodbye stops retries unless its reason is exactly "server restarting".
                if (reason != "server restarting") return false;
            }

            // retries is read before it is incremented, so the first retry waits 1000 ms.
            var delay = Math.Min(ReconnectMaxMs, ReconnectBaseMs * Math.Pow(2, retries));
            retries += 1;
            retryAt = Js.PerformanceNow() + delay;
            return true;
        }

        /// <summary>
        /// The reopen seam: when set, a due retry is handed to it, and it decides
        /// whether and when the socket opens again.
        /// </summary>
        public Action<Action> ReconnectGate;

        public Func<bool> Hidden;

        /// <summary>
        /// Reopens at once, or hands the reopen to ReconnectGate.
        /// </summary>
        void ReopenUnlessUpdated()
        {
            var gate = ReconnectGate;
            if (gate == null)
            {
                Reopen();
                return;
            }

            gate(() =>
            {
                // The gate may run the reopen later, so closing is checked again at that point.
                if (closing) return;
                Reopen();
            });
        }

        public bool Restarting => byeReason == "server restarting";

        /// <summary>
        /// Drops all state from the old connection before connecting again; clientTick and
        /// lastServerTick are left as they are until the next welcome sets them.
        /// </summary>
        void Reopen()
        {
            if (closing) return;

            byeReason = null;
            status = LinkStatus.Connecting;
            // Commands for the old connection are discarded, not replayed.
            unacked.Clear();
            hasPending = false;
            pendingOffsetX = 0;
            pendingOffsetZ = 0;
            pendingSnap = false;
            sentHasTarget = false;
            sentFaceYaw = null;
            sentFiring = false;
            sentLock = null;
            sentLockPilot = false;
            // Clearing leadTrip makes Lead() take the next RTT measurement directly, without
            // patience.
            leadTrip = null;
            leadCandidateFor = 0;
            aheadFor = 0;
            stalled = false;
            resynced = false;

            connection = Connect();
        }

        public bool Live => status == LinkStatus.Live;

        /// <summary>
        /// Call after the simulation stalled: the next snapshot rebases the clock
        /// instead of replaying the gap.
        /// </summary>
        public void Resync()
        {
            if (!started) return;

            stalled = true;
            // Pings sent before the stall would measure the stall itself as round trip.
            connection.ForgetPingsInFlight();
            hasPending = false;
            pendingOffsetX = 0;
            pendingOffsetZ = 0;
            pendingSnap = false;
            offsetX = 0;
            offsetZ = 0;
        }

        public bool Reconnecting => retryAt.HasValue;

        public string Sector => sectorId;

        public int Id => you;

        /// <summary>
        /// Lead here is the current gap in ticks between the predicted and the last server tick.
        /// </summary>
        public LinkStats Stats() => new LinkStats
        {
            Status = status,
            Rtt = connection.Rtt,
            Lead = clientTick - lastServerTick,
            Corrections = corrections,
            Resyncs = resyncs,
            Snaps = snaps,
            WorstError = worstError,
            ClockUp = clockUp,
            ClockDown = clockDown,
            Players = population,
            Reason = closedReason,
        };

        public void RequestJump(string to)
        {
            // Before the first snapshot there is no reconciled state for the command to apply to.
            if (!started || !synced) return;
            Issue(new JumpCommand { To = to });
        }

        public void RequestWarp(string to)
        {
            if (!started || !synced) return;
            Issue(new WarpCommand { To = to });
        }

        public void RequestPortal(string what)
        {
            if (!started || !synced) return;
            Issue(new PortalCommand { Do = what });
        }

        /// <summary>
        /// Fire an ability by slot, aimed by the caller. Every rule is the
        /// server's: a slot it does not accept simply fails.
        /// </summary>
        public void RequestCast(int slot, CastAim aim)
        {
            if (!started || !synced) return;
            Issue(new CastCommand { Slot = slot, Aim = aim });
        }

        public void RequestDepot(DepotAction action)
        {
            if (!started || !synced) return;
            Issue(new DepotCommand { Act = action });
        }

        public void RequestGroup(GroupAction action)
        {
            if (!started || !synced) return;
            Issue(new GroupCommand { Act = action });
        }

        // A ping is an ordinary group action.
        public void RequestGroupPing(float x, float z) =>
            RequestGroup(new GroupActionPing { X = x, Z = z });

        // Both carry the pilot's own wire form (`RivalPilot`) rather than a
        // shared-layer spec.
        public void RequestDrill(List<DrillEntry> entries, bool respawn, RivalPilot pilot)
        {
            if (!started || !synced) return;
            Issue(new DrillCommand { Act = new DrillActionStart { Entries = entries, Respawn = respawn, Pilot = pilot } });
        }

        public void RequestDrillStop()
        {
            if (!started || !synced) return;
            Issue(new DrillCommand { Act = new DrillActionStop() });
        }

        public void Look(string look)
        {
            connection?.Look(look);
        }

        public void Board(string kind)
        {
            connection?.Board(kind);
        }

        public void Clan(ClanAction act)
        {
            connection?.Clan(act);
        }

        public void Bazaar()
        {
            connection?.Bazaar();
        }

        public void Close()
        {
            // Set before closing the connection, so Lost and any pending gate callback skip
            // reconnecting.
            closing = true;
            retryAt = null;
            connection.Close();
        }

        /// <summary>Call once per simulated tick, after stepping: snapshot the state.</summary>
        public void RecordTick(ShipState state, double? faceYaw)
        {
            if (!started) return;

            // The tick is advanced before it is recorded, so clientTick always names the newest
            // recorded frame.
            clientTick += 1;
            // Mod wraps into the ring; tick 130 lands in slot 2.
            var frame = history[Mod(clientTick, History)];
            frame.Tick = clientTick;
            frame.FaceYaw = faceYaw;
            Rules.CopyShipState(state, frame.State);
        }

        /// <summary>
        /// Call once per simulated tick, before stepping: send the course, facing,
        /// fire and lock the pilot wants wherever they differ from what was last sent.
        /// </summary>
        public void SyncIntent(ShipState state, double? facing, bool firing, int? burst, int? lockTarget, bool lockPilot)
        {
            if (!started) return;

            // A course goes out when a target appears or moves; unchanged targets are not resent.
            if (state.HasTarget && (!sentHasTarget || state.TargetX != sentTargetX || state.TargetZ != sentTargetZ))
            {
                Issue(new CourseCommand { TargetX = state.TargetX, TargetZ = state.TargetZ });
                sentTargetX = state.TargetX;
                sentTargetZ = state.TargetZ;
            }
            else if (!state.HasTarget && sentHasTarget)
            {
                Issue(new StopCommand());
            }
            // Recorded every tick, so a target that appears again after a stop is sent again.
            sentHasTarget = state.HasTarget;

            if (FacingChanged(sentFaceYaw, facing))
            {
                Issue(new FaceCommand { Yaw = facing });
                sentFaceYaw = facing;
            }

            if (firing != sentFiring)
            {
                // Burst is only sent along with a change of the fire state.
                Issue(new FireCommand { On = firing, Burst = burst });
                sentFiring = firing;
            }

            if (lockTarget != sentLock || lockPilot != sentLockPilot)
            {
                Issue(new LockCommand { Target = lockTarget, Pilot = lockPilot });
                sentLock = lockTarget;
                sentLockPilot = lockPilot;
            }
        }

        /// <summary>Consume a pending correction (already stepped, idle-clamped and facing-resolved).</summary>
        public bool TakeCorrection(ShipState into)
        {
            // Replaces the caller's state with the replayed state but keeps the caller's own move
            // target.
            if (!hasPending) return false;

            var targetX = into.TargetX;
            var targetZ = into.TargetZ;
            var hasTarget = into.HasTarget;
            Rules.CopyShipState(pending, into);
            into.TargetX = targetX;
            into.TargetZ = targetZ;
            into.HasTarget = hasTarget;

            // A snap throws away any remaining smoothing so the ship jumps to the corrected
            // position.
            if (pendingSnap)
            {
                offsetX = 0;
                offsetZ = 0;
            }
            offsetX += pendingOffsetX;
            offsetZ += pendingOffsetZ;
            pendingOffsetX = 0;
            pendingOffsetZ = 0;
            pendingSnap = false;
            hasPending = false;
            return true;
        }

        /// <summary>
        /// Decays the offset by dt and returns it; the caller adds it to the drawn position.
        /// </summary>
        public RenderOffset GetRenderOffset(double dt)
        {
            var k = Math.Exp(-SmoothingRate * dt);
            offsetX *= k;
            offsetZ *= k;
            // Tiny offsets are zeroed so the decay ends instead of shrinking forever.
            if (Math.Abs(offsetX) < 0.001) offsetX = 0;
            if (Math.Abs(offsetZ) < 0.001) offsetZ = 0;
            return new RenderOffset { X = offsetX, Z = offsetZ };
        }

        void Issue(Command cmd)
        {
            // Stamped with the tick the next RecordTick will record, which is the tick the replay
            // applies it on.
            var tick = clientTick + 1;
            var seq = connection.Command(cmd, tick);

            unacked.Add(new Unacked { Seq = seq, Tick = tick, Cmd = cmd });
            // Beyond 128 held commands the oldest is dropped and never replayed.
            if (unacked.Count > History) unacked.RemoveAt(0);
        }

        void Receive(ServerMessage message)
        {
            switch (message)
            {
                case CatalogueMessage catalogue:
                    handlers.RaiseCatalogue(catalogue.Rows);
                    break;
                case WelcomeMessage welcome:
                    you = welcome.You;
                    sectorId = welcome.Sector;
                    // A successful welcome restarts the backoff from its base.
                    retries = 0;
                    if (!string.IsNullOrEmpty(welcome.Token))
                    {
                        token = welcome.Token;
                        handlers.RaiseToken(welcome.Token);
                    }
                    lastServerTick = (int)welcome.Tick;
                    // Starts two ticks ahead, the same lead Lead() gives with no RTT; a welcome at
                    // tick 500 sets clientTick to 502, so the first recorded frame is 503.
                    clientTick = (int)welcome.Tick + 2;
                    population = welcome.Players.Count;
                    status = LinkStatus.Live;
                    started = true;
                    handlers.RaiseRoster(welcome.You, welcome.Players);
                    handlers.RaiseIdentity(welcome.Race, welcome.ShipClass);
                    handlers.RaiseLooks(welcome.Looks);
                    handlers.RaiseAdmin(welcome.Admin == true || welcome.Warp == true);
                    handlers.RaiseSector(welcome.Sector, SectorCause.Handshake);
                    break;
                case JoinMessage join:
                    population += 1;
                    handlers.RaiseJoin(join.Player);
                    break;
                case LeaveMessage leave:
                    // Clamped so a leave without a matching join cannot push the count below zero.
                    population = Math.Max(0, population - 1);
                    handlers.RaiseLeave(leave.Id);
                    break;
                case RestyleMessage restyle:
                    handlers.RaiseRestyle(restyle.Id, restyle.Look);

                    // After the look, so the reskin lands on the restyled hull.
                    handlers.RaiseReskin(restyle.Id, restyle.Ship, restyle.Skin);
                    break;
                case RankMessage rank:
                    handlers.RaiseRank(rank.Id, (int)rank.Rank);
                    break;
                case ClanInfoMessage info:
                    handlers.RaiseClanInfo(info);
                    break;
                case BazaarInfoMessage info:
                    handlers.RaiseBazaarInfo(info);
                    break;
                case ClanTagMessage tag:
                    handlers.RaiseClanTag(tag.Id, tag.Clan);
                    break;
                case BoardMessage board:
                    handlers.RaiseBoard(board);
                    break;
                case GroupMessage group:
                    handlers.RaiseGroup(group.Group, group.Invite, group.Refused);
                    break;
                case GroupPingMessage ping:
                    handlers.RaiseGroupPing(ping);
                    break;
                case SnapshotMessage snap:
                    effectRows = snap.Fx;
                    mobility = snap.Mob;
                    abilityRows = snap.Abil;
                    mainRows = snap.Main;
                    mainArena = (int)snap.Arena;

                    // The cooldown list is the snapshot's, not the reconciliation's.
                    moduleCd = snap.Mcd;

                    ghostRows = snap.Gh;
                    ringRows = snap.Rings;
                    // Reconciled before synced is set and before the world is raised, so handlers
                    // see the reconciled state.
                    Reconcile((int)snap.Tick, snap.Ack, snap.Ships);
                    synced = true;
                    handlers.RaiseWorld((int)snap.Tick, snap.Ships, snap.Hostiles);
                    handlers.RaiseCombat(snap.Shots, snap.Hits, snap.Vitals, snap.Fx);
                    handlers.RaiseEconomy(snap.Loot, snap.Purse, snap.Haul, snap.Full);

                    drillTally = snap.Drill;
                    break;
                case OutfitMessage outfit:
                    abilityIds = outfit.Abilities;
                    mainIds = outfit.MainModules;
                    mainXpRows = outfit.MainXp;
                    handlers.RaiseOutfit(outfit.Inventory, outfit.Loadout, outfit.Ledger, new OutfitOutcome
                    {
                        Bought = outfit.Bought,
                        Refused = outfit.Refused,
                        Stowed = outfit.Stowed,
                        Spin = outfit.Spin,
                        Spins = outfit.Spins,
                    });
                    break;
                case SectorMessage sector:
                    sectorId = sector.Id;
                    handlers.RaiseSector(sector.Id, SectorCause.Jump);
                    break;
                case DrillMessage drill:
                    drillSpec = drill.Spec;
                    handlers.RaiseDrill(drill.Spec);
                    break;
                case PortalMessage portal:
                    handlers.RaisePortal(portal);
                    break;
                case RestartMessage restart:
                    handlers.RaiseRestart(restart.Seconds);
                    break;
                case ByeMessage bye:
                    // Stored for Lost, which prefers this reason over the socket's, and for
                    // Restarting and ScheduleReconnect.
                    byeReason = bye.Reason;
                    closedReason = bye.Reason;
                    break;
            }
        }

        /// <summary>
        /// Compares the server's state of this pilot's ship with the prediction for that tick and
        /// replays if they differ.
        /// </summary>
        void Reconcile(int serverTick, double ack, List<ShipSnapshot> ships)
        {
            if (!started) return;

            ShipSnapshot own = null;
            for (var i = 0; i < ships.Count; i += 1)
            {
                if (ships[i].Id == you)
                {
                    own = ships[i];
                    break;
                }
            }
            // A snapshot without the pilot's ship changes nothing, not even the acknowledged
            // commands.
            if (own == null) return;

            while (unacked.Count > 0 && unacked[0].Seq <= ack)
            {
                unacked.RemoveAt(0);
            }

            if (stalled)
            {
                // A rebase, for the one thing that legitimately opens a gap: a
                // simulation that stalled and would otherwise replay all of it.
                if (!resynced) resyncs += 1;
                resynced = true;
                // The clock jumps straight to server tick plus lead instead of stepping one tick
                // at a time through AlignClock.
                lastServerTick = serverTick;
                clientTick = serverTick + Lead();
                aheadFor = 0;
                // Passing no previous position makes ReplayFrom count and apply a snap.
                ReplayFrom(own, false, 0, 0);
                return;
            }

            // Read before AlignClock, which may move clientTick and so change which frame counts
            // as current.
            var hadPrediction = CurrentPredicted(out var beforeX, out var beforeZ);
            var frame = history[Mod(serverTick, History)];

            // A match means this tick is still in the ring, so the server's position can be
            // compared with what was predicted for it.
            if (frame.Tick == serverTick)
            {
                var error = Js.Hypot(own.X - frame.State.X, own.Z - frame.State.Z);
                if (error > worstError) worstError = error;

                lastServerTick = serverTick;
                AlignClock(serverTick);

                // Within 0.05 the prediction stands; the clock is still aligned and the commands
                // still trimmed.
                if (error <= AgreementEpsilon) return;
                corrections += 1;
            }
            else
            {
                // The tick was overwritten or never recorded, so a full replay is needed and it is
                // counted as a resync.
                lastServerTick = serverTick;
                AlignClock(serverTick);
                resyncs += 1;
            }

            ReplayFrom(own, hadPrediction, beforeX, beforeZ);
        }

        /// <summary>
        /// Steps the server's state forward through every tick from lastServerTick+1 to clientTick,
        /// applying held commands on their stamped ticks; server 500 and client 506 replay ticks
        /// 501 to 506.
        /// </summary>
        void ReplayFrom(ShipState authoritative, bool hasBefore, double beforeX, double beforeZ)
        {
            Rules.CopyShipState(authoritative, scratch);
            var bounds = PlayerBounds;

            for (var tick = lastServerTick + 1; tick <= clientTick; tick += 1)
            {
                for (var i = 0; i < unacked.Count; i += 1)
                {
                    // Only course and stop commands change the replayed state; ApplyCommand
                    // ignores every other command.
                    if (unacked[i].Tick != tick) continue;
                    ApplyCommand(scratch, unacked[i].Cmd, bounds);
                }

                var frame = history[Mod(tick, History)];
                // A tick with no recorded frame faces the way last sent.
                var faceYaw = frame.Tick == tick ? frame.FaceYaw : sentFaceYaw;
                var flying = Flying;

                Rules.StepShip(scratch, flying, AgreementEpsilon, bounds);
                Rules.FaceShip(scratch, flying, AgreementEpsilon, faceYaw);

                // Rewrites the frame so the next snapshot compares against the corrected
                // prediction.
                frame.Tick = tick;
                frame.FaceYaw = faceYaw;
                Rules.CopyShipState(scratch, frame.State);
            }

            // With no previous position the gap is infinite, which forces a snap.
            var gap = hasBefore
                ? Js.Hypot(beforeX - scratch.X, beforeZ - scratch.Z)
                : double.PositiveInfinity;

            if (gap > SnapDistance)
            {
                snaps += 1;
                pendingSnap = true;
                pendingOffsetX = 0;
                pendingOffsetZ = 0;
            }
            else if (hasBefore)
            {
                // The offset is old minus new position: drawn at x 10 and corrected to x 7 gives
                // +3, so the ship first appears where it was and then glides toward 7.
                pendingOffsetX += beforeX - scratch.X;
                pendingOffsetZ += beforeZ - scratch.Z;
            }

            // Left for TakeCorrection; a later replay before it is taken overwrites it.
            Rules.CopyShipState(scratch, pending);
            hasPending = true;
        }

        /// <summary>One-shot world effects since the last snapshot.</summary>
        public IReadOnlyList<EffectView> Effects => effectRows;

        public IReadOnlyList<string> Abilities => abilityIds;
        public IReadOnlyList<AbilityView> AbilityState => abilityRows;
        public IReadOnlyList<string> MainModules => mainIds;
        public IReadOnlyList<MainView> MainState => mainRows;
        public IReadOnlyDictionary<string, double> MainXp => mainXpRows;

        /// <summary>The arena index from the latest snapshot.</summary>
        public int Arena => mainArena;

        public IReadOnlyList<double> ModuleCooldowns => moduleCd;
        public IReadOnlyList<GhostSnapshot> Ghosts => ghostRows;
        public IReadOnlyList<RingSnapshot> Rings => ringRows;

        /// <summary>
        /// Use the ship's module in the named slot. The server decides whether it
        /// takes effect.
        /// </summary>
        public void UseModule(int slot)
        {
            if (!started || !synced) return;
            Issue(new UseModuleCommand { Slot = slot });
        }

        /// <summary>Set which laser tier fires. A request, not a switch.</summary>
        public void SelectLaser(int tier)
        {
            if (!started || !synced) return;
            Issue(new LaserCommand { Tier = tier });
        }

        public void PickBonus(int id)
        {
            if (!started || !synced) return;
            Issue(new PickCommand { Id = id });
        }

        /// <summary>The drill run the server accepted.</summary>
        public DrillSpec Drill => drillSpec;

        /// <summary>The accepted run's tally, from the latest snapshot.</summary>
        public DrillTally DrillTotals => drillTally;

        /// <summary>The mobility factor from the latest snapshot.</summary>
        public double MobilityFactor => mobility;

        /// <summary>
        /// The bounds of the current sector; the home sector's before the first
        /// welcome.
        /// </summary>
        public SectorBounds Bounds => Rules.BoundsFor(string.IsNullOrEmpty(sectorId) ? Rules.HomeSector.Id : sectorId);

        /// <summary>
        /// The player envelope of the sector above (`Rules.PlayerBoundsOf`), used
        /// by the prediction.
        /// </summary>
        public SectorBounds PlayerBounds => Rules.PlayerBoundsOf(Bounds);

        /// <summary>
        /// The movement config flying is drawn against right now: the config
        /// itself at a mobility factor of one, otherwise the config under that
        /// factor.
        /// </summary>
        public MovementConfig Flying
        {
            get
            {
                // Exactly 1 returns the shared config itself; any other value builds the hindered
                // config into the reused buffer.
                if (mobility == 1) return config;

                mods.Mobility = mobility;
                return Rules.MovementUnder(config, mods, hindered);
            }
        }

        /// <summary>
        /// Gives the newest predicted position if its frame is still in the ring.
        /// </summary>
        bool CurrentPredicted(out double x, out double z)
        {
            var frame = history[Mod(clientTick, History)];
            if (frame.Tick != clientTick) { x = 0; z = 0; return false; }
            x = frame.State.X;
            z = frame.State.Z;
            return true;
        }

        /// <summary>
        /// Moves the client clock by at most one tick per snapshot: up at once when behind, down
        /// only after 20 snapshots more than one tick ahead; with target 510, a clientTick of 508
        /// becomes 509.
        /// </summary>
        void AlignClock(int serverTick)
        {
            var target = serverTick + Lead();

            if (clientTick < target)
            {
                clientTick += 1;
                clockUp += 1;
                aheadFor = 0;
            }
            else if (clientTick > target + 1)
            {
                aheadFor += 1;
                if (aheadFor >= ClockLowerPatience)
                {
                    clientTick -= 1;
                    clockDown += 1;
                    aheadFor = 0;
                }
            }
            else if (aheadFor > 0)
            {
                aheadFor -= 1;
            }
        }

        /// <summary>
        /// Turns RTT into a lead in ticks with hysteresis: with held h and tick length T, it rises
        /// only when rtt &gt; h·T + 8 and falls only when rtt ≤ (h−1)·T − 8, after the patience for
        /// that direction.
        /// </summary>
        int Lead()
        {
            var rtt = connection.Rtt;
            if (rtt == null) return LeadSafetyTicks;

            if (leadTrip is null)
            {
                // The first measurement is taken as it is, with no margin and no patience.
                leadTrip = (int)Math.Ceiling(rtt.Value / Rules.TickMs);
                return leadTrip.Value + LeadSafetyTicks;
            }

            var held = leadTrip.Value;
            var target = held;
            var grown = (int)Math.Ceiling((rtt.Value - LeadMarginMs) / Rules.TickMs);
            var shrunk = (int)Math.Ceiling((rtt.Value + LeadMarginMs) / Rules.TickMs);

            if (grown > held) target = grown;
            else if (shrunk < held) target = shrunk;

            if (target == held)
            {
                leadCandidateFor = 0;
            }
            else
            {
                // A different candidate restarts the count, so patience needs that same value on
                // consecutive calls.
                if (target != leadCandidate)
                {
                    leadCandidate = target;
                    leadCandidateFor = 0;
                }
                var patience = target > held ? LeadRaisePatience : LeadLowerPatience;
                leadCandidateFor += 1;
                if (leadCandidateFor >= patience)
                {
                    leadTrip = target;
                    leadCandidateFor = 0;
                }
            }

            return leadTrip.Value + LeadSafetyTicks;
        }

        /// <summary>
        /// Replays locally only the commands that move the ship's target; the server alone applies
        /// the rest.
        /// </summary>
        static void ApplyCommand(ShipState state, Command cmd, SectorBounds bounds)
        {
            switch (cmd)
            {
                case CourseCommand c:
                    Rules.SetMoveTarget(state, c.TargetX, c.TargetZ, bounds);
                    break;
                case StopCommand _:
                    Rules.ClearMoveTarget(state);
                    break;
            }
        }

        static bool FacingChanged(double? sent, double? next)
        {
            // A change between null and a value counts as a change, and two nulls do not.
            if (sent is null || next is null) return sent.HasValue != next.HasValue;
            return Math.Abs(Rules.AngleDelta(sent.Value, next.Value)) > FacingEpsilon;
        }

        /// <summary>
        /// C# % keeps the sign of the value, so -1 % 128 is -1, and it is shifted to 127.
        /// </summary>
        static int Mod(int value, int size)
        {
            var r = value % size;
            return r < 0 ? r + size : r;
        }

        /// <summary>
        /// A sent command with its sequence number and the tick it was stamped for.
        /// </summary>
        struct Unacked
        {
            public int Seq;
            public int Tick;
            public Command Cmd;
        }

        /// <summary>
        /// One predicted tick; Tick -1 marks a slot that has never been filled.
        /// </summary>
        sealed class Frame
        {
            public int Tick = -1;
            public double? FaceYaw;
            public readonly ShipState State = Rules.CreateShipState(0, 0, 0);
        }
    }

    /// <summary>
    /// The purchase and spin results of an outfit message, handed to RaiseOutfit together in one
    /// object.
    /// </summary>
    public sealed class OutfitOutcome
    {
        public string Bought;
        public string Refused;
        public double? Stowed;
        public PortalSpin Spin;
        public List<PortalSpin> Spins;
    }
}
