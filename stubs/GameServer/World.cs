// Stand-in for the Norrerel game server (the real one is not in this repository): accounts kept in
// memory, the sign-in, the 50 ms tick and each command, every answer worked out by Norrerel.Shared.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Norrerel.Shared;

namespace Norrerel.GameServer
{
    sealed class Account
    {
        public string Name = "";
        public string Password;
        public AccountDetails Details;
        public string Token = Guid.NewGuid().ToString("N");
        public string Race = "";
        public string ShipClass = "";
        public string Look;
        public bool Admin;
        public Inventory Inventory;
        public Loadout Loadout;
        public Wallet Wallet = new Wallet();
        public CombatLedger Ledger = new CombatLedger();
        public Dictionary<string, double> MainXp = new Dictionary<string, double>();
        public double Xp, Kills, Flight;
        public Clan Clan;
        public string Sector;
        public double Level => Rules.ProgressFor(Xp).Level;
    }

    sealed class Pilot
    {
        public Account Account;
        public Peer Peer;
        public int Id;
        public bool Gone;
        public string Sector = "";
        public string FieldKey = "";
        public ShipState Ship;
        public ShipConfig Hull;
        public LoadoutStats Stats;
        public VitalsConfig VitalsConfig;
        public VitalsState Vitals;
        public readonly EffectSet Effects = Rules.CreateEffects();
        public readonly MovementConfig Scratch = Rules.ScratchMovement();
        public readonly SnapshotEncoder Encoder = new SnapshotEncoder();
        public double? FaceYaw;
        public bool Firing;
        public double Burst;
        public double? Lock;
        public bool LockPilot;
        public double Ack;
        public double FireCooldown;
        public double RespawnIn;
        public double[] Cooldowns = new double[0];
        public double[] ModuleCooldowns = new double[0];
        public HaulEvent Haul;
        public DrillSpec Drill;
        public DrillTally Tally;
        public Party Party;
        public Pilot Invite;
        public PortalRunView Run;
        public bool Alive => Vitals.Hull > 0;
        public string ShipClass => Hull.ShipClass;
    }

    public sealed partial class World
    {
        const string NeedChoice = "new pilot: choose a race and class first";
        static readonly double Dt = Rules.TickMs / 1000.0;

        // The rules name no hull hit radius, crate reach or pilot respawn delay; the stand-in picks these
        // (the reach is the client's own for asking for a bonus box).
        const double ShipRadius = 14;
        const double CrateReach = 24;
        const double RespawnSeconds = 5;
        const double BonusBoxes = 4;   // nor the bonus boxes a sector holds

        readonly object gate = new object();
        readonly string admin;
        readonly Dictionary<string, double> grant = new Dictionary<string, double>();
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly List<Pilot> pilots = new List<Pilot>();
        readonly Random random = new Random();
        int nextId = 1;
        double tick;

        /// <param name="grant">What every new account begins with: "xp=N,stars=N,crystal=N,MATERIAL=N,..."
        /// (materials go to the depot, a star portal's name to its pieces).</param>
        public World(string admin, string grant = null)
        {
            this.admin = admin;
            foreach (var part in (grant ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split('=');
                this.grant[kv[0].Trim()] = double.Parse(kv[1], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public async Task Serve(WebSocket socket)
        {
            var peer = new Peer(socket);
            Task pump = peer.Pump();
            Pilot pilot = null;
            var buffer = new byte[16384];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result;
                    using var frame = new MemoryStream();
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        frame.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close) break;

                    ClientMessage message;
                    try
                    {
                        using var doc = JsonDocument.Parse(frame.ToArray());
                        message = MessageReader.ReadClientMessage(doc.RootElement);
                        // A hello it cannot read (an unknown race or class) is refused, or the client waits at "registering".
                        if (message == null && pilot == null && doc.RootElement.ValueKind == JsonValueKind.Object
                            && doc.RootElement.TryGetProperty("t", out var t) && t.ValueKind == JsonValueKind.String && t.GetString() == "hello")
                            Refuse(peer, "unreadable hello: unknown race or ship class");
                    }
                    catch (JsonException) { continue; }
                    if (message == null || peer.Closed) continue;

                    lock (gate)
                    {
                        if (pilot == null)
                        {
                            if (message is HelloMessage hello) pilot = Admit(peer, hello);
                        }
                        else if (!pilot.Gone) Handle(pilot, message);
                    }
                }
            }
            catch (WebSocketException) { }
            lock (gate) { if (pilot != null) Drop(pilot); }
            peer.End();
            await pump;
            if (socket.State == WebSocketState.CloseReceived)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }

        Pilot Refuse(Peer peer, string reason)
        {
            peer.Bye(reason);
            return null;
        }

        Pilot Admit(Peer peer, HelloMessage hello)
        {
            if (hello.Version != Rules.ProtocolVersion)
                return Refuse(peer, "protocol mismatch: server speaks v" + JsNumbers.Str(Rules.ProtocolVersion));

            Account account;
            switch (hello.Auth)
            {
                case CredentialsRegister register:
                    if (accounts.ContainsKey(register.Username)) return Refuse(peer, "that username is taken");
                    if (hello.Pilot == null) return Refuse(peer, NeedChoice);
                    account = Open(register.Username, register.Password, hello.Pilot);
                    account.Details = register.Details;
                    break;
                case CredentialsPassword password:
                    if (!accounts.TryGetValue(password.Username, out account) || account.Password != password.Password)
                        return Refuse(peer, "wrong username or password");
                    break;
                case CredentialsToken token:
                    account = accounts.Values.FirstOrDefault(a => a.Token == token.Token);
                    if (account == null) return Refuse(peer, "your session expired — sign in again");
                    break;
                default:
                    // A guest, known by name alone.
                    if (!accounts.TryGetValue(hello.Name ?? "", out account))
                    {
                        if (hello.Pilot == null) return Refuse(peer, NeedChoice);
                        account = Open(hello.Name ?? "", null, hello.Pilot);
                    }
                    else if (account.Password != null) return Refuse(peer, "wrong username or password");
                    break;
            }
            if (hello.Look != null) account.Look = hello.Look;

            foreach (var old in pilots.Where(p => p.Account == account).ToList())
            {
                old.Peer.Bye("signed in elsewhere");
                Drop(old);
            }

            var pilot = new Pilot { Account = account, Peer = peer, Id = nextId++ };
            Refit(pilot);
            pilot.Vitals = Rules.CreateVitals(pilot.VitalsConfig);
            string sector = account.Sector ?? Rules.HomeSectorFor(account.Race).Id;
            var spawn = Rules.SpawnPoint(Rules.SectorById(sector), pilot.Id);
            Place(pilot, sector, sector, spawn.X, spawn.Z, spawn.Heading);
            pilots.Add(pilot);

            peer.Send(Welcome(pilot));
            SendOutfit(pilot, null);
            foreach (var other in pilots)
                if (other != pilot) other.Peer.Send(new JoinMessage { Player = Info(pilot), Ship = ShipOf(pilot) });
            return pilot;
        }

        WelcomeMessage Welcome(Pilot pilot)
        {
            var account = pilot.Account;
            return new WelcomeMessage
            {
                Version = Rules.ProtocolVersion,
                Token = account.Token,
                Race = account.Race,
                ShipClass = pilot.ShipClass,
                You = pilot.Id,
                Tick = tick,
                TickRate = 1000 / Rules.TickMs,
                Admin = account.Admin ? true : null,
                Warp = account.Admin ? true : null,
                Sector = pilot.Sector,
                Players = pilots.Select(Info).ToList(),
                Looks = Rules.Looks.ToList(),
                Ships = ShipsIn(pilot.FieldKey),
            };
        }

        Account Open(string name, string password, PilotChoice choice)
        {
            var account = new Account
            {
                Name = name, Password = password, Race = choice.Race, ShipClass = choice.ShipClass,
                Admin = name == admin,
            };
            // A new pilot's save names only the chosen hull; the shared readers fill in the rest.
            string hull = Rules.HullFor(choice.Race, choice.ShipClass).Id;
            var saved = JsonDocument.Parse("{\"ships\":[\"" + hull + "\"],\"shipId\":\"" + hull + "\"}").RootElement;
            account.Inventory = Rules.CreateInventory(saved);
            account.Loadout = Rules.CreateLoadout(saved);
            foreach (var (what, amount) in grant)
            {
                if (what == "xp") account.Xp += amount;
                else if (what == "stars") account.Wallet.Stars += amount;
                else if (what == "crystal") account.Wallet.Crystal += amount;
                else if (Rules.StarPortalById(what) != null) account.Inventory.PortalPieces[what] = amount;
                else account.Inventory.Depot[what] = amount;
            }
            accounts[name] = account;
            return account;
        }

        void Drop(Pilot pilot)
        {
            if (pilot.Gone) return;
            pilot.Gone = true;
            pilot.Account.Sector = pilot.Drill != null || Rules.MapIdOf(pilot.Sector) == Rules.StarPortalSector
                ? null : pilot.Sector;
            LeaveParty(pilot);
            pilots.Remove(pilot);
            if (pilot.FieldKey.Contains('#')) fields.Remove(pilot.FieldKey);
            foreach (var other in pilots) other.Peer.Send(new LeaveMessage { Id = pilot.Id });
        }

        /// <summary>The hull flown and the vitals it stands at, from the loadout's own rules.</summary>
        void Refit(Pilot pilot)
        {
            var account = pilot.Account;
            pilot.Hull = Rules.FindShip(account.Loadout.ShipId) ?? Rules.HullFor(account.Race, account.ShipClass);
            pilot.Stats = Rules.LoadoutStats(account.Inventory, account.Loadout, new PilotStanding
            {
                Level = account.Level,
                MainXp = account.MainXp,
                MainFitted = Rules.FittedLevels(account.Inventory, pilot.Hull.ShipClass),
            });
            pilot.VitalsConfig = new VitalsConfig
            {
                MaxHull = pilot.Stats.MaxHull,
                MaxShield = pilot.Stats.MaxShield,
                ShieldRegen = pilot.Hull.Vitals.ShieldRegen,
                ShieldDelay = pilot.Hull.Vitals.ShieldDelay,
                HullRepair = pilot.Hull.Vitals.HullRepair,
            };
            if (pilot.Vitals != null)
            {
                pilot.Vitals.Hull = Math.Min(pilot.Vitals.Hull, pilot.VitalsConfig.MaxHull);
                pilot.Vitals.Shield = Math.Min(pilot.Vitals.Shield, pilot.VitalsConfig.MaxShield);
            }
            var abilities = Rules.AbilitiesForClass(pilot.Hull.ShipClass);
            if (pilot.Cooldowns.Length != abilities.Count) pilot.Cooldowns = new double[abilities.Count];
            if (pilot.ModuleCooldowns.Length != Rules.SideModules.Count)
                pilot.ModuleCooldowns = new double[Rules.SideModules.Count];
        }

        void SendOutfit(Pilot pilot, DepotResult result)
        {
            var account = pilot.Account;
            pilot.Peer.Send(new OutfitMessage
            {
                Inventory = account.Inventory,
                Loadout = account.Loadout,
                Bought = result != null && result.Ok ? result.Label : null,
                Refused = result?.Failure,
                Stowed = result?.Stowed,
                Spin = result?.Spin,
                Spins = result?.Spins,
                MainModules = Rules.MainModulesFor(pilot.ShipClass).Select(def => def.Id).ToList(),
                MainXp = account.MainXp,
                Abilities = Rules.AbilitiesForClass(pilot.ShipClass).ToList(),
                Ledger = account.Ledger,
            });
        }

        PlayerInfo Info(Pilot pilot) => new PlayerInfo
        {
            Id = pilot.Id,
            Name = pilot.Account.Name,
            Ship = pilot.Hull.Id,
            Race = pilot.Account.Race,
            Look = pilot.Account.Look,
            Clan = pilot.Account.Clan?.Tag,
        };

        ShipSnapshot ShipOf(Pilot pilot)
        {
            var ship = new ShipSnapshot
            {
                Id = pilot.Id,
                Hull = pilot.VitalsConfig.MaxHull > 0 ? JsNumbers.Round(pilot.Vitals.Hull / pilot.VitalsConfig.MaxHull * 100) : 0,
                Shield = pilot.VitalsConfig.MaxShield > 0 ? JsNumbers.Round(pilot.Vitals.Shield / pilot.VitalsConfig.MaxShield * 100) : 0,
                Energy = Rules.EffectBits(pilot.Effects),
            };
            Rules.CopyShipState(pilot.Ship, ship);
            return ship;
        }

        List<ShipSnapshot> ShipsIn(string fieldKey) =>
            pilots.Where(p => p.FieldKey == fieldKey).Select(ShipOf).ToList();

        /// <summary>Puts a pilot into a sector's field at a spot, telling the client when the sector changed.</summary>
        void Place(Pilot pilot, string sector, string fieldKey, double x, double z, double heading)
        {
            bool moved = pilot.Sector != "" && pilot.Sector != sector;
            pilot.Sector = sector;
            pilot.FieldKey = fieldKey;
            pilot.Ship = Rules.CreateShipState(x, z, heading);
            pilot.FaceYaw = null;
            pilot.Lock = null;
            pilot.Firing = false;
            FieldOf(pilot);
            if (moved) pilot.Peer.Send(new SectorMessage { Id = sector });
        }

        void Handle(Pilot pilot, ClientMessage message)
        {
            switch (message)
            {
                case PingMessage ping:
                    pilot.Peer.Send(new PongMessage { Sent = ping.Sent });
                    break;
                case CommandMessage command:
                    Apply(pilot, command.Cmd);
                    pilot.Ack = Math.Max(pilot.Ack, command.Seq);
                    break;
                case LookMessage look:
                    pilot.Account.Look = look.Look;
                    foreach (var other in pilots)
                        other.Peer.Send(new RestyleMessage { Id = pilot.Id, Look = look.Look, Ship = pilot.Hull.Id, Skin = pilot.Account.Inventory.SkinOn.TryGetValue(pilot.Hull.Id, out var skin) ? skin : null });
                    break;
                case BoardRequestMessage board:
                    pilot.Peer.Send(Board(pilot, board.Kind));
                    break;
                case ClanMessage clan:
                    pilot.Peer.Send(ClanAct(pilot, clan.Act));
                    break;
                case BazaarRequestMessage:
                    pilot.Peer.Send(Bazaar(pilot));
                    break;
            }
        }

        void Apply(Pilot pilot, Command command)
        {
            var bounds = Rules.PlayerBoundsOf(Rules.BoundsFor(pilot.Sector));
            switch (command)
            {
                case CourseCommand course:
                    if (pilot.Alive) Rules.SetMoveTarget(pilot.Ship, course.TargetX, course.TargetZ, bounds);
                    break;
                case StopCommand:
                    Rules.ClearMoveTarget(pilot.Ship);
                    break;
                case FaceCommand face:
                    pilot.FaceYaw = face.Yaw;
                    break;
                case FireCommand fire:
                    pilot.Firing = fire.On;
                    pilot.Burst = fire.Burst ?? 0;
                    break;
                case LockCommand lockOn:
                    pilot.Lock = lockOn.Target;
                    pilot.LockPilot = lockOn.Pilot == true;
                    break;
                case LaserCommand laser:
                    if (Rules.LaserAmmo.Any(ammo => ammo.Tier == laser.Tier))
                    {
                        pilot.Account.Loadout.LaserTier = laser.Tier;
                        Refit(pilot);
                    }
                    break;
                case CastCommand cast:
                    Cast(pilot, (int)cast.Slot, cast.Aim);
                    break;
                case UseModuleCommand use:
                    UseModule(pilot, (int)use.Slot);
                    break;
                case PickCommand pick:
                    Pick(pilot, pick.Id);
                    break;
                case JumpCommand jump:
                    Jump(pilot, jump.To);
                    break;
                case WarpCommand warp:
                    if (pilot.Account.Admin && Rules.Sectors.Any(s => s.Id == warp.To))
                    {
                        var spot = Rules.SpawnPoint(Rules.SectorById(warp.To), pilot.Id);
                        Place(pilot, warp.To, warp.To, spot.X, spot.Z, spot.Heading);
                    }
                    break;
                case PortalCommand portal:
                    Portal(pilot, portal.Do);
                    break;
                case DepotCommand depot:
                    Depot(pilot, depot.Act);
                    break;
                case GroupCommand group:
                    GroupAct(pilot, group.Act);
                    break;
                case DrillCommand drill:
                    DrillAct(pilot, drill.Act);
                    break;
            }
        }

        void Jump(Pilot pilot, string to)
        {
            var here = Rules.SectorById(pilot.Sector);
            var door = Rules.PortalAt(here, pilot.Ship.X, pilot.Ship.Z);
            if (door == null || door.To != to || !pilot.Alive) return;
            var there = Rules.SectorById(to);
            if (pilot.Account.Level < door.MinLevel || !Rules.RaceMayEnter(pilot.Account.Race, there, pilot.Account.Level)) return;
            var (x, z) = Rules.ArrivalPoint(pilot.Sector, to);
            Place(pilot, to, to, x, z, Math.Atan2(-x, -z));
        }

        void Portal(Pilot pilot, string what)
        {
            var inventory = pilot.Account.Inventory;
            if (what == "enter")
            {
                string refused = Rules.PortalEnterRefusal(inventory, pilot.Account.Level, Rules.MapIdOf(pilot.Sector), pilot.Ship.X, pilot.Ship.Z, pilot.Alive);
                string said = null;
                if (refused == null)
                {
                    var door = Rules.NearestPortalGate(inventory, Rules.MapIdOf(pilot.Sector), pilot.Ship.X, pilot.Ship.Z);
                    var def = Rules.StarPortalById(door.Kind);
                    said = door.Wave > 0 ? "resumed" : "entered";
                    // The gate keeps the run's wave and lives (three at the start, as the depot page says).
                    Rules.GateProgress(door, def, Math.Max(1, door.Wave), door.Wave > 0 ? door.Lives : 3);
                    // The field stays empty through the pause before the wave.
                    pilot.Run = new PortalRunView { Kind = door.Kind, Wing = Rules.StarPortalWing(pilot.Account.Race), Wave = door.Wave, Waves = def.Waves, Lives = door.Lives, Phase = "pause", Left = Rules.StarPortalPauseBefore(door.Wave) };
                    var arrival = Rules.StarPortalArrival();
                    Place(pilot, Rules.StarPortalSector, Rules.StarPortalSector + "#" + door.Kind + "#" + pilot.Id, arrival.X, arrival.Z, arrival.Heading);
                }
                pilot.Peer.Send(new PortalMessage { Event = said, Refused = refused, Run = pilot.Run, Gates = inventory.PortalGates });
                return;
            }
            if (Rules.MapIdOf(pilot.Sector) != Rules.StarPortalSector) return;
            // A break keeps the gate as it stands; leaving costs a life, and the last one the gate; a won run just goes home.
            var gate = Rules.PortalGateFor(inventory, pilot.Run?.Kind);
            if (what != "break") what = gate == null ? "home" : --gate.Lives > 0 ? "left" : "forfeit";
            if (what == "forfeit") inventory.PortalGates.Remove(gate);
            EndRun(pilot, what);
        }

        /// <summary>The run over: the pilot sent home and told why.</summary>
        void EndRun(Pilot pilot, string what)
        {
            pilot.Run = null;
            fields.Remove(pilot.FieldKey);
            GoHome(pilot);
            pilot.Peer.Send(new PortalMessage { Event = what, Gates = pilot.Account.Inventory.PortalGates });
        }

        /// <summary>A star portal run's tick: the pause counted down to its wave, a fallen wave followed by the next,
        /// and a failed run's wreck sent home when it would have been rebuilt.</summary>
        void StepRun(Field field, Pilot pilot)
        {
            var run = pilot.Run;
            if (run.Phase == "pause" && (run.Left = Math.Max(0, run.Left - Dt)) <= 0) ReleaseWave(pilot);
            else if (run.Phase == "fight" && field.Hostiles.All(h => h.Dead)) NextWave(pilot);
            else if (run.Phase == "failed" && pilot.RespawnIn <= 0) EndRun(pilot, "home");
        }

        /// <summary>The pause over: the wave laid on the field.</summary>
        void ReleaseWave(Pilot pilot)
        {
            var run = pilot.Run;
            run.FieldWave = run.Wave;
            run.Phase = "fight";
            fields.Remove(pilot.FieldKey);
            FieldOf(pilot);
            pilot.Peer.Send(new PortalMessage { Event = "wave", Run = run, Gates = pilot.Account.Inventory.PortalGates });
        }

        /// <summary>A pilot destroyed inside a star portal costs the gate a life; with the last the run fails, the gate
        /// (and the pieces it took) is lost, and the wreck goes home instead of being rebuilt inside.</summary>
        void LoseLife(Pilot pilot)
        {
            var run = pilot.Run;
            var inventory = pilot.Account.Inventory;
            var gate = Rules.PortalGateFor(inventory, run.Kind);
            if (gate == null) return;   // a won or failed run has no gate left to lose
            run.Lives = --gate.Lives;
            if (run.Lives <= 0)
            {
                inventory.PortalGates.Remove(gate);
                run.Phase = "failed";
                run.Left = pilot.RespawnIn;
            }
            pilot.Peer.Send(new PortalMessage { Event = run.Phase == "failed" ? "failed" : "died", Run = run, Gates = inventory.PortalGates });
        }

        /// <summary>A star portal wave fallen: the pause before the next one, or after the last the run won and its reward paid.</summary>
        void NextWave(Pilot pilot)
        {
            var run = pilot.Run;
            var inventory = pilot.Account.Inventory;
            var def = Rules.StarPortalById(run.Kind);
            if (run.Wave >= run.Waves)
            {
                run.Phase = "done";
                inventory.PortalGates.RemoveAll(gate => gate.Kind == run.Kind);
                Rules.GrantLaserRounds(inventory, 4, def.RewardL4);
                Rules.GrantLaserRounds(inventory, 5, def.RewardL5);
                SendOutfit(pilot, null);
            }
            else
            {
                // The fallen wave stays on the field (and its crates with it) through the pause.
                run.Wave = Rules.PortalGateFor(inventory, run.Kind).Wave = run.Wave + 1;
                run.Phase = "pause";
                run.Left = Rules.StarPortalPauseBefore(run.Wave);
            }
            pilot.Peer.Send(new PortalMessage { Event = run.Phase == "done" ? "complete" : null, Run = run, Gates = inventory.PortalGates });
        }

        void GoHome(Pilot pilot)
        {
            var home = Rules.HomeSectorFor(pilot.Account.Race);
            var spot = Rules.SpawnPoint(home, pilot.Id);
            Place(pilot, home.Id, home.Id, spot.X, spot.Z, spot.Heading);
        }

        void Depot(Pilot pilot, DepotAction action)
        {
            var account = pilot.Account;
            var sector = Rules.SectorById(pilot.Sector);
            var context = new DepotContext
            {
                Wallet = account.Wallet,
                Inventory = account.Inventory,
                Loadout = account.Loadout,
                Level = account.Level,
                Race = account.Race,
                ShipClass = pilot.ShipClass,
                Sheltered = Rules.InBase(sector, pilot.Ship.X, pilot.Ship.Z),
                InBase = Rules.InBase(sector, pilot.Ship.X, pilot.Ship.Z),
                Random = random.NextDouble,
                SectorId = pilot.Sector,
                X = pilot.Ship.X,
                Z = pilot.Ship.Z,
                Heading = pilot.Ship.Heading,
                PortalRunning = Rules.MapIdOf(pilot.Sector) == Rules.StarPortalSector ? pilot.FieldKey.Split('#')[1] : null,
                UnderAttack = pilot.Vitals.SinceHit < pilot.VitalsConfig.ShieldDelay,
                Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ClanReserve = (name, tag) => ReserveClan(pilot, name, tag),
                ClanDonate = (stars, crystal) => DonateClan(pilot, stars, crystal),
                Ledger = account.Ledger,
                PilotId = account.Name,
                PilotName = account.Name,
                Market = Desk(),
                Alive = pilot.Alive,
            };
            var result = Rules.ApplyDepot(context, action);
            if (account.Loadout.ShipId != pilot.Hull.Id) account.ShipClass = (Rules.FindShip(account.Loadout.ShipId) ?? pilot.Hull).ShipClass;
            Refit(pilot);
            if (context.Race != account.Race)
            {
                // A defection: the account takes the new race, its pilot goes to that race's home, and the client reads the race from a welcome.
                account.Race = context.Race;
                GoHome(pilot);
                pilot.Peer.Send(Welcome(pilot));
            }
            SendOutfit(pilot, result);
            if (action is DepotActionClanFound or DepotActionClanDonate) pilot.Peer.Send(ClanAct(pilot, new ClanAction { Do = "list" }));
        }

        void DrillAct(Pilot pilot, DrillAction action)
        {
            if (action is DrillActionStart start)
            {
                var spec = Rules.SanitiseDrill(start.Entries, new SanitiseDrillOptions { Respawn = start.Respawn, Pilot = start.Pilot, Seed = random.Next() });
                if (Rules.IsDrillEmpty(spec)) { pilot.Peer.Send(new DrillMessage { Spec = null }); return; }
                pilot.Drill = spec;
                pilot.Tally = Rules.CreateTally(Rules.DrillCount(spec));
                var arena = Rules.SectorById(Rules.DrillSector);
                var spot = Rules.SpawnPoint(arena, pilot.Id);
                fields.Remove(Rules.DrillSector + "#" + pilot.Id);
                Place(pilot, arena.Id, Rules.DrillSector + "#" + pilot.Id, spot.X, spot.Z, spot.Heading);
                pilot.Peer.Send(new DrillMessage { Spec = spec });
                return;
            }
            if (pilot.Drill == null) return;
            pilot.Drill = null;
            pilot.Tally = null;
            fields.Remove(pilot.FieldKey);
            Place(pilot, pilot.Sector, pilot.Sector, pilot.Ship.X, pilot.Ship.Z, pilot.Ship.Heading);   // the field is emptied; the pilot stays in the arena
            pilot.Peer.Send(new DrillMessage { Spec = null });
        }

        /// <summary>The tick thread: steps every live field, then sends each pilot its snapshot.</summary>
        public void Run()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double due = 0;
            while (true)
            {
                due += Rules.TickMs;
                double wait = due - clock.Elapsed.TotalMilliseconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromMilliseconds(wait));
                lock (gate) Step();
            }
        }

        void Step()
        {
            tick += 1;
            foreach (var key in fields.Keys.ToList())
                if (pilots.Any(p => p.FieldKey == key)) StepField(fields[key]);
            foreach (var pilot in pilots.ToList())
            {
                var field = FieldOf(pilot);
                pilot.Peer.SendBinary(pilot.Encoder.Encode(Snapshot(pilot, field), pilot.Id));
                pilot.Haul = null;
                pilot.Account.Flight += Dt;
                if (pilot.Party != null && tick % 20 == 0) pilot.Peer.Send(new GroupMessage { Group = View(pilot.Party) });
            }
            foreach (var field in fields.Values)
            {
                field.Shots.Clear();
                field.Hits.Clear();
            }
        }

        SnapshotMessage Snapshot(Pilot pilot, Field field)
        {
            var account = pilot.Account;
            var progress = Rules.ProgressFor(account.Xp);
            var totals = Rules.LedgerTotals(account.Ledger);
            return new SnapshotMessage
            {
                Tick = tick,
                Ack = pilot.Ack,
                Ships = ShipsIn(pilot.FieldKey),
                Hostiles = field.Hostiles.Select(HostileView).ToList(),
                Shots = field.Shots.ToList(),
                Hits = field.Hits.ToList(),
                Vitals = new VitalsSnapshot
                {
                    Hull = pilot.Vitals.Hull,
                    Shield = pilot.Vitals.Shield,
                    MaxHull = pilot.VitalsConfig.MaxHull,
                    MaxShield = pilot.VitalsConfig.MaxShield,
                    RespawnIn = pilot.RespawnIn,
                },
                Purse = new PurseSnapshot
                {
                    Stars = account.Wallet.Stars,
                    Crystal = account.Wallet.Crystal,
                    Xp = account.Xp,
                    Level = progress.Level,
                    Kills = account.Kills,
                    // As the depot's pages say they are earned: rank points from the level (500 each), creatures (1) and
                    // enemy pilots (25); tier points from creatures alone (the tier climb itself is closed, so the tier stays 0).
                    Rank = progress.Level * Rules.RankPointsLevel + totals.CreatureKills + totals.PilotKills * 25,
                    Points = totals.CreatureKills,
                    Flight = Math.Floor(account.Flight / 60) * 60,   // whole minutes, as the pages show it (a finer figure redraws an open profile page every tick)
                },
                Loot = field.Crates.Select(c => new LootSnapshot { Id = c.Id, X = c.X, Z = c.Z, K = Rules.LootKinds.IndexOf(c.Kind) }).ToList(),
                Haul = pilot.Haul,
                Drill = pilot.Tally,
                Mob = pilot.Effects.Mods.Mobility,
                Abil = pilot.Cooldowns.Select(cd => new AbilityView { CooldownLeft = cd, CastLeft = 0 }).ToList(),
                Mcd = pilot.ModuleCooldowns.ToList(),
                Fx = Rules.EffectView(pilot.Effects),
            };
        }

        /// <summary>The console's restart: the warning, then after it the parting word to every pilot.</summary>
        public void Restart(double seconds = 10)
        {
            lock (gate)
                foreach (var pilot in pilots) pilot.Peer.Send(new RestartMessage { Seconds = seconds });
            Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(_ =>
            {
                lock (gate)
                    foreach (var pilot in pilots.ToList())
                    {
                        pilot.Peer.Bye("server restarting");
                        Drop(pilot);
                    }
            });
        }
    }
}
