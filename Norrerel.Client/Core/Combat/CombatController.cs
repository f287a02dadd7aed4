/*
 * Runs the pilot's side of combat on the client, sitting between the HUD, the world view
 * (IWorldQuery) and the network session. The constructor builds the effect components under one
 * scene root and subscribes to HUD buttons, Attach subscribes to the session's events, and Destroy
 * removes both sets of handlers. Server callbacks such as OnCombat, OnEconomy, OnOutfit, OnSector
 * and OnPortal overwrite the shared state (vitals, inventory, loadout, sector, loot, group, portal
 * run), and the per-frame Update and the Intent query read it. Own laser shots are predicted
 * locally in Update and later matched to the server's echoes by age, so each shot is drawn and
 * counted once. Update does the full combat step only after OnSector has placed the pilot in a
 * sector and while the link is live; otherwise it only lets fading effects finish.
 */
using System;
using System.Collections.Generic;
using Norrerel.Client.Audio;
using Norrerel.Client.Fx;
using Norrerel.Client.Net;
using Norrerel.Client.UI;
using Norrerel.Client.World;
using Norrerel.Shared;
using static Norrerel.Client.UI.Strings;
using Camera = UnityEngine.Camera;
using Color = UnityEngine.Color;
using ColorUtility = UnityEngine.ColorUtility;
using GameObject = UnityEngine.GameObject;
using Mathf = UnityEngine.Mathf;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;
using Transform = UnityEngine.Transform;
using Vector2 = UnityEngine.Vector2;
using GroupView = Norrerel.Shared.GroupView;
using GroupInvite = Norrerel.Shared.GroupInvite;

namespace Norrerel.Client.Core.Combat
{
    /// Drives the pilot's fight: selection, standing attack orders, predicted
    /// shots, the server's shots and hits, loot, groups, drills and portals.
    public sealed class CombatController
    {
        /// <summary>
        /// Group map pings, at most one per sender: OnGroupPing replaces a sender's earlier ping,
        /// and CollectBlips drops pings five seconds old or from another sector.
        /// </summary>
        private readonly List<MapPing> mapPings = new List<MapPing>();

        /// <summary>
        /// The pilot's own star-portal gates, replaced as a whole by OnOutfit (from the inventory)
        /// and by OnPortal, and emptied by ResetPortal; each writer falls back to a new list rather
        /// than null.
        /// </summary>
        private List<PortalGate> portalGates = new List<PortalGate>();
        /// <summary>
        /// The FieldWave last laid into the world by LayPortalField. NaN stands for none: NaN
        /// equals no double, so after a reset the next call lays the field even when the round is
        /// -1.
        /// </summary>
        private double fieldRound = double.NaN;
        /// <summary>
        /// Reused each frame by StepStarPortalHud and handed to the HUD.
        /// </summary>
        private readonly StarPortalHud starHud = new StarPortalHud();

        /// <summary>
        /// Scratch list refilled by every OwnGatesHere call; callers get this same instance back,
        /// so a result is only valid until the next call.
        /// </summary>
        private readonly List<PortalGate> ownHere = new List<PortalGate>();

        /// <summary>
        /// DoubleClickWindow is in unscaled seconds and compared against lastPickTime in
        /// HandlePointer; OwnGateHint is the distance within which an own portal gate takes over
        /// the gate prompt in StepOwnGate.
        /// </summary>
        const float PrefetchRadius = 700f, DoubleClickWindow = 0.35f, OwnGateHint = 120f;
        private const bool PrefetchNearGates = false;

        /// <summary>
        /// Filled by StepOwnGate through the portal field's OwnGate query and read by
        /// FillOwnPrompt.
        /// </summary>
        private PortalGate nearestOwn;
        /// <summary>
        /// The current star-portal run from the last portal message; null when no run is known.
        /// </summary>
        private PortalRunView portalRun;
        /// <summary>
        /// Unscaled time at which the run's current phase ends, set from the run's seconds left;
        /// StepStarPortalHud counts down to it.
        /// </summary>
        private float phaseEndsAt;
        /// <summary>
        /// True while an own portal gate answers the prompt, so RequestJump enters that gate
        /// instead of jumping through a sector gate.
        /// </summary>
        private bool standingOwn;
        private float ownDistance;
        /// <summary>
        /// The purse's latest XP and kill totals; a run tally copies them as its baseline and
        /// Summarise subtracts that baseline.
        /// </summary>
        private double seenXp;
        private double seenKills;
        /// <summary>
        /// The run being tracked, from an entered or resumed event until an ending event turns it
        /// into summary lines spoken at summaryAt.
        /// </summary>
        private RunTally tally;
        private List<string> summary;
        private float summaryAt;
        /// <summary>
        /// Seconds between a run ending and its summary lines being spoken.
        /// </summary>
        private const float SummaryDelay = 5f;
        /// <summary>
        /// How long, in seconds of elapsed, a pre-drawn own drain ray may wait for its server hit
        /// before ClaimPullAhead discards it.
        /// </summary>
        private const float PullAheadPatience = 2.5f;
        /// <summary>
        /// Extra seconds added to a bolt's travel time before it stops counting as on its way in
        /// KillOnItsWay.
        /// </summary>
        private const float KillAheadPatience = 0.35f;
        /// <summary>
        /// Damage of the last plain own hit on the watched hostile; zero until one lands, and while
        /// it is zero KillOnItsWay withholds no shot.
        /// </summary>
        private double killWatchShot;

        /// <summary>
        /// A predicted shot older than ShotPredictionPatience seconds no longer matches a server
        /// echo, and at most ShotPredictionsKept predictions are held, the oldest dropped first.
        /// </summary>
        public const float ShotPredictionPatience = 0.6f;
        public const int ShotPredictionsKept = 4;
        /// <summary>
        /// Shots an order gets when nothing was selected: StartAttack sets burstLeft to this, so a
        /// press with no selection fires one volley and the order then ends.
        /// </summary>
        public const int BurstWithoutLock = 1;
        public const float GhostPickRadius = 24f;
        /// <summary>
        /// Minimum seconds of elapsed between two hold-full announcements in OnEconomy.
        /// </summary>
        public const float HoldFullRepeat = 4f;
        /// <summary>
        /// HandlePointer tests boxes twice: first tightly with BonusBoxHit, before any hostile or
        /// pilot, then with the wider BonusClickRadius only once nothing else answered the click.
        /// </summary>
        public const float BonusClickRadius = 14f;
        /// <summary>
        /// While in reach of a pursued box, the pickup is requested every BonusResend seconds until
        /// BonusAskFor seconds have passed.
        /// </summary>
        public const float BonusResend = 0.25f;
        public const float BonusAskFor = 4f;
        public const float BonusBoxHit = 7f;
        /// <summary>
        /// Added to a hostile's hit radius in PickHostile: a hostile of radius 10 answers clicks up
        /// to 24 units from its centre.
        /// </summary>
        public const float HostilePickMargin = 14f;
        /// <summary>
        /// A pilot answers a click within PilotPickRadius plus PilotPickMargin, 23 units;
        /// PilotPickRadius is also the ring radius for a pilot that reports none.
        /// </summary>
        public const float PilotPickRadius = 7f;
        public const float PilotPickMargin = 16f;
        /// <summary>
        /// BarsHidden turns true once the gate swallow passes this share.
        /// </summary>
        public const float SwallowHidesBars = 0.35f;
        public const float SwallowVanish = 0.85f;
        public const float SwallowRelease = 0.25f;
        /// <summary>
        /// Distance at which a kill's extra loudness and shake fall to nothing: a kill at half this
        /// distance gets half the extra.
        /// </summary>
        public const float KillNearness = 260f;

        /// <summary>
        /// Only world is required; hud, audio, rig and the camera may be null, and the code checks
        /// them or falls back (Cam uses Camera.main) before use.
        /// </summary>
        private readonly IWorldQuery world;
        private readonly HudController hud;
        private readonly GameAudio audio;
        private readonly CameraRig rig;
        private readonly Camera cam;
        private readonly Transform fxRoot;

        /// <summary>
        /// When set, StepCreatureDeaths also reports each hostile death and respawn to the world;
        /// without it only the death burst plays.
        /// </summary>
        public bool DriveCreatureDeaths;
        /// <summary>
        /// When set, OnOutfit announces the depot's refusal, purchase or stowing.
        /// </summary>
        public bool AnnounceDepotOutcome;

        /// <summary>
        /// Set by Attach; null until then, which keeps Live false and Link null.
        /// </summary>
        private Net.Session session;

        /// <summary>
        /// Effect components, each created under fxRoot by the constructor and destroyed by
        /// Destroy.
        /// </summary>
        public readonly Projectiles Projectiles;
        public readonly Explosions Explosions;
        public readonly HitFlares Flares;
        public readonly DrainStreams Drains;
        public readonly DamageNumbers Numbers;
        public readonly TargetReticle Reticle;
        public readonly TargetReticle AllyReticle;
        public readonly LifeRings LifeRings;
        public readonly ModuleFx ModuleFx;

        /// <summary>
        /// Loadout-derived stats, recomputed by ApplyLoadout when inventory, loadout, level or rank
        /// change.
        /// </summary>
        private LoadoutStats stats;
        private bool outfitSeen;
        private double shipTier;
        /// <summary>
        /// Rank points from the last purse; null until the first purse arrives, which ApplyPurse
        /// uses to tell the silent baseline from real changes.
        /// </summary>
        private double? serverRankPoints;
        /// <summary>
        /// From vitals: seconds of gate focus left (zero when not focusing) and the gate lock value
        /// passed to the portal rules.
        /// </summary>
        private float serverJumpIn;
        private float serverGateLock;
        /// <summary>
        /// Whether the last vitals showed a dead hull, so a return to life is seen once.
        /// </summary>
        private bool wasDeadOnServer;
        /// <summary>
        /// pilotTarget and allyTarget belong to the selection; attackPilot and attackHostile hold
        /// the standing order, which may differ from the selection.
        /// </summary>
        private int? pilotTarget;
        private int? allyTarget;
        private bool engaging;
        private int? attackPilot;
        /// <summary>
        /// lastPickPilot, lastPickHostile and lastPickTime remember the last click for double-click
        /// detection.
        /// </summary>
        private int? lastPickPilot;
        /// <summary>
        /// Shots left in a limited burst; null means the order is unlimited.
        /// </summary>
        private int? burstLeft;
        /// <summary>
        /// Counts down every weapon step even while not firing; a new shot waits until it reaches
        /// zero unless a salvo is ready.
        /// </summary>
        private float fireCooldown;
        /// <summary>
        /// The dry state last seen, so WatchLaserTier announces only the change to dry.
        /// </summary>
        private bool laserDrySeen;
        private string sectorId;
        private SectorConfig sector;
        /// <summary>
        /// True once OnSector has accepted a sector; Reset clears it.
        /// </summary>
        private bool inWorld;
        /// <summary>
        /// Seconds accumulated only by the full Update path; the clock for predictions, pre-drawn
        /// drains, bolts on their way and the hold-full throttle, so all of these pause while out
        /// of world.
        /// </summary>
        private float elapsed;
        /// <summary>
        /// Seconds the ship has moved at speed 0.8 or less; any faster frame resets it to zero.
        /// </summary>
        private float stoppedFor;
        private bool sheltered;
        private bool hasStanding;
        private PortalTarget standing;
        /// <summary>
        /// The gate swallow share the world reports back from SetOwnSwallow.
        /// </summary>
        private float swallow;
        /// <summary>
        /// The bonus box being pursued; bonusAsking stays null until the ship is in reach, then
        /// counts the seconds spent asking, while bonusResend counts down to the next request.
        /// </summary>
        private int? pendingBonus;
        private float? bonusAsking;
        private float bonusResend;
        /// <summary>
        /// Set when the link drops and reconnects; the next roster clears it and announces the link
        /// is back.
        /// </summary>
        private bool dropped;
        /// <summary>
        /// Whether the current pointer gesture was consumed on its start; later phases of the same
        /// gesture return this value.
        /// </summary>
        private bool swallowGesture;
        private GroupView group;
        private GroupInvite groupInvite;
        private DrillSpec drillSpec;
        /// <summary>
        /// Salvo state: the salvo's own cooldown in seconds, whether one is armed, and the
        /// scheduled sound rounds still to play with the time to the next.
        /// </summary>
        private float salvoCooldown;
        private bool salvoArmed;
        private int salvoSoundsLeft;
        private float salvoSoundIn;
        /// <summary>
        /// Delegates handed to projectiles: where the own shot leaves the ship, and where a shot's
        /// target stands.
        /// </summary>
        private readonly VolleyOrigin ownOrigin;
        private readonly TargetLocator locator;

        /// <summary>
        /// Elapsed times of own drain rays drawn ahead of their hits, oldest first.
        /// </summary>
        private readonly Queue<float> pullsAhead = new Queue<float>();
        /// <summary>
        /// Elapsed deadlines by which each own bolt at the watched hostile should have landed.
        /// </summary>
        private readonly List<float> boltsOnTheirWay = new List<float>();
        /// <summary>
        /// The hostile index whose bolts are tracked; -1 tracks none.
        /// </summary>
        private int killWatch = -1;
        /// <summary>
        /// Each module's and ability's cooldown from the previous frame, compared with the current
        /// one to spot the jump that marks a use the server accepted.
        /// </summary>
        private readonly List<double> moduleWaits = new List<double>();
        private readonly List<double> abilityWaits = new List<double>();

        /// <summary>
        /// Optional UI parts; each use checks the part for null.
        /// </summary>
        public readonly CombatParts Parts = new CombatParts();

        /// <summary>
        /// The pilot's own id from the roster; -1 until the first roster.
        /// </summary>
        private int selfId = -1;
        /// <summary>
        /// Defaults until OnIdentity or an outfit supplies the real race and class.
        /// </summary>
        private string race = "aitarion";
        private string shipClass = "warrior";
        /// <summary>
        /// Built from null so stats and laser checks work before the first outfit arrives.
        /// </summary>
        private Inventory inventory = Rules.CreateInventory(null);
        private Loadout loadout = Rules.CreateLoadout(null);
        private readonly Dictionary<string, double> mainXp = new Dictionary<string, double>();
        private int playerLevel = 1;
        /// <summary>
        /// Vitals start at 1 as placeholders; ApplyLoadout takes the maxima from stats only while
        /// they are still at most 1.
        /// </summary>
        private double hull = 1d;
        private double shield = 1d;
        private double maxHull = 1d;
        private double maxShield = 1d;
        private IReadOnlyList<EffectView> effectRows = Array.Empty<EffectView>();
        /// <summary>
        /// Selected hostile index; -1 for none.
        /// </summary>
        private int target = -1;
        private int attackHostile = -1;
        private int lastPickHostile = -1;
        /// <summary>
        /// Starts ten seconds in the past so a first click cannot count as a double click.
        /// </summary>
        private float lastPickTime = -10f;
        /// <summary>
        /// Elapsed time of each predicted shot, oldest first, waiting for its server echo.
        /// </summary>
        private readonly List<float> predictedShots = new List<float>();
        /// <summary>
        /// The laser tier last acknowledged, so WatchLaserTier can spot a change.
        /// </summary>
        private int laserTierSeen = 1;
        /// <summary>
        /// Starts at 2 so the sheltering test in UpdateSanctuary, which needs two seconds without
        /// firing, passes from the start.
        /// </summary>
        private float sinceFired = 2f;
        private IReadOnlyList<LootSnapshot> pendingLoot = Array.Empty<LootSnapshot>();
        /// <summary>
        /// Negative infinity so the first hold-full message is always spoken.
        /// </summary>
        private float holdFullSaidAt = float.NegativeInfinity;
        /// <summary>
        /// Per-hostile-index flags: dead on the last step, and ever seen alive and visible; both
        /// are rebuilt when the hostile count changes or a new field is laid.
        /// </summary>
        private bool[] wasDead = Array.Empty<bool>();
        private bool[] seenAlive = Array.Empty<bool>();
        private readonly List<int> pilotIds = new List<int>();
        private readonly List<EffectChip> ownChips = new List<EffectChip>();
        private readonly List<EffectChip> targetChips = new List<EffectChip>();
        private readonly List<SideModuleSlot> moduleSlots = new List<SideModuleSlot>();
        /// <summary>
        /// Round counts per laser tier, indexed by tier minus one, refilled by PublishLasers.
        /// </summary>
        private readonly int[] laserRounds = new int[Rules.LaserAmmo.Count];
        private readonly TargetReadout targetReadout = new TargetReadout();
        private readonly PortalPrompt portalPrompt = new PortalPrompt();
        private readonly UI.DrillTally hudTally = new UI.DrillTally();
        /// <summary>
        /// Parsed colours by hex string, filled on first use by Hex.
        /// </summary>
        private readonly Dictionary<string, Color> colours = new Dictionary<string, Color>();

        /// <summary>
        /// Builds the effect root and components and wires the HUD buttons. stats is computed here
        /// from the placeholder inventory so it is set before the first outfit, and Projectiles
        /// gets the flare pool so bolt impacts can spawn flares.
        /// </summary>
        public CombatController(IWorldQuery world, HudController hud, GameAudio audio, CameraRig rig,
            Camera camera, Transform parent = null)
        {
            this.world = world ?? throw new ArgumentNullException(nameof(world));
            this.hud = hud;
            this.audio = audio;
            this.rig = rig;
            cam = camera;
            // The root is placed under parent without keeping its world position; with a null
            // parent it stays at the scene root.
            fxRoot = new GameObject("Combat Fx").transform;
            fxRoot.SetParent(parent, false);
            Projectiles = new Projectiles(fxRoot);
            Explosions = new Explosions(fxRoot);
            Flares = new HitFlares(fxRoot);
            Drains = new DrainStreams(fxRoot);
            Projectiles.Flares = Flares;
            Numbers = new DamageNumbers(fxRoot);
            Reticle = new TargetReticle(fxRoot, null, "Fx Target Reticle");
            AllyReticle = new TargetReticle(fxRoot, TargetReticle.FriendColour, "Fx Ally Reticle");
            LifeRings = new LifeRings(fxRoot);
            ModuleFx = new ModuleFx(fxRoot);
            stats = Rules.LoadoutStats(inventory, loadout, Standing());
            ownOrigin = new VolleyOrigin(OwnMuzzle);
            locator = new TargetLocator(LocateShotTarget);
            // Destroy removes exactly these handlers.
            if (hud != null)
            {
                hud.FirePressed += ToggleFire;
                hud.AbilityPressed += CastAbility;
                hud.LaserPressed += SelectLaser;
                hud.ModulePressed += UseModule;
                hud.GroupAction += OnHudGroupAction;
                hud.AllyClosePressed += CloseAlly;
                hud.PortalLeavePressed += LeavePortal;
                hud.PortalBreakPressed += BreakPortal;
                hud.SetEngaging(false);
            }
        }

        public int Level => playerLevel;
        public string Race => race;
        public string ShipClass => shipClass;
        public string SectorId => sectorId;
        public bool Engaging => engaging;
        /// <summary>
        /// IsDead and BarsHidden read the server's hull; BarsHidden also turns true while the gate
        /// swallow passes SwallowHidesBars.
        /// </summary>
        public bool IsDead => hull <= 0d;
        public double Vitals => hull + shield;
        public int EffectBits => BodyEffects.BitsOf(effectRows);
        public bool Sheltered => sheltered;
        public bool BarsHidden => hull <= 0d || swallow > SwallowHidesBars;
        public string RecoveryStatusText => RecoveryStatus();
        public float Swallow => swallow;
        public int TargetIndex => target;
        public int? PilotTarget => pilotTarget;
        public int? AllyTarget => allyTarget;
        public Inventory Inventory => inventory;
        public Loadout Loadout => loadout;
        public LoadoutStats Stats => stats;
        public GroupView Group => group;
        public DrillSpec Drill => drillSpec;

        /// <summary>
        /// Star portals are excluded even where Rules also counts them as arenas, so drill commands
        /// and the drill builder do nothing there.
        /// </summary>
        public bool InArena => sector != null && Rules.IsArena(sector) && !Rules.IsStarPortal(sector);

        /// <summary>
        /// Subscribes to the session's events; Destroy later unsubscribes the same handlers from
        /// the session stored here. Update stays on its idle path until the link is live and
        /// OnSector has set a sector.
        /// </summary>
        public void Attach(Net.Session s)
        {
            session = s ?? throw new ArgumentNullException(nameof(s));
            var events = s.Events;
            events.Combat += OnCombat;
            events.Economy += OnEconomy;
            events.Outfit += OnOutfit;
            events.Roster += OnRoster;
            events.Leave += OnLeave;
            events.Identity += OnIdentity;
            events.Group += OnGroup;
            events.GroupPing += OnGroupPing;
            events.Drill += OnDrill;
            events.Portal += OnPortal;
            events.Sector += OnSector;
            events.Closed += OnClosed;
        }

        /// <summary>
        /// Returns to the out-of-world state: selection, order, predictions, group, pings and loot
        /// are dropped and effects cleared, while inventory, loadout, vitals and selfId are kept.
        /// With inWorld false, Update takes only its idle path until the next OnSector.
        /// </summary>
        public void Reset()
        {
            SelectTarget(-1);
            SelectPilot(null);
            SelectAlly(null);
            inWorld = false;
            sectorId = null;
            sector = null;
            engaging = false;
            ClearAttack();
            burstLeft = null;
            predictedShots.Clear();
            WatchTarget(-1);
            serverRankPoints = null;
            outfitSeen = false;
            group = null;
            groupInvite = null;
            mapPings.Clear();
            pendingLoot = Array.Empty<LootSnapshot>();
            pendingBonus = null;
            Numbers.Clear();
            Projectiles.Clear();
            Flares.Clear();
            Drains.Clear();
            Reticle.Clear();
            AllyReticle.Clear();
            // An empty ring list clears the life rings.
            LifeRings.Update(Array.Empty<RingSnapshot>(), Time.time);
            hud?.SetEngaging(false);
            hud?.SetPortalPrompt(null);
            hud?.SetTarget(null);
            hud?.SetGroup(null, selfId, null);
            ResetPortal();
        }

        /// <summary>
        /// Unhooks HUD and session handlers, then destroys each effect component and finally the
        /// shared root object.
        /// </summary>
        public void Destroy()
        {
            if (hud != null)
            {
                hud.FirePressed -= ToggleFire;
                hud.AbilityPressed -= CastAbility;
                hud.LaserPressed -= SelectLaser;
                hud.ModulePressed -= UseModule;
                hud.GroupAction -= OnHudGroupAction;
                hud.AllyClosePressed -= CloseAlly;
                hud.PortalLeavePressed -= LeavePortal;
                hud.PortalBreakPressed -= BreakPortal;
            }
            if (session != null)
            {
                var events = session.Events;
                events.Combat -= OnCombat;
                events.Economy -= OnEconomy;
                events.Outfit -= OnOutfit;
                events.Roster -= OnRoster;
                events.Leave -= OnLeave;
                events.Identity -= OnIdentity;
                events.Group -= OnGroup;
                events.GroupPing -= OnGroupPing;
                events.Drill -= OnDrill;
                events.Portal -= OnPortal;
                events.Sector -= OnSector;
                events.Closed -= OnClosed;
            }
            Projectiles.Destroy();
            Explosions.Destroy();
            Flares.Destroy();
            Drains.Destroy();
            Numbers.Destroy();
            Reticle.Destroy();
            AllyReticle.Destroy();
            LifeRings.Destroy();
            ModuleFx.Destroy();
            if (fxRoot != null) UnityEngine.Object.Destroy(fxRoot.gameObject);
        }

        /// What the ship is asked to do this frame: where to face, whether to
        /// fire, the burst left and the target it locks.
        public void Intent(out double? facing, out bool firing, out int? burst,
            out int? lockTarget, out bool lockPilot)
        {
            // While engaged the lock follows the order, a pilot order winning over a hostile one;
            // otherwise it follows the selection. Either hostile index is null once that hostile
            // is dead. Example: engaged on hostile 4 while pilot 9 is selected gives lockTarget 4
            // and lockPilot false.
            facing = FacingBearing();
            // firing asks only for engagement and range; Update's weapon step also checks
            // CanPredictShot before predicting.
            firing = engaging && CanReachTarget;
            burst = burstLeft;
            if (engaging)
            {
                lockTarget = attackPilot ?? AttackHostileIndex;
                lockPilot = attackPilot.HasValue;
                return;
            }
            lockTarget = pilotTarget ?? LockedHostileIndex;
            lockPilot = pilotTarget.HasValue;
        }

        /// <summary>
        /// The full step runs only in a sector while live; otherwise flares, drains, explosions,
        /// numbers and module effects keep animating so they can fade out, but projectiles are not
        /// advanced.
        /// </summary>
        public void Update(float dt)
        {
            if (!inWorld || !Live || sector == null)
            {
                Flares.Update(dt);
                Drains.Update(dt, LocateShooter);
                Explosions.Update(dt);
                Numbers.Update(Cam, dt);
                ModuleFx.Update(dt, 0f, 0f, false, false, false);
                return;
            }
            elapsed += dt;
            var state = world.OwnState;
            Vector2 drawn = world.OwnDrawn;
            float x = drawn.x;
            float z = drawn.y;
            bool alive = hull > 0d;
            // A dead ship skips shelter, order checks and firing, but projectiles, deaths, portals
            // and readouts keep updating.
            if (alive)
            {
                UpdateSanctuary(dt, state);
                StepAttack();
                UpdateWeapon(dt, engaging && CanReachTarget && CanPredictShot);
            }
            // Link is non-null here because Live held above.
            Projectiles.Update(dt, Link.Bounds, locator);
            StepCreatureDeaths();
            StepBonusPick(x, z, dt);
            StepPortals(x, z, dt, alive);
            PublishModules();
            StepModuleFx(dt, x, z, alive);
            StepAbilityFx(dt, x, z, alive);
            WatchLaserTier();
            PublishLasers();
            // The world hides or shows the own ship by the cloak effect each frame.
            world.SetOwnCloaked(HasEffect("cloak"));
            UpdateTarget(x, z);
            Explosions.Update(dt);
            Flares.Update(dt);
            Drains.Update(dt, LocateShooter);
            Numbers.Update(Cam, dt);
            StepDrillHud();
            StepStarPortalHud();
        }

        /// <summary>
        /// Falls back to the scene's main camera when none was given.
        /// </summary>
        private Camera Cam => cam != null ? cam : Camera.main;

        /// <summary>
        /// Shooter position for drain rays: the own drawn ship for our id, otherwise the other
        /// pilot's drawn muzzle.
        /// </summary>
        private bool LocateShooter(int id, out float x, out float z)
        {
            if (id == (Link?.Id ?? -1))
            {
                var drawn = world.OwnDrawn;
                x = drawn.x;
                z = drawn.y;
                return true;
            }
            return world.PilotMuzzle(id, out x, out z);
        }

        /// A ship sits sheltered inside its base, or inside a gate or lane
        /// once it has held fire for two seconds.
        private void UpdateSanctuary(float dt, ShipState state)
        {
            // sinceFired is reset by own shots in PredictShot and OnCombat. A base always
            // shelters; a gate or lane shelters only after two seconds without firing. Example: a
            // shot fired in a lane 1.5 seconds ago leaves the ship exposed for another half
            // second.
            sinceFired += dt;
            stoppedFor = state.Vel <= 0.8 ? stoppedFor + dt : 0f;
            float x = (float)state.X;
            float z = (float)state.Z;
            var gates = Parts.Portals;
            bool covered = (gates != null && gates.Covers(x, z)) || Rules.InLane(sector, x, z, 0d);
            sheltered = Rules.InBase(sector, x, z) || (covered && sinceFired >= 2d);
        }

        /// <summary>
        /// Null means no status line. Sheltered shows Repairing while damaged and Protected at full
        /// hull; outside shelter, five seconds stopped with damage shows Repairing.
        /// </summary>
        private string RecoveryStatus()
        {
            if (sheltered) return hull < maxHull ? Hud.Repairing : Hud.Protected;
            if (stoppedFor >= 5d && hull < maxHull) return Hud.Repairing;
            return null;
        }

        /// <summary>
        /// Turns each hostile's dead-flag edges into effects: dead after alive plays a death burst
        /// and, with DriveCreatureDeaths, reports the death; alive after dead reports a respawn.
        /// </summary>
        private void StepCreatureDeaths()
        {
            int count = world.HostileCount;
            // A changed count starts over, adopting the current dead flags as the baseline so
            // hostiles already dead do not burst.
            if (wasDead.Length != count)
            {
                wasDead = new bool[count];
                seenAlive = new bool[count];
                for (int i = 0; i < count; i++)
                    wasDead[i] = world.TryHostile(i, out var h) && h.Dead;
            }
            for (int i = 0; i < count; i++)
            {
                if (!world.TryHostile(i, out var h)) continue;
                bool dead = h.Dead;
                if (dead && !wasDead[i])
                {
                    bool alive = h.Health > 0d;
                    // A burst needs the hostile to have been seen alive and visible and to have no
                    // health left; a hostile marked dead with health left disappears without one.
                    bool burst = seenAlive[i] && !alive;
                    if (burst && h.Config != null)
                        Explosions.CreatureDeath(h.X, h.Z, (float)h.Config.HitRadius * 1.6f);
                    if (DriveCreatureDeaths) world.HostileDied(i, burst);
                }
                else if (wasDead[i] && !dead && DriveCreatureDeaths)
                {
                    world.HostileRespawned(i);
                }
                wasDead[i] = dead;
                // seenAlive is never cleared here; it lasts until the arrays are rebuilt.
                if (!dead && h.Visible) seenAlive[i] = true;
            }
        }

        /// <summary>
        /// Empty or null hex gives white; any other string is converted once and cached.
        /// </summary>
        private Color Hex(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return Color.white;
            if (!colours.TryGetValue(hex, out var colour))
                colours[hex] = colour = FxColor.Linear(hex);
            return colour;
        }

        private void Play(SoundName name, float volume, float? rate = null, float? pan = null)
        {
            audio?.Play(name, new PlayOptions(volume, rate, pan));
        }

        private void Say(string text, bool remember = true)
        {
            hud?.Announce(text, remember);
        }

        /// <summary>
        /// row.K indexes Rules.EffectKinds; an index outside the list matches nothing.
        /// </summary>
        private bool HasEffect(string kind)
        {
            foreach (var row in effectRows)
            {
                int index = (int)row.K;
                if (index >= 0 && index < Rules.EffectKinds.Count && Rules.EffectKinds[index] == kind)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The standing passed to loadout stats; MainXp is the live dictionary, not a copy.
        /// </summary>
        private PilotStanding Standing()
        {
            return new PilotStanding
            {
                Level = playerLevel,
                ShipTier = shipTier,
                PilotRank = PilotRankNow,
                MainXp = mainXp,
                MainFitted = Rules.FittedLevels(inventory, shipClass)
            };
        }

        /// <summary>
        /// Rank from the last purse's points, using 0 points before the first purse.
        /// </summary>
        private int PilotRankNow => (int)Rules.PilotRank(serverRankPoints.GetValueOrDefault());

        /// <summary>
        /// The pilot's level in the mm-laser main module, passed as the cost argument to the Rules
        /// laser checks.
        /// </summary>
        private double VolleyCost => Rules.MainLevel(mainXp, "mm-laser");

        /// <summary>
        /// Recomputes stats. Maxima are seeded from stats only while still at the placeholder 1 or
        /// below; once vitals bring real maxima those are kept. Example: maxHull 1 with
        /// stats.MaxHull 8000 becomes 8000, while a maxHull of 9200 from vitals stays.
        /// </summary>
        private void ApplyLoadout()
        {
            stats = Rules.LoadoutStats(inventory, loadout, Standing());
            if (maxHull <= 1d && stats.MaxHull > 0d) maxHull = stats.MaxHull;
            if (maxShield <= 1d && stats.MaxShield > 0d) maxShield = stats.MaxShield;
        }

        /// Toggles the standing attack order on the selection.
        public void ToggleFire()
        {
            // A dead ship can only clear its order. Example: engaged on hostile 2, then hostile 5
            // selected, a press retargets to 5; pressing again with selection and order equal
            // stops the fight with a click.
            if (hull <= 0d)
            {
                SetEngaging(false);
                return;
            }
            // A press while engaged on something other than the selection
            // switches the order to the selection.
            if (engaging && HasSelection && SelectionIsNotAttack)
            {
                StartAttack();
                return;
            }

            if (engaging)
            {
                SetEngaging(false);
                Play(SoundName.UiTab, 0.22f, 0.8f);
                return;
            }
            StartAttack();
        }

        // The order engages whatever is selected; with nothing selected a
        // single volley goes out and the order ends.
        private void StartAttack()
        {
            // Copies the selection into the order, which also retargets a running order without
            // sound. Example: nothing selected leaves attackHostile -1 and attackPilot null, so
            // burstLeft becomes 1; a selected target gives null, an unlimited order. Only a fresh
            // order updates the HUD and warns when no laser round can fire.
            if (hull <= 0d) return;
            AttackSelection();
            burstLeft = attackHostile < 0 && attackPilot == null ? BurstWithoutLock : (int?)null;
            if (engaging) return;

            SetEngaging(true);
            if (Rules.LaserInUse(inventory, loadout, VolleyCost) == null) AnnounceLaserDry();
        }

        /// <summary>
        /// Turning off also clears the order, so a stopped fight leaves no target behind.
        /// </summary>
        private void SetEngaging(bool on)
        {
            engaging = on;
            if (!on) ClearAttack();
            hud?.SetEngaging(on);
        }

        /// A spent burst ends the order.
        private void CountBurstShot()
        {
            // Called by PredictShot for each predicted round and by OnCombat for own laser echoes
            // that matched no prediction, so each shot counts once. Example: burstLeft 1 drops to
            // 0, is cleared to null and ends the order.
            if (!burstLeft.HasValue) return;
            burstLeft = burstLeft - 1;
            if (burstLeft <= 0) { burstLeft = null; SetEngaging(false); }
        }

        /// Chooses the laser ammo tier; an ammo with a cooldown arms a salvo
        /// instead.
        public void SelectLaser(int tier)
        {
            // An unknown tier is ignored. For a plain tier the choice is stored and sent, then one
            // line says whether that tier, a fallback tier or nothing can fire. A selection that
            // differs from the order, or one with no order, is attacked when a round is available.
            LaserAmmo ammo = Rules.LaserAmmoByTier(tier);
            if (ammo == null) return;
            if (ammo.Cooldown.HasValue) { ArmSalvo(ammo); return; }
            loadout.LaserTier = tier;
            laserTierSeen = tier;
            if (Live) Link.SelectLaser(tier);
            LaserAmmo shot = Rules.LaserInUse(inventory, loadout, VolleyCost);
            if (shot == null) AnnounceLaserDry();
            else if (shot.Tier != tier)
                Say(Events.LaserEmptyFallback(ammo.Label, shot.Label), false);
            else
                Say(Events.LaserSelected(ammo.Label), false);
            Play(SoundName.UiTab, 0.3f);
            if (HasSelection && (!engaging || SelectionIsNotAttack) && hull > 0d && shot != null) StartAttack();
        }

        /// <summary>
        /// Refused with the credit sound while the salvo cools or when that tier holds fewer rounds
        /// than one volley costs. Arming leaves loadout.LaserTier unchanged; the next predicted
        /// shot spends the salvo.
        /// </summary>
        private void ArmSalvo(LaserAmmo ammo)
        {
            if (salvoCooldown > 0f) { Play(SoundName.UiCredits, 0.35f); return; }
            if (Rules.LaserRounds(inventory, ammo.Tier) < Rules.VolleyCost(VolleyCost))
            { Play(SoundName.UiCredits, 0.35f); return; }
            salvoArmed = true;
            if (Live) Link.SelectLaser((int)ammo.Tier);
            Play(SoundName.UiTab, 0.3f);
            PublishLasers();
            if (HasSelection && (!engaging || SelectionIsNotAttack) && hull > 0d)
                StartAttack();
        }

        private void AnnounceLaserDry()
        {
            Say(Events.LaserDry, false);
            Play(SoundName.UiCredits, 0.35f);
        }

        /// Announces the laser running dry while engaged, and a fallback to a
        /// lower tier when the chosen one empties.
        private void WatchLaserTier()
        {
            // Speaks the dry warning only on the change to dry, and only while engaged. A tier
            // change not made through SelectLaser or OnOutfit, which both sync laserTierSeen, is
            // announced only when it drops to a lower tier.
            bool dry = Rules.LaserInUse(inventory, loadout, VolleyCost) == null;
            if (dry && !laserDrySeen && engaging) AnnounceLaserDry();
            laserDrySeen = dry;
            int tier = (int)loadout.LaserTier;
            if (tier == laserTierSeen) return;
            LaserAmmo preferred = Rules.LaserAmmoByTier(laserTierSeen);
            LaserAmmo now = Rules.LaserAmmoByTier(tier);
            laserTierSeen = tier;
            if (preferred != null && now != null && now.Tier < preferred.Tier)
                Say(Events.LaserEmptyFallback(preferred.Label, now.Label), false);
        }

        /// Presses an owned side module; refused while it cools down.
        public void UseModule(int slot)
        {
            // Refuses offline, out-of-range slots, unowned modules and modules the server still
            // reports cooling. No effect plays here; StepModuleFx plays it once the server's
            // cooldown jumps up.
            if (!Live) return;
            if (slot < 0 || slot >= Rules.SideModules.Count) return;
            var module = Rules.SideModules[slot];
            if (inventory.SideModules == null || !inventory.SideModules.Contains(module.Id))
            { Say(Events.ModuleNotOwned(module.Short), false); return; }
            var cds = Link.ModuleCooldowns;
            // A slot missing from the server's cooldown list counts as ready.
            var wait = cds != null && slot < cds.Count ? cds[slot] : 0d;
            if (wait > 0) { Say(Events.ModuleCooling(module.Short, wait), false); return; }
            Link.UseModule(slot);
            Say(Events.ModulePressed(module.Short), false);
        }

        /// Casts an unlocked ability. The client checks level locks, its
        /// cooldown, stun, the target and the range before asking the server.
        public void CastAbility(int slot)
        {
            // Checks in order: unlock level, a cast still winding up (silently), cooldown, stun,
            // then target and range; only when all pass is the cast sent, with an aim naming the
            // target id and position.
            if (!Live) return;
            var link = Link;
            var abilities = link.Abilities;
            if (abilities == null || slot < 0 || slot >= abilities.Count) return;
            var def = Rules.AbilityById(abilities[slot]);
            if (def == null) return;
            var name = AbilityName(def.Id, def.Label);
            int unlock = (int)Rules.AbilityUnlockLevel(slot);
            if (playerLevel < unlock)
            { Say(name + " — " + Events.AbilityLocked(unlock), false); return; }
            var rows = link.AbilityState;
            var cd = rows != null && slot < rows.Count ? rows[slot] : null;
            // A cast still winding up cannot be recast.
            if (cd != null && cd.CastLeft > 0) return;
            if (cd != null && cd.CooldownLeft > 0) { Say(Events.AbilityCooling(name, cd.CooldownLeft), false); return; }
            if (HasEffect("stun")) { Say(Events.AbilityStunned, false); return; }
            var own = world.OwnState;
            CastAim aim = null;
            // A pilot target is used only for enemy abilities that allow pilots while a known
            // pilot is selected; otherwise an enemy cast needs a living selected hostile.
            if (def.Target == "enemy" && def.Pilots == true && pilotTarget.HasValue
                && world.TryPilot(pilotTarget.Value, out var enemy))
            {
                if (Distance(enemy.X, enemy.Z, own.X, own.Z) > def.Range)
                { Say(Events.AbilityOutOfRange(name), false); return; }
                aim = new CastAim { Id = enemy.Id, X = enemy.X, Z = enemy.Z };
                // Casting on a selection other than the running order retargets the order to it.
                if (engaging && SelectionIsNotAttack) StartAttack();
            }
            else if (def.Target == "enemy")
            {
                var i = LockedHostileIndex;
                if (i == null || !world.TryHostile(i.Value, out var hostile))
                { Say(Events.AbilityNeedsTarget(name), false); return; }
                if (Distance(hostile.X, hostile.Z, own.X, own.Z) > def.Range)
                { Say(Events.AbilityOutOfRange(name), false); return; }
                aim = new CastAim { Id = i.Value, X = hostile.X, Z = hostile.Z };
                if (engaging && SelectionIsNotAttack) StartAttack();
            }
            else if (def.Target == "ally")
            {
                if (!allyTarget.HasValue || !world.TryPilot(allyTarget.Value, out var ally) || !ally.Drawn)
                {
                    // Without a drawn ally the cast lands on the pilot, unless
                    // it may only target others.
                    if (def.OthersOnly == true) { Say(Events.AbilityNeedsAlly(name), false); return; }
                    // The self-cast aims at the own id and server position.
                    aim = new CastAim { Id = link.Id, X = own.X, Z = own.Z };
                }
                else
                {
                    world.TryPilot(allyTarget.Value, out var who);
                    if (Distance(who.X, who.Z, own.X, own.Z) > def.Range)
                    { Say(Events.AbilityOutOfRange(name), false); return; }
                    aim = new CastAim { Id = who.Id, X = who.X, Z = who.Z };
                }
            }
            link.RequestCast(slot, aim);
        }

        /// <summary>
        /// Matches by effect id (row.D), whereas HasEffect matches by kind index.
        /// </summary>
        private static bool CarriesEffect(IReadOnlyList<EffectView> rows, string id)
        {
            if (rows == null) return false;
            foreach (var row in rows) if (row.D == id) return true;
            return false;
        }

        private static double Distance(double ax, double az, double bx, double bz)
            => Math.Sqrt((ax - bx) * (ax - bx) + (az - bz) * (az - bz));

        // Selects the nearest visible living hostile.
        public void TargetNearest()
        {
            // Skips dead and hidden hostiles; on equal distance the lower index wins. With no
            // candidate, SelectTarget(-1) clears the selection.
            var me = world.OwnState;
            if (me == null) return;
            int best = -1;
            double bestD = double.PositiveInfinity;
            int count = world.HostileCount;
            for (int i = 0; i < count; i++)
            {
                if (!world.TryHostile(i, out var h)) continue;
                if (h.Dead || !h.Visible) continue;
                double d = Distance(h.X, h.Z, me.X, me.Z);
                if (d < bestD) { best = i; bestD = d; }
            }
            SelectTarget(best);
        }

        public void Escape()
        {
            // Innermost first: open panels close before the selection or
            // the fight.
            if (Parts.Galaxy != null && Parts.Galaxy.IsOpen) { Parts.Galaxy.Hide(); return; }
            if (Parts.Drill != null && Parts.Drill.IsOpen) { Parts.Drill.Close(); return; }
            if (Parts.Shop != null && Parts.Shop.IsOpen) { Parts.Shop.Close(); return; }
            // One step per press: an order on the selection ends together
            // with the selection.
            if (target >= 0 || pilotTarget.HasValue)
            {
                // An order on something else keeps running while the selection is dropped.
                if (engaging && !SelectionIsNotAttack) SetEngaging(false);
                if (target >= 0) SelectTarget(-1);
                else SelectPilot(null);
                return;
            }
            if (engaging) { ToggleFire(); return; }
            // Only when nothing was open, selected or engaged does a press clear the ally.
            SelectAlly(null);
        }

        /// All stop: the heading clears and the ship comes to rest.
        public void Halt()
        {
            // The world handles the stop; the order and selection stay as they are.
            world.Halt();
        }

        public void ToggleShop() { Parts.Shop?.Toggle(); }

        /// Opens the drill builder; arena only.
        public void ToggleDrill()
        {
            // Outside an arena, including star portals, the press does nothing.
            if (!InArena) return;
            Parts.Drill?.Toggle();
        }

        public void ToggleJournal() { Parts.Shop?.ToggleTab("profile", "home"); }

        public void ToggleGalaxy()
        {
            var galaxy = Parts.Galaxy;
            if (galaxy == null) return;
            // The galaxy view gets the current sector, level and race before toggling so it opens
            // in context.
            galaxy.SetContext(sectorId, playerLevel, race);
            galaxy.Toggle();
        }

        public void ToggleMinimap()
        {
            var map = Parts.Minimap;
            if (map == null) return;
            var shown = !map.Visible;
            map.SetVisible(shown);
            Say(shown ? Events.MinimapShown : Events.MinimapHidden, false);
        }

        public void CycleMinimapSize()
        {
            var map = Parts.Minimap;
            if (map == null) return;
            // Cycling a hidden map shows it first.
            if (!map.Visible) map.SetVisible(true);
            map.CycleSize();
        }

        public void ToggleMute()
        {
            if (audio == null) return;
            // The announcement reads the mute state after the change.
            audio.SetMuted(!audio.IsMuted);
            Say(audio.IsMuted ? Events.SoundOff : Events.SoundOn, false);
        }

        /// Hides or shows the HUD chrome.
        public void ToggleHud() { hud?.ToggleBare(); }

        /// Asks to jump through the gate the ship stands in, or to enter an
        /// own portal gate; says why while the gate is not ready.
        public void RequestJump()
        {
            // An own portal gate being prompted takes the press. Otherwise a block reason is
            // spoken, chosen by kind: race, group size, combat lock, or else level. Example:
            // BlockedBy Group with BlockValue 3 says the gate needs a group of 3. An unblocked
            // gate not yet ready asks the pilot to move in.
            if (standingOwn) { RequestPortalEnter(); return; }
            if (!hasStanding) return;
            var target = standing;
            if (target.BlockedBy != GateBlock.None)
            {
                var why = target.BlockedBy == GateBlock.Race
                    ? Events.RaceLocked(target.Destination.Label)
                    : target.BlockedBy == GateBlock.Group
                        ? Events.GroupGate((int)target.BlockValue)
                        : target.BlockedBy == GateBlock.Combat
                            ? Events.CombatLocked(target.BlockValue)
                            : Events.NeedLevel((int)target.BlockValue);
                Say(why, false);
                Play(SoundName.UiCredits, 0.5f);
                return;
            }
            if (!target.Ready) { Say(Events.MoveIntoGate, false); Play(SoundName.UiCredits, 0.35f); return; }
            Play(SoundName.PortalJump, 0.7f);
            // The jump sound plays even offline; only the request needs the link.
            if (Live) Link.RequestJump(target.Config.To);
        }

        /// The gates each frame: the gate stood in, the jump focus, the pull
        /// on the ship and the prompt.
        private void StepPortals(float x, float z, float dt, bool alive)
        {
            // Without a portal field, standing and prompt clear and the swallow is fed zero pull
            // at the ship's own spot. With one, the rules report the gate stood in, own gates are
            // checked, and the field's pull drives the swallow.
            var field = Parts.Portals;
            if (field == null)
            {
                hasStanding = false; standingOwn = false;
                swallow = world.SetOwnSwallow(0f, x, z, dt);
                hud?.SetPortalPrompt(null);
                return;
            }
            PortalTarget target = default;
            var stood = field.UpdateRules(x, z, playerLevel, sheltered, out target,
                race, (int)Rules.GroupSize(group), serverGateLock);
            // Standing counts only for a living ship.
            hasStanding = alive && stood; standing = target;
            StepOwnGate(field, x, z, alive, hasStanding, target.Distance);
            // Focus progress assumes a three-second focus: 1.5 seconds left gives 0.5, 3 seconds
            // gives 0.
            float? focusLeft = alive && hasStanding && serverJumpIn > 0f ? serverJumpIn : (float?)null;
            field.SetFocus(focusLeft.HasValue ? standing.Config.To : null,
                focusLeft == null ? 0f : 1f - focusLeft.Value / 3f);
            field.Animate(elapsed);
            // Without a pull the swallow target is the ship itself at zero pull.
            if (!field.Pull(x, z, out var pull, out var tx, out var tz)) { pull = 0f; tx = x; tz = z; }
            swallow = world.SetOwnSwallow(pull, tx, tz, dt);
            if (hud == null) return;
            if (standingOwn)
            {
                FillOwnPrompt();
                hud.SetPortalPrompt(portalPrompt);
                return;
            }
            if (!hasStanding) { hud.SetPortalPrompt(null); return; }
            // The prompt object is shared with FillOwnPrompt, so its note is cleared for sector
            // gates.
            portalPrompt.Note = null;
            portalPrompt.Destination = standing.Destination.Label;
            portalPrompt.Tier = (int)standing.Destination.Tier;
            portalPrompt.Focusing = focusLeft;
            portalPrompt.Ready = standing.Ready;
            portalPrompt.Blocked = standing.BlockedBy;
            portalPrompt.BlockValue = standing.BlockValue;
            hud.SetPortalPrompt(portalPrompt);
        }

        /// Group requests are forwarded to the server as they are.
        public void InviteToGroup(string name)
        {
            // The sent line is spoken only while live; offline, GroupRequest speaks the offline
            // notice instead.
            if (string.IsNullOrEmpty(name)) return;
            if (Live) Say(Events.GroupInviteSent(name), false);
            GroupRequest(new GroupActionInvite { Name = name });
        }

        public void AcceptGroup() => GroupRequest(new GroupActionAccept());
        public void DeclineGroup() => GroupRequest(new GroupActionDecline());
        public void LeaveGroup() => GroupRequest(new GroupActionLeave());
        public void KickFromGroup(int id) => GroupRequest(new GroupActionKick { Id = id });
        public void DisbandGroup() => GroupRequest(new GroupActionDisband());

        private void GroupRequest(GroupAction action)
        {
            // Every group action goes through here; offline it is only announced.
            if (!Live) { Say(Events.GroupOffline, false); return; }
            Link.RequestGroup(action);
        }

        /// The arena builder's command, forwarded verbatim; the server
        /// validates it.
        public void RequestDrill(DrillCommand command)
        {
            // Ignored outside an arena or offline. A start without a pilot uses OwnPilot; any
            // other act type is ignored.
            if (command == null || !InArena || !Live) return;
            switch (command.Act)
            {
                case DrillActionStart start:
                    Link.RequestDrill(start.Entries, start.Respawn,
                        start.Pilot ?? OwnPilot());
                    break;
                case DrillActionStop _:
                    Link.RequestDrillStop();
                    break;
            }
        }

        public void SelectTarget(int index)
        {
            // Picking a hostile clears the pilot selection and the ally group panel; a new index
            // plays a click and, when no order stands, stops the ship. Re-selecting the current
            // index does neither. Passing -1 clears reticle and readout.
            if (index >= 0 && index != target) Play(SoundName.UiTab, 0.35f);
            if (index >= 0 && pilotTarget != null) SelectPilot(null);
            if (index >= 0) hud?.DismissAllyGroup();
            // A new pick stops the course unless an attack order is standing.
            if (index >= 0 && index != target && !engaging) world.Halt();
            target = index;
            if (index < 0)
            { Reticle.Clear(); hud?.SetTarget(null); }
        }

        public void SelectPilot(int? id)
        {
            // Mirrors SelectTarget for pilots: a pilot selection clears the hostile one, and null
            // clears the readout, keeping the reticle only while a hostile is still selected.
            if (id != null)
            {
                if (target >= 0) SelectTarget(-1);
                hud?.DismissAllyGroup();
                if (id != pilotTarget)
                {
                    Play(SoundName.UiTab, 0.35f);
                    if (!engaging) world.Halt();
                }
            }
            pilotTarget = id;
            if (id == null)
            {
                if (target < 0) Reticle.Clear();
                hud?.SetTarget(null);
            }
        }

        private void CloseAlly() => SelectAlly(null);

        public void SelectAlly(int? id)
        {
            // The ally is independent of the hostile and pilot selection. An id the world does not
            // know still becomes allyTarget, but the HUD shows no ally and UpdateAllyRing draws
            // nothing.
            allyTarget = id;
            if (id == null) AllyReticle.Clear();
            if (id != null && world.TryPilot(id.Value, out var p))
                hud?.SetAlly(id, p.Name, p.ShipClass);
            else hud?.SetAlly(null, null, null);
        }

        /// A foe is a pilot of another race, where the sector allows fighting
        /// them, and never a member of the own group.
        public bool IsFoe(int id)
        {
            // False offline, without a sector, for an unknown pilot or one without a race.
            // Example: two different races in a sector where neither race is foreign and Pvp is
            // not true are not foes.
            if (!Live || sector == null) return false;
            if (!world.TryPilot(id, out var pilot)) return false;
            if (string.IsNullOrEmpty(pilot.Race) || pilot.Race == race) return false;
            if (sector.Pvp != true && !Rules.ForeignTo(race, sector)
                && !Rules.ForeignTo(pilot.Race, sector)) return false;
            if (group != null)
                foreach (var m in group.Members) if (m.Id == id) return false;
            return true;
        }

        /// The tie a pilot wears: group membership beats race.
        public PilotTie TieOf(int id, string pilotRace)
        {
            // Unlike IsFoe this ignores the sector: any other race outside the group is Foe.
            if (group != null)
                foreach (var m in group.Members) if (m.Id == id) return PilotTie.Wing;
            if (string.IsNullOrEmpty(pilotRace) || pilotRace == race) return PilotTie.Own;
            return PilotTie.Foe;
        }

        // A second click on the same foe within the double-click window
        // engages it.
        private void NotePick(int hostile, int? pilot, float now)
        {
            // NotePick with -1 and null forgets the pick, so a third quick click does not engage
            // again.
            lastPickHostile = hostile;
            lastPickPilot = pilot;
            lastPickTime = now;
        }

        private void PickFoe(int id, bool soon, float now)
        {
            // Engages only on a second quick click on the same pilot; after engaging the pick is
            // forgotten, and StartAttack runs only if the pilot became the selection.
            bool engage = soon && lastPickPilot == id;
            SelectPilot(id);
            NotePick(-1, engage ? (int?)null : id, now);
            if (engage && pilotTarget == id) StartAttack();
        }

        /// One click on the battlefield: a bonus box is pursued, a hostile or
        /// pilot is selected (a quick second click engages), an ally is
        /// selected as ally. Returns false when the click touched nothing.
        public bool HandlePointer(float x, float z, CoursePhase phase)
        {
            // Only the gesture's start is examined; later phases return whether the start was
            // consumed. Checks in order: a box under the tight radius, a hostile, a drawn pilot
            // (foe or ally), a ghost foe, then a box under the wider radius. A click that finds
            // nothing also drops any pursued box.
            if (phase != CoursePhase.Start) return swallowGesture;
            swallowGesture = false;
            if (!inWorld) return false;
            // Boxes are tested on the plane at height 4.95 through AtHeight; hostiles and pilots
            // use the ground point.
            var hull = AtHeight(x, z, 4.95f);
            if (BonusNear(hull.x, hull.y, BonusBoxHit, out int boxId))
            {
                swallowGesture = true;
                PursueBonus(boxId);
                return true;
            }
            float now = Time.unscaledTime;
            bool soon = now - lastPickTime <= DoubleClickWindow;
            int hostile = PickHostile(x, z);
            if (hostile >= 0)
            {
                swallowGesture = true;
                bool engage = soon && hostile == lastPickHostile;  // the echo engages
                SelectTarget(hostile);
                // After an engaging click the pick is forgotten, so a third click starts over.
                NotePick(engage ? -1 : hostile, null, now);
                if (engage && target == hostile) StartAttack();    // only if it selected
                return true;
            }
            var pilot = PickPilot(x, z);
            if (pilot >= 0)
            {
                swallowGesture = true;
                if (IsFoe(pilot)) PickFoe(pilot, soon, now);
                else { SelectAlly(pilot); NotePick(-1, null, now); }
                return true;
            }
            var foePilot = GhostAt(x, z);
            if (foePilot >= 0)
            {
                swallowGesture = true;
                PickFoe(foePilot, soon, now);
                return true;
            }
            NotePick(-1, null, now);
            if (BonusNear(hull.x, hull.y, BonusClickRadius, out boxId))
            {
                swallowGesture = true;
                PursueBonus(boxId);
                return true;
            }
            pendingBonus = null;
            return false;
        }

        /// Whether the cursor is over a bonus box.
        public bool BoxAt(float x, float z)
        {
            // Uses the same tight radius and height as HandlePointer's first check.
            if (!inWorld) return false;
            var hull = AtHeight(x, z, 4.95f);
            return BonusNear(hull.x, hull.y, BonusBoxHit, out _);
        }

        /// What a cursor over this point would find, for the shape it wears.
        public AimKind AimAt(float x, float z)
        {
            // Follows HandlePointer's order without boxes, and changes no state.
            if (!inWorld) return AimKind.None;
            if (PickHostile(x, z) >= 0) return AimKind.Foe;
            var id = PickPilot(x, z);
            if (id >= 0) return IsFoe(id) ? AimKind.Foe : AimKind.Friend;
            return GhostAt(x, z) >= 0 ? AimKind.Foe : AimKind.None;
        }

        /// Where the camera ray through a ground point meets the horizontal
        /// plane at the given height.
        private Vector2 AtHeight(float x, float z, float h)
        {
            // Moves the ground point toward the camera's ground position by h over the camera
            // height. Example: camera 50 up and h 4.95 give t 0.099, so the point moves about a
            // tenth of the way. With no camera, or one not above h, the point is unchanged.
            var eye = Cam;
            if (eye == null) return new Vector2(x, z);
            var point = eye.transform.position;
            if (point.y <= h) return new Vector2(x, z);
            var cam2d = WorldSpace.FromUnity(point);
            float t = h / point.y;
            return new Vector2(x + (cam2d.x - x) * t, z + (cam2d.y - z) * t);
        }

        // A hostile answers within its hit radius plus the margin, a pilot
        // within its fixed hitbox plus the margin. Nearest center wins.
        private int PickHostile(float x, float z, float margin = HostilePickMargin)
        {
            // Dead, hidden and config-less hostiles are skipped; the strict test keeps the lower
            // index on a tie.
            int best = -1; float bestDist = float.PositiveInfinity;
            for (int i = 0, n = world.HostileCount; i < n; i++)
            {
                if (!world.TryHostile(i, out var h) || h.Dead || !h.Visible || h.Config == null) continue;
                float d = Mathf.Sqrt((h.X - x) * (h.X - x) + (h.Z - z) * (h.Z - z));
                if (d > h.Config.HitRadius + margin || d >= bestDist) continue;
                best = i; bestDist = d;
            }
            return best;
        }

        private int PickPilot(float x, float z, float margin = PilotPickMargin)
        {
            // Refills the shared pilotIds list from the world; the own ship and undrawn pilots are
            // skipped.
            world.CollectPilots(pilotIds);
            int best = -1; float bestDist = float.PositiveInfinity;
            foreach (int id in pilotIds)
            {
                if (id == selfId || !world.TryPilot(id, out var p) || !p.Drawn) continue;
                float d = Mathf.Sqrt((p.X - x) * (p.X - x) + (p.Z - z) * (p.Z - z));
                if (d > PilotPickRadius + margin || d >= bestDist) continue;
                best = id; bestDist = d;
            }
            return best;
        }

        /// The first tracked ghost foe within the ghost pick radius.
        private int GhostAt(float x, float z)
        {
            // Returns the first match in tracking order, not the nearest.
            var tracked = Link?.Ghosts;
            if (tracked == null) return -1;
            foreach (var g in tracked)
                if (Distance(g.X, g.Z, x, z) <= GhostPickRadius && IsFoe((int)g.Id)) return (int)g.Id;
            return -1;
        }

        /// A tracked ghost's last known position.
        private bool GhostPosition(int id, out float x, out float z)
        {
            // Outputs zeros when the ghost is not tracked.
            x = z = 0f;
            var tracked = Link?.Ghosts;
            if (tracked == null) return false;
            foreach (var g in tracked)
                if ((int)g.Id == id) { x = (float)g.X; z = (float)g.Z; return true; }
            return false;
        }

        private bool PilotAt(int? id, out float x, out float z)
        {
            // Drawn position first, else the ghost's last known position; false for null or for a
            // pilot with neither.
            x = z = 0f;
            if (id == null) return false;
            if (world.TryPilot(id.Value, out var airborne) && airborne.Drawn)
            { x = airborne.X; z = airborne.Z; return true; }
            return GhostPosition(id.Value, out x, out z);
        }

        // -- Bonus boxes:
        // a click over a box sets a destination and the ship flies to it.
        // Once in reach the server is asked to apply the pickup, repeated
        // every quarter second for up to four seconds.

        private void PursueBonus(int id)
        {
            // Ignored while dead or offline. Resetting bonusAsking restarts the ask window. Within
            // 24 units no course is set. A box id not among the loot keeps pendingBonus only until
            // StepBonusPick drops it on the next step.
            if (hull <= 0 || !Live) return;
            pendingBonus = id;
            bonusAsking = null;
            if (!BonusById(id, out float x, out float z)) return;
            var me = world.OwnState;
            if (Distance(x, z, me.X, me.Z) <= 24) return;
            world.FlyTo(x, z);
        }

        /// Keeps the destination on the box while out of reach, and asks the
        /// server while in reach.
        private void StepBonusPick(float x, float z, float dt)
        {
            // Gives up when the box is gone or the ship dies. Out of reach before any asking, the
            // course PursueBonus set stands; once asking began, drifting out re-aims the course.
            // In reach, the first request goes at once and then every 0.25 seconds until 4 seconds
            // pass, about sixteen requests.
            if (pendingBonus == null) return;
            if (!BonusById(pendingBonus.Value, out float bx, out float bz) || hull <= 0)
            { pendingBonus = null; bonusAsking = null; return; }
            if (Distance(bx, bz, x, z) > 24)
            {
                if (bonusAsking != null) world.FlyTo(bx, bz);
                return;
            }
            if (bonusAsking == null) { bonusAsking = 0f; bonusResend = 0f; }
            bonusAsking += dt;
            bonusResend -= dt;
            if (bonusAsking > BonusAskFor) { pendingBonus = null; bonusAsking = null; return; }
            if (bonusResend > 0f) return;
            bonusResend = BonusResend;
            Link?.PickBonus(pendingBonus.Value);
        }

        private bool BonusNear(float x, float z, float radius, out int id)
        {
            id = -1;
            // False without a loot part.
            return Parts.Loot != null && Parts.Loot.BonusNear(x, z, radius, out id);
        }

        private bool BonusById(int id, out float x, out float z)
        {
            // Finds the box in the last loot snapshot; an id belonging to loot of another kind, or
            // to a kind outside the list, gives false.
            x = z = 0f;
            foreach (var loot in pendingLoot)
            {
                if ((int)loot.Id != id) continue;
                int kind = (int)loot.K;
                if (kind < 0 || kind >= Rules.LootKinds.Count
                    || Rules.LootKinds[kind] != "bonus") return false;
                x = (float)loot.X; z = (float)loot.Z;
                return true;
            }
            return false;
        }

        private void OnCombat(IReadOnlyList<ShotEvent> shots,
            IReadOnlyList<HitEvent> hits, VitalsSnapshot vitals,
            IReadOnlyList<EffectView> fx)
        {
            // Applies one combat message in order: effects and rings, then shots, then hits, then
            // vitals. Shots come before hits so a hit in the same message can retire a bolt just
            // spawned.
            var link = Link;
            // A null effect list counts as no effects.
            effectRows = fx ?? Array.Empty<EffectView>();
            hud?.SetEffects(Chips(effectRows, ownChips));
            if (link != null)
            {
                LifeRings.Update(link.Rings, Time.time);
                Parts.MainStrip?.Draw(link.MainModules, link.MainState, effectRows);
            }
            // me is -1 without a link, matching no shooter.
            int me = link?.Id ?? -1;
            var drawnShip = world.OwnState;
            // Hit sounds pan by x relative to the ship; 0 is used while the ship has no state.
            float shipX = drawnShip != null ? (float)drawnShip.X : 0f;

            if (shots != null)
                foreach (var raw in shots)
                {
                    // Our own predicted laser shot is already on screen.
                    bool ownShot = (int)raw.By == me;
                    // Rockets are never predicted, so every own rocket echo is drawn. An own laser
                    // echo arriving after its prediction expired is drawn and counted as a shot.
                    if (ownShot && raw.Rk != true && ConsumePredictedShot()) continue;
                    // Team 1 shots keep the server's origin and get no origin delegate.
                    bool incoming = raw.Team == 1;
                    float ox = (float)raw.X, oz = (float)raw.Z;
                    VolleyOrigin shooterOrigin = null;
                    if (ownShot)
                    {
                        if (OwnMuzzle(out float mx, out float mz)) { ox = mx; oz = mz; }
                        shooterOrigin = ownOrigin;
                        // Any own shot restarts the sheltering timer.
                        sinceFired = 0f;
                        if (raw.Rk == true)
                            audio?.PlayRocket(0.34f, 0.95f + Random.value * 0.1f);
                        else if (raw.Lt is double shotTier)
                            PlayShot(shotTier, Rules.LaserAmmoByTier(shotTier)?.Drain == true);
                        else Play(SoundName.WeaponPlayer, 0.3f, 0.92f + Random.value * 0.16f);
                        if (raw.Rk != true) CountBurstShot();
                    }
                    else if (!incoming)
                    {
                        // Another pilot's shot leaves that pilot's drawn muzzle.
                        int shooter = (int)raw.By;
                        if (world.PilotMuzzle(shooter, out float mx, out float mz))
                        { ox = mx; oz = mz; }
                        // The delegate re-reads the shooter's muzzle later, so the bolt keeps
                        // leaving the moving ship.
                        shooterOrigin = new VolleyOrigin(
                            (out float px, out float pz) =>
                                world.PilotMuzzle(shooter, out px, out pz));
                    }
                    Projectiles.Spawn(raw, ox, oz, shooterOrigin);
                    if (raw.Rk == true && !ownShot)
                        audio?.PlayRocket(0.14f, 1.05f + Random.value * 0.1f);
                }

            if (hits != null)
                foreach (var raw in hits)
                    ApplyHit(raw, me, shipX);

            if (vitals != null)
            {
                hull = vitals.Hull;
                shield = vitals.Shield;
                // Maxima change only for positive values, so a zero maximum leaves the last known
                // one.
                if (vitals.MaxHull > 0) maxHull = vitals.MaxHull;
                if (vitals.MaxShield > 0) maxShield = vitals.MaxShield;
                serverJumpIn = (float)vitals.JumpIn;
                serverGateLock = (float)vitals.GateLock;
                // A respawn starts without a course.
                var dead = vitals.Hull <= 0;
                // Halts on the dead-to-alive edge only; wasDeadOnServer starts false, so a first
                // message already alive does nothing.
                if (wasDeadOnServer && !dead) world.Halt();
                wasDeadOnServer = dead;
            }
        }

        private void ApplyHit(HitEvent hit, int me, float shipX)
        {
            // Turns one server hit into effects. K indexes Rules.HitTargets; an index outside it
            // counts as a hostile hit. RetireAt's third argument is 0 for hostile hits and 1
            // otherwise, with 0 tried again when a pilot hit retires nothing.
            int targetKind = (int)hit.K;
            bool toHostile = (targetKind >= 0 && targetKind < Rules.HitTargets.Count
                ? Rules.HitTargets[targetKind] : "hostile") == "hostile";
            float hx = (float)hit.X, hz = (float)hit.Z;
            int by = (int)hit.By, id = (int)hit.Id;

            // A miss retires the bolt and shows a miss number; a bolt that
            // was a kill still bursts.
            if (hit.Ms == true)
            {
                var struck = Projectiles.RetireAt(
                    hx, hz, toHostile ? 0 : 1);
                if (struck == ShotLanded.None && !toHostile)
                    struck = Projectiles.RetireAt(hx, hz, 0);
                if (struck == ShotLanded.Rocket)
                {
                    Explosions.Burst(hx, hz, 4f);
                    Flares.Spawn(HitFlares.Kind.RocketHit, hx, hz,
                        HitFlares.RocketFire, 0f);
                    Play(SoundName.EnemyExplosion, 0.12f, 1.1f);
                }
                // A miss still counts as a landing on the watched hostile, with zero damage so the
                // per-shot damage is kept.
                if (by == me && toHostile && struck != ShotLanded.Rocket)
                    NoteOwnLanding(id, 0, false);
                // Own misses show on the struck target, misses on the own ship show on the ship,
                // other misses show nothing.
                if (by == me)
                {
                    Numbers.SpawnMiss(hx, hz, Hud.Miss, false,
                        toHostile ? DamageAnchor.Hostile
                                  : DamageAnchor.Pilot, id);
                    return;
                }
                if (!toHostile && id == me)
                    Numbers.SpawnMiss(hx, hz, Hud.Miss, true,
                        DamageAnchor.Own, 0);
                return;
            }

            // A blocked hit (Bn) retires no bolt and is shown as Burn.
            bool blocked = hit.Bn == true;
            Color shotTint = default;
            var struckBolt = blocked ? ShotLanded.None
                : Projectiles.RetireAt(hx, hz, toHostile ? 0 : 1, out shotTint);
            if (!blocked && struckBolt == ShotLanded.None && !toHostile)
                struckBolt = Projectiles.RetireAt(hx, hz, 0, out shotTint);
            bool rocketBurst = struckBolt == ShotLanded.Rocket;

            // Drain hits draw their ray instead of a flare. A hit on the own ship uses the hurt
            // tint, a rocket the rocket fire, otherwise the bolt's own tint.
            if (struckBolt != ShotLanded.None && hit.Dr != true)
            {
                bool mine = !toHostile && id == me;
                Flares.Spawn(
                    rocketBurst ? HitFlares.Kind.RocketHit : HitFlares.Kind.LaserHit,
                    hx, hz,
                    mine ? HitFlares.Hurt
                        : rocketBurst ? HitFlares.RocketFire
                        : shotTint,
                    0f);
            }

            // The first matching case wins. Example: not blocked, not drain, a laser bolt found,
            // not crit, damage 1800 gives Heavy; no bolt found at all gives Ability.
            DamageKind kind = blocked ? DamageKind.Burn
                : hit.Dr == true ? DamageKind.Drain
                : struckBolt == ShotLanded.None ? DamageKind.Ability
                : rocketBurst ? DamageKind.Rocket
                : hit.Cr == true ? DamageKind.Crit
                : hit.D >= 1500 ? DamageKind.Heavy
                : DamageKind.Bolt;
            if (kind == DamageKind.Drain)
            {
                // Our own drain was already drawn ahead of the hit when a
                // pre-echo is still waiting.
                if (by != me || !ClaimPullAhead())
                    if (LocateShooter(by, out var sx, out var sz))
                    {
                        // Ray radius is 0.8 times the hostile's hit radius, at least 4: radius 10
                        // gives 8; 7 without a known hostile.
                        float radius = 7f;
                        if (toHostile && world.TryHostile(id, out var drained) && drained.Config != null)
                            radius = Mathf.Max(4f, (float)drained.Config.HitRadius * 0.8f);
                        Drains.Spawn(hx, hz, by, sx, sz, radius);
                    }
            }

            if (rocketBurst)
            {
                Explosions.Burst(hx, hz, 7f);
                Play(SoundName.EnemyExplosion, 0.22f, 0.85f);
            }
            if (toHostile)
            {
                bool live = world.TryHostile(id, out var struck);
                // Drain and burn hits do not flash the hostile.
                if (live && kind != DamageKind.Drain && kind != DamageKind.Burn) world.FlashHostile(id);
                if (kind == DamageKind.Ability && by == me)
                    Explosions.Burst(hx, hz, 3.5f,
                        BurstTint.Ability);
                if (by == me)
                {
                    // Bolt, heavy and drain hits update the per-shot damage used by KillOnItsWay;
                    // a crit counts as a landing without changing it, so a crit does not raise the
                    // estimate; rocket and ability hits are not counted.
                    if (kind == DamageKind.Bolt || kind == DamageKind.Heavy
                        || kind == DamageKind.Drain)
                        NoteOwnLanding(id, hit.D, true);
                    else if (kind == DamageKind.Crit)
                        NoteOwnLanding(id, hit.D, false);
                    Numbers.Spawn(hx, hz, (float)hit.D, kind, false, DamageAnchor.Hostile, id);
                    StolenBack(hit.D, kind);
                    Play(SoundName.WeaponEnemy, 0.28f, null, hx - shipX);
                    // A reward is announced only for a hostile still in the world whose kill pays
                    // us.
                    if (hit.Reward != null && live && struck.Config != null && PaysUs(struck.Owner, struck.Config))
                        RewardKill(EnemyLabel(struck.Config), hx, hz, hit.Reward.Credits);
                }
                return;
            }

            // A downed pilot bursts by the size of its wreck.
            if (hit.Kill == true && id != me)
            {
                // wreck is the size the world reports for the downed pilot; zero or less gives no
                // burst.
                var wreck = world.PilotWrecked(id);
                if (wreck > 0f)
                {
                    Explosions.Burst(hx, hz, wreck * 1.6f);
                    Flares.Spawn(HitFlares.Kind.RocketHit, hx, hz,
                        HitFlares.RocketFire, 0f);
                    Play(SoundName.EnemyExplosion, 0.5f, 0.9f, hx - shipX);
                }
            }

            // Own hits on pilots: the number, the leech heal, a sound, and on a kill a named line
            // and a shake.
            if (by == me && id != me)
            {
                Numbers.Spawn(hx, hz, (float)hit.D, kind, false,
                    DamageAnchor.Pilot, id);
                StolenBack(hit.D, kind);
                Play(SoundName.WeaponEnemy, 0.28f, null, hx - shipX);
                if (hit.Kill == true)
                {
                    var name = world.TryPilot(id, out var downed) && !string.IsNullOrEmpty(downed.Name)
                        ? downed.Name : "?";
                    Say(Events.PilotDowned(name), true);
                    rig?.Shake(0.35f);
                }
                return;
            }

            // Hits between other ships show nothing further.
            if (id != me) return;

            Play(SoundName.WeaponEnemy, 0.3f, null, hx - shipX);
            // Incoming heavy and ability hits show as plain bolts on the own ship.
            Numbers.Spawn(hx, hz, (float)hit.D, kind == DamageKind.Heavy || kind == DamageKind.Ability
                ? DamageKind.Bolt : kind, true, DamageAnchor.Own, 0);
        }

        /// Leech effects return part of the damage dealt as repair. Rocket,
        /// drain and blocked hits return nothing.
        private void StolenBack(double damage, DamageKind kind)
        {
            // Only shows a heal number; the hull itself comes from vitals. Efficiency is the best
            // M over N among leech rows, each elementpower row adds 0.35, and the total is capped
            // at 1. Example: leech M 0.3 N 1 plus elementpower gives 0.65, so a 1000 hit shows
            // 650.
            if (damage <= 0 || IsDead) return;
            if (kind == DamageKind.Rocket || kind == DamageKind.Drain || kind == DamageKind.Burn) return;
            int leechKind = Rules.EffectKinds.IndexOf("leech");
            double efficiency = 0;
            foreach (var fx in effectRows)
            {
                if ((int)fx.K == leechKind) efficiency = Math.Max(efficiency, fx.M / Math.Max(1, fx.N));
                if (fx.D == "elementpower") efficiency += 0.35;
            }
            efficiency = Math.Min(1, efficiency);
            if (efficiency <= 0) return;
            var drawn = world.OwnState;
            Numbers.Spawn(drawn != null ? (float)drawn.X : 0f, drawn != null ? (float)drawn.Z : 0f,
                (float)(damage * efficiency), DamageKind.Heal, false, DamageAnchor.Own, 0);
        }

        // A kill's reward: louder and shakier the nearer the kill, and the
        // line names the credits paid with the payout bonus.
        private void RewardKill(string label, float kx, float kz, double credits)
        {
            // The payout bonus defaults to 1 when absent or not positive. Example: 200 credits at
            // bonus 1.5 pays 300; a kill 130 units away gives closeness 0.5, volume 0.6 and shake
            // 0.26. Inside a star portal a kill paying nothing gets the plain killed line.
            double bonus = stats != null && stats.PayoutBonus > 0 ? stats.PayoutBonus : 1;
            double paid = credits * bonus;
            var drawnShip = world.OwnState;
            float shipX2 = drawnShip != null ? (float)drawnShip.X : kx;
            float shipZ2 = drawnShip != null ? (float)drawnShip.Z : kz;
            float dist = Mathf.Sqrt((kx - shipX2) * (kx - shipX2) + (kz - shipZ2) * (kz - shipZ2));
            float closeness = Mathf.Max(0f, 1f - dist / KillNearness);
            Play(SoundName.EnemyExplosion, 0.35f + closeness * 0.5f, null, kx - shipX2);
            rig?.Shake(0.12f + closeness * 0.28f);
            Say(InStarPortal && paid <= 0
                ? StarPortal.Killed(label)
                : Events.Destroyed(label,
                    Thousands(Math.Round(paid))));
        }

        /// Unowned kills, our own or our group's, and kinds that split the
        /// reward pay us.
        private bool PaysUs(int owner, EnemyConfig config)
        {
            // An owner below zero means the kill is unowned.
            return owner < 0 || OursOrWing(owner) || Rules.SplitsReward(config);
        }

        private bool OursOrWing(int owner)
        {
            // True for the own id or any member of the current group.
            if (owner == selfId) return true;
            if (group == null) return false;
            foreach (var member in group.Members)
                if (member.Id == owner) return true;
            return false;
        }

        private static string EnemyLabel(EnemyConfig config)
            => EnemyName(config.Label, config.Elite == true, config.Boss == true);

        /// The economy message: loot on the field, the purse and the haul.
        private void OnEconomy(IReadOnlyList<LootSnapshot> loot, PurseSnapshot purse,
            HaulEvent haul, bool full)
        {
            // The snapshot replaces the last one, a null list counting as empty, and a pursued box
            // missing from it is dropped on the next step. The hold-full line is throttled on
            // elapsed, which pauses out of world.
            pendingLoot = loot ?? Array.Empty<LootSnapshot>();
            if (full && (elapsed - holdFullSaidAt) > HoldFullRepeat)
            {
                holdFullSaidAt = elapsed;
                Say(Events.HoldFull, false); Play(SoundName.UiCredits, 0.3f);
            }
            if (purse != null) ApplyPurse(purse);
            if (haul == null) return;
            AnnounceHaul(haul);
            Play(SoundName.LootCollect, 0.4f);
        }

        private void ApplyPurse(PurseSnapshot purse)
        {
            // Every comparison here reads the old level and rank before they are overwritten
            // below.
            var seen = serverRankPoints != null; // the first purse is the baseline
            int fromRank = PilotRankNow;
            int toRank = (int)Rules.PilotRank(purse.Rank);
            bool levelled = seen && purse.Level > playerLevel;
            bool ranked = seen && toRank > fromRank;
            // back also covers the first purse, so the loadout is recomputed with the baseline
            // level and rank.
            bool back = !seen || purse.Level < playerLevel || toRank < fromRank;
            serverRankPoints = purse.Rank;
            seenXp = purse.Xp; seenKills = purse.Kills;
            playerLevel = (int)purse.Level; shipTier = purse.Tier;
            // A level rise and a rank rise in one purse give two announcements and two recomputes.
            if (levelled)
            {
                Say(Events.LevelUp((int)purse.Level), remember: true);
                Play(SoundName.UiLevelUp, 0.5f);
                ApplyLoadout();
            }
            if (ranked)
            {
                // The rank index is clamped into Rules.Ranks before its label is read.
                int clamped = Mathf.Clamp(toRank, 0, Rules.Ranks.Count - 1);
                Say(Events.RankUp(Rules.Ranks[clamped].Label), remember: true);
                Play(SoundName.UiLevelUp, 0.3f);
                ApplyLoadout();
            }
            else if (back) ApplyLoadout();
            // The drill builder gets the updated pilot after every purse.
            Parts.Drill?.SetOwnPilot(OwnPilot());
        }

        /// Announces each part of a haul: repairs and cells, crystals, stars,
        /// items and materials.
        private void AnnounceHaul(HaulEvent haul)
        {
            // Tallies the haul for a running portal run before announcing it. Only repair and cell
            // kinds are announced by kind; crystals, stars, items and materials have their own
            // lines. Items with a laser tier are named by that ammo, others as the rocket.
            TallyHaul(haul);
            foreach (double kind in haul.Kinds)
            {
                int index = (int)kind;
                if (index >= 0 && index < Rules.LootKinds.Count)
                {
                    var name = Rules.LootKinds[index];
                    if ((name == "repair" || name == "cell")
                        && Loot.TryGetValue(name, out var label)) Say(Events.Collected(label));
                }
            }
            if (haul.Crystal > 0) Say(Events.LootCrystal((int)haul.Crystal));
            if (haul.Stars > 0) Say(Events.LootStars(Thousands(haul.Stars)));
            foreach (var item in haul.Items)
            {
                int index = (int)item.K;
                if (index >= 0 && index < Rules.LootItemIds.Count)
                {
                    var id = Rules.LootItemIds[index];
                    double tier = Rules.LootItemLaserTier(id);
                    var label = tier > 0 ? Rules.LaserAmmoByTier(tier)?.Label ?? id
                        : Rules.Rocket.Label;
                    Say(Events.LootItem(label, (int)item.N));
                }
            }
            foreach (var mat in haul.Mat)
            {
                int index = (int)mat.K;
                if (index >= 0 && index < Rules.MaterialIds.Count)
                {
                    var id = Rules.MaterialIds[index];
                    string label = Rules.Materials.TryGetValue(id, out var material)
                        ? material.Label : id;
                    Say(Events.LootMaterial(label, (int)mat.N));
                }
            }
        }

        private void OnOutfit(Inventory inv, Loadout load, CombatLedger ledger,
            Net.OutfitOutcome outcome)
        {
            // Ignored unless both inventory and loadout came. Hold loss and ship change are judged
            // against the previous inventory and loadout, so they must be read before those are
            // replaced. The local hull below is the ship config, not the hull points field.
            if (inv == null || load == null) return;
            var link = Link;
            if (link != null)
            {
                mainXp.Clear();
                foreach (var row in link.MainXp) mainXp[row.Key] = row.Value;
            }
            if (AnnounceDepotOutcome && outcome != null)
            {
                if (!string.IsNullOrEmpty(outcome.Refused))
                { Say(DepotText.Failure(outcome.Refused), false); Play(SoundName.UiCredits, 0.4f); }
                else if (outcome.Bought != null)
                {
                    if (outcome.Stowed != null) Say(Events.Stowed(Thousands(outcome.Stowed.Value)));
                    else if (outcome.Bought.Length > 0) Say(Events.Bought(Loc.Server(outcome.Bought)));
                    Play(SoundName.LootCollect, 0.45f);
                }
            }
            // Materials that left the hold without being stowed are lost.
            var heldBefore = Rules.MaterialTotal(inventory.Hold);
            var heldAfter = Rules.MaterialTotal(inv.Hold);
            // Example: 120 materials held before and 90 after with nothing stowed reports 30 lost.
            // The first outfit is the baseline and says nothing.
            if (outfitSeen && (outcome == null || outcome.Stowed == null) && heldAfter < heldBefore)
                Say(Events.HoldLost(Thousands(heldBefore - heldAfter)), false);
            bool flown = outfitSeen && load.ShipId != loadout.ShipId;
            inventory = inv; loadout = load;
            portalGates = inv.PortalGates ?? new List<PortalGate>();
            // laserTierSeen follows the server's tier so WatchLaserTier does not announce it.
            laserTierSeen = (int)loadout.LaserTier;
            var hull = Rules.FindShip(loadout.ShipId);
            if (hull != null)
            {
                shipClass = hull.ShipClass;
                // A race change is announced as a defection only after the first outfit.
                if (!string.IsNullOrEmpty(hull.Race) && hull.Race != race)
                {
                    var wasOthers = outfitSeen;
                    race = hull.Race;
                    Parts.Galaxy?.SetContext(sectorId, playerLevel, race);
                    if (wasOthers && Races.TryGetValue(race, out var nation))
                        Say(Depot.Pilot.DefectDone(nation.Label));
                }
                if (flown)
                {
                    Play(SoundName.EnterCombat, 0.6f);
                    Say(Events.NowFlying(hull.Label));
                }
            }
            outfitSeen = true;
            ApplyLoadout();
            PublishHold();
            Parts.Drill?.SetOwnPilot(OwnPilot());
        }

        private void PublishHold()
        {
            // Lists materials held above zero in Rules.MaterialIds order; a colour that fails to
            // parse shows white.
            if (hud == null) return;
            var lines = new List<HoldLine>();
            foreach (var id in Rules.MaterialIds)
                if (inventory.Hold != null && inventory.Hold.TryGetValue(id, out var count) && count > 0)
                {
                    var material = Rules.Materials[id];
                    lines.Add(new HoldLine { Label = material.Label,
                        Colour = ColorUtility.TryParseHtmlString(material.Colour, out var dye) ? dye : Color.white,
                        Count = (int)count });
                }
            hud.SetHold(lines);
        }

        private void OnRoster(int self, IReadOnlyList<PlayerInfo> players)
        {
            // The first roster after a reconnect announces the link back.
            if (dropped) { dropped = false; Say(Events.LinkBack, true); }
            selfId = self;
        }

        private void OnLeave(int id)
        {
            // Only the ally is cleared here; a selected pilot who left is dropped later by
            // UpdatePilotTarget.
            if (allyTarget == id) SelectAlly(null);
        }

        private void OnIdentity(string r, string c)
        {
            // Empty values keep the current race or class.
            if (!string.IsNullOrEmpty(r)) race = r;
            if (!string.IsNullOrEmpty(c)) shipClass = c;
            Parts.Galaxy?.SetContext(sectorId, playerLevel, race);
        }

        private void OnClosed(string reason)
        {
            // NaN makes the next LayPortalField lay the field again.
            fieldRound = double.NaN;
            var link = Link;
            // While the link reconnects only a retry or server-update notice is spoken; a final
            // close is announced only while in world.
            if (link != null && link.Reconnecting)
            {
                dropped = true;
                Say(link.Restarting ? Events.ServerUpdating : Events.LinkRetrying, false);
                return;
            }
            if (inWorld) Say(Events.LinkLost + " — " + SignIn.Refusal(reason));
        }

        // A sector change clears the selection, the fight and the effects;
        // an unknown sector id is ignored.
        private void OnSector(string id, SectorCause cause)
        {
            // A repeat of the current sector is ignored, as is an id Rules cannot resolve.
            if (id == sectorId && sector != null) return;
            SectorConfig next;
            try { next = Rules.SectorById(id); } catch (Exception) { return; }
            // Only jumps are announced, and not jumps into star portals.
            if (cause == SectorCause.Jump && inWorld && !Rules.IsStarPortal(next))
                Say(Events.JumpingTo(next.Label), remember: true);
            // from is read before the sector fields are overwritten, for the arrival check below.
            string from = sectorId;
            sectorId = id; sector = next; inWorld = true;
            // An order with a target ends, and the selection, effects, loot, box pursuit and death
            // flags are cleared for the new sector.
            if (attackHostile >= 0 || attackPilot != null) SetEngaging(false);
            SelectTarget(-1); SelectPilot(null); SelectAlly(null);
            Numbers.Clear(); Projectiles.Clear(); Flares.Clear();
            Drains.Clear(); Reticle.Clear();
            pendingLoot = Array.Empty<LootSnapshot>(); pendingBonus = null; bonusAsking = null;
            wasDead = Array.Empty<bool>(); seenAlive = Array.Empty<bool>();
            swallow = 0f; hasStanding = false;
            // Arriving through a gate starts sheltered.
            if (cause == SectorCause.Jump && !string.IsNullOrEmpty(from))
            {
                // Shelter is granted when the arrival point lies within PortalRadius of any gate
                // in the new sector; sinceFired 2 keeps it through UpdateSanctuary while the ship
                // stays covered.
                var (ax, az) = Rules.ArrivalPoint(from, id);
                foreach (var gate in next.Portals)
                    if (Distance(gate.X, gate.Z, ax, az) <= Rules.PortalRadius)
                    {
                        sinceFired = 2f; sheltered = true; break;
                    }
            }
            // The drill panel is told whether this sector is an arena and loses any drill.
            drillSpec = null;  // a drill belongs to one sector
            bool arena = Rules.IsArena(next) && !Rules.IsStarPortal(next);
            Parts.Drill?.SetInArena(arena);
            Parts.Drill?.SetDrill(null);
            hud?.SetDrillLauncherVisible(arena);
            hud?.SetGroupSector(id);
            Parts.Galaxy?.SetContext(id, playerLevel, race);
            hud?.SetPortalPrompt(null);
            PortalOnSector();
        }

        private void OnGroup(GroupView next, GroupInvite invite, string refused)
        {
            // Announces differences between the previous and new member sets. The first snapshot
            // (no previous group) announces no joins, and leaves compare against previous members,
            // which are empty then. Away names compare case-insensitively, and the own id is
            // excluded both ways.
            var old = new Dictionary<int, string>();
            if (group != null)
                foreach (var m in group.Members) old[m.Id] = m.Name;
            var kept = new Dictionary<int, string>();
            if (next != null)
                foreach (var m in next.Members) kept[m.Id] = m.Name;
            if (!string.IsNullOrEmpty(refused))
            { Say(Events.GroupRefused(refused), false); Play(SoundName.UiCredits, 0.4f); }
            if (invite != null && (groupInvite == null || invite.From != groupInvite.From))
            { Say(Events.GroupInvited(invite.FromName)); Play(SoundName.LootCollect, 0.4f); }
            // A continuing group announces who joined, came back, left or
            // went offline; the first snapshot says nothing.
            var stays = new HashSet<string>(
                group?.Away ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            var pending = next?.Away ?? new List<string>();
            var away = new HashSet<string>(pending, StringComparer.OrdinalIgnoreCase);
            // A new member whose name was on the previous away list is announced as back,
            // otherwise as joined.
            foreach (var member in kept)
                if (!old.ContainsKey(member.Key) && member.Key != selfId && group != null)
                    Say(stays.Contains(member.Value)
                        ? Events.GroupMemberBack(member.Value)
                        : Events.GroupJoined(member.Value));
            // A departed member whose name is on the new away list is announced as offline,
            // otherwise as left.
            foreach (var member in old)
                if (!kept.ContainsKey(member.Key) && member.Key != selfId)
                    Say(away.Contains(member.Value)
                        ? Events.GroupMemberOffline(member.Value)
                        : Events.GroupLeft(member.Value));
            // The group-ended line needs a previous group that listed us and no new group.
            if (group != null && next == null && old.ContainsKey(selfId))
                Say(Events.GroupEnded, false);
            group = next; groupInvite = invite;
            hud?.SetGroupSector(sectorId);
            // The HUD shows the group only when members plus away names exceed one: one member and
            // one away name make two, so it shows.
            var worth = next != null && next.Members.Count + (next.Away?.Count ?? 0) > 1
                ? next : null;
            hud?.SetGroup(ToUi(worth), selfId,
                invite != null ? new UI.GroupInvite { FromName = invite.FromName } : null);
        }

        /// A group member's map ping in our sector; a fresh ping from the
        /// same pilot replaces the earlier one.
        private void OnGroupPing(GroupPingMessage ping)
        {
            if (ping == null) return;
            // Pings from other sectors are dropped.
            if (ping.SectorId != sectorId) return;
            mapPings.RemoveAll(m => m.From == ping.FromName);
            mapPings.Add(new MapPing { SectorId = ping.SectorId,
                X = (float)ping.X, Z = (float)ping.Z, From = ping.FromName,
                At = Time.unscaledTime });
            Play(SoundName.UiTab, 0.35f);
        }

        /// Pings the map for the group; needs a group of two or more.
        public void PingMap(float x, float z)
        {
            // Silently ignored without a group of at least two members or while offline.
            if (group == null || group.Members.Count < 2 || !Live) return;
            Link.RequestGroupPing(x, z);
        }

        /// The server's group shaped for the HUD, with sector labels.
        private static UI.GroupView ToUi(GroupView g)
        {
            if (g == null) return null;
            var members = new List<GroupMemberView>(g.Members.Count);
            foreach (var m in g.Members)
            {
                // A member sector Rules cannot resolve keeps its raw id as its label.
                string label = m.SectorId;
                try { label = Rules.SectorById(m.SectorId).Label; }
                catch (Exception) { }
                members.Add(new GroupMemberView
                {
                    Id = m.Id, Name = m.Name, ShipClass = m.ShipClass,
                    SectorId = m.SectorId, SectorLabel = label,
                    Hull = (float)m.Hull, Shield = (float)m.Shield
                });
            }
            return new UI.GroupView { Leader = g.Leader, Members = members,
                Away = g.Away?.ToArray() ?? Array.Empty<string>() };
        }

        private void OnHudGroupAction(GroupActionRequest request)
        {
            // Null requests and unknown kinds are ignored.
            if (request == null) return;
            switch (request.Kind)
            {
                case GroupActionKind.Invite: InviteToGroup(request.Name); break;
                case GroupActionKind.Accept: AcceptGroup(); break;
                case GroupActionKind.Decline: DeclineGroup(); break;
                case GroupActionKind.Leave: LeaveGroup(); break;
                case GroupActionKind.Kick: KickFromGroup(request.Id); break;
                case GroupActionKind.Disband: DisbandGroup(); break;
            }
        }

        /// The committed drill from the server, applied to the world.
        private void OnDrill(DrillSpec spec)
        {
            // Ignored outside an arena; a null spec means the drill stopped. A hostile order ends
            // and the hostile selection clears before the world applies the drill, and death flags
            // reset so the new field starts as a baseline.
            if (!InArena) return;
            drillSpec = spec;
            if (attackHostile >= 0) SetEngaging(false);
            SelectTarget(-1);
            int rows = world.ApplyDrill(spec);
            wasDead = Array.Empty<bool>();
            seenAlive = Array.Empty<bool>();
            Parts.Drill?.SetDrill(spec);
            if (spec != null) Say(Strings.Drill.Started(rows)); else Say(Strings.Drill.Stopped);
        }

        /// The running drill's totals, mirrored into both drill readouts;
        /// cleared outside the arena.
        private void StepDrillHud()
        {
            // Totals are read only in an arena; the drill panel and the HUD both get null
            // otherwise.
            var totals = InArena ? Link?.DrillTotals : null;
            Parts.Drill?.SetTally(totals);
            if (hud == null) return;
            if (totals == null) { hud.SetDrill(null); return; }
            hudTally.Dealt = (float)totals.Dealt;
            hudTally.Taken = (float)totals.Taken;
            hudTally.Alive = (int)totals.Alive;
            hudTally.Total = (int)totals.Total;
            hudTally.Elapsed = (float)totals.Elapsed;
            hud.SetDrill(hudTally);
        }

        /// The pilot as a drill rival: level, laser level and the mean level
        /// of the fitted non-weapon main modules.
        public RivalPilot OwnPilot()
        {
            // Kit is the rounded mean fitted level of the class's non-weapon main modules, each
            // unfitted one counting 1. Example: levels 2 and 4 plus one unfitted give 7 over 3,
            // rounded to 2. No such modules gives 1.
            double kit = 0;
            int fitted = 0;
            var fittedKit = Rules.FittedLevels(inventory, shipClass);
            foreach (var module in Rules.MainModulesFor(shipClass))
            {
                if (module.Weapon != null) continue;
                kit += fittedKit.TryGetValue(module.Id, out double grade) ? grade : 1;
                fitted++;
            }
            double mean = fitted > 0 ? Math.Round(kit / fitted) : 1;
            return Rules.SanitiseRivalPilot(new RivalPilot
            {
                Level = playerLevel,
                Weapon = Rules.MainLevel(mainXp, "mm-laser"),
                Kit = mean
            });
        }

        /// The star-portal run the HUD reads; null while outside.
        public PortalRunView PortalRun => portalRun;

        /// The pilot's own portal gates.
        public IReadOnlyList<PortalGate> PortalGates => portalGates;

        /// Whether the pilot stands inside a star portal.
        public bool InStarPortal => sector != null && Rules.IsStarPortal(sector);

        /// <summary>
        /// Raised after each portal message is applied.
        /// </summary>
        public event Action PortalChanged;

        private void OnPortal(PortalMessage message)
        {
            if (message == null) return;
            // The previous run is kept so an event arriving with the run already cleared still
            // names that run.
            var before = portalRun;
            portalGates = message.Gates ?? new List<PortalGate>();
            portalRun = message.Run;
            // phaseEndsAt moves only while a run exists; negative seconds left count as zero.
            if (portalRun != null) phaseEndsAt = Time.unscaledTime + (float)Math.Max(0, portalRun.Left);
            LayPortalField(false);
            if (!string.IsNullOrEmpty(message.Refused))
            { Say(StarPortal.CommandRefusal(message.Refused), false); Play(SoundName.UiCredits, 0.4f); }
            if (!string.IsNullOrEmpty(message.Event))
            {
                AnnouncePortal(message.Event, portalRun ?? before);
                TallyEvent(message.Event, portalRun ?? before);
            }
            PortalChanged?.Invoke();
        }

        /// Lays the portal wave's hostiles into the world, once per round
        /// unless forced.
        private void LayPortalField(bool force)
        {
            // Outside a star portal nothing is laid. A missing run counts as round -1. Laying ends
            // a hostile order, clears the hostile selection and resets death flags.
            if (!InStarPortal) return;
            double round = portalRun?.FieldWave ?? -1;
            if (!force && round == fieldRound) return;
            fieldRound = round;
            if (attackHostile >= 0) SetEngaging(false);
            SelectTarget(-1);
            world.ApplyPlans(Rules.PortalField(portalRun));
            wasDead = Array.Empty<bool>(); seenAlive = Array.Empty<bool>();
        }

        private void PortalOnSector()
        {
            // A new sector forgets the laid round and the own-gate prompt, and lays the field at
            // once when inside a star portal with a known run.
            fieldRound = double.NaN;
            standingOwn = false;
            if (InStarPortal && portalRun != null) LayPortalField(true);
        }

        private void AnnouncePortal(string what, PortalRunView run)
        {
            // Falls back to the generic portal label when the run or its kind is unknown.
            var def = run != null ? Rules.StarPortalById(run.Kind) : null;
            var kindLabel = def?.Label ?? Depot.Menu.Rail["portal"];
            switch (what)
            {
                case "entered": Say(StarPortal.Entered(kindLabel, 10)); Play(SoundName.PortalJump, 0.5f); break;
                case "wave": if (run != null) Say(StarPortal.Wave(run.Wave, run.Waves));
                    Play(SoundName.UiTab, 0.45f); break;
                case "died": if (run != null) Say(StarPortal.Died(run.Lives)); break;
                case "away": Say(StarPortal.Away); break;
                case "restart": if (run != null) Say(StarPortal.Restart(run.Wave)); break;
                case "resumed": if (run != null) Say(StarPortal.Resumed(run.Wave)); break;
                case "complete":
                    Say(def != null
                        ? StarPortal.Complete(kindLabel, Thousands(def.RewardL4), Thousands(def.RewardL5))
                        : kindLabel);
                    Play(SoundName.UiLevelUp, 0.6f); rig?.Shake(0.25f); break;
                case "failed": Say(StarPortal.Failed); Play(SoundName.UiCredits, 0.5f); break;
                case "forfeit": Say(StarPortal.Forfeit); break;
                // left and break read lives and wave from the own gate of the run's kind, 0 when
                // there is none.
                case "left": Say(StarPortal.Left(GateOf(run?.Kind)?.Lives ?? 0)); break;
                case "break": Say(StarPortal.OnBreak(GateOf(run?.Kind)?.Wave ?? 0)); break;
            }
        }

        /// Tracks a run from its start, and prints its summary a few seconds
        /// after it ends.
        private void TallyEvent(string what, PortalRunView run)
        {
            // entered and resumed start a fresh tally from the purse totals seen so far; complete
            // marks it won without ending it; the listed ending events turn it into a summary due
            // SummaryDelay seconds later. Events without a tally do nothing.
            switch (what)
            {
                case "entered": case "resumed":
                    tally = new RunTally { Kind = run?.Kind, Xp = seenXp, Kills = seenKills };
                    summary = null;
                    break;
                case "complete": if (tally != null) tally.Won = true; break;
                case "forfeit": case "home": case "left": case "away": case "break":
                    if (tally != null)
                    {
                        summary = Summarise(tally);
                        summaryAt = Time.unscaledTime + SummaryDelay;
                        tally = null;
                    }
                    break;
            }
        }

        /// Materials gathered inside a portal count into the run's yield.
        private void TallyHaul(HaulEvent haul)
        {
            // Counts only while a tally runs and inside a star portal; material kinds outside the
            // list are skipped.
            if (tally == null || !InStarPortal) return;
            foreach (var item in haul.Mat)
            {
                int index = (int)item.K;
                if (index < 0 || index >= Rules.MaterialIds.Count) continue;
                var id = Rules.MaterialIds[index];
                tally.Materials[id] = (tally.Materials.TryGetValue(id, out double held) ? held : 0) + item.N;
            }
        }

        private List<string> Summarise(RunTally run)
        {
            // Counts are the purse totals minus the tally's baseline, never below zero. Example: a
            // kill baseline of 40 and 52 now report 12. A summary holding only its title gets the
            // nothing line.
            var def = Rules.StarPortalById(run.Kind);
            var kindLabel = def?.Label ?? Depot.Menu.Rail["portal"];
            var lines = new List<string>();
            lines.Add(StarPortal.SummaryTitle(kindLabel));
            double kills = Math.Max(0, seenKills - run.Kills), xp = Math.Max(0, seenXp - run.Xp);
            if (kills > 0) lines.Add(StarPortal.SummaryKills(Thousands(kills)));
            if (xp > 0) lines.Add(StarPortal.SummaryXp(Thousands(xp)));
            foreach (var pair in run.Materials)
            {
                string label = Rules.Materials.TryGetValue(pair.Key, out var material)
                    ? material.Label : pair.Key;
                lines.Add(StarPortal.SummaryMaterial(label, Thousands(pair.Value)));
            }
            if (run.Won && def != null)
                lines.Add(StarPortal.SummaryPrize(
                    Thousands(def.RewardL4),
                    Thousands(def.RewardL5)));
            if (lines.Count == 1) lines.Add(StarPortal.SummaryNothing);
            return lines;
        }

        private void StepRunSummary()
        {
            // Runs from StepStarPortalHud, so only on the full Update path.
            if (summary == null || Time.unscaledTime < summaryAt) return;
            foreach (var line in summary) Say(line);
            summary = null;
        }

        /// <summary>
        /// The first own gate of that kind, or null.
        /// </summary>
        private PortalGate GateOf(string kind) => portalGates.Find(gate => gate.Kind == kind);

        /// The own portal gates lying in the current sector.
        private List<PortalGate> OwnGatesHere()
        {
            // Empty inside a star portal or before any sector; gates are matched by the sector's
            // map id.
            ownHere.Clear();
            if (InStarPortal || sectorId == null) return ownHere;
            string place = Rules.MapIdOf(sectorId);
            foreach (var gate in portalGates) if (gate.Sector == place) ownHere.Add(gate);
            return ownHere;
        }

        /// The nearest own gate answers the prompt when it is nearer than
        /// any sector gate stood in.
        private void StepOwnGate(Fx.Portals gates, float x, float z, bool alive,
            bool nearOther, float otherDistance)
        {
            // The field gets the own gates here first; when it finds none, standingOwn stays
            // false. Example: an own gate 80 away and a sector gate stood in 100 away lets the own
            // gate answer. Own gates are locked below level 15.
            standingOwn = false;
            gates.SetOwnGates(OwnGatesHere());
            if (!gates.OwnGate(x, z, out ownDistance, out nearestOwn)) return;
            gates.SetOwnLocked(playerLevel < 15);
            standingOwn = alive && ownDistance <= OwnGateHint
                && (!nearOther || ownDistance < otherDistance);
        }

        private void FillOwnPrompt()
        {
            // Below level 15 the prompt is blocked on level with value 15 and never ready;
            // otherwise it is ready within PortalRadius.
            var label = Rules.StarPortalById(nearestOwn?.Kind)?.Label ?? Depot.Menu.Rail["portal"];
            bool locked = playerLevel < 15;
            portalPrompt.Destination = label;
            portalPrompt.Tier = 0;
            portalPrompt.Focusing = null;
            portalPrompt.Ready = ownDistance <= Rules.PortalRadius && !locked;
            portalPrompt.Blocked = locked ? PortalBlock.Level : PortalBlock.None;
            portalPrompt.BlockValue = 15;
            portalPrompt.Note = StarPortal.GateAhead(label, nearestOwn?.Wave ?? 0);
        }

        /// Asks to enter an own portal gate, refused locally with the same
        /// reasons the server gives.
        private void RequestPortalEnter()
        {
            // Runs the shared refusal rules on an inventory made only of the portal gates; the
            // not-at-gate refusal maps to the move-into-gate line.
            var self = world.OwnState;
            var why = Rules.PortalEnterRefusal(new Inventory { PortalGates = portalGates },
                playerLevel, Rules.MapIdOf(sectorId ?? ""),
                self?.X ?? 0d, self?.Z ?? 0d, hull > 0);
            if (why != null)
            {
                Say(why == "not-at-gate" ? Events.MoveIntoGate : StarPortal.CommandRefusal(why), false);
                Play(SoundName.UiCredits, 0.4f);
                return;
            }
            Play(SoundName.PortalJump, 0.7f);
            if (Live) Link.RequestPortal("enter");
        }

        /// Leaves the current portal run.
        public void LeavePortal()
        {
            // Refused locally without a run; the request needs the link.
            if (portalRun == null)
            { Say(StarPortal.CommandRefusal("not-in-portal"), false); return; }
            if (Live) Link.RequestPortal("leave");
        }

        /// Takes a break from the current portal run.
        public void BreakPortal()
        {
            // Refused locally without a run; the request needs the link.
            if (portalRun == null)
            { Say(StarPortal.CommandRefusal("not-in-portal"), false); return; }
            if (Live) Link.RequestPortal("break");
        }

        private void CollectPortalBlips(List<MapBlip> into)
        {
            // Gate blips show as out of reach below level 15.
            var kind = playerLevel < 15 ? BlipKind.PortalGateOutOfReach : BlipKind.PortalGate;
            foreach (var gate in OwnGatesHere())
                into.Add(new MapBlip((float)gate.X, (float)gate.Z, kind, Rules.StarPortalById(gate.Kind)?.Label, 0f));
        }

        private void StepStarPortalHud()
        {
            // Clears the panel outside a star portal or without a run. Seconds left round up: 2.2
            // shows 3. Lives are shown out of a fixed three. Any phase other than pause, done and
            // failed shows the guard count.
            StepRunSummary();
            if (hud == null) return;
            var run = portalRun;
            if (!InStarPortal || run == null)
            { hud.SetStarPortal(null); return; }
            var kind = Rules.StarPortalById(run.Kind);
            int left = Mathf.Max(0, Mathf.CeilToInt(phaseEndsAt - Time.unscaledTime));
            starHud.Title = kind?.Label ?? run.Kind;
            starHud.Wave = StarPortal.HudWave(run.Wave, run.Waves);
            starHud.Lives = (int)run.Lives;
            starHud.MaxLives = 3;
            starHud.Tone = run.Phase;
            switch (run.Phase)
            {
                case "pause": starHud.Phase = StarPortal.HudPause(run.Wave, left); break;
                case "done": starHud.Phase = StarPortal.HudDone(left); break;
                case "failed": starHud.Phase = StarPortal.HudFailed; break;
                default:
                    int guards = GuardsStanding();
                    starHud.Phase = guards > 0 ? StarPortal.HudGuarded(guards) : StarPortal.HudExposed;
                    break;
            }
            bool done = run.Phase == "done";
            starHud.Leave = done ? StarPortal.LeaveWon : StarPortal.Leave;
            starHud.LeaveConfirms = !done;
            starHud.LeaveArmed = StarPortal.LeaveArmed(run.Lives);
            // Neither door is offered to a dead ship during an active run.
            bool active = run.Phase == "pause" || run.Phase == "fight";
            starHud.LeaveHidden = run.Phase == "failed" || (active && hull <= 0);
            starHud.BreakHidden = !active || hull <= 0;
            hud.SetStarPortal(starHud);
        }

        // The living hostiles of the wave; slot zero is not counted.
        private int GuardsStanding()
        {
            int standing = 0;
            for (int i = 1, n = world.HostileCount; i < n; i++)
                if (world.TryHostile(i, out var hostile) && !hostile.Dead) standing++;
            return standing;
        }

        private void ResetPortal()
        {
            // Forgets the gates, run, own-gate state and laid round, and clears the HUD panel.
            portalGates = new List<PortalGate>();
            nearestOwn = null; portalRun = null; fieldRound = double.NaN;
            standingOwn = false;
            hud?.SetStarPortal(null);
        }

        // The selected hostile while it lives.
        private int? LockedHostileIndex
        {
            get
            {
                if (target < 0 || !world.TryHostile(target, out var h) || h.Dead) return null;
                return target;
            }
        }

        private int? AttackHostileIndex
        {
            get
            {
                // The ordered hostile while it lives; null when none is ordered, missing or dead.
                if (attackHostile < 0 || !world.TryHostile(attackHostile, out var h) || h.Dead) return null;
                return attackHostile;
            }
        }

        /// <summary>
        /// HasSelection counts only a living hostile or any pilot. SelectionIsNotAttack compares
        /// both halves: hostile 5 selected with the order on 5 and no pilots is false; once hostile
        /// 5 dies, SelectedHostile becomes -1 and the comparison turns true.
        /// </summary>
        private bool HasSelection => LockedHostileIndex != null || pilotTarget != null;

        /// Whether the standing order differs from the standing selection.
        private bool SelectionIsNotAttack
            => SelectedHostile != attackHostile || pilotTarget != attackPilot;

        /// The hostile half of the selection - a pilot selection carries none.
        private int SelectedHostile => pilotTarget != null ? -1 : LockedHostileIndex ?? -1;

        /// <summary>
        /// AttackSelection copies the selection; a pilot selection gives attackHostile -1 because
        /// SelectedHostile drops the hostile half.
        /// </summary>
        private void AttackSelection() { attackPilot = pilotTarget; attackHostile = SelectedHostile; }

        private void ClearAttack() { attackHostile = -1; attackPilot = null; }

        /// Drops a standing attack when what it was given is gone: a dead
        /// hostile, or a pilot no longer present or no longer a foe.
        private void StepAttack()
        {
            // Checked each living frame. A pilot order ends when the pilot has no position, is
            // unknown or nameless, or is no longer a foe.
            if (!engaging) return;
            if (attackHostile >= 0 && AttackHostileIndex == null) { SetEngaging(false); return; }
            if (attackPilot != null)
            {
                if (!PilotAt(attackPilot, out _, out _) || !world.TryPilot(attackPilot.Value, out var p)
                    || string.IsNullOrEmpty(p.Name) || !IsFoe(attackPilot.Value))
                { SetEngaging(false); }
            }
        }

        /// The heading toward the engaged target, if any.
        private double? FacingBearing()
        {
            // Bearing as Atan2 of x over z, measured from +z toward +x: a target straight along +x
            // gives pi/2. Null when not engaged, without own state or without a living target.
            if (!engaging) return null;
            var osc = world.OwnState;
            if (osc == null) return null;
            if (PilotAt(attackPilot, out float px, out float pz))
                return Math.Atan2(px - osc.X, pz - osc.Z);
            if (attackHostile < 0 || !world.TryHostile(attackHostile, out var h) || h.Dead) return null;
            return Math.Atan2(h.X - osc.X, h.Z - osc.Z);
        }

        /// The aim: straight at a pilot, leading a moving hostile by the
        /// bolt's speed, or the ship's own heading without a target.
        private float AimYaw(float fromX, float fromZ)
        {
            // The hostile's velocity is rebuilt from its yaw and speed, sine for x and cosine for
            // z; the muzzle speed is 0 when the hull has no weapon.
            if (PilotAt(attackPilot, out float px, out float pz))
                return Mathf.Atan2(px - fromX, pz - fromZ);
            if (attackHostile < 0 || !world.TryHostile(attackHostile, out var h) || h.Dead)
                return world.OwnDrawnYaw;
            var cfg = world.OwnHull;
            double muzzle = cfg?.Weapon != null ? cfg.Weapon.Speed : 0;
            return (float)Rules.InterceptYaw(fromX, fromZ, h.X, h.Z,
                Math.Sin(h.Yaw) * h.Vel, Math.Cos(h.Yaw) * h.Vel, muzzle);
        }

        /// The weapon range of the own hull.
        private double WeaponRange => world.OwnHull?.Weapon?.Range ?? 0;

        /// Whether the engaged target is within weapon range this frame.
        private bool CanReachTarget
        {
            // With no target order it is true, so a burst without a lock fires along the heading.
            // A pilot order measures to the drawn or ghost position; without a weapon the range is
            // 0.
            get
            {
                var osc = world.OwnState;
                if (osc == null) return false;
                if (PilotAt(attackPilot, out float px, out float pz))
                    return Distance(px, pz, osc.X, osc.Z) <= WeaponRange;
                // Reached only when PilotAt failed, so an ordered pilot with no position is out of
                // reach.
                if (attackPilot != null
                    && (!world.TryPilot(attackPilot.Value, out var pilot) || !pilot.Drawn))
                    return false;
                if (attackHostile < 0) return true;
                return world.TryHostile(attackHostile, out var h) && !h.Dead
                    && Distance(h.X, h.Z, osc.X, osc.Z) <= WeaponRange;
            }
        }

        /// Whether a shot may be predicted: alive, armed, with ammo or a
        /// ready salvo, and not stunned.
        private bool CanPredictShot
        {
            get
            {
                // A ready salvo counts as ammo even when no laser round is left.
                if (hull <= 0) return false;
                if (stats == null || stats.ShotDamage <= 0) return false;
                if (Rules.LaserInUse(inventory, loadout, VolleyCost) == null && !SalvoReady) return false;
                return !HasEffect("stun");
            }
        }

        /// The salvo's sound: one burst, then five scheduled rounds.
        private void SoundSalvo()
        {
            // Schedules five rounds, the first due on the next step.
            Play(SoundName.EnemyExplosion, 0.22f, 1.55f);
            salvoSoundsLeft = 5;
            salvoSoundIn = 0;
        }

        /// One laser shot's sound: the tier's own clip when there is one,
        /// otherwise the drain or plain shot sound.
        private void PlayShot(double tier, bool drain)
        {
            // Falls back when audio is null or has no clip for the tier.
            float rate = 0.96f + Random.value * 0.08f;
            if (audio != null)
            {
                if (audio.PlayGrade((int)tier, drain ? 0.42f : 0.3f, rate)) return;
            }
            if (drain)
            {
                audio?.PlayDrain(0.5f, 0.95f + Random.value * 0.1f);
            }
            else
            {
                Play(SoundName.WeaponPlayer, 0.3f, 0.92f + Random.value * 0.16f);
            }
        }

        /// The salvo's scheduled rounds, a tenth of a second apart.
        private void StepSalvoSound(float dt)
        {
            // Plays one round every 0.1 seconds until five have sounded, preferring the grade 5
            // clip and otherwise a lower-pitched plain shot.
            if (salvoSoundsLeft <= 0) return;
            salvoSoundIn -= dt;
            if (salvoSoundIn > 0) return;
            if (audio == null || !audio.PlayGrade(5, 0.34f, 0.96f + Random.value * 0.08f))
                Play(SoundName.WeaponPlayer, 0.34f, 0.62f + Random.value * 0.08f);
            salvoSoundsLeft--;
            salvoSoundIn = 0.1f;
        }

        private void UpdateWeapon(float dt, bool firing)
        {
            // Timers run even when not firing, so a shot is ready at once when firing resumes
            // after a pause. A ready salvo ignores the fire cooldown. The cooldown is reset before
            // the kill check, so a withheld shot still waits a full interval: an interval of 0.5
            // means at most one attempt every 0.5 seconds.
            StepSalvoSound(dt);
            fireCooldown -= dt;
            if (salvoCooldown > 0) salvoCooldown = Mathf.Max(0, salvoCooldown - dt);
            if (!firing || (fireCooldown > 0 && !SalvoReady)) return;
            var gun = world.OwnHull;
            if (gun?.Weapon == null) return;
            fireCooldown = (float)gun.Weapon.FireInterval;
            // No bolt at a target the bolts already on their way will kill;
            // a salvo fires regardless.
            if (!SalvoReady && KillOnItsWay()) return;
            // The shot leaves the drawn muzzle, or the drawn ship without one.
            if (!OwnMuzzle(out float mx, out float mz)) { var fromShip = world.OwnDrawn; mx = fromShip.x; mz = fromShip.y; }
            PredictShot(mx, mz);
        }

        /// A shot on this screen's own clock: a salvo round when one is
        /// armed and ready, otherwise a laser round, spent locally and drawn
        /// at once toward the engaged target.
        private void PredictShot(float mx, float mz)
        {
            // An armed, ready salvo is tried first and starts the salvo cooldown; otherwise, or if
            // that spend fails, a laser round is spent through Rules. With neither, nothing fires
            // and no prediction is stored.
            LaserAmmo salvo = null;
            if (SalvoReady)
            {
                salvoArmed = false;
                salvo = Rules.SpendSalvoRound(inventory, VolleyCost);
            }
            bool betweenRounds = salvo != null;
            if (betweenRounds) salvoCooldown = (float)salvo.Cooldown.Value;
            if (salvo == null)
                salvo = Rules.SpendLaserRound(inventory, loadout, VolleyCost);
            if (salvo == null)
            {
                return;
            }
            // The prediction lets OnCombat swallow the server's echo; only the newest four are
            // kept.
            predictedShots.Add(elapsed);
            while (predictedShots.Count > ShotPredictionsKept) predictedShots.RemoveAt(0);
            sinceFired = 0f;
            CountBurstShot();
            var muzzle = world.OwnHull.Weapon;
            // Damage 0: the bolt is only drawn, and damage numbers come from server hits. Salvo
            // bolts are 2.1 times wider.
            var shot = new Shot
            {
                Speed = (float)muzzle.Speed,
                Range = (float)muzzle.Range,
                Damage = 0,
                Length = (float)muzzle.BoltLength,
                Width = (float)Rules.BoltWidthFor(playerLevel) * (betweenRounds ? 2.1f : 1f),
                Colour = Hex(salvo.Colour), TargetKind = -1, TargetId = -1,
                Drain = salvo.Drain
            };
            var lockedHostile = AttackHostileIndex;
            // A pilot order with a position targets the pilot, else a living ordered hostile; an
            // untargeted bolt keeps kind and id -1.
            if (attackPilot.HasValue && PilotAt(attackPilot, out _, out _))
            {
                shot.TargetKind = Rules.HitTargets.IndexOf("player");
                shot.TargetId = attackPilot.Value;
            }
            else if (lockedHostile != null)
            {
                shot.TargetKind = Rules.HitTargets.IndexOf("hostile");
                shot.TargetId = lockedHostile.Value;
                // Only laser rounds at hostiles feed the kill estimate.
                if (!betweenRounds) NoteBoltOnItsWay(lockedHostile.Value, mx, mz);
            }
            Projectiles.Volley(mx, mz, AimYaw(mx, mz), shot, 0, ownOrigin, betweenRounds);
            // Laser drain rounds draw their ray ahead of the server.
            if (!betweenRounds && salvo.Drain) PullAhead(mx, mz);
            if (betweenRounds) SoundSalvo();
            else PlayShot(salvo.Tier, salvo.Drain);
            PublishLasers();
        }

        /// Draws our own drain ray ahead of the server's hit when the
        /// target is in range, and remembers it so the hit does not draw it
        /// again.
        private void PullAhead(float mx, float mz)
        {
            // Nothing is drawn without a living target or beyond weapon range. The ray radius
            // follows the hostile's size, 0.8 times its hit radius and at least 4, and is 7 for a
            // pilot.
            float fx, fz;
            float radius = 7;
            if (!PilotAt(attackPilot, out fx, out fz))
            {
                if (attackHostile >= 0 && world.TryHostile(attackHostile, out var h) && !h.Dead)
                {
                    fx = h.X; fz = h.Z;
                    if (h.Config != null) radius = Mathf.Max(4f, (float)h.Config.HitRadius * 0.8f);
                }
                else return;
            }
            if (Mathf.Sqrt((fx - mx) * (fx - mx) + (fz - mz) * (fz - mz)) > WeaponRange) return;
            Drains.Spawn(fx, fz, Link?.Id ?? -1, mx, mz, radius);
            pullsAhead.Enqueue(elapsed);
        }

        /// Claims a pre-drawn drain ray that is still fresh for this hit.
        private bool ClaimPullAhead()
        {
            // Example: rays at elapsed 10.0 and 12.9 and a hit at 13.0: the first is 3.0 old, past
            // 2.5, and dropped; the second is claimed.
            while (pullsAhead.Count > 0 && elapsed - pullsAhead.Peek() > PullAheadPatience)
                pullsAhead.Dequeue();
            if (pullsAhead.Count == 0) return false;
            pullsAhead.Dequeue();
            return true;
        }

        /// Claims a predicted shot that is still fresh for the server's echo
        /// of it.
        private bool ConsumePredictedShot()
        {
            // Example: predictions at 5.0 and 5.5 and an echo at 5.8: the first is 0.8 old and
            // dropped, the second is claimed.
            while (predictedShots.Count > 0 && elapsed - predictedShots[0] > ShotPredictionPatience)
                predictedShots.RemoveAt(0);
            if (predictedShots.Count == 0) return false;
            predictedShots.RemoveAt(0);
            return true;
        }

        /// Tracks the bolts on their way to the engaged hostile and the
        /// damage a plain hit deals it.
        private void WatchTarget(int id)
        {
            // A new id resets the per-shot damage and the pending bolts; the same id keeps them.
            if (id == killWatch) return;
            killWatch = id; killWatchShot = 0; boltsOnTheirWay.Clear();
        }

        /// <summary>
        /// True when the bolts still on their way, each dealing the last plain hit's damage, cover
        /// the hostile's health and shield. Example: two bolts at 400 against 500 health and 200
        /// shield give 800 against 700, so the shot is withheld.
        /// </summary>
        private bool KillOnItsWay()
        {
            var watched = AttackHostileIndex;
            if (watched == null) { WatchTarget(-1); return false; }
            WatchTarget(watched.Value);
            // Bolts past their deadline no longer count.
            boltsOnTheirWay.RemoveAll(until => elapsed > until);
            if (killWatchShot <= 0 || boltsOnTheirWay.Count == 0) return false;
            if (!world.TryHostile(watched.Value, out var h)) return false;
            return boltsOnTheirWay.Count * killWatchShot >= h.Health + h.Shield;
        }

        private void NoteBoltOnItsWay(int id, float mx, float mz)
        {
            WatchTarget(id);
            if (!world.TryHostile(id, out var h)) return;
            // The deadline is now plus distance over bolt speed plus KillAheadPatience: 300 units
            // at speed 600 gives 0.5 + 0.35, 0.85 seconds.
            float travel = world.OwnHull?.Weapon?.Speed is double s && s > 0
                ? (float)(Distance(h.X, h.Z, mx, mz) / s) : 0f;
            boltsOnTheirWay.Add(elapsed + travel + KillAheadPatience);
        }

        private void NoteOwnLanding(int id, double damage, bool plain)
        {
            // Ignored for hostiles not watched. Each landing retires the oldest pending bolt; only
            // plain hits above zero set the per-shot damage.
            if (id != killWatch) return;
            if (boltsOnTheirWay.Count > 0) boltsOnTheirWay.RemoveAt(0);
            if (plain && damage > 0) killWatchShot = damage;
        }

        /// Where our ship's shot appears to leave its gun; false while the
        /// hull is not placed yet.
        private bool OwnMuzzle(out float x, out float z)
            => world.FlashOwnMuzzle(out x, out z);

        /// A shot's target position: a living hostile, our own drawn ship,
        /// a drawn pilot or a ghost's last position.
        private bool LocateShotTarget(int kind, int id, out float x, out float z)
        {
            // False for a dead or missing hostile and for a pilot with no drawn or ghost position.
            x = z = 0;
            if (kind >= 0 && kind < Rules.HitTargets.Count
                && Rules.HitTargets[kind] == "hostile")
            {
                if (!world.TryHostile(id, out var h) || h.Dead) return false;
                x = h.X; z = h.Z;
                return true;
            }
            // Hits on our ship use its drawn position.
            if (Link != null && id == Link.Id)
            {
                var ours = world.OwnDrawn;
                x = ours.x; z = ours.y;
                return true;
            }
            if (world.TryPilot(id, out var pilot) && pilot.Drawn)
            { x = pilot.X; z = pilot.Z; return true; }
            return GhostPosition(id, out x, out z);
        }

        /// The reticle and the target readout for the selection.
        private void UpdateTarget(float x, float z)
        {
            // The ally ring updates first, independent of the selection; a pilot selection takes
            // precedence over a hostile one. A hostile that is gone, dead or config-less clears
            // the selection.
            UpdateAllyRing(x, z);
            if (pilotTarget != null)
            {
                UpdatePilotTarget(x, z);
                return;
            }
            if (target < 0) return;
            if (!world.TryHostile(target, out var h) || h.Dead || h.Config == null)
            { SelectTarget(-1); return; }
            float distance = Mathf.Sqrt((h.X - x) * (h.X - x) + (h.Z - z) * (h.Z - z));
            bool inRange = distance <= WeaponRange;
            // The claim is None when unowned, Mine for us or the group, Theirs otherwise.
            var claim = h.Owner < 0 ? Fx.Claim.None : OursOrWing(h.Owner) ? Fx.Claim.Mine : Fx.Claim.Theirs;
            Reticle.Update(h.X, h.Z, (float)h.Config.HitRadius, elapsed, inRange, claim,
                rig != null ? rig.Zoom : 0);
            if (hud == null) return;
            targetReadout.Label = EnemyLabel(h.Config);
            targetReadout.Stance = h.Config.Stance;
            double maxHull = Rules.EnemyMaxHull(h.Config);
            // Each fraction is 0 when the config's maximum is not positive.
            targetReadout.Fraction = maxHull > 0 ? (float)(h.Health / maxHull) : 0;
            targetReadout.Health = h.Health;
            targetReadout.MaxHealth = maxHull;
            double maxShield = Rules.EnemyMaxShield(h.Config);
            targetReadout.ShieldFraction = maxShield > 0 ? (float)(h.Shield / maxShield) : 0;
            targetReadout.Shield = h.Shield;
            targetReadout.MaxShield = maxShield;
            targetReadout.Distance = distance;
            targetReadout.InRange = inRange;
            targetReadout.Effects = Chips(h.Effects, targetChips);
            hud.SetTarget(targetReadout);
        }

        /// <summary>
        /// The pilot's health and shield are passed straight through as fractions, and the absolute
        /// values are left null.
        /// </summary>
        private void UpdatePilotTarget(float x, float z)
        {
            int id = pilotTarget.Value;
            bool drawn = world.TryPilot(id, out var target);
            // The selection ends when the pilot is gone, nameless or no
            // longer a foe.
            if (!PilotAt(id, out float px, out float pz) || !drawn || string.IsNullOrEmpty(target.Name) || !IsFoe(id))
            { SelectPilot(null); return; }
            float distance = Mathf.Sqrt((px - x) * (px - x) + (pz - z) * (pz - z));
            // Only a drawn, living pilot carries a reticle.
            if (target.Drawn && target.Health > 0)
                Reticle.Update(target.X, target.Z, PilotRingRadius(target), elapsed,
                    distance <= WeaponRange, Fx.Claim.None, rig != null ? rig.Zoom : 0);
            else Reticle.Clear();
            if (hud == null) return;
            targetReadout.Label = target.Name;
            targetReadout.Stance = Strings.Target.EnemyPilot;
            targetReadout.Fraction = target.Health;
            targetReadout.MaxHealth = targetReadout.Health = targetReadout.MaxShield = targetReadout.Shield = null;
            targetReadout.ShieldFraction = target.Shield;
            targetReadout.Distance = distance;
            targetReadout.InRange = distance <= WeaponRange;
            targetChips.Clear();  // no effect feed for a remote pilot
            targetReadout.Effects = targetChips;
            hud.SetTarget(targetReadout);
        }

        /// The ally's ring while the ally is drawn and alive.
        private void UpdateAllyRing(float x, float z)
        {
            // Cleared while there is no ally or it is unknown, undrawn or dead.
            if (allyTarget == null || !world.TryPilot(allyTarget.Value, out var p)
                || !p.Drawn || p.Health <= 0)
            { AllyReticle.Clear(); return; }
            float distance = Mathf.Sqrt((p.X - x) * (p.X - x) + (p.Z - z) * (p.Z - z));
            AllyReticle.Update(p.X, p.Z, PilotRingRadius(p), elapsed,
                distance <= WeaponRange, Fx.Claim.None, rig != null ? rig.Zoom : 0);
        }

        /// <summary>
        /// Ring radius from the pilot, or PilotPickRadius when it reports none.
        /// </summary>
        private static float PilotRingRadius(PilotView p)
            => p.Radius > 0 ? p.Radius : PilotPickRadius;

        /// Every standing effect becomes a chip, labelled from its config or
        /// its id.
        private static List<EffectChip> Chips(IReadOnlyList<EffectView> rows,
            List<EffectChip> into)
        {
            // Reuses the given list; stacks show at least 1, and the label falls back to the
            // effect id.
            into.Clear();
            if (rows == null) return into;
            foreach (var row in rows)
                into.Add(new EffectChip
                {
                    Id = row.D,
                    FallbackLabel = Rules.EffectById(row.D)?.Label ?? row.D,
                    Stacks = Math.Max(1, (int)row.N), SecondsLeft = (float)row.T,
                    Boon = MainModuleText.IsBoon(row)
                });
            return into;
        }

        /// The side-module tiles from the server's cooldowns.
        private void PublishModules()
        {
            // The tile list is resized to the module count. Tips are rebuilt only when empty or
            // when ownership flips. Example: 6 seconds left of a 20-second cooldown gives
            // WaitShare 0.3.
            if (hud == null) return;
            var cds = Link?.ModuleCooldowns;
            var owned = inventory.SideModules;
            var modules = Rules.SideModules;
            while (moduleSlots.Count < modules.Count) moduleSlots.Add(new SideModuleSlot());
            if (moduleSlots.Count > modules.Count)
                moduleSlots.RemoveRange(modules.Count, moduleSlots.Count - modules.Count);
            for (int slot = 0; slot < modules.Count; slot++)
            {
                var module = modules[slot];
                var tile = moduleSlots[slot];
                bool ready = owned != null && owned.Contains(module.Id);
                double wait = cds != null && slot < cds.Count ? cds[slot] : 0;
                // The key label is formatted with the invariant culture.
                string key = Rules.SideModuleKeyAt(slot)
                    .ToString(System.Globalization.CultureInfo.InvariantCulture);
                bool wasOwned = tile.Owned;
                tile.Short = module.Short;
                tile.Owned = ready;
                tile.WaitShare = ready && module.Active.Cooldown > 0
                    ? UnityEngine.Mathf.Clamp01((float)(wait / module.Active.Cooldown)) : 0;
                tile.TimeText = ready && wait > 0 ? MainModuleText.ClockText(wait) : "";
                if (string.IsNullOrEmpty(tile.Tip) || wasOwned != ready)
                    tile.Tip = ready
                        ? MainModuleText.SideSummary(module, key)
                        : MainModuleText.SideNotOwned(module);
            }
            hud.SetSideModules(moduleSlots);
        }

        // A side module's effect and sound fire when its cooldown jumps up
        // from idle to full, which is when the server accepted the press.
        private void StepModuleFx(float dt, float x, float z, bool alive)
        {
            // Only the first five slots are watched, each cast to ModuleFxKind by index. The edge:
            // last wait at most 0.05 and new wait at least the full length minus 2, so a 30-second
            // cooldown fires on a jump from 0 to 28 or more. With CooldownAfterEffect the self
            // effect's duration is added to the length. Waits are recorded even while dead, but no
            // effect plays.
            var cds = Link?.ModuleCooldowns;
            var modules = Rules.SideModules;
            while (moduleWaits.Count < modules.Count) moduleWaits.Add(0);
            for (int slot = 0; slot < modules.Count && slot < 5; slot++)
            {
                double wait = cds != null && slot < cds.Count ? cds[slot] : 0;
                double lastWait = moduleWaits[slot];
                moduleWaits[slot] = wait;
                var active = modules[slot].Active;
                var echoDef = string.IsNullOrEmpty(active.SelfEffect) ? null
                    : Rules.EffectById(active.SelfEffect);
                double length = active.CooldownAfterEffect == true && echoDef != null
                    ? echoDef.Duration + active.Cooldown : active.Cooldown;
                if (!alive || lastWait > 0.05
                    || (wait < length - 2))
                    continue;
                var kind = (ModuleFxKind)slot;
                ModuleFx.Fire(kind, x, z, (float)(active.Radius ?? 0));
                switch (kind)
                {
                    case ModuleFxKind.Shock: Play(SoundName.UiTab, 0.6f, 0.55f); break;
                    case ModuleFxKind.Barrier: Play(SoundName.EnterCombat, 0.55f, 1.3f); break;
                    case ModuleFxKind.Repair: Play(SoundName.LootCollect, 0.5f, 0.8f); break;
                    case ModuleFxKind.Veil: Play(SoundName.PortalJump, 0.35f, 1.5f); break;
                    case ModuleFxKind.Nuke: Play(SoundName.EnemyExplosion, 0.9f, 0.55f); break;
                }
            }
            // Continuous module looks follow the scramble, bulkhead and nanobot effects while
            // alive.
            ModuleFx.Update(dt, x, z, alive && CarriesEffect(effectRows, "scramble"),
                alive && CarriesEffect(effectRows, "bulkhead"), alive && CarriesEffect(effectRows, "nanobot"));
        }

        // An ability's effect fires when its cooldown jumps up from idle to
        // full: an enemy cast rings the locked hostile and the pilot, a cast
        // with a radius rings that radius, any other cast a small pulse.
        private void StepAbilityFx(float dt, float x, float z, bool alive)
        {
            // Uses the same edge test as StepModuleFx against each ability's cooldown. Ids without
            // colours get a default pair, and an enemy cast with no locked hostile falls through
            // to the radius or pulse look.
            var abilities = Link?.Abilities;
            var rows = Link?.AbilityState;
            int count = abilities?.Count ?? 0;
            while (abilityWaits.Count < count) abilityWaits.Add(0);
            for (int slot = 0; slot < count; slot++)
            {
                double cd = rows != null && slot < rows.Count ? rows[slot].CooldownLeft : 0;
                double lastCd = abilityWaits[slot];
                abilityWaits[slot] = cd;
                var def = Rules.AbilityById(abilities[slot]);
                if (def == null || !alive || lastCd > 0.05)
                    continue;
                if (cd < def.Cooldown - 2) continue;
                var pal = AbilityColours.TryGetValue(def.Id, out var p)
                    ? p : ("#dcfff8", "#2ae0c8");
                if (def.Target == "enemy")
                {
                    int? struck = LockedHostileIndex;
                    if (struck != null && world.TryHostile(struck.Value, out var h))
                    {
                        float ownR = h.Config != null
                            ? (float)h.Config.HitRadius * 2.2f : 20;
                        ModuleFx.Fire(new ModuleFx.Look(0.55f, 30, ownR,
                            pal.Item1, pal.Item2, true, true, false), h.X, h.Z, 0);
                        ModuleFx.Fire(new ModuleFx.Look(0.7f, 16f, 22, pal.Item1, pal.Item2, false, false, false),
                            x, z, 0);
                        Play(SoundName.UiTab, 0.55f, 1.4f);
                        continue;
                    }
                }
                if (def.Radius > 0 || def.Id == "provoke" || def.Id == "quake" || def.Id == "lifering")
                {
                    // Without a radius the ring uses the weapon range, at least 60.
                    float ownRadius = def.Radius > 0 ? (float)def.Radius : (float)Math.Max(60, WeaponRange);
                    ModuleFx.Fire(new ModuleFx.Look(0.95f, 34, ownRadius,
                        pal.Item1, pal.Item2, true, false, true), x, z, 0);
                    Play(SoundName.EnterCombat, 0.6f, 0.8f);
                }
                else
                {
                    ModuleFx.Fire(new ModuleFx.Look(0.7f, 26, 30, pal.Item1, pal.Item2, true, false, false),
                        x, z, 0);
                    Play(SoundName.EnterCombat, 0.5f, 1.25f);
                }
            }
        }

        /// The laser tray: rounds per tier, the chosen tier, the tier in use
        /// and the salvo state.
        private void PublishLasers()
        {
            // Tier t's count lands at index t - 1; the in-use tier is 0 when none can fire.
            if (hud == null) return;
            for (int tier = 1; tier <= laserRounds.Length; tier++)
                laserRounds[tier - 1] = (int)Rules.LaserRounds(inventory, tier);
            var inUse = Rules.LaserInUse(inventory, loadout, VolleyCost);
            hud.SetLasers(laserRounds, (int)loadout.LaserTier, inUse != null ? (int)inUse.Tier : 0,
                salvoCooldown, salvoArmed);
        }

        /// The ability cast colours: a light core and a deeper glow.
        private static readonly Dictionary<string, (string, string)> AbilityColours
            = new Dictionary<string, (string, string)>
            {
                // Ids missing here fall back to the default pair in StepAbilityFx.
                ["purfocus"] = ("#fff0d0", "#ff9a2a"),
                ["bravado"] = ("#fff6dc", "#ffc83c"),
                ["dominion"] = ("#ffd8dc", "#d8283c"),
                ["deepcut"] = ("#dcfff8", "#2ae0c8"),
                ["sneakdark"] = ("#e6d0ff", "#7a3cff"),
                ["hunter"] = ("#ffd6e0", "#ff2a5a"),
                ["shadowcloak"] = ("#e6d0ff", "#7a3cff"),
                ["shadowstep"] = ("#dcfff8", "#2ae0c8"),
                ["execute"] = ("#ffd6e0", "#ff2a5a"),
                ["multiember"] = ("#fff0c8", "#ff6a1a"),
                ["deathgrip"] = ("#fff6c0", "#ffd23c"),
                ["elementpower"] = ("#ffe8c8", "#ff7a2a"),
                ["provoke"] = ("#ffd0d0", "#ff2a2a"),
                ["quake"] = ("#f0e8d8", "#c8963c"),
                ["bastion"] = ("#fff6dc", "#ffc83c"),
                ["hulltransfer"] = ("#e2ffe6", "#3cff7a"),
                ["shieldtransfer"] = ("#e6f8ff", "#3cc8ff"),
                ["lifering"] = ("#e2ffe6", "#3cff7a"),
            };

        /// <summary>
        /// One run's baseline and yield: its kind, the purse XP and kills at its start, the
        /// materials gathered, and whether it completed.
        /// </summary>
        private sealed class RunTally
        {
            public string Kind;
            public double Xp;
            public double Kills;
            public readonly Dictionary<string, double> Materials = new Dictionary<string, double>();
            public bool Won;
        }

        /// <summary>
        /// At is unscaled time; CollectBlips uses it to age pings.
        /// </summary>
        private struct MapPing { public string SectorId; public float X; public float Z;
            public string From; public float At; }

        /// The map's blips: own portal gates, the selected hostile, ghosts,
        /// fresh group pings and the group members in this sector.
        public void CollectBlips(List<MapBlip> into)
        {
            // Nothing is collected out of world. Ghosts are added regardless of whether they are
            // foes.
            if (into == null || !inWorld) return;
            CollectPortalBlips(into);
            if (target >= 0 && world.TryHostile(target, out var struck)
                && !struck.Dead && struck.Visible)
                into.Add(new MapBlip(struck.X, struck.Z, BlipKind.Hostile));
            var tracked = Link?.Ghosts;
            if (tracked != null)
                foreach (var ghost in tracked)
                    into.Add(new MapBlip((float)ghost.X, (float)ghost.Z, BlipKind.Fading));
            // Pings live five seconds and only in their own sector.
            if (mapPings.Count > 0)
            {
                float now = Time.unscaledTime;
                // Stale pings are pruned here, so they linger until the next collection.
                mapPings.RemoveAll(m => (now - m.At) >= 5f || m.SectorId != sectorId);
                foreach (var ping in mapPings)
                    into.Add(new MapBlip(ping.X, ping.Z, BlipKind.Ping, ping.From, now - ping.At));
            }
            if (group == null) return;
            // Other group members in this sector: at their drawn position, or
            // the position the group reports.
            foreach (var member in group.Members)
            {
                if (member.Id == selfId || member.SectorId != sectorId) continue;
                if (world.TryPilot(member.Id, out var p) && p.Drawn)
                    into.Add(new MapBlip(p.X, p.Z, BlipKind.GroupMember));
                else
                    into.Add(new MapBlip((float)member.X, (float)member.Z, BlipKind.GroupMember));
            }
        }

        // The session's link, once Attach wires it.
        private Net.Link Link => session?.Link;

        /// <summary>
        /// Live needs the link to exist and report itself live.
        /// </summary>
        private bool Live => session?.Link != null && session.Link.Live;

        /// <summary>
        /// A salvo fires only when armed and its cooldown has run out.
        /// </summary>
        private bool SalvoReady => salvoArmed && salvoCooldown <= 0f;
    }

}
