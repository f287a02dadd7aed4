/*
 * Runs one pilot's game in Unity, from boot screen and sign-in to flying in a sector and signing
 * out again. Awake builds the world root, own hull, remote fleet, HUD, depot, maps, combat and
 * overlays in a fixed order, because each later step reads objects made by an earlier one. Start
 * creates the session and subscribes to its events; the server's roster, sector, world, economy,
 * combat and outfit messages then feed the fleets, vitals, loot and depot view. Each Update drives
 * the session and the sign-out and restart countdowns. Once the link is live in a sector, it steps
 * the own ship in fixed 0.05-second ticks, sends intent every tick, and draws the hull between its
 * last two states. The fields inWorld and haveFix together gate input, simulation and drawing; a
 * sector change, a closed link or a stall clears haveFix until the next server correction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UIElements;
using Norrerel.Client.Audio;
using Norrerel.Client.Core.Combat;
using Norrerel.Client.Fx;
using Norrerel.Client.Net;
using Norrerel.Client.UI;
using Norrerel.Client.World;
using Norrerel.Shared;
using AbilitySlot = Norrerel.Client.UI.AbilitySlot;
using GroupView = Norrerel.Shared.GroupView;

namespace Norrerel.Client.Core
{
    /// <summary>
    /// The running game: session, world, HUD and menus. The own ship is
    /// simulated at a fixed tick between server corrections and drawn between
    /// its last two states. Other pilots and creatures are shown from the
    /// server's snapshots.
    /// </summary>
    public sealed class GameController : MonoBehaviour, IWorldQuery
    {
        [Header("World")]
        public ModelLibrary models;
        public CameraRig cameraRig;
        public SceneLights lights;
        public Starfield starfield;

        [Header("Presentation")]
        public SectorEnvironment environment;
        public GameAudio gameAudio;
        public UIDocument galaxyDocument;
        public VisualTreeAsset shopUxml;
        public VisualTreeAsset readoutUxml;

        [Header("UI")]
        public UIDocument hudDocument;
        public UIDocument bootDocument;
        public UIDocument signInDocument;
        public Texture2D splash;

        [Header("Combat")]
        public VisualTreeAsset drillUxml;

        /// <summary>
        /// UpdateSteering keeps the move target this many world units out along the held bearing,
        /// so a steering ship keeps flying instead of arriving and stopping.
        /// </summary>
        const float SteerReach = 500f;
        /// <summary>
        /// In SetCourse, a drag that points far off the heading and lies closer than this many
        /// units is dropped rather than turning the ship round.
        /// </summary>
        const float ReverseGuard = 40f;
        /// <summary>
        /// Every per-frame dt is clamped to this, so a single long frame adds at most 0.25 s, which
        /// is five 0.05-second ticks, to the accumulator.
        /// </summary>
        const float MaxFrameTime = 0.25f;
        /// <summary>
        /// DetectStall treats a real-time gap between frames longer than this many seconds as a
        /// pause, and resyncs the link.
        /// </summary>
        const double StallSeconds = 1.0;

        /// <summary>
        /// Minimum time the boot screen stays up; DismissBoot asks the boot controller how much of
        /// it is still left.
        /// </summary>
        const float BootHold = 4.5f;

        /// <summary>
        /// Height handed to the own ship's StatusBars when they are built.
        /// </summary>
        const float StatusBarHeight = 19f;
        /// <summary>
        /// Side length requested from the environment for the minimap's backdrop picture.
        /// </summary>
        const int ThumbnailSide = 192;
        const int SpinsKept = 8;

        Session session;
        Camera cam;

        HudController hud;
        BootScreenController boot;
        SignInController signIn;
        bool bootDismissed;

        HullView ownHull;
        Transform worldRoot;
        RemoteFleet remotes;
        EnemyFleet enemies;

        PointerNav nav;

        CombatController combat;
        CombatInput combatInput;
        DrillController drill;
        MainStripController mainStrip;
        GateSwallow ownGate;
        Vector2 drawnAt;
        float drawnYaw;
        bool readoutShown;
        /// <summary>
        /// When set, UpdatePresentation places the readout and PlaceOverlays skips it. Being
        /// static, the flag is shared by every instance.
        /// </summary>
        internal static bool LegacyOverlay;
        WorldBars bars;

        PuffTrail exhaust;
        StatusBars ownBars;
        Portals portals;
        LootField loot;
        /// <summary>
        /// Latest loot list from the Economy event. UpdatePresentation applies it every frame; it
        /// is set to null on sector entry, and null is treated as an empty list.
        /// </summary>
        IReadOnlyList<LootSnapshot> pendingLoot;
        ShopController shop;
        HullThumbnails hullPictures;
        MinimapController minimap;
        GalaxyMapController galaxy;
        ShipReadoutController readout;
        /// <summary>
        /// Remembered when the depot sends a request, so that OnOutfit can word the server's answer
        /// for the action that caused it.
        /// </summary>
        DepotAction lastDepotAct;
        /// <summary>
        /// Latest vitals from the Combat event. It is null before the first one and after
        /// ClearPresentation, and null counts as alive with full bars.
        /// </summary>
        VitalsSnapshot vitals;
        string ownClan;
        bool dailyReminded;
        Texture mapThumb;
        /// <summary>
        /// True when mapThumb was created for this controller and must be destroyed here. False
        /// when the picture is borrowed from the environment, in which case a window Rect selects
        /// the part to show.
        /// </summary>
        bool ownsThumb;
        /// <summary>
        /// Destination chosen on the minimap. It is drawn there as a route and dropped once the
        /// ship no longer has a move target.
        /// </summary>
        Vector2? autoRoute;
        /// <summary>
        /// The gate the ship stands in. Only the non-combat branch of UpdatePresentation sets it,
        /// and RequestJump reads it.
        /// </summary>
        PortalTarget? standingPortal;
        float elapsed;
        /// <summary>
        /// Seconds until WatchMapPicture next compares the environment's picture.
        /// </summary>
        float mapPictureCheck;

        /// <summary>
        /// Scratch lists that are cleared and refilled each frame instead of being allocated anew.
        /// </summary>
        readonly List<(Vector3, float, float?)> scratchBars = new List<(Vector3, float, float?)>();
        readonly DepotView depot = new DepotView();
        /// <summary>
        /// Pilot level, 1 until the first purse arrives. It is cast to int for the HUD and galaxy
        /// map, so a level of 12.0 is shown as 12.
        /// </summary>
        double level = 1;
        string pilotName = "";
        readonly List<MapBlip> contacts = new List<MapBlip>();
        readonly List<(Vector2, bool)> scratchPilots = new List<(Vector2, bool)>();
        readonly List<(Vector2, EnemyFleet.BlipClass)> scratchCreatures = new List<(Vector2, EnemyFleet.BlipClass)>();
        readonly List<AbilitySlot> abilitySlots = new List<AbilitySlot>();
        /// <summary>
        /// The ability ids of the last built loadout, joined with '|'. UpdateAbilities rebuilds the
        /// slots only when this key changes.
        /// </summary>
        string abilityShape = "";
        /// <summary>
        /// Number of completed quests already seen. The value -1 means no inventory has arrived
        /// yet, so the first inventory's finished quests are recorded without being announced.
        /// </summary>
        int questsDoneSeen = -1;

        /// <summary>
        /// Movement limits for the own ship. FlyHull overwrites them in place with the current
        /// hull's figures.
        /// </summary>
        readonly MovementConfig movement = Rules.ScratchMovement();
        /// <summary>
        /// The simulated own ship. previous holds its state from before the last tick, and the two
        /// are interpolated for drawing.
        /// </summary>
        readonly ShipState ship = Rules.CreateShipState(0, 0, 0);
        readonly ShipState previous = Rules.CreateShipState(0, 0, 0);

        /// <summary>
        /// Own player id, -1 until the first roster names it.
        /// </summary>
        int selfId = -1;
        /// <summary>
        /// Defaults kept until the Identity event sends a non-empty race or class.
        /// </summary>
        string race = "aitarion";
        string shipClass = "warrior";

        string sectorId;
        bool inWorld;
        /// <summary>
        /// False until the first server correction after entering a sector, a resync or a closed
        /// link. While it is false, nothing is simulated, the hull is hidden and pointer input is
        /// off.
        /// </summary>
        bool haveFix;
        /// <summary>
        /// Real time, in seconds, not yet spent on 0.05-second simulation ticks. The remainder is
        /// the interpolation fraction.
        /// </summary>
        double accumulator;
        /// <summary>
        /// Reason the session is to end. While in the world, the next Update signs out because of
        /// it, and OnCredentialsRequired shows it once as the refusal and then clears it.
        /// </summary>
        string endedBy;

        /// <summary>
        /// Unscaled time at which the announced server restart is due; TickRestart counts down to
        /// it.
        /// </summary>
        float? restartAt;
        /// <summary>
        /// Steering bearings in radians, with 0 along +Z. The held bearing turns toward the wanted
        /// one at the hull's turn rate; both are null when the ship is not being steered.
        /// </summary>
        float? steerBearing;
        float? steerWanted;
        float lastYaw;

        /// <summary>
        /// Starts at -1 so that DetectStall sees no gap on the first frame.
        /// </summary>
        double lastFrameAt = -1;
        AutoPilot auto;

        float signedInAt = -1;

        /// <summary>
        /// Keeps WatchForUpdate from being started a second time.
        /// </summary>
        bool watchingForUpdate;

        /// <summary>
        /// Package address offered to a phone client whose protocol is out of date.
        /// </summary>
        const string PhoneDownload = "https://downloads.example/android/client-test.apk";

        /// <summary>
        /// Sign-out countdown: seconds left, or null when no count is running. The fields below
        /// keep the hull and the move target as they were at the press, for NewMoveSinceSignOut and
        /// TickSignOut to compare against.
        /// </summary>
        float? signOutLeft;
        double signOutVitals;
        bool signOutHadTarget;
        double signOutTargetX;
        double signOutTargetZ;

        /// <summary>
        /// ModalOpen as it was at the end of the previous Update. IsOverUi uses it so a click on
        /// the frame a modal closes still counts as a UI click.
        /// </summary>
        bool modalWasOpen;

        /// <summary>
        /// Needs hud, shop, galaxy, minimap and loot to exist already, which the call order in
        /// Awake ensures. It hands them to the combat controller's parts and wires HUD buttons to
        /// combat requests.
        /// </summary>
        void BuildCombat()
        {
            combat = new CombatController(this, hud, gameAudio, cameraRig, cam, worldRoot);
            combat.DriveCreatureDeaths = true;   // the deaths it sees play through HostileDied/HostileRespawned
            // The remote fleet gets its tie lookup from combat.
            remotes.TieOf = combat.TieOf;

            CombatParts p = combat.Parts;
            p.Shop = shop;
            p.Galaxy = galaxy;
            p.Minimap = minimap;
            p.Loot = loot;
            // A portal change repaints the depot, which does nothing unless the depot is open.
            combat.PortalChanged += RefreshDepot;
            if (hud != null)
            {
                // Overlays go under the element named "hud" when there is one, and under the
                // document root otherwise.
                VisualElement overlays = hudDocument.rootVisualElement.Q("hud") ?? hudDocument.rootVisualElement;
                mainStrip = new MainStripController(hud.MainStripSurface);
                p.MainStrip = mainStrip;
                hud.JumpPressed += combat.RequestJump;
                // The drill panel exists only when its layout is assigned; otherwise the drill
                // button has no handler.
                if (drillUxml != null)
                {
                    drill = new DrillController(UiBuild.Overlay(drillUxml, overlays));
                    hud.DrillPressed += combat.ToggleDrill;
                    drill.OpenChanged += hud.SetDrillOpen;
                    drill.DrillRequested += combat.RequestDrill;
                    p.Drill = drill;
                }
            }
            combatInput = new CombatInput(combat)
            {
                IsTyping = CombatInput.TextFocusIn(signInDocument, hudDocument, galaxyDocument)
            };
        }

        /// <summary>
        /// Called from Start once the session exists; it does nothing without a combat controller.
        /// </summary>
        void AttachCombat() => combat?.Attach(session);

        /// <summary>
        /// Portals are set again every frame because EnterSectorVisuals replaces the Portals object
        /// on each sector entry and sign-out sets it to null, so combat always holds the current
        /// one.
        /// </summary>
        void UpdateCombat(float dt)
        {
            if (combat == null) return;
            combat.Parts.Portals = portals;
            combat.Parts.Loot = loot;
            combat.Update(dt);
        }

        /// <summary>
        /// Combat sees the pointer first. If it consumes the click, or the own ship is dead, the
        /// ship does not move.
        /// </summary>
        void OnPointerCourse(float x, float z, CoursePhase phase)
        {
            if (combat != null)
            {
                if (combat.HandlePointer(x, z, phase)) return;
                if (combat.IsDead) return;        // the wreck flies nowhere
            }
            if (nav.Stick && phase == CoursePhase.Start) return;   // the stick owns its own touch
            ClearRoute();                         // own input overrides an autopilot course
            SetCourse(x, z, phase);
        }

        /// <summary>
        /// Publish the combat intent to the server through
        /// <see cref="Link.SyncIntent"/>, once per simulation tick.
        /// </summary>
        double? SyncCombatIntent(Link link)
        {
            // Without a combat controller, the intent carries no aim, ally, pilot target or drop,
            // and a null aim goes back to the tick loop for FaceShip.
            if (combat == null)
            {
                link.SyncIntent(ship, null, false, null, null, false);
                return null;
            }
            combat.Intent(out double? targetAim, out bool flipped, out int? targetAlly, out int? targetPilot, out bool dropping);
            // The returned aim is the one sent, and the tick loop hands it to FaceShip and
            // RecordTick in the same tick.
            link.SyncIntent(ship, targetAim, flipped, targetAlly, targetPilot, dropping);
            return targetAim;
        }

        /// <summary>
        /// Escape outside the world steps the sign-in panel back. Menu keys are read here only when
        /// there is no combat input, and combat keys work only in a sector with a fix.
        /// </summary>
        void UpdateCombatKeys()
        {
            if (!inWorld && Input.GetKeyDown(KeyCode.Escape)) signIn?.Back();
            if (combatInput == null) { UpdateMenuKeys(); return; }
            combatInput.Enabled = inWorld && haveFix;
            combatInput.Update();
        }

        // ---- IWorldQuery ---------------------------------------------------

        ShipState IWorldQuery.OwnState => ship;

        // The anchors follow the hull as it is drawn, which lags the simulation.
        Vector2 IWorldQuery.OwnDrawn => ownHull != null && ownHull.Root.activeSelf
            ? drawnAt
            : new Vector2((float)ship.X, (float)ship.Z);

        float IWorldQuery.OwnDrawnYaw => drawnYaw;

        ShipConfig IWorldQuery.OwnHull => ownHull?.Config;

        /// <summary>
        /// Stores the interpolated pose from Update, so that damage anchors, the gate swallow and
        /// the overlays follow where the hull is drawn rather than the simulated state.
        /// </summary>
        void NoteDrawnPose(double x, double z, float yaw)
        {
            drawnAt = new Vector2((float)x, (float)z);
            drawnYaw = yaw;
        }

        /// <summary>
        /// Without a hull look, the outputs stay at zero and the result is false.
        /// </summary>
        bool IWorldQuery.FlashOwnMuzzle(out float x, out float z)
        {
            x = z = 0f;
            return ownHull?.Look != null && ownHull.Look.FlashMuzzle(out x, out z);
        }

        /// <summary>
        /// Clears the move target, both steering bearings and the autopilot route, which are all
        /// the things that keep the ship moving.
        /// </summary>
        void IWorldQuery.Halt()
        {
            Rules.ClearMoveTarget(ship);
            steerWanted = steerBearing = null;
            ClearRoute();
        }

        /// <summary>
        /// Acts like a release click: it drops any route and sets the point as the move target.
        /// SetCourse ignores it until the ship is in a sector with a fix.
        /// </summary>
        void IWorldQuery.FlyTo(float x, float z)
        {
            ClearRoute();
            SetCourse(x, z, CoursePhase.End);
        }

        /// <summary>
        /// The GateSwallow is created on the first call around the hull's transform and reused
        /// after that. It is stepped from the drawn position, and the result is 0 when there is no
        /// hull.
        /// </summary>
        float IWorldQuery.SetOwnSwallow(float amount, float gateX, float gateZ, float dt)
        {
            if (ownHull == null) return 0f;
            ownGate ??= new GateSwallow(ownHull.Root.transform);
            return ownGate.Step(ownHull.Look, amount, gateX, gateZ, drawnAt.x, drawnAt.y, dt, haveFix);
        }

        void IWorldQuery.SetOwnCloaked(bool cloaked)
        {
            if (ownHull?.Look != null) ownHull.Look.SetCloaked(cloaked);
        }

        int IWorldQuery.HostileCount => enemies?.Count ?? 0;

        /// <summary>
        /// Copies the fleet's sample into a HostileView. The result is false, with a default view,
        /// when there is no fleet or the index is unknown.
        /// </summary>
        bool IWorldQuery.TryHostile(int index, out HostileView view)
        {
            view = default;
            if (enemies == null || !enemies.TryGet(index, out EnemyFleet.Sample s)) return false;
            view = new HostileView
            {
                X = s.X, Z = s.Z, Yaw = s.Yaw, Vel = s.Vel, Health = s.Health, Shield = s.Shield,
                Dead = s.Dead, Visible = s.Visible, Config = s.Config, Owner = s.Owner, Effects = s.Effects
            };
            return true;
        }

        void IWorldQuery.FlashHostile(int index) => enemies?.FlashHit(index);

        void IWorldQuery.HostileDied(int index, bool onScreen) => enemies?.Die(index, onScreen);

        void IWorldQuery.HostileRespawned(int index) => enemies?.Respawned(index);

        /// <summary>
        /// An empty drill produces an empty plan list, which through ApplyPlans replaces the fleet
        /// with one holding no creatures. Outside a sector nothing changes and 0 is returned.
        /// </summary>
        int IWorldQuery.ApplyDrill(DrillSpec spec)
        {
            if (string.IsNullOrEmpty(sectorId)) return 0;
            SectorConfig sector = Rules.SectorById(sectorId);
            IReadOnlyList<SpawnPlan> plans = Rules.IsDrillEmpty(spec) ? new List<SpawnPlan>() : Rules.PlanDrill(spec, sector);
            return ((IWorldQuery)this).ApplyPlans(plans);
        }

        /// <summary>Rebuild the enemy fleet from the given spawn plans.</summary>
        int IWorldQuery.ApplyPlans(System.Collections.Generic.IReadOnlyList<SpawnPlan> plans)
        {
            if (string.IsNullOrEmpty(sectorId)) return 0;
            SectorConfig sector = Rules.SectorById(sectorId);
            enemies?.Destroy();
            enemies = new EnemyFleet(sector, models, worldRoot,
                c => Strings.EnemyName(c.Label, c.Elite ?? false, c.Boss ?? false), plans);
            return enemies.Count;
        }

        void IWorldQuery.CollectPilots(List<int> into) => remotes.CollectIds(into);

        float IWorldQuery.PilotWrecked(int id) => remotes.Wreck(id);

        /// <summary>
        /// Copies the remote fleet's sample into a PilotView, or returns false with a default view
        /// when the id is unknown.
        /// </summary>
        bool IWorldQuery.TryPilot(int id, out PilotView view)
        {
            view = default;
            if (!remotes.TryGet(id, out RemoteFleet.PilotSample s)) return false;
            view = new PilotView
            {
                Id = s.Id, Drawn = s.Drawn, X = s.X, Z = s.Z, Name = s.Name, Race = s.Race,
                ShipClass = s.ShipClass, Health = s.Health, Shield = s.Shield, Radius = s.Radius
            };
            return true;
        }

        bool IWorldQuery.PilotMuzzle(int id, out float x, out float z) => remotes.Muzzle(id, out x, out z);

        /// <summary>The world-space numbers and bars, drawn over the 3D view.</summary>
        void BuildOverlay()
        {
            gameObject.AddComponent<OverlayPass>().Run = PlaceOverlays;
            if (readout?.Layer != null) bars = new WorldBars(readout.Layer);
            if (combat == null) return;
            combat.Numbers.Attach(readout?.Layer);
            combat.Numbers.Locate = LocateAnchor;
        }

        /// <summary>
        /// The readout is placed here only when it is shown and LegacyOverlay is off; otherwise
        /// UpdatePresentation places it.
        /// </summary>
        void PlaceOverlays()
        {
            bool live = inWorld && haveFix;
            if (readout != null && live && readoutShown && !LegacyOverlay)
                readout.Place(cam, WorldSpace.ToUnity(drawnAt.x, drawnAt.y));
            combat?.Numbers.Place(cam);
            PlaceBars(live);
        }

        /// <summary>
        /// Health and shield bars over every creature the fleet reports, plus the
        /// pilot the player has targeted. <c>live</c> is false while there is no
        /// fix in a sector.
        /// </summary>
        void PlaceBars(bool live)
        {
            if (bars == null) return;
            bars.Begin();
            if (live && cam != null)
            {
                // Each creature bar is added at scale 1 with the foe colour.
                scratchBars.Clear();
                enemies?.CollectBars(scratchBars);
                foreach ((Vector3 at, float max, float? shield) in scratchBars)
                    bars.Add(cam, at, max, shield, WorldBars.Foe, 1f, false);

                if (combat != null)
                {
                    // A hostile pilot target wins over an ally target when both are set, so
                    // hostile is true exactly when the bar belongs to the pilot target.
                    int? target = combat.PilotTarget ?? combat.AllyTarget;
                    if (target.HasValue && remotes.TryGet(target.Value, out RemoteFleet.PilotSample p) && p.Drawn)
                    {
                        bool hostile = combat.PilotTarget != null;
                        // A group member shows the figures the group reports, so
                        // the bar agrees with the group list.
                        float? shield = p.Shield;
                        float hull = p.Health;
                        GroupView group = combat.Group;
                        if (group != null)
                            foreach (GroupMember m in group.Members)
                                if (m.Id == target.Value) { hull = (float)m.Hull; shield = (float)m.Shield; break; }
                        // The target's bar is drawn at scale 1.12 and with the last flag set,
                        // unlike the creature bars.
                        bars.Add(cam,
                            WorldSpace.ToUnity(p.X, p.Z) + Vector3.up * p.BarsHeight, hull, shield,
                            hostile ? WorldBars.Foe : WorldBars.Friend, 1.12f, true);
                    }
                }
            }
            bars.End();
        }

        /// <summary>
        /// Returns where a damage event's entity is drawn right now, or false when
        /// it is not on screen.
        /// </summary>
        bool LocateAnchor(DamageAnchor anchor, int id, out Vector2 at)
        {
            at = default;
            switch (anchor)
            {
                case DamageAnchor.Own:
                    if (!inWorld || !haveFix || ownHull == null || !ownHull.Root.activeSelf) return false;
                    // drawnAt is the interpolated position saved by NoteDrawnPose.
                    at = drawnAt;   // where the hull is drawn
                    return true;
                case DamageAnchor.Hostile:
                    if (enemies == null || !enemies.TryGet(id, out EnemyFleet.Sample m) || !m.Visible) return false;
                    at = new Vector2(m.X, m.Z);
                    return true;
                case DamageAnchor.Pilot:
                    if (!remotes.TryGet(id, out RemoteFleet.PilotSample p) || !p.Drawn) return false;
                    at = new Vector2(p.X, p.Z);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Samples the readout against the hull for a number of frames and logs
        /// the offsets. <c>LegacyOverlay</c> places the readout in the
        /// presentation step instead of the overlay pass.
        /// </summary>
        internal void StartOverlayProbe(int frames) => StartCoroutine(OverlayProbe(frames));

        /// <summary>
        /// Waits for the end of each frame and projects the hull's ground point into panel space.
        /// It scales panel units to screen pixels by the screen width over the panel width: at 1920
        /// px on a 960-unit panel the scale is 2, so a 3-unit offset logs as 6 px. Frames without a
        /// shown readout are skipped and not counted.
        /// </summary>
        System.Collections.IEnumerator OverlayProbe(int frames)
        {
            var end = new WaitForEndOfFrame();
            // The minimums start at float.MaxValue and the maximums at float.MinValue, so the
            // first sample sets both.
            float lx = float.MaxValue, hx = float.MinValue, ly = float.MaxValue, hy = float.MinValue;
            int seen = 0, moved = 0;
            double stepped = 0;
            Vector2 prevHull = default;
            for (int i = 0; i < frames; i++)
            {
                yield return end;
                if (readout != null && cam != null && readout.Panel != null && readoutShown)
                {
                    float scale = Screen.width / Mathf.Max(1f, readout.Panel.visualTree.layout.width);
                    Vector3 h = ownHull.Root.transform.position;
                    Vector2 hull = RuntimePanelUtils.CameraTransformWorldToPanel(
                        readout.Panel, new Vector3(h.x, 0f, h.z), cam);
                    Rect b = readout.Bounds;
                    // Horizontal offset of the readout's centre, and vertical offset of its top
                    // edge, from the hull point, in screen pixels.
                    Vector2 off = new Vector2(b.center.x - hull.x, b.yMin - hull.y) * scale;
                    // The first counted frame has no earlier hull position, so moved ends one
                    // below seen.
                    if (seen > 0)
                    {
                        stepped += (hull - prevHull).magnitude * scale;
                        moved++;
                    }
                    prevHull = hull;
                    seen++;
                    lx = Mathf.Min(lx, off.x); hx = Mathf.Max(hx, off.x);
                    ly = Mathf.Min(ly, off.y); hy = Mathf.Max(hy, off.y);
                    string num = "";
                    if (combat != null && combat.Numbers.ProbeNewest(cam, out Vector2 at, out Vector2 src, out float age))
                        num = string.Format(CultureInfo.InvariantCulture,
                            " num{0}=({1:F2},{2:F2}) age={3:F3}",
                            combat.Numbers.NewestIsTaken ? "[taken]" : "",
                            (at.x - src.x) * scale, (at.y - src.y) * scale, age);
                    Debug.Log(string.Format(CultureInfo.InvariantCulture,
                        "[probe] f={0} dt={1:F4} hull=({2:F1},{3:F1})px readoutOff=({4:F2},{5:F2})px{6}",
                        Time.frameCount, Time.unscaledDeltaTime, hull.x * scale, hull.y * scale, off.x, off.y, num));
                }
            }
            // The average step is stepped over moved, or 0 when fewer than two frames were seen.
            Debug.Log(string.Format(
                CultureInfo.InvariantCulture,
                "[probe] summary{0}: frames={1} readoutOff x {2:F3}..{3:F3} (spread {4:F3}) y {5:F3}..{6:F3} (spread {7:F3}) px; hull moved {8:F2} px/frame on screen",
                LegacyOverlay ? " (legacy)" : "", seen, lx, hx, hx - lx, ly, hy, hy - ly,
                moved > 0 ? stepped / moved : 0));
        }

        /// <summary>
        /// Effects, bars and loot around the local ship, and the environment that
        /// follows it.
        /// </summary>
        void BuildPresentation()
        {
            Volume volume = FindAnyObjectByType<Volume>();
            // postExposure is measured in stops, so the multiplier is 2 to that power: +1 gives
            // 2.0 and -1 gives 0.5.
            if (volume != null && volume.sharedProfile != null && volume.sharedProfile.TryGet(out ColorAdjustments adjust))
                FxGlobals.ToneExposure = Mathf.Pow(2f, adjust.postExposure.value);

            FxGlobals.Refresh();
            LogPostSupport();
            // A smaller pool on low settings.
            exhaust = new PuffTrail(FxGlobals.Low ? PuffTuning.Exhaust.WithPool(512) : PuffTuning.Exhaust, worldRoot);
            // Remote ships emit into the same exhaust trail as the own ship.
            remotes.Smoke = exhaust;

            ownBars = new StatusBars(worldRoot, StatusBarHeight);
            // Hidden until UpdatePresentation shows it for a live ship.
            ownBars.Root.SetActive(false);

            loot = new LootField(path => models.Spawn(path, null), worldRoot);

            if (environment != null)
            {
                // Reads ownHull.Root without a check, since Awake creates the hull first.
                environment.follow = ownHull.Root.transform;
                if (environment.targetCamera == null) environment.targetCamera = cam;
                // The minimap picture follows the scene's art.
                environment.PictureChanged += RefreshMapPicture;
            }
        }

        /// <summary>
        /// For each of three post-processing shaders, reports whether Shader.Find found it and
        /// whether it is supported. Each name is cut after its last '/', so an entry reads like
        /// "Bloom=ok".
        /// </summary>
        static void LogPostSupport()
        {
            var names = new List<string>();
            foreach (string n in new[] { "Hidden/Universal Render Pipeline/UberPost", "Hidden/Universal Render Pipeline/Bloom", "Hidden/Universal Render Pipeline/FinalPost" })
            {
                Shader s = Shader.Find(n);
                names.Add(n.Substring(n.LastIndexOf('/') + 1) + "=" + (s == null ? "missing" : s.isSupported ? "ok" : "unsupported"));
            }
            Debug.Log(string.Format("[render] {0}, quality {1}, exposure {2:F3}, post shaders: {3}",
                SystemInfo.graphicsDeviceType, QualitySettings.names[QualitySettings.GetQualityLevel()],
                FxGlobals.ToneExposure, string.Join(", ", names)));
        }

        /// <summary>
        /// Does nothing without a HUD. It builds the readout, depot, minimap and galaxy map, and
        /// forwards their requests to the link, which may be null before sign-in.
        /// </summary>
        void BuildPresentationUi()
        {
            if (hud == null) return;

            hud.WarpPressed += to => session?.Link?.RequestWarp(to);

            VisualElement overlays = hudDocument.rootVisualElement.Q("hud") ?? hudDocument.rootVisualElement;
            if (readoutUxml != null)
            {
                var readouts = UiBuild.Overlay(readoutUxml, overlays);
                // Sent to the back so the readout sits beneath the other overlays in the same
                // element.
                readouts.SendToBack();
                readout = new ShipReadoutController(readouts);
            }
            if (shopUxml != null)
            {
                // Built before the panel so the ship page has its pictures.
                hullPictures = models != null ? new HullThumbnails(models) : null;
                shop = new ShopController(UiBuild.Overlay(shopUxml, overlays), hullPictures);
                hud.MenuPressed += shop.Toggle;
                // The depot view is rebuilt each time the shop opens, since RefreshDepot skips a
                // closed shop.
                shop.OpenChanged += open => { hud.SetMenuOpen(open); if (open) RefreshDepot(); };
                // The action is stored before the request goes out, so OnOutfit can word the
                // answer.
                shop.DepotRequested += cmd => { lastDepotAct = cmd.Act; session?.Link?.RequestDepot(cmd.Act); };
                shop.PortalLeaveRequested += () => combat?.LeavePortal();
                shop.PortalBreakRequested += () => combat?.BreakPortal();
                hud.JournalLineAdded += RefreshDepot;
                if (gameAudio != null) shop.SetSound(new GameAudioDepotSound(gameAudio));
                shop.LookChosen += ChooseLook;
                shop.ClanRequested += act => session?.Link?.Clan(act);
                shop.BazaarRequested += () => session?.Link?.Bazaar();
                shop.BoardRequested += kind => session?.Link?.Board(kind);
            }
            minimap = new MinimapController(hud);
            // A minimap click starts the autopilot through NavigateTo.
            minimap.Navigate += NavigateTo;
            // A ping marks a spot on the map.
            minimap.Ping += (x, z) => combat?.PingMap(x, z);
            if (galaxyDocument != null)
            {
                // The map document's root takes no clicks of its own.
                galaxyDocument.rootVisualElement.pickingMode = PickingMode.Ignore;
                galaxy = new GalaxyMapController(galaxyDocument.rootVisualElement);
                galaxy.SetBackdrops(BackdropFor);
            }
        }

        /// <summary>A sector's panel: the live one if the scene is running.</summary>
        Texture BackdropFor(string name)
        {
            EnvironmentLibrary lib = environment != null ? environment.library : null;
            if (lib == null) return null;
            return Application.isPlaying && lib.TryGetBackdrop(name, out Texture2D live, out _)
                ? live : lib.Thumbnail(name);
        }

        /// <summary>
        /// Destroys the previous picture only if this controller owned it. A borrowed picture is
        /// passed with its window, so the minimap shows only that part; an owned one needs no
        /// window. Without an environment the backdrop is cleared.
        /// </summary>
        void RefreshMapPicture()
        {
            if (minimap == null) return;
            if (ownsThumb && mapThumb != null) Destroy(mapThumb);
            mapThumb = null;
            ownsThumb = false;
            Rect window = default;
            if (environment != null)
            {
                mapThumb = environment.MapThumbnail(ThumbnailSide, out window, out ownsThumb);
                minimap.SetBackdrop(mapThumb, ownsThumb ? null : (Rect?)window);
            }
            else
            {
                minimap.SetBackdrop(null, null);
            }
        }

        /// <summary>
        /// Once a second, checks whether the environment's map picture has changed.
        /// </summary>
        void WatchMapPicture(float dt)
        {
            if (minimap == null || environment == null || ownsThumb) return;
            mapPictureCheck -= dt;
            if (mapPictureCheck > 0f) return;
            mapPictureCheck = 1f;
            Texture now = environment.MapThumbnail(ThumbnailSide, out Rect c, out bool owned);
            // A texture created just for this comparison is destroyed at once and does not replace
            // the current picture.
            if (owned) { Destroy(now); return; }
            if (now != mapThumb) RefreshMapPicture();
        }

        /// <summary>
        /// Without an environment, only the camera background takes the palette's deep colour, and
        /// an invalid or empty hex leaves it unchanged. Portals are rebuilt for the sector, and
        /// loot, pending loot, the standing gate and the route are cleared.
        /// </summary>
        void EnterSectorVisuals(SectorConfig sector)
        {
            if (environment != null) environment.Apply(sector.Id);
            else if (cam != null) { Color? deep = Colour(sector.Palette?.Deep); if (deep.HasValue) cam.backgroundColor = deep.Value; }
            portals?.Destroy();
            // A gate is built from the active environment library's gate machine, or spawned from
            // the plain portal model when that gives null.
            portals = new Portals(sector, () => GateMachine.Build(EnvironmentLibrary.Active) ?? models.Spawn(Portals.GateModel, null),
                worldRoot, (sides, plate) => GateMachine.BuildPlatform(EnvironmentLibrary.Active, sides, plate));
            // Applying an empty snapshot removes any loot still shown from the old sector.
            loot?.ApplySnapshot(System.Array.Empty<LootSnapshot>(), 0f, elapsed);
            pendingLoot = null;
            standingPortal = null;
            ClearRoute();
            if (minimap != null)
            {
                minimap.SetBounds(Rules.BoundsOf(sector));
                // The minimap starts with no safe lanes, and its only static blip is the sector's
                // base core, when the sector has one.
                minimap.SetLanes(System.Array.Empty<SafeLane>());
                var statics = new List<MapBlip>();
                SectorBase core = Rules.BaseOf(sector);
                if (core != null) statics.Add(new MapBlip((float)core.X, (float)core.Z, BlipKind.BaseCore));
                minimap.SetStatic(statics);
                RefreshMapPicture();
            }
            galaxy?.SetContext(sector.Id, (int)level, race);
            depot.SectorLabel = sector.Label;
        }

        /// <summary>
        /// Teardown for sign-out. With portals null, neither UpdateCombat nor the portal branch of
        /// UpdatePresentation sees any gate. Clearing vitals makes the next session start out alive
        /// with full bars.
        /// </summary>
        void ClearPresentation()
        {
            portals?.Destroy();
            portals = null;
            loot?.ApplySnapshot(System.Array.Empty<LootSnapshot>(), 0f, elapsed);
            ownBars?.Root.SetActive(false);
            readout?.Hide();
            readoutShown = false;
            shop?.Close();
            galaxy?.Hide();
            vitals = null;
        }

        /// <summary>
        /// The server's answer for the dock: the pilot's inventory, loadout and
        /// ledger, with the outcome of the last depot action. A refusal is
        /// announced.
        /// </summary>
        void OnOutfit(Inventory inventory, Loadout loadout, CombatLedger ledger, OutfitOutcome outcome)
        {
            if (inventory != null) depot.Inventory = inventory;
            if (loadout != null) depot.Loadout = loadout;
            if (ledger != null) depot.Ledger = ledger;
            if (outcome != null)
            {
                if (!string.IsNullOrEmpty(outcome.Refused))
                    hud?.Announce(DepotText.Failure(outcome.Refused, lastDepotAct), true);
                else if (outcome.Spin != null)
                {
                    // A batch of spins goes to the sheet one by one; the banner
                    // shows the batch as a whole.
                    List<PortalSpin> batch = outcome.Spins != null && outcome.Spins.Count > 1 ? outcome.Spins : null;
                    // Spins are put at the front, newest first, and the list is cut back to eight.
                    // With seven kept and a batch of three, the list grows to ten and loses its
                    // two oldest.
                    if (batch != null) foreach (PortalSpin s in batch) depot.Spins.Insert(0, s);
                    else depot.Spins.Insert(0, outcome.Spin);
                    if (depot.Spins.Count > 8) depot.Spins.RemoveRange(8, depot.Spins.Count - 8);
                    depot.SpinBatch = batch != null ? ShopController.BatchText(batch) : null;
                    hud?.Announce(Strings.StarPortal.Spun(depot.SpinBatch ?? ShopController.SpinText(outcome.Spin)), true);
                }
                else if (lastDepotAct is DepotActionPortalOpen && !string.IsNullOrEmpty(outcome.Bought))
                    hud?.Announce(Strings.StarPortal.Opened(outcome.Bought), true);
                else if (lastDepotAct is DepotActionHelperRent hr && !string.IsNullOrEmpty(outcome.Bought))
                    hud?.Announce(Strings.StarPortal.HelperRented(hr.Days), true);
                else if (!string.IsNullOrEmpty(outcome.Bought))
                {
                    ShipConfig bought = Rules.FindShip(outcome.Bought);
                    hud?.Announce(Strings.Events.Bought(bought?.Label ?? outcome.Bought), true);
                }
                else if (outcome.Stowed.HasValue)
                    hud?.Announce(Strings.Events.Stowed(Strings.Thousands(outcome.Stowed.Value)), true);
            }
            RefreshDepot();
            // Quest errors are logged only after the depot has been refreshed, so a bad quest does
            // not keep the depot stale.
            if (inventory != null)
                try { ShowQuest(inventory); }
                catch (Exception e) { Debug.LogWarning("[game] quests: " + e.Message); }
        }

        /// <summary>
        /// QuestsDone is read as a list that only grows, so entries past the seen count are new.
        /// With 3 seen and 5 now, the last two are announced. Goal progress and counts are cast to
        /// int for the HUD.
        /// </summary>
        void ShowQuest(Inventory inventory)
        {
            if (questsDoneSeen >= 0)
                foreach (string id in inventory.QuestsDone.Skip(questsDoneSeen))
                {
                    QuestDef q = Rules.QuestById(id);
                    if (q != null) hud?.Announce(Strings.Hud.Quest.Done(q.Title, Strings.Thousands(q.Stars), Strings.Thousands(q.Xp)), true);
                }
            questsDoneSeen = inventory.QuestsDone.Count;
            var held = Rules.QuestsTaken(inventory)
                .Select(quest => (quest.Title, (IReadOnlyList<(string Text, int Have, int Need)>)quest.Goals
                    .Select(goal => (Rules.QuestGoalText(goal, race), (int)Rules.QuestGoalProgress(inventory, quest, goal), (int)goal.Count))
                    .ToList()))
                .ToList();
            hud?.SetQuests(held);
        }

        /// <summary>Wallet, level and progress as the server sent them.</summary>
        void OnPurseForDepot(PurseSnapshot purse)
        {
            level = purse.Level;
            depot.Wallet = new Wallet { Stars = purse.Stars, Crystal = purse.Crystal };
            depot.Level = purse.Level;
            depot.Xp = purse.Xp;
            depot.Kills = purse.Kills;
            depot.ShipTier = purse.Tier;
            depot.TierPoints = purse.Points;
            depot.FlightSeconds = purse.Flight;
            depot.RankPoints = purse.Rank;
            galaxy?.SetContext(sectorId, (int)level, race);
            RefreshDepot();
        }

        /// <summary>
        /// Does nothing unless the shop is open. It refills the whole view from current state, and
        /// without a HUD the journal is left as it was.
        /// </summary>
        void RefreshDepot()
        {
            if (shop == null || !shop.IsOpen) return;
            depot.PilotName = pilotName;
            depot.Race = race;
            depot.ShipClass = shipClass;
            depot.Journal = hud != null ? hud.JournalLines : depot.Journal;
            ReadShelter(out depot.Sheltered, out depot.InOwnBase);
            depot.SectorId = sectorId ?? "";
            // Same rule as UpdatePresentation: with no vitals the ship is alive; otherwise it
            // needs no respawn pending and a hull above zero.
            depot.Alive = vitals == null || (vitals.RespawnIn <= 0 && vitals.Hull > 0);
            depot.PortalRun = combat?.PortalRun;
            if (combat != null && depot.Inventory != null)
                depot.Inventory.PortalGates = new List<PortalGate>(combat.PortalGates);
            IReadOnlyDictionary<string, double> xp = session?.Link?.MainXp;
            if (xp != null)
            {
                depot.MainXp.Clear();
                foreach (KeyValuePair<string, double> e in xp) depot.MainXp[e.Key] = e.Value;
            }
            try
            {
                // Any exception while computing stats is logged and the previous Stats stay in the
                // view.
                depot.Stats = Rules.LoadoutStats(depot.Inventory, depot.Loadout, new PilotStanding
                {
                    Level = depot.Level,
                    ShipTier = depot.ShipTier,
                    PilotRank = Rules.PilotRank(depot.RankPoints),
                    MainXp = depot.MainXp,
                    MainFitted = Rules.FittedLevels(depot.Inventory, Rules.ShipById(depot.Loadout.ShipId).ShipClass)
                });
            }
            catch (Exception e) { Debug.LogWarning("[game] loadout stats: " + e.Message); }
            shop.SetView(depot);
        }

        /// <summary>
        /// Whether the ship is sheltered, and whether it is inside the base of its
        /// own race. Both are false outside a known sector.
        /// </summary>
        void ReadShelter(out bool sheltered, out bool inOwnBase)
        {
            SectorConfig sector = string.IsNullOrEmpty(sectorId) ? null : Rules.SectorById(sectorId);
            bool inside = sector != null && haveFix && Rules.InBase(sector, ship.X, ship.Z);
            sheltered = combat != null ? combat.Sheltered : inside;
            inOwnBase = inside && Rules.BeltOf(sector) == race;
        }

        /// <summary>
        /// Repaints the open depot only when the shelter state has changed.
        /// </summary>
        void UpdateDepotShelter()
        {
            if (shop == null || !shop.IsOpen) return;
            ReadShelter(out bool sheltered, out bool home);
            if (sheltered != depot.Sheltered || home != depot.InOwnBase) RefreshDepot();
        }

        /// <summary>
        /// Only in the world. Escape closes the galaxy map before the depot; B toggles the depot, L
        /// opens its profile tab, M the galaxy map, F the bare HUD, and J asks to jump.
        /// </summary>
        void UpdateMenuKeys()
        {
            if (!inWorld) return;

            // Escape backs out of whatever is open, map first.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (galaxy != null && galaxy.IsOpen) galaxy.Hide();
                else if (shop != null && shop.IsOpen) shop.Close();
            }
            if (Input.GetKeyDown(KeyCode.B)) shop?.Toggle();
            if (Input.GetKeyDown(KeyCode.L)) shop?.ToggleTab("profile", "home");
            if (Input.GetKeyDown(KeyCode.M)) ToggleGalaxy();
            if (Input.GetKeyDown(KeyCode.F)) hud?.ToggleBare();
            if (Input.GetKeyDown(KeyCode.J)) RequestJump();

            // The minimap: K shows or hides it, and with shift held it cycles its
            // size. Showing or hiding is announced; a resize is not.
            if (Input.GetKeyDown(KeyCode.K) && minimap != null)
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    if (!minimap.Visible) minimap.SetVisible(true);
                    minimap.CycleSize();
                }
                else
                {
                    bool shown = !minimap.Visible;
                    minimap.SetVisible(shown);
                    hud?.Announce(shown ? Strings.Events.MinimapShown : Strings.Events.MinimapHidden, false);
                }
            }
        }

        /// <summary>
        /// The map's context is refreshed before it toggles, so it opens on the current sector,
        /// level and race.
        /// </summary>
        internal void ToggleGalaxy()
        {
            if (galaxy == null) return;
            galaxy.SetContext(sectorId, (int)level, race);
            galaxy.Toggle();
        }

        /// <summary>Depot actions reached without a click: the automation asks the
        /// same methods the page does.</summary>
        internal void OpenDepot(bool open, string tab = null)
        {
            if (shop == null) return;
            if (open && !string.IsNullOrEmpty(tab)) shop.ToggleTab(tab, null);
            else if (open && !shop.IsOpen) shop.Toggle();
            else if (!open) shop.Close();
        }

        internal void OpenGalaxy(bool open)
        {
            if (galaxy == null) return;
            if (open) { galaxy.SetContext(sectorId, (int)level, race); galaxy.Show(); }
            else galaxy.Hide();
        }

        /// <summary>
        /// Ask to jump through the gate the ship is standing in. A blocked or
        /// unready gate is explained instead.
        /// </summary>
        void RequestJump()
        {
            if (standingPortal == null) return;
            PortalTarget target = standingPortal.Value;
            if (target.BlockedBy != GateBlock.None)
            {
                string reason = target.BlockedBy switch
                {
                    GateBlock.Race => Strings.Events.RaceLocked(target.Destination.Label),
                    GateBlock.Group => Strings.Events.GroupGate((int)target.BlockValue),
                    GateBlock.Combat => Strings.Events.CombatLocked(target.BlockValue),
                    _ => Strings.Events.NeedLevel((int)target.BlockValue)
                };
                hud?.Announce(reason, false);
                gameAudio?.Play(SoundName.PortalDeny, new PlayOptions { Volume = 0.5f });
                return;
            }
            // A gate that is not blocked but not ready asks the pilot to move into it, with a
            // quieter deny sound.
            if (!target.Ready) { hud?.Announce(Strings.Events.MoveIntoGate, false); gameAudio?.Play(SoundName.PortalDeny, new PlayOptions { Volume = 0.35f }); return; }
            gameAudio?.Play(SoundName.PortalEntry, new PlayOptions { Volume = 0.7f });
            session?.Link?.RequestJump(target.Config.To);
        }
        /// <summary>
        /// Refused without a fix or link, and while the hull is at zero. Steering is cleared so
        /// that UpdateSteering does not overwrite the autopilot target.
        /// </summary>
        void NavigateTo(float x, float z)
        {
            if (!inWorld || !haveFix || session?.Link == null) return;
            if (vitals != null && vitals.Hull <= 0) return;   // no autopilot from the wreck
            steerWanted = steerBearing = null;
            autoRoute = new Vector2(x, z);
            minimap?.SetRoute(autoRoute);
            Rules.SetMoveTarget(ship, x, z, session.Link.PlayerBounds);
        }

        /// <summary>
        /// The minimap is told only when there was a route to clear.
        /// </summary>
        void ClearRoute()
        {
            if (autoRoute == null) return;
            autoRoute = null;
            minimap?.SetRoute(null);
        }

        /// <summary>
        /// Runs each live frame with the drawn pose. Throttle is speed over the hull's maximum,
        /// clamped to 0..1: 30 of 120 gives 0.25. Without vitals, hull and shield read as full.
        /// </summary>
        void UpdatePresentation(float dt, double x, double z, float yaw)
        {
            elapsed += dt;
            UpdateDepotShelter();
            float px = (float)x, pz = (float)z;

            bool live = vitals == null || (vitals.RespawnIn <= 0 && vitals.Hull > 0);
            float maxSpeed = (float)(ownHull.Config?.MaxSpeed ?? movement.MaxSpeed);
            float throttle = maxSpeed > 0 ? Mathf.Clamp01((float)ship.Vel / maxSpeed) : 0f;
            // No exhaust from a wreck.
            ownHull.Thrust(live ? throttle : 0f, elapsed, px, pz, yaw, (float)ship.Heading, exhaust);

            // Maximums fall back to 1 so the divisions below never divide by zero.
            float hMax = vitals != null && vitals.MaxHull > 0 ? (float)vitals.MaxHull : 1f;
            float sMax = vitals != null && vitals.MaxShield > 0 ? (float)vitals.MaxShield : 1f;
            float hCur = vitals != null ? (float)vitals.Hull : hMax;
            float sCur = vitals != null ? (float)vitals.Shield : sMax;
            ownHull.SetDamage(hCur / hMax);
            ownHull.Effects(live && combat != null ? combat.EffectBits : 0, dt);
            // The low-hull warning stays off inside a base.
            SectorConfig demoSector = string.IsNullOrEmpty(sectorId) ? null : Rules.SectorById(sectorId);
            bool sheltered = demoSector != null && haveFix && Rules.InBase(demoSector, ship.X, ship.Z);
            // The warning needs 10% hull or less, outside a base: 90 of 1000 gives 0.09, which
            // turns it on.
            hud?.SetLowHull(live && !sheltered && vitals != null && hCur / hMax <= 0.10f);
            if (vitals != null) hud?.SetVitals(vitals.Hull, vitals.MaxHull, vitals.Shield, vitals.MaxShield);
            exhaust?.Update(dt);
            WatchMapPicture(dt);

            if (ownBars != null)
            {
                bool show = live && !(combat?.BarsHidden ?? false);
                ownBars.Root.SetActive(show);
                ownHull.ShowLabel(show);
                // The bars are lifted by the hull's bars height plus StatusBars.HalfHeight divided
                // by the cosine of the constant.
                float raise = ownHull.BarsHeight + StatusBars.HalfHeight / Mathf.Cos(0.99483764f);
                ownBars.Root.transform.position = WorldSpace.ToUnity(px, pz) + Vector3.up * raise;
                ownBars.Update(hCur / hMax, sCur / sMax);
            }

            SectorConfig warningSector = string.IsNullOrEmpty(sectorId) ? null : Rules.SectorById(sectorId);
            if (warningSector != null)
            {
                SectorBounds b = Rules.BoundsOf(warningSector);
                // The warning comes within 0.5 units of a bound. With HalfX 100, |x| = 99.6 is
                // past 99.5 and turns it on.
                hud?.SetHazardWarning(live && (Math.Abs(x) > b.HalfX - 0.5 || Math.Abs(z) > b.HalfZ - 0.5));
            }
            else hud?.SetHazardWarning(false);

            if (combat == null && portals != null && warningSector != null)   // the combat engine drives all of this
            {
                // The pilot counts as safe in the base, under a portal's cover, or in a lane with
                // zero margin.
                bool safe = Rules.InBase(warningSector, x, z) || portals.Covers(px, pz) || Rules.InLane(warningSector, x, z, 0);
                bool standing = portals.UpdateRules(px, pz, level, safe, out PortalTarget targetStanding, race, 1, vitals != null ? (float)vitals.GateLock : 0f);
                standingPortal = live && standing ? targetStanding : (PortalTarget?)null;
                float? focusing = null;
                // JumpIn counts down, and the gate's focus is 1 − JumpIn/3: 3 s left gives 0 and
                // 1.5 s gives 0.5.
                if (live && standing && vitals != null && vitals.JumpIn > 0)
                {
                    focusing = (float)vitals.JumpIn;
                    portals.SetFocus(targetStanding.Config.To, 1f - (float)(vitals.JumpIn / 3.0));
                }
                else portals.SetFocus(null, 0f);
                portals.Animate(elapsed);
                hud?.SetPortalPrompt(standingPortal.HasValue
                    ? new PortalPrompt
                    {
                        Destination = targetStanding.Destination.Label,
                        Tier = (int)targetStanding.Destination.Tier,
                        Ready = targetStanding.Ready,
                        Focusing = focusing,
                        Blocked = targetStanding.BlockedBy,
                        BlockValue = targetStanding.BlockValue
                    }
                    : null);
            }

            // The pending list is applied every frame with dt, so loot keeps animating between
            // snapshots.
            loot?.ApplySnapshot(pendingLoot ?? System.Array.Empty<LootSnapshot>(), dt, elapsed);

            // Audio follows the own ship's throttle and falls silent for a wreck.
            gameAudio?.SetThrottle(live ? throttle : 0f);

            // The respawn banner shows only while RespawnIn is positive.
            hud?.SetRespawn(vitals != null && vitals.RespawnIn > 0 ? (float)vitals.RespawnIn : (float?)null);

            UpdateAbilities();

            if (readout != null)
            {
                // readoutShown also tells PlaceOverlays whether to place the readout.
                readoutShown = live && !(combat?.BarsHidden ?? false);
                if (readoutShown)
                {
                    readout.SetFigures(hCur, hMax, sCur, sMax, combat?.RecoveryStatusText);
                    // The legacy path places the readout here instead of in the overlay pass.
                    if (LegacyOverlay) readout.Place(cam, WorldSpace.ToUnity(px, pz));
                }
                else readout.Hide();
            }

            // The route is dropped once the ship has no move target, for example after arriving.
            if (autoRoute.HasValue && !ship.HasTarget) ClearRoute();

            if (minimap != null && warningSector != null)
                UpdateMinimap(warningSector, px, pz, yaw);
        }

        /// <summary>
        /// Contacts are rebuilt every frame in this order: creatures, portals, pilots, then
        /// combat's own blips. Hostile creatures use the elite colour, and pilots with the locked
        /// flag use the criminal kind.
        /// </summary>
        void UpdateMinimap(SectorConfig sector, float x, float z, float yaw)
        {
            contacts.Clear();
            scratchCreatures.Clear();
            enemies?.CollectBlips(scratchCreatures);
            foreach ((Vector2 at, EnemyFleet.BlipClass kind) in scratchCreatures)
            {
                BlipKind colour = kind == EnemyFleet.BlipClass.Boss ? BlipKind.Boss
                    : kind == EnemyFleet.BlipClass.Hostile ? BlipKind.Elite : BlipKind.Creature;
                contacts.Add(new MapBlip(at.x, at.y, colour));
            }
            foreach (PortalConfig p in sector.Portals)
            {
                SectorConfig dest = Rules.SectorById(p.To);
                // Destinations the pilot could not use are drawn as locked.
                bool locked = !Rules.RaceMayEnter(race, dest, level) || level < p.MinLevel
                    || !Rules.GroupGateOpen(dest.Id, 1);
                contacts.Add(new MapBlip((float)p.X, (float)p.Z, locked ? BlipKind.PortalLocked : BlipKind.Portal, dest.Label, 0f));
            }
            scratchPilots.Clear();
            remotes.CollectPositions(scratchPilots);
            foreach ((Vector2 at, bool locked) in scratchPilots)
                contacts.Add(new MapBlip(at.x, at.y, locked ? BlipKind.Criminal : BlipKind.Pilot));
            combat?.CollectBlips(contacts);

            minimap.Update(x, z, yaw, contacts);
        }

        /// <summary>
        /// The link's ability list is used when it is non-empty, and the class defaults otherwise.
        /// Slots are rebuilt only when the joined key, such as "a|b", changes. Live state is
        /// matched by index, and a missing entry reads as 0.
        /// </summary>
        void UpdateAbilities()
        {
            if (hud == null) return;
            Link l = session?.Link;
            IReadOnlyList<string> loadout = (l != null && l.Abilities != null && l.Abilities.Count > 0)
                ? l.Abilities : Rules.AbilitiesForClass(shipClass);
            string key = string.Join("|", loadout);
            if (key != abilityShape)
            {
                abilityShape = key;
                abilitySlots.Clear();
                foreach (string id in loadout)
                {
                    AbilityDef d = Rules.AbilityById(id);
                    abilitySlots.Add(new AbilitySlot
                    {
                        Id = id,
                        FallbackLabel = d?.Label,
                        CooldownTotal = (float)(d?.Cooldown ?? 0),
                        CastTotal = (float)(d?.Cast ?? 0),
                    });
                }
            }
            IReadOnlyList<AbilityView> state = l?.AbilityState;
            for (int i = 0; i < abilitySlots.Count; i++)
            {
                AbilityView v = state != null && i < state.Count ? state[i] : null;
                abilitySlots[i].Cooldown = v != null ? (float)v.CooldownLeft : 0f;
                abilitySlots[i].Cast = v != null ? (float)v.CastLeft : 0f;
            }
            hud.SetAbilities(abilitySlots, (int)level);
        }

        internal CombatController CombatPart => combat;

        /// <summary>
        /// Compares squared distances from the simulated position. The result is false outside a
        /// sector or when the sector has no portals.
        /// </summary>
        internal bool NearestGate(out Vector2 at)
        {
            at = default;
            if (string.IsNullOrEmpty(sectorId)) return false;
            float best = float.MaxValue;
            foreach (PortalConfig p in Rules.SectorById(sectorId).Portals)
            {
                Vector2 gate = new Vector2((float)p.X, (float)p.Z);
                float d = (gate - ShipPosition).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    at = gate;
                }
            }
            return best < float.MaxValue;
        }

        // Read-only positions and counts.
        internal Vector2 ShipPosition => new Vector2((float)ship.X, (float)ship.Z);
        internal bool Moving => ship.HasTarget;

        internal int RemotesVisible => remotes.Visible;
        internal int RemotesKnown => remotes.Known;
        internal int CreaturesVisible => enemies?.Visible ?? 0;
        internal int CreaturesTotal => enemies?.Count ?? 0;
        internal string SectorId => sectorId;

        internal bool NearestCreature(out Vector2 at)
        {
            at = default;
            return enemies != null && enemies.Nearest(ShipPosition, out at);
        }

        internal bool NearestPilot(out Vector2 at, string name = null) =>
            remotes.Nearest(ShipPosition, out at, name);

        internal LinkStats Stats => session?.Link?.Stats();

        /// <summary>
        /// Only an owned picture is destroyed; a borrowed one belongs to the environment.
        /// </summary>
        void DestroyPresentation()
        {
            if (ownsThumb && mapThumb != null) Destroy(mapThumb);
        }

        void Awake()
        {
            LocData.Apply();
            // The text follows the language.
            Loc.Changed += OnLanguage;
            // The game keeps running without focus, and phones aim for 60 frames per second.
            Application.runInBackground = true;
            if (Application.isMobilePlatform) Application.targetFrameRate = 60;
            // Uses the rig's camera when there is a rig, and the main camera otherwise.
            cam = cameraRig != null ? cameraRig.GetComponent<Camera>() : Camera.main;

            worldRoot = new GameObject("World").transform;
            remotes = new RemoteFleet(models, worldRoot);

            ownHull = new HullView(models, "Own Hull", worldRoot, true);
            ownHull.SetShip(Rules.StarterShip());   // a starter hull until the server names ours
            // Hidden until Update has a fix to draw it at.
            ownHull.SetVisible(false);
            if (cameraRig != null) cameraRig.target = ownHull.Root.transform;
            if (starfield != null) starfield.follow = ownHull.Root.transform;

            // Pointer input over the UI does not set a course, and the mouse wheel does not reach
            // the camera rig there.
            nav = new PointerNav
            {
                IsOverUi = IsOverUi,
            };

            if (cameraRig != null) cameraRig.WheelBlocked = IsOverUi;
            nav.Course += OnPointerCourse;
            // This clears only the move target, unlike IWorldQuery.Halt, which also clears
            // steering and the route.
            nav.Halt += () => Rules.ClearMoveTarget(ship);

            // On touch screens the ship is steered with a floating stick.
            nav.Stick = Application.isMobilePlatform;
            nav.Steer += OnStickSteer;

            // On phones, the three documents share a fixed reference resolution of 1100 by 620.
            if (Application.isMobilePlatform)
                foreach (UIDocument d in new[] { hudDocument, bootDocument, signInDocument })
                    if (d != null && d.panelSettings != null)
                        d.panelSettings.referenceResolution = new Vector2Int(1100, 620);

            if (Application.isMobilePlatform && hudDocument != null)
                hudDocument.rootVisualElement.AddToClassList("vs-touch");

            // Order matters: the presentation reads ownHull, BuildCombat needs the UI objects, and
            // BuildOverlay needs the readout and combat.
            BuildPresentation();
            BuildUi();
            BuildPresentationUi();
            BuildCombat();
            BuildOverlay();
            // May be null, and every use checks for that.
            auto = AutoPilot.FromEnvironment();
        }

        /// <summary>
        /// Document roots are set to ignore picking, so that only their children take clicks; Picks
        /// relies on this.
        /// </summary>
        void BuildUi()
        {
            if (hudDocument != null)
            {
                hudDocument.rootVisualElement.pickingMode = PickingMode.Ignore;
                hud = new HudController(hudDocument.rootVisualElement);
                hud.SignOutPressed += RequestSignOut;
                hud.SetSignOutVisible(true);
                RankBadge.Atlas = RankBadgeAtlas.Build(hudDocument.panelSettings, transform);
                RankBadge.Cells = RankBadgeAtlas.Count;
            }
            if (bootDocument != null)
            {
                boot = new BootScreenController(bootDocument.rootVisualElement);
                if (splash != null) boot.SetArt(splash);
                // Under the launch page the loader is hidden and its progress is
                // mirrored to the page instead.
                if (Net.PageDoor.Active)
                {
                    boot.Hide();
                    boot.Mirror = Net.PageDoor.Progress;
                    boot.Dismissed = Net.PageDoor.Ready;
                }
                // Boot progress moves from 0.2 here to 0.6 in Start and to 0.8 or 1 when
                // credentials are asked.
                boot.Progress(0.2f, Strings.Boot.Initialising);
            }
            if (signInDocument != null)
            {
                signInDocument.rootVisualElement.pickingMode = PickingMode.Ignore;
                signIn = new SignInController(signInDocument.rootVisualElement);
                signIn.HullLabel = (r, c) => SafeHull(r, c)?.Label;
                // The sign-in panel stays hidden until the session asks for credentials or a
                // character.
                signIn.Hide();
                signIn.Submitted += OnSubmitted;
                signIn.CharacterChosen += OnCharacterChosen;
            }
        }

        void OnLanguage()
        {
            LocData.Apply();
            UiText.ReapplyStaticText();
            shop?.Refresh();
        }

        /// <summary>
        /// Unsubscribes from the static language event, so a destroyed controller is no longer
        /// called.
        /// </summary>
        void OnDestroy() => Loc.Changed -= OnLanguage;

        /// <summary>
        /// Every handler is subscribed before session.Start, so no early event is missed. A null
        /// session fails the boot screen and leaves the game idle.
        /// </summary>
        void Start()
        {
            session = NetUnity.CreateSession(movement, null);
            if (session == null)
            {
                boot?.Fail("offline mode is not available");
                return;
            }
            Debug.Log("[game] server " + session.Url);
            session.Look = () => LookPrefs.Wire;
            session.CredentialsRequired += OnCredentialsRequired;
            session.CharacterRequired += OnCharacterRequired;
            session.Connecting += () => signIn?.Connecting();
            session.SignedIn += OnSignedIn;

            // Decides, in order: a phone outside the launch page gets PhoneOutOfDate; "release"
            // means wait for the server; the launch page is told "updated"; otherwise the panel
            // reports a protocol mismatch.
            Action<string> outdated = v =>
            {
                Debug.LogWarning("[game] server speaks protocol " + v + "; this build is out of date");
                boot?.Fail("protocol v" + v);

                // A phone is pointed at the current package.
                if (OnPhone && !Net.PageDoor.Active) { PhoneOutOfDate(v); return; }

                // "release" means the server is held for an upgrade: this client
                // is current, so the pilot is told to wait rather than to update.
                if (v == "release")
                {
                    if (Net.PageDoor.Active) Net.PageDoor.Return("server updating");
                    else signIn?.Ask("server updating", false);
                    // Watch for the new Windows build so the client updates on its own.
                    if (WindowsUpdater.Supported && !watchingForUpdate)
                        StartCoroutine(WatchForUpdate());
                    return;
                }

                // The launch page answers why; the fallback panel is for when
                // there is no launch page.
                if (Net.PageDoor.Active) { Net.PageDoor.Return("updated"); return; }
                signIn?.Ask("protocol mismatch", true);
            };
            session.UpdateRequired += outdated;
            session.Events.UpdateRequired += v =>   // the link's, on a reconnect while in the world
            {
                if (!inWorld) return;
                // Setting endedBy makes the same frame's Update sign out, and the next credentials
                // prompt shows this reason.
                endedBy = v == "release" ? "server updating" : "protocol mismatch";
                outdated(v);
            };
            session.Events.Restart += seconds =>
            {
                if (!inWorld) return;
                // Unscaled time is used, so the countdown is not affected by the time scale.
                restartAt = Time.unscaledTime + (float)seconds;
                Debug.Log(string.Format("[game] server update in {0} s", seconds));
            };
            session.Events.Catalogue += rows =>
            {
                CatalogueReport report = Rules.InstallCatalogue(rows);
                // Localised data is applied again once the catalogue is installed.
                LocData.Apply();
                Debug.Log(string.Format("[game] catalogue installed: {0} creatures, {1} hulls, {2} maps, {3} problem(s)",
                    report.Creatures, report.Hulls, report.Sectors, report.Problems.Count));
                foreach (CatalogueProblem p in report.Problems)
                    Debug.LogWarning("[game] catalogue: " + p.What + ": " + p.Why);
            };
            session.Events.Roster += OnRoster;
            session.Events.Join += p => remotes.Add(p);
            session.Events.Leave += id => remotes.Remove(id);
            session.Events.Restyle += (id, look) => remotes.Restyle(id, look);
            session.Events.Reskin += (id, ship, skin) => remotes.Reskin(id, ship, skin);
            session.Events.Rank += (id, rank) => remotes.Rerank(id, rank);
            session.Events.ClanTag += (id, tag) =>
            {
                if (id == selfId) { ownClan = tag; remotes.OwnClan = tag; if (pilotName != null) ownHull.SetLabel(RemoteFleet.Labelled(pilotName, tag), HullView.LabelColour, HullView.LabelSize); }
                else remotes.Retag(id, tag);
            };
            session.Events.ClanInfo += info => shop?.SetClan(info);
            session.Events.BazaarInfo += info => shop?.SetBazaar(info);
            session.Events.Board += board => shop?.SetBoard(board);
            // Once per session, remind the pilot when the daily reward is ready.
            session.Events.Outfit += (inv, load, ld, oc) =>
            {
                // The flag is set after the first inventory whether or not the reward is ready, so
                // the check runs once per controller.
                if (dailyReminded || inv == null) return;
                if (Rules.DailyReady(inv, DateTimeOffset.UtcNow.ToUnixTimeSeconds()))
                    hud?.Announce(Strings.Retention.DailyReminder, false);
                dailyReminded = true;
            };

            session.Events.Identity += OnIdentity;
            session.Events.Looks += OnLooks;
            session.Events.Admin += admin => hud?.SetAdmin(admin);
            session.Events.Sector += OnSector;
            session.Events.World += (tick, ships, hostiles) =>
            {
                remotes.Ingest(tick, ships);
                // Creature snapshots are dropped until a sector has built the fleet.
                enemies?.Ingest(tick, hostiles);
            };
            session.Events.Economy += (loot, purse, haul, full) =>
            {
                if (purse != null) PublishPurse(purse);
                // Loot is only stored here and drawn by UpdatePresentation.
                if (loot != null) pendingLoot = loot;
            };
            session.Events.Combat += (shots, hits, v, fx) =>
            {
                if (v != null) vitals = v;
            };
            session.Events.Closed += reason =>
            {
                Debug.Log(string.Format("[game] link closed: {0} (reconnecting {1})", reason, session.Link?.Reconnecting));
                remotes.Clear();
                // Clearing the fix pauses the simulation until the next correction. Being signed
                // in elsewhere ends the session unless the link is reconnecting.
                haveFix = false;
                if (inWorld && reason == Session.SignedInElsewhere && session.Link?.Reconnecting != true)
                    endedBy = reason;
            };
            AttachCombat();
            // After combat's own: the depot copies combat's gate list, which must be the outfit's.
            session.Events.Outfit += (inv, load, ld, oc) =>
            {
                if (load != null && !string.IsNullOrEmpty(load.ShipId))
                {
                    ShipConfig hull = Rules.FindShip(load.ShipId);
                    // The skin is set before FlyHull swaps the hull.
                    if (hull != null && inv != null) ownHull.SetSkin(Rules.WornSkinWire(inv, hull.ShipClass));
                    FlyHull(hull);
                }
                OnOutfit(inv, load, ld, oc);
            };
            boot?.Progress(0.6f, Net.PageDoor.Active ? Strings.Boot.Entering : Strings.Boot.SigningIn);
            session.Start();
        }

        static bool OnPhone =>
            Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;

        /// <summary>
        /// The server turned us away on the protocol. A numbered protocol below 40
        /// means the server is being updated; any other points at the current
        /// package. While the server is held for a release, the published release
        /// decides which of the two applies.
        /// </summary>
        void PhoneOutOfDate(string version)
        {
            if (version != "release")
            {
                if (double.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out double local)
                    && local < 40) { signIn?.Ask("server updating", false); return; }
                signIn?.AskOutdated(PhoneDownload);
                return;
            }
            Net.Freshness.CheckRelease(session.Url, release =>
            {
                if (release.HasValue && release.Value < 38) signIn?.Ask("server updating", false);
                else signIn?.AskOutdated(PhoneDownload);
            });
        }

        /// <summary>
        /// While the server is held for a release, check every twenty seconds for
        /// a newer Windows build and reload the boot scene once one is published.
        /// </summary>
        System.Collections.IEnumerator WatchForUpdate()
        {
            watchingForUpdate = true;
            while (true)
            {
                bool newer = false;
                yield return WindowsUpdater.NewerAvailable(n => newer = n);
                if (newer)
                {
                    Debug.Log("[game] a newer Windows build is published; updating");
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Boot");
                    yield break;
                }
                yield return new WaitForSecondsRealtime(20);
            }
        }

        /// <summary>
        /// A null refusal takes endedBy, which is used once and cleared. Automation answers first.
        /// On the launch page, a saved token is tried only when there is no refusal, and a missing
        /// or rejected token sends the refusal, or an empty one, back to the page.
        /// </summary>
        void OnCredentialsRequired(string refusal)
        {
            boot?.Progress(Net.PageDoor.Active ? 0.8f : 1f, Net.PageDoor.Active ? Strings.Boot.Entering : Strings.Boot.SigningIn);
            if (refusal == null) refusal = endedBy;
            endedBy = null;
            if (refusal != null) Debug.Log("[game] sign-in refused: " + refusal);

            if (auto != null && auto.TryCredentials(session, refusal)) return;

            if (Net.PageDoor.Active)
            {
                // Try the token the launch page saved, unless this is a refusal;
                // otherwise hand the refusal back to the page.
                string saved = refusal == null ? Net.PageDoor.TakeToken() : null;
                if (saved == null || !session.SubmitToken(saved))
                    Net.PageDoor.Return(refusal ?? "");
                return;
            }

            signIn?.Ask(refusal, false);
        }

        void OnCharacterRequired()
        {
            // The automation names the character it wants.
            if (auto != null && auto.Choice != null)
            {
                session.ChooseCharacter(auto.Choice);
                return;
            }
            signIn?.ChooseCharacter();
        }

        /// <summary>
        /// If the session does not accept a submission, the panel asks again without a reason.
        /// Registration details are copied into a new object before they are sent.
        /// </summary>
        void OnSubmitted(SignInRequest request)
        {
            if (request.Kind == SignInKind.Password)
            {
                if (!session.SubmitPassword(request.Username, request.Password, SignInStore.StoredCredentials(out _, out _)))
                    signIn?.Ask(null, false);
                return;
            }
            Norrerel.Shared.AccountDetails d = request.Details;
            if (!session.SubmitRegistration(request.Username, request.Password,
                d == null ? null : new Norrerel.Shared.AccountDetails { FirstName = d.FirstName, LastName = d.LastName, BirthDate = d.BirthDate, Email = d.Email, Phone = d.Phone },
                null))
                signIn?.Ask(null, false);
        }

        void OnCharacterChosen(Norrerel.Client.UI.PilotChoice choice)
        {
            session.ChooseCharacter(new Norrerel.Shared.PilotChoice { Race = choice.race, ShipClass = choice.shipClass });
        }

        void OnSignedIn()
        {
            Debug.Log("[game] signed in");
            signIn?.Hide();
            DismissBoot();
            hud?.Reveal();
            // Recorded in unscaled time; SignedInAt exposes it.
            signedInAt = Time.unscaledTime;
        }

        /// <summary>
        /// Runs once per sign-in. If part of the hold is left, dismissal is scheduled for then;
        /// SignOut cancels that schedule.
        /// </summary>
        void DismissBoot()
        {
            if (bootDismissed || boot == null) return;
            bootDismissed = true;
            float left = boot.RemainingHold(BootHold);
            if (left <= 0) boot.Dismiss();
            else Invoke(nameof(DismissBootNow), left);
        }

        void DismissBootNow() => boot?.Dismiss();

        internal void SignOutNow() => SignOut();

        /// <summary>
        /// Leaves at once when there is nothing to fly. A second press cancels a running count.
        /// Otherwise the calm time comes from the sector, and the hull and move target are noted
        /// for later comparison.
        /// </summary>
        void RequestSignOut()
        {
            // Nothing left to fly: leave at once.
            if (!inWorld || combat == null || combat.IsDead)
            {
                SignOut();
                return;
            }

            // A second press while the count runs cancels it.
            if (signOutLeft.HasValue)
            {
                CancelSignOut();
                return;
            }

            // The count runs while the ship stays calm; a hit or a new move cancels it.
            signOutLeft = (float)Rules.LogoutCalmIn(sectorId);
            signOutVitals = combat.Vitals;
            signOutHadTarget = ship.HasTarget;
            signOutTargetX = ship.TargetX;
            signOutTargetZ = ship.TargetZ;
        }

        void CancelSignOut()
        {
            signOutLeft = null;
            hud?.SetSignOutCountdown(null);
        }

        /// <summary>
        /// A fresh input during the count: steering, or a move target that was
        /// set or changed after the press.
        /// </summary>
        bool NewMoveSinceSignOut()
        {
            if (steerWanted.HasValue) return true;
            if (!ship.HasTarget) return false;
            if (!signOutHadTarget) return true;
            return Math.Abs(ship.TargetX - signOutTargetX) > 0.5
                || Math.Abs(ship.TargetZ - signOutTargetZ) > 0.5;
        }

        /// <summary>
        /// Paused while a restart is pending. Hull is compared with the previous tick's value,
        /// since signOutVitals is refreshed below. The display rounds up, so 2.3 s shows as 3.
        /// </summary>
        void TickSignOut(float dt)
        {
            if (!signOutLeft.HasValue || restartAt.HasValue) return;
            if (!inWorld || combat == null) { CancelSignOut(); return; }

            // A drop in hull, or a new move, cancels.
            double hull = combat.Vitals;
            if (hull < signOutVitals - 0.5 || NewMoveSinceSignOut())
            {
                CancelSignOut();
                return;
            }

            // While the ship is still moving the count starts again from whole.
            if (Math.Abs(ship.Vel) >= 0.5)
            {
                signOutLeft = (float)Rules.LogoutCalmIn(sectorId);
            }
            else
            {
                signOutLeft -= dt;
            }
            signOutVitals = hull;

            if (signOutLeft > 0)
            {
                hud?.SetSignOutCountdown(Mathf.CeilToInt(signOutLeft.Value));
                return;
            }

            CancelSignOut();
            SignOut();
        }


        /// <summary>
        /// Shows the whole seconds left, rounded up. When the count reaches zero, the banner is
        /// cleared, and in the world endedBy is set, which the same Update turns into a sign-out.
        /// </summary>
        void TickRestart()
        {
            if (!restartAt.HasValue) return;
            int shown = Mathf.CeilToInt(restartAt.Value - Time.unscaledTime);
            if (shown > 0 && inWorld)
            {
                hud?.SetRestartCountdown(shown);
                return;
            }
            // Counted down to nothing: clear the banner and end the session.
            restartAt = null;
            hud?.SetRestartCountdown(null);
            if (inWorld) endedBy = "server updating";
        }

        /// <summary>
        /// On the launch page, control returns there with the end reason and nothing else is torn
        /// down. Otherwise the world is cleared and the session is started again, and it asks for
        /// credentials, which consume endedBy. Setting inWorld false stops Update from signing out
        /// again.
        /// </summary>
        void SignOut()
        {
            session?.SignOut();
            if (Net.PageDoor.Active) { Net.PageDoor.Return(endedBy ?? ""); return; }
            inWorld = false;
            ownHull.SetVisible(false);
            ownHull.SetLabel(null, HullView.LabelColour, HullView.LabelSize);
            ownHull.SetRank(null);
            ownGate?.Reset(ownHull?.Look);
            remotes.Clear();
            enemies?.Destroy();
            enemies = null;
            ClearPresentation();
            combat?.Reset();
            CancelInvoke(nameof(DismissBootNow));
            boot?.Return();
            bootDismissed = false;
            hud?.Conceal();
            session?.Start();
        }

        /// <summary>
        /// Only the entry matching the own id sets the name, clan, label, look and hull.
        /// </summary>
        void OnRoster(int self, IReadOnlyList<PlayerInfo> players)
        {
            selfId = self;
            remotes.SetSelf(self);
            remotes.Roster(players);
            foreach (PlayerInfo p in players)
                if (p.Id == self)
                {
                    hud?.SetPilot(p.Name);
                    readout?.SetPilot(p.Name);
                    pilotName = p.Name;
                    ownClan = p.Clan;
                    remotes.OwnClan = p.Clan;
                    ownHull.SetLabel(RemoteFleet.Labelled(p.Name, p.Clan), HullView.LabelColour, HullView.LabelSize);
                    minimap?.SetOwner(p.Name);
                    ownHull.SetLook(p.Look);
                    FlyHull(Rules.FindShip(p.Ship));
                }
            Debug.Log(string.Format("[game] roster: {0} pilots, self {1}", players.Count, self));
        }

        internal bool InWorld => inWorld && haveFix;
        /// <summary>Frame-clock time the current sign-in completed, or -1 if not yet.</summary>
        internal float SignedInAt => signedInAt;

        /// <summary>
        /// Empty values keep the current race or class. The hull is swapped only when none is set
        /// or its race differs, and a null from SafeHull leaves it unchanged.
        /// </summary>
        void OnIdentity(string identityRace, string identityClass)
        {
            race = string.IsNullOrEmpty(identityRace) ? race : identityRace;
            shipClass = string.IsNullOrEmpty(identityClass) ? shipClass : identityClass;
            if (ownHull.ShipId == null || Rules.FindShip(ownHull.ShipId)?.Race != race)
                FlyHull(SafeHull(race, shipClass));
        }

        IReadOnlyList<string> looks = System.Array.Empty<string>();

        void OnLooks(IReadOnlyList<string> allowed)
        {
            looks = allowed ?? System.Array.Empty<string>();
            shop?.SetLooks(looks, ownHull.LookId ?? "");
        }

        /// <summary>
        /// The choice is always stored as the preference, but it is applied only when it is empty
        /// or allowed. The shop is refreshed either way, so it shows the look actually worn.
        /// </summary>
        void ChooseLook(string look)
        {
            LookPrefs.Chosen = look;
            if (string.IsNullOrEmpty(look) || looks.Contains(look))
            {
                // At once on this client, and through the server for everyone else.
                string id = string.IsNullOrEmpty(look) ? null : look;
                ownHull.SetLook(id);
                session?.Link?.Look(id);
            }
            shop?.SetLooks(looks, ownHull.LookId ?? "");
        }

        /// <summary>
        /// Reads the race archetype table and so wants a catalogue already in
        /// place. Before one arrives there is no table yet, and null is returned.
        /// </summary>
        static ShipConfig SafeHull(string race, string shipClass)
        {
            try { return Rules.HullFor(race, shipClass); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// A null hull changes nothing. Otherwise the shared movement limits are overwritten in
        /// place and the hull model is swapped.
        /// </summary>
        void FlyHull(ShipConfig hull)
        {
            if (hull == null) return;
            movement.MaxSpeed = hull.MaxSpeed;
            movement.Accel = hull.Accel;
            movement.Brake = hull.Brake;
            movement.TurnRate = hull.TurnRate;
            movement.ArriveRadius = hull.ArriveRadius;
            ownHull.SetShip(hull);
        }

        void OnSector(string id, SectorCause cause)
        {
            // A repeat of the current sector, once its fleet exists, is ignored.
            if (id == sectorId && enemies != null) return;   // our own re-entry, nothing to do

            sectorId = id;
            SectorConfig sector = Rules.SectorById(id);
            Debug.Log(string.Format("[game] sector {0} ({1}) — {2}", id, sector.Label, cause));

            // Everything that belonged to the old sector goes before the new one
            // appears.
            enemies?.Destroy();
            remotes.Clear();
            enemies = new EnemyFleet(sector, models, worldRoot,
                c => Strings.EnemyName(c.Label, c.Elite ?? false, c.Boss ?? false));
            EnterSectorVisuals(sector);

            var levels = new List<int>();
            foreach (double l in Rules.SectorLevels(sector)) levels.Add((int)l);
            // Sector levels are truncated to int for the HUD.
            hud?.SetSector(sector.Label, (int)sector.Tier, levels);

            inWorld = true;
            // The ship waits for the server's position: no fix, a resync, a hidden hull, and no
            // target or steering.
            haveFix = false;
            session?.Link?.Resync();
            ownHull.SetVisible(false);
            Rules.ClearMoveTarget(ship);
            steerWanted = steerBearing = null;
        }

        /// <summary>
        /// Without a HUD, only the level is kept and the depot is not updated. Level progress is
        /// Into over Span: 250 into a span of 1000 gives 0.25, and a zero span shows full.
        /// </summary>
        void PublishPurse(PurseSnapshot purse)
        {
            if (hud == null)
            {
                // No HUD; still record the level for range checks.
                level = purse.Level;
                return;
            }
            LevelProgress progress = Rules.ProgressFor(purse.Xp);
            float fraction = progress.Span > 0 ? (float)(progress.Into / progress.Span) : 1f;
            hud.SetRank((int)Rules.PilotRank(purse.Rank));
            ownHull?.SetRank((int)Rules.PilotRank(purse.Rank));
            readout?.SetRank((int)Rules.PilotRank(purse.Rank));
            hud.SetWallet((long)purse.Stars, (long)purse.Crystal, (long)purse.Xp, (int)purse.Level, fraction);
            OnPurseForDepot(purse);
        }

        /// <summary>
        /// Gives null for an empty or invalid hex string.
        /// </summary>
        static Color? Colour(string hex) =>
            !string.IsNullOrEmpty(hex) && ColorUtility.TryParseHtmlString(hex, out Color c) ? c : (Color?)null;
        bool ModalOpen =>
            (shop != null && shop.IsOpen)
            || (galaxy != null && galaxy.IsOpen)
            || (drill != null && drill.IsOpen);

        bool IsOverUi(Vector2 screen)
        {
            // A modal takes every click, also on the frame it closes.
            if (ModalOpen || modalWasOpen) return true;
            // Otherwise only where a document has something pickable under the
            // point; the boot screen counts only until it is dismissed.
            return Picks(signInDocument, screen) || Picks(hudDocument, screen) || Picks(galaxyDocument, screen)
                || (!bootDismissed && Picks(bootDocument, screen));
        }

        /// <summary>
        /// True only if a click at this screen point lands on something in the
        /// document other than its root.
        /// </summary>
        static bool Picks(UIDocument doc, Vector2 screen)
        {
            if (doc == null || doc.rootVisualElement?.panel == null) return false;
            IPanel panel = doc.rootVisualElement.panel;
            Vector2 p = RuntimePanelUtils.ScreenToPanel(panel, new Vector2(screen.x, Screen.height - screen.y));
            VisualElement hit = panel.Pick(p);
            return hit != null && hit != doc.rootVisualElement;
        }


        /// <summary>
        /// Set a course from a click or a drag. A release sets the destination; a
        /// press or a drag sets the bearing to steer for.
        /// </summary>
        public void SetCourse(float x, float z, CoursePhase phase)
        {
            if (!inWorld || !haveFix || session?.Link == null) return;
            SectorBounds bounds = session.Link.PlayerBounds;

            if (phase == CoursePhase.End || phase == CoursePhase.Travel)
            {
                // A release flies to the point.
                steerWanted = steerBearing = null;
                Rules.SetMoveTarget(ship, x, z, bounds);
                return;
            }

            // Steering: the bearing of the drag, not a new target to arrive at.
            float ex = x - (float)ship.X;
            float ez = z - (float)ship.Z;
            float dist = Mathf.Sqrt(ex * ex + ez * ez);

            // A drag close behind the ship is ignored rather than turning it round.
            if (dist < 0.001f) return;
            float wanted = Mathf.Atan2(ex, ez);
            float offHeading = Mathf.Abs(Mathf.DeltaAngle((float)ship.Heading * Mathf.Rad2Deg, wanted * Mathf.Rad2Deg));
            // A drag more than 108 degrees off the heading is dropped only within ReverseGuard.
            // Twenty units away it is ignored; sixty units away it steers.
            if (phase != CoursePhase.Start && offHeading > 108.00001f && dist < ReverseGuard) return;

            steerWanted = wanted;
            if (phase == CoursePhase.Start) steerBearing = wanted;
        }

        /// <summary>
        /// Releasing sets a target ahead along the held bearing at the larger of twice the arrive
        /// radius and 0.45 × speed: with a radius of 5 and a speed of 40, that is 18 units. A fresh
        /// press below 15% of top speed turns straight to the stick; otherwise it starts from the
        /// heading.
        /// </summary>
        void OnStickSteer(float dx, float dz, bool released)
        {
            if (!inWorld || !haveFix || session?.Link == null) return;
            // Same freeze as SetCourse: the wreck does not steer.
            if (combat != null && combat.IsDead) return;
            if (released)
            {
                // Let go and keep going along the bearing that was held.
                double heading = steerBearing ?? ship.Heading;
                steerWanted = steerBearing = null;
                double hold = Math.Max(movement.ArriveRadius * 2d, ship.Vel * 0.45);
                Rules.SetMoveTarget(ship,
                    ship.X + Math.Sin(heading) * hold,
                    ship.Z + Math.Cos(heading) * hold,
                    session.Link.PlayerBounds);
                return;
            }
            ClearRoute();   // steering against an autopilot course overrides it
            float wanted = Mathf.Atan2(dx, dz);
            // A fresh press starts from the ship's heading unless the ship is
            // nearly still.
            if (!steerWanted.HasValue)
                steerBearing = ship.Vel < movement.MaxSpeed * 0.15 ? wanted : (float)ship.Heading;
            steerWanted = wanted;
        }

        /// <summary>
        /// The floating stick on a phone. It lives in the HUD document's own
        /// visual tree, is created once, and is shown only while a touch is on it.
        /// </summary>
        VisualElement stickRing, stickKnob;

        /// <summary>
        /// The discs are created on the first live touch, added to the HUD root, and hidden with
        /// display none afterwards. The knob is 0.42 of the ring's radius.
        /// </summary>
        void DrawStick()
        {
            VisualElement root = hudDocument != null ? hudDocument.rootVisualElement : null;
            if (root?.panel == null) return;

            bool on = nav.StickLive;
            if (stickRing == null)
            {
                if (!on) return;
                stickRing = StickDisc(new Color(1f, 1f, 1f, 0.06f), new Color(1f, 1f, 1f, 0.35f));
                stickKnob = StickDisc(new Color(0.55f, 0.85f, 1f, 0.45f), new Color(0.8f, 0.95f, 1f, 0.8f));
                root.Add(stickRing);
                root.Add(stickKnob);
            }
            stickRing.style.display = stickKnob.style.display = on ? DisplayStyle.Flex : DisplayStyle.None;
            if (!on) return;

            IPanel panel = root.panel;
            Vector2 Panelled(Vector2 screen) => RuntimePanelUtils.ScreenToPanel(
                panel, new Vector2(screen.x, Screen.height - screen.y));
            Vector2 centre = Panelled(nav.StickCentre);

            // The radius in panel units, measured rather than assumed: the panel is
            // scaled as a whole. One edge of the ring is sampled against its centre.
            float radius = Mathf.Abs(Panelled(nav.StickCentre + new Vector2(PointerNav.StickRadius, 0f)).x - centre.x);

            PlaceDisc(stickRing, centre, radius);
            PlaceDisc(stickKnob, Panelled(nav.StickKnob), radius * 0.42f);
        }

        /// <summary>
        /// The discs ignore picking, so Picks does not count them as UI under the touch.
        /// </summary>
        static VisualElement StickDisc(Color fill, Color rim)
        {
            var e = new VisualElement { pickingMode = PickingMode.Ignore };
            e.style.position = Position.Absolute;
            e.style.backgroundColor = fill;
            e.style.borderTopColor = e.style.borderBottomColor = e.style.borderLeftColor = e.style.borderRightColor = rim;
            e.style.borderTopWidth = e.style.borderBottomWidth = e.style.borderLeftWidth = e.style.borderRightWidth = 2f;
            return e;
        }

        /// <summary>
        /// Corner radii equal to the radius make a circle. A centre of (300, 400) with radius 50
        /// gives left 250, top 350 and a size of 100.
        /// </summary>
        static void PlaceDisc(VisualElement e, Vector2 centre, float radius)
        {
            e.style.left = centre.x - radius;
            e.style.top = centre.y - radius;
            e.style.width = e.style.height = radius * 2f;
            e.style.borderTopLeftRadius = e.style.borderTopRightRadius = e.style.borderBottomLeftRadius = e.style.borderBottomRightRadius = radius;
        }

        /// <summary>
        /// Turn the held bearing towards the wanted one at the hull's turn rate,
        /// and keep the move target far out along it.
        /// </summary>
        void UpdateSteering(float dt)
        {
            if (!steerWanted.HasValue || session?.Link == null) return;

            float maxTurn = (float)movement.TurnRate * 1.2f * dt;
            steerBearing = steerBearing == null
                ? steerWanted
                : (float)(Mathf.MoveTowardsAngle(
                    steerBearing.Value * Mathf.Rad2Deg, steerWanted.Value * Mathf.Rad2Deg,
                    maxTurn * Mathf.Rad2Deg) * Mathf.Deg2Rad);

            Rules.SetMoveTarget(ship,
                ship.X + Math.Sin(steerBearing.Value) * SteerReach,
                ship.Z + Math.Cos(steerBearing.Value) * SteerReach,
                session.Link.PlayerBounds);
        }

        /// <summary>
        /// DetectStall runs first, so a resync comes before the session update. The end-of-session
        /// check follows TickRestart, so a finished restart count signs out in the same frame.
        /// </summary>
        void Update()
        {
            DetectStall();
            session?.Update();
            TickRestart();
            TickSignOut(Mathf.Min(Time.unscaledDeltaTime, MaxFrameTime));

            // The session was ended from outside: leave.
            if (endedBy != null && inWorld) SignOut();

            float dt = Mathf.Min(Time.unscaledDeltaTime, MaxFrameTime);
            Link link = session?.Link;
            if (inWorld && link != null && link.Live)
            {
                nav.Enabled = haveFix;
                nav.Update(cam);
                DrawStick();
                // The cursor shows a box over something that can be targeted.
                Vector2 mouse = Input.mousePosition;
                // The box cursor shows only when the pointer is not over the UI, hits the ground
                // plane, and is over something combat can box.
                BoxCursor.Set(combat != null && cam != null && !IsOverUi(mouse)
                    && PointerNav.Project(cam, mouse, out float mx, out float mz) && combat.BoxAt(mx, mz));
                // For example, a dt of 0.12 with 0.02 left over makes 0.14, which runs two ticks,
                // leaves 0.04, and gives an interpolation fraction of 0.8.
                accumulator += dt;
                // Several ticks can be due after a long frame; step through them all
                // rather than stretching one wider step.
                while (accumulator >= 0.05)
                {
                    if (link.TakeCorrection(ship) && !haveFix)
                    {
                        // On the first correction, previous takes the corrected state, so
                        // interpolation does not start from a stale position, and the camera snaps
                        // to it.
                        haveFix = true;
                        Rules.CopyShipState(ship, previous);
                        cameraRig?.SnapTo(WorldSpace.ToUnity((float)ship.X, (float)ship.Z));
                        Debug.Log(string.Format("[game] first fix at ({0:F0}, {1:F0})", ship.X, ship.Z));
                    }
                    // Intent is sent before the step, and the same aim turns the ship and is
                    // recorded with the tick.
                    double? targetAim = SyncCombatIntent(link);

                    Rules.CopyShipState(ship, previous);
                    MovementConfig flying = link.Flying;
                    // The step uses the link's flying limits rather than the movement field.
                    Rules.StepShip(ship, flying, 0.05, link.PlayerBounds);
                    // Aim independently of movement; record every tick.
                    Rules.FaceShip(ship, flying, 0.05, targetAim);
                    link.RecordTick(ship, targetAim);
                    accumulator -= 0.05;
                }
                // Steering runs once per frame after the ticks, so its new target takes effect
                // from the next tick.
                UpdateSteering(dt);

                // The ship is drawn between its last two simulated states.
                float fraction = (float)(accumulator / 0.05);
                // The link's render offset smooths corrections.
                RenderOffset overShoot = link.GetRenderOffset(dt);
                // The link's render offset is added on top of the interpolated position.
                double drawX = Lerp(previous.X, ship.X, fraction) + overShoot.X;
                double drawZ = Lerp(previous.Z, ship.Z, fraction) + overShoot.Z;
                // LerpAngle takes the short way round: from 350° to 10° it passes through 0°.
                float drawYaw = Mathf.LerpAngle((float)previous.Yaw * Mathf.Rad2Deg, (float)ship.Yaw * Mathf.Rad2Deg, fraction) * Mathf.Deg2Rad;
                lastYaw = drawYaw;

                ownHull.SetVisible(haveFix);
                ownHull.Place(drawX, drawZ, drawYaw);
                NoteDrawnPose(drawX, drawZ, drawYaw);

                UpdatePresentation(dt, drawX, drawZ, drawYaw);
                UpdateCombat(dt);
                hud?.Tick(dt, (float)drawX, (float)drawZ);
            }
            else
            {
                nav.Enabled = false;
                // Dropping the backlog avoids a burst of ticks when the link comes back.
                accumulator = 0;
                BoxCursor.Set(false);
            }
            UpdateCombatKeys();
            // The fleets and the automation update even outside the world.
            remotes.Update(dt);
            enemies?.Update(dt);
            auto?.Update(this);

            // Read by IsOverUi on the next frame.
            modalWasOpen = ModalOpen;
        }

        /// <summary>
        /// A frame gap longer than <see cref="StallSeconds"/> means the game was
        /// not running, for example in the background; the link is resynced.
        /// </summary>
        void DetectStall()
        {
            double now = Time.realtimeSinceStartupAsDouble;
            double gap = lastFrameAt < 0 ? 0 : now - lastFrameAt;
            lastFrameAt = now;
            if (gap <= StallSeconds) return;

            Link link = session?.Link;
            if (!inWorld || link == null || !link.Live) return;

            Debug.Log(string.Format("[game] resumed after {0:F1} s — resyncing", gap));
            link.Resync();
            haveFix = false;
            accumulator = 0;
        }

        /// <summary>
        /// Interpolates double positions with a float fraction.
        /// </summary>
        static double Lerp(double a, double b, float t) => a + (b - a) * t;
    }
}
