/*
 * Builds and animates a procedural space station for a sector: either a home base or an outpost,
 * coloured by the race in the sector's look. Create copies the shared library materials into a
 * hidden component. Each Apply call shows or hides the station, rebuilds its geometry only when
 * the outpost/home kind or the race changes, and places it at the base's world position. Building
 * fills StationKit batches and passes them through Commit, which bakes one mesh per material slot.
 * The moving parts (spinning rings, hologram, beacon glow, nav lights and shuttles) are registered
 * in fields that Update animates from Time.time each frame. Clear destroys every generated object
 * and mesh before a rebuild, and OnDestroy also releases the materials the station created itself.
 */
using System.Collections.Generic;
using Norrerel.Client.Core;
using Norrerel.Client.Fx;
using Norrerel.Client.Net;
using UnityEngine;

namespace Norrerel.Client.World {
    /// <summary>
    /// A home station or outpost, built in race colours, with a flashing beacon on its mast.
    /// Home bases sit higher than outposts.
    /// </summary>
    public sealed partial class BaseStation : MonoBehaviour {
        /// <summary>
        /// Library materials are shared with other objects and are never destroyed here; glow and
        /// beacon are per-station copies made in Create, which Apply and Update recolour and
        /// OnDestroy destroys.
        /// </summary>
        private Material hull;
        private Material dark;
        private Material glass;
        private Material glow;
        private Material beacon;
        private Material lit;
        private Material solar;
        /// <summary>
        /// Fixed heights for the station root: home bases at -26 sit 16 units above outposts at
        /// -42, whatever the sector look says.
        /// </summary>
        private const float HomeDepth = -26f;
        private const float OutpostDepth = -42f;
        /// <summary>
        /// Height of the beacon sphere on the home mast; BuildHome places both the sphere and its
        /// glow sprite here.
        /// </summary>
        private const float MastTop = 21.5f;
        /// <summary>
        /// Every mesh built for the current station, so that Clear can destroy them all before a
        /// rebuild.
        /// </summary>
        private readonly List<Mesh> meshes = new List<Mesh>();
        /// <summary>
        /// Build slot indices: Commit builds one mesh per slot from 0 to 6, and MaterialFor maps
        /// each slot to a material; Glow and Glow3 share the value 3.
        /// </summary>
        private const int Hull = 0, Dark = 1, Glass = 2, Glow3 = 3, Beacon = 4, Lit = 5, Solar = 6, Glow = 3;
        /// <summary>
        /// Root of the current build, destroyed by Clear.
        /// </summary>
        private GameObject current;
        /// <summary>
        /// Transforms turned about Y in Update; each is null when the current build has no such
        /// part.
        /// </summary>
        private Transform spinA, spinB, holo;
        /// <summary>
        /// Spin rates in degrees per second, because Update multiplies Time.time by these and
        /// passes the result straight into Quaternion.Euler.
        /// </summary>
        private float speedA, speedB;
        /// <summary>
        /// Race colour used by the emissive glow material, the shuttle engines and the hologram
        /// halo.
        /// </summary>
        private Color raceGlow;
        /// <summary>
        /// Kind-and-race key of the current build, such as "home:" followed by the race; Apply
        /// rebuilds only when the new key differs from this one.
        /// </summary>
        private string builtFor;
        private readonly List<NavLight> navLights = new List<NavLight>();
        private readonly List<Shuttle> shuttles = new List<Shuttle>();
        /// <summary>
        /// Multiplier applied to the linear race colour for the glow material's emission.
        /// </summary>
        private const float GlowIntensity = 4f;

        /// <summary>
        /// Converted to linear space once; every sprite colour here is passed as a linear value,
        /// matching raceGlow.linear.
        /// </summary>
        private static readonly Color BeaconRed = new Color(1f, 0.2f, 0.16f).linear;
        private static readonly Color BeaconWhite = new Color(1f, 0.96f, 0.92f).linear;
        private static readonly Color NavRed = new Color(1f, 0.16f, 0.12f).linear;
        private static readonly Color NavGreen = new Color(0.2f, 1f, 0.45f).linear;
        private static readonly Color NavWhite = new Color(1f, 1f, 1f).linear;

        /// <summary>
        /// One flashing rim light. Period holds half of the period passed to Nav, and Duty is the
        /// lit fraction of that period.
        /// </summary>
        private sealed class NavLight {
            public FxSprite Sprite;
            public Color Colour;
            public float Period, Phase, Size, Duty;
        }

        /// <summary>
        /// Glow sprite around the beacon sphere, set by the build and recoloured each frame in step
        /// with the beacon material.
        /// </summary>
        private FxSprite beaconGlow;
        /// <summary>
        /// Set only by BuildHome. When true, Update uses the one-second searchlight rhythm; when
        /// false, it uses the slower double flash.
        /// </summary>
        private bool homeBeacon;
        /// <summary>
        /// Additive glow material shared by every sprite of this station; created once in Apply and
        /// kept across rebuilds until OnDestroy.
        /// </summary>
        private Material spriteMaterial;
        /// <summary>
        /// Shuttle meshes cached for the current build so that every flying shuttle shares them;
        /// Clear nulls them after destroying the meshes.
        /// </summary>
        private Mesh shuttleHull, shuttleDark, shuttleGlow, shuttleGlass;
        // Name ids instead of string pokes — this runs every frame.
        private static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

        /// <summary>
        /// Adds the component on a new child named "BaseStation" and leaves it inactive until Apply
        /// shows it. Missing lit or solar materials fall back to hull and glass. Without
        /// stationGlow, glow and beacon stay null, so Ready is false and Apply never shows the
        /// station.
        /// </summary>
        public static BaseStation Create(Transform parent, EnvironmentLibrary library) {
            var go = EnvUtil.Child(parent, "BaseStation");
            var station = go.AddComponent<BaseStation>();
            station.hull = library.stationHull;
            station.dark = library.stationDark;
            station.glass = library.stationGlass;
            station.lit = library.stationLit != null ? library.stationLit : library.stationHull;
            station.solar = library.stationSolar != null ? library.stationSolar : library.stationGlass;
            if (library.stationGlow != null) {
                // Copies of the library glow material, so recolouring them per race and per beacon
                // flash does not touch the shared asset; DontSave keeps them out of saved scenes.
                station.glow = new Material(library.stationGlow) { name = "StationGlow (race)", hideFlags = HideFlags.DontSave };
                station.beacon = new Material(library.stationGlow) { name = "StationBeacon", hideFlags = HideFlags.DontSave };
            }
            go.SetActive(false);
            return station;
        }

        /// <summary>
        /// Beacon is not checked because Create assigns it together with glow.
        /// </summary>
        private bool Ready => hull != null && dark != null && glass != null && glow != null;

        /// <summary>
        /// Shows the station only when the look has a base and the materials are ready. A new kind
        /// or race clears the old build and makes a new one; the same key reuses the existing
        /// build, even after it was hidden. The position is updated on every call.
        /// </summary>
        public void Apply(SectorLook look) {
            bool show = look.HasBase && Ready;
            gameObject.SetActive(show);
            if (!show) return;

            string key = (look.BaseOutpost ? "outpost:" : "home:") + look.BaseRace;
            if (key != builtFor) {
                Clear();
                builtFor = key;
                raceGlow = BaseRing.RaceColour(look.BaseRace);
                // The glow material's colour comes only from emission: the base colour is black
                // and the emission is the linear race colour times 4.
                glow.SetColor(EmissionId, raceGlow.linear * GlowIntensity);
                glow.SetColor(BaseColorId, Color.black);
                // The beacon's emission is set every frame by Update, so only its base colour is
                // fixed here.
                beacon.SetColor(BaseColorId, Color.black);
                // Made before the build, because GlowSprite, Nav, Hologram and MakeShuttle all
                // pass spriteMaterial to the sprites they create.
                if (spriteMaterial == null)
                    spriteMaterial = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 2, true, true, true, false, 0.9f);
                // Runs after raceGlow is set, because the hologram halo and the shuttle engines
                // read it while they are being made.
                current = look.BaseOutpost ? BuildOutpost() : BuildHome();
            }

            // BaseXZ is a 2D sector position converted to Unity space; only its x and z are used,
            // and the height comes from the depth constants.
            var centre = WorldSpace.ToUnity(look.BaseXZ.x, look.BaseXZ.y);
            transform.position = new Vector3(centre.x, look.BaseOutpost ? OutpostDepth : HomeDepth, centre.z);
        }

        // -------- live parts ----------------------------------------------

        private void Update() {
            // All animation is a pure function of Time.time, so nothing accumulates between frames
            // and a rebuild picks up the same phases.
            float t = Time.time;
            // Each rotation replaces localRotation outright: at speedA 2.5 the home ring turns 2.5
            // degrees per second, one full turn every 144 seconds.
            if (spinA != null) spinA.localRotation = Quaternion.Euler(0f, t * speedA, 0f);
            if (spinB != null) spinB.localRotation = Quaternion.Euler(0f, t * speedB, 0f);
            // The hologram always spins at 22 degrees per second.
            if (holo != null) holo.localRotation = Quaternion.Euler(0f, t * 22f, 0f);
            // The beacon has to be *arresting* — a big outpost has to be findable from
            // anywhere in the sector, through the tops of the asteroids.
            if (beacon != null && homeBeacon) {
                // a turning searchlight reads as a beacon; three stacked globes did not.
                float swing = t % 1f;
                // Home rhythm over a one-second cycle: lit for the first half, with a white head
                // for the first 0.07 s. Brightness stays at 1 until swing reaches 0.44, then falls
                // linearly to 0 at 0.5; for example, swing 0.47 gives 0.03 / 0.06 = 0.5. During
                // the dark half the material keeps 0.04 and the sprite drops to 0.
                bool lit = swing < 0.5f;
                bool head = swing < 0.07f;
                float bright = lit
                    ? Mathf.Clamp01((0.5f - swing) / 0.06f)
                    : 0.04f;
                // The material flashes near-white during the head and red otherwise, at up to 12
                // times emission.
                Color hotC = head ? new Color(1f, 0.95f, 0.9f) : new Color(1f, 0.22f, 0.18f);
                beacon.SetColor(EmissionId, hotC * (12f * bright));
                beaconGlow?.SetColour(head ? BeaconWhite : BeaconRed, lit ? (head ? 0.95f : 0.75f) * bright : 0f);
            } else if (beacon != null) {
                // Outpost rhythm over 1.6 s: full strength for the first 0.12 s, a second flash at
                // 0.45 from 0.30 to 0.38 s, and 0.06 for the rest of the cycle.
                float phase = t % 1.6f;
                // a slower, deeper double flash — aircraft obstruction-light rhythm.
                float pulse = phase < 0.12f ? 1f : (phase > 0.30f && phase < 0.38f ? 0.45f : 0.06f);
                beacon.SetColor(EmissionId, new Color(1f, 0.35f, 0.3f) * (12f * pulse));
                beaconGlow?.SetColour(BeaconRed, 0.8f * pulse);
            }
            // Nav lights: a short, sharp flash once per period.
            foreach (var n in navLights) {
                // Fraction of the way through the cycle: (t + Phase) mod Period, divided by
                // Period, which lies between 0 and 1 for non-negative time.
                float c = (t + n.Phase) % n.Period / n.Period;
                // Lit for the first Duty of each cycle, fading from 1 down to 0.6, then 0.06 for
                // the rest. For example, a rim light made with period 3.2 and duty 0.35 has a 1.6
                // s cycle and shines for 0.56 s of it.
                float on = c < n.Duty ? 1f - c / n.Duty * 0.4f : 0.06f;
                n.Sprite.SetColour(n.Colour, on);
            }
            // Every shuttle is moved and turned by StepShuttle using the same time value.
            foreach (var r in shuttles) StepShuttle(r, t);
        }

        /// <summary>
        /// Places one shuttle and points it along its path. It computes the position now and at a
        /// slightly later point, then turns toward the difference. The engine sprite dims while a
        /// run shuttle waits at either end.
        /// </summary>
        private void StepShuttle(Shuttle s, float time) {
            Vector3 local, ahead;
            if (s.Run) {
                // Run shuttles ping-pong: u counts from 0 to 2, and f rises from 0 to 1 on the
                // outward leg and falls back on the return. At Speed 0.08 each leg takes 12.5 s.
                float u = (time * s.Speed + s.Phase) % 2f;
                float f = u < 1f ? u : 2f - u;
                // Scaling by 1.15 and subtracting 0.08 clamps f to 0 below about 0.07 and to 1
                // above about 0.94, so the shuttle pauses at each end; SmoothStep eases it in and
                // out.
                f = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(f * 1.15f - 0.08f));
                // A sine arc lifts the path by up to 4 units at the midpoint between the two ends.
                local = Vector3.Lerp(s.From, s.To, f) + Vector3.up * Mathf.Sin(f * Mathf.PI) * 4f;
                // The look-ahead point is 0.02 further along the current leg: forward on the way
                // out and back toward From on the return, so the nose faces the direction of
                // travel.
                float g = u < 1f ? 0.02f : -0.02f;
                float fa = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((u < 1f ? u + g : 2f - u + g) * 1.15f - 0.08f));
                ahead = Vector3.Lerp(s.From, s.To, fa) + Vector3.up * Mathf.Sin(fa * Mathf.PI) * 4f;
                // The engine is bright while the shuttle moves and dim while it waits at either
                // end.
                bool lit = f > 0.01f && f < 0.99f;
                s.Engine.SetColour(raceGlow.linear, lit ? 0.9f : 0.15f);
            } else {
                // Orbiting shuttles use the raw angle in radians. At Speed 0.22 one loop takes
                // about 28.6 s, and a negative Speed orbits the other way.
                float a = time * s.Speed + s.Phase;
                local = Orbit(s, a);
                // The look-ahead angle follows the sign of Speed, so the nose leads in either
                // direction.
                ahead = Orbit(s, a + 0.05f * Mathf.Sign(s.Speed));
                s.Engine.SetColour(raceGlow.linear, 0.85f);
            }
            s.Body.localPosition = local;
            var d = ahead - local;
            // Skips turning when the two points coincide, where normalising the difference would
            // give no usable direction.
            if (d.sqrMagnitude > 1e-6f) s.Body.localRotation = Quaternion.LookRotation(d.normalized, Vector3.up);
        }

        /// <summary>
        /// An ellipse in the XZ plane, with Squash shrinking the Z axis. The height bobs by 3 units
        /// twice per loop, offset by Tilt.
        /// </summary>
        private static Vector3 Orbit(Shuttle s, float a) {
            return new Vector3(Mathf.Cos(a) * s.Radius,
                s.Height + Mathf.Sin(a * 2f + s.Tilt) * 3f,
                Mathf.Sin(a) * s.Radius * s.Squash);
        }

        // ----------------------------------------------------- home base --

        private GameObject BuildHome() {
            // Builds the home station under a new child of this transform and returns that root
            // for Clear to destroy. Static geometry goes into StationKit batches committed as
            // meshes; moving parts are parented to the ring root or registered in fields for
            // Update.
            var root = EnvUtil.Child(transform, "Home Station");

            // ---- structure ----
            var structure = new StationKit();
            // central hub: a faceted cylinder, lit band, docking cap
            structure.Frustum(Dark, Matrix4x4.TRS(new Vector3(0f, -12f, 0f), Quaternion.identity, new Vector3(1f, 9f, 1f)), 4.5f, 12.5f, 48, -1);
            structure.Frustum(Dark, Matrix4x4.TRS(new Vector3(0f, -17.5f, 0f), Quaternion.identity, new Vector3(1f, 2f, 1f)), 2.4f, 4.5f, 24, -1);
            structure.Frustum(Lit, Matrix4x4.TRS(new Vector3(0f, -2.5f, 0f), Quaternion.identity, new Vector3(1f, 10f, 1f)), 13.5f, 13.5f, 64, Hull);
            structure.Frustum(Glow3, Matrix4x4.TRS(new Vector3(0f, -7.6f, 0f), Quaternion.identity, new Vector3(1f, 0.5f, 1f)), 13.8f, 13.8f, 64, -1);
            structure.Frustum(Glow3, Matrix4x4.TRS(new Vector3(0f, 2.6f, 0f), Quaternion.identity, new Vector3(1f, 0.4f, 1f)), 13.8f, 13.8f, 64, -1);
            structure.Frustum(Hull, Matrix4x4.TRS(new Vector3(0f, 3.6f, 0f), Quaternion.identity, new Vector3(1f, 1.6f, 1f)), 14.2f, 17.5f, 64, -1);
            structure.Frustum(Hull, Matrix4x4.TRS(new Vector3(0f, 4.9f, 0f), Quaternion.identity, new Vector3(1f, 1f, 1f)), 17.5f, 17f, 64, -1);
            structure.Torus(Glow3, new Vector3(0f, 5.45f, 0f), 15.4f, 0.22f, 96, 4, 0.3f);
            structure.Torus(Glow3, new Vector3(0f, 5.45f, 0f), 10.2f, 0.18f, 96, 4, 0.3f);

            // eight deck strips and outrigger legs
            for (int i = 0; i < 8; i++) {
                // Deck strips sit 22.5 degrees off the legs, halfway between each pair of the
                // eight legs placed at multiples of 45 degrees.
                var t = Quaternion.Euler(0f, i * 45f + 22.5f, 0f);
                structure.Box(Glow3, Matrix4x4.TRS(t * new Vector3(12.8f, 5.42f, 0f), t, new Vector3(3.6f, 0.08f, 0.35f)));
                // small outrigger legs with feet
                var u = Quaternion.Euler(0f, i * 45f, 0f);
                structure.Box(Dark, Matrix4x4.TRS(u * new Vector3(16.6f, 7f, 0f), u, new Vector3(1.2f, 4f, 1.2f)));
                structure.Box(Glow3, Matrix4x4.TRS(u * new Vector3(16.6f, 9.1f, 0f), u, new Vector3(0.7f, 0.4f, 0.7f)));
            }

            // glass dome with its frame ring
            structure.Dome(Glass, new Vector3(0f, 5.4f, 0f), 8.2f, 4.6f, 40);
            structure.Torus(Hull, new Vector3(0f, 5.5f, 0f), 8.4f, 0.5f, 64, 8, 1f);

            // three orbital pods on outboard struts
            foreach (float a in new[] { 30f, 150f, 270f }) {
                // Pods at 30, 150 and 270 degrees, 14 units out at deck height; each one is a
                // strut, an inverted dome and a glow cube.
                var t = Quaternion.Euler(0f, a, 0f);
                var p = t * new Vector3(14f, 5.6f, 0f);
                structure.Frustum(Dark, Matrix4x4.TRS(p + Vector3.up * 1.2f, Quaternion.identity, new Vector3(1f, 2.4f, 1f)), 0.5f, 0.35f, 10, -1);
                structure.Dome(Hull, p + Vector3.up * 2.6f, 2.4f, -0.9f, 20);
                structure.Box(Glow3, Matrix4x4.TRS(p + Vector3.up * 3.3f, Quaternion.identity, new Vector3(0.35f, 0.35f, 0.35f)));
            }

            // ---- the ruby beacon on a tall mast ----
            structure.Frustum(Dark, Matrix4x4.TRS(new Vector3(0f, 10.6f, 0f), Quaternion.identity, new Vector3(1f, 1.4f, 1f)), 2.6f, 1.7f, 20, -1);
            structure.Frustum(Dark, Matrix4x4.TRS(new Vector3(0f, 15.5f, 0f), Quaternion.identity, new Vector3(1f, 9f, 1f)), 0.85f, 0.38f, 12, -1);
            structure.Box(Dark, Matrix4x4.TRS(new Vector3(0f, 14.6f, 0f), Quaternion.identity, new Vector3(6.4f, 0.4f, 0.4f)));
            structure.Box(Dark, Matrix4x4.TRS(new Vector3(0f, 17.8f, 0f), Quaternion.Euler(0f, 90f, 0f), new Vector3(4.2f, 0.35f, 0.35f)));
            structure.Box(Glow3, Matrix4x4.TRS(new Vector3(3.2f, 14.6f, 0f), Quaternion.identity, new Vector3(0.6f, 0.6f, 0.6f)));
            structure.Box(Glow3, Matrix4x4.TRS(new Vector3(-3.2f, 14.6f, 0f), Quaternion.identity, new Vector3(0.6f, 0.6f, 0.6f)));
            structure.Box(Glow3, Matrix4x4.TRS(new Vector3(0f, 17.8f, 2.1f), Quaternion.identity, new Vector3(0.45f, 0.45f, 0.45f)));
            structure.Box(Glow3, Matrix4x4.TRS(new Vector3(0f, 17.8f, -2.1f), Quaternion.identity, new Vector3(0.45f, 0.45f, 0.45f)));
            structure.Frustum(Hull, Matrix4x4.TRS(new Vector3(0f, 20.6f, 0f), Quaternion.identity, new Vector3(1f, 0.5f, 1f)), 0.7f, 0.9f, 12, -1);
            // The sphere uses the Beacon slot, so it renders with the per-station beacon material
            // that Update flashes.
            structure.Sphere(Beacon, new Vector3(0f, MastTop, 0f), 0.95f, 16);
            // Everything above becomes one static batch under root, which does not rotate.
            Commit(structure, root.transform, "Hub");

            // glow around the beacon, and the hologram above the hub
            beaconGlow = GlowSprite(root.transform, new Vector3(0f, MastTop, 0f), 11f);
            // Setting homeBeacon makes Update use the searchlight rhythm for this build; the
            // beaconGlow made just above sits at MastTop, the same point as the beacon sphere.
            homeBeacon = true;
            // Hologram placed 12 units above the hub, with a radius of 10.
            Hologram(root.transform, new Vector3(0f, 12f, 0f), 10f);

            // ---- living ring ----
            var ringRoot = EnvUtil.Child(root.transform, "Ring");
            var ring = new StationKit();
            // Ring of radius 52 with 32 bays, each about 2π·52/32 ≈ 10.2 units long along the rim.
            HabitatRing(ring, 52f, 32, 6.4f, 7.4f, 0f);
            ring.Torus(Glow3, new Vector3(0f, 3.35f, 0f), 55.75f, 0.2f, 160, 4, 0.4f);
            ring.Torus(Glow3, new Vector3(0f, 3.35f, 0f), 48.25f, 0.2f, 160, 4, 0.4f);
            ring.Torus(Dark, new Vector3(0f, -2.6f, 0f), 52f, 2.4f, 160, 8, 0.5f);
            // Four spokes at 90-degree steps. Each has a truss from the hub to the ring, a cargo
            // module along it and a docking module on the rim, plus a truss carrying solar wings
            // at 45 degrees past the spoke.
            for (int k = 0; k < 4; k++) {
                float a = k * 90f;
                var t = Quaternion.Euler(0f, a, 0f);
                Truss(ring, t * new Vector3(17.5f, 0f, 0f), t * new Vector3(47f, 0f, 0f), 2.6f, 0.32f, 7);
                // the cargo/hangar module
                ring.Frustum(Hull, Matrix4x4.TRS(t * new Vector3(32.25f, -1.4f, 0f), t * Quaternion.Euler(0f, 0f, 90f), new Vector3(1f, 30f, 1f)), 0.7f, 0.7f, 12, -1);
                DockingModule(ring, t, 52f, 1f);
                // solar wings flanking each module
                var u = Quaternion.Euler(0f, a + 45f, 0f);
                Truss(ring, u * new Vector3(55.8f, -0.5f, 0f), u * new Vector3(90f, -0.5f, 0f), 1.8f, 0.24f, 6);
                SolarWing(ring, u, 61f, 89f, -0.5f, 9f);
            }
            // The ring batch is committed under ringRoot, so spinning that one transform turns all
            // of it, including the nav lights added below.
            Commit(ring, ringRoot.transform, "Ring");
            spinA = ringRoot.transform;
            speedA = 2.5f;
            // Home stations have one spinning ring; spinB stays null, so Update skips it.
            spinB = null;
            // nav lights burning on the ring rim, 16 evenly spaced
            for (int i = 0; i < 16; i++) {
                // Half-step offsets place the 16 lights at 11.25, 33.75, 56.25 degrees and so on.
                // Even indices are red and odd ones green, and each light starts 0.1 s later than
                // the last.
                float ang = (i + 0.5f) / 16f * 360f;
                var rp = Quaternion.Euler(0f, ang, 0f) * new Vector3(56.1f, 3.6f, 0f);
                Nav(ringRoot.transform, rp, i % 2 == 0 ? NavRed : NavGreen, 1.6f, i * 0.1f, 3.2f, 0.35f);
            }
            // Four white strobes at 90-degree steps: period 5 becomes a 2.5 s cycle in Nav, and
            // duty 0.06 gives a 0.15 s flash.
            for (int i = 0; i < 4; i++)
                Nav(ringRoot.transform, Quaternion.Euler(0f, i * 90f, 0f) * new Vector3(59.8f, 5.2f, 0f), NavWhite, 2.2f, i * 0.55f, 5f, 0.06f);

            // the white shuttles flying to and from the outpost links
            AddShuttle(root.transform, true, 74f, 0.8f, 6f, 0.22f, 0f, 0.3f);
            // Two shuttles orbit the hub, since orbit is true, at radii 74 and 92 in opposite
            // directions. The two runs fly out from above the hub to points 120 units away, at 60
            // and 210 degrees.
            AddShuttle(root.transform, true, 92f, 0.7f, -4f, -0.16f, 2.1f, 1.4f);
            AddRun(root.transform, new Vector3(0f, 7f, 0f), Quaternion.Euler(0f, 60f, 0f) * new Vector3(120f, 10f, 0f), 0.08f, 0f);
            AddRun(root.transform, new Vector3(0f, 7f, 0f), Quaternion.Euler(0f, 210f, 0f) * new Vector3(120f, 8f, 0f), 0.065f, 1f);
            return root;
        }

        // --------------------------------------------------- outpost base --

        private GameObject BuildOutpost() {
            // Builds the outpost under a new child and returns it for Clear. It has a banded core
            // tower with a mast, three spurs ending in landing pads, and two counter-rotating
            // rings.
            var root = EnvUtil.Child(transform, "Outpost Station");

            var core = new StationKit();
            // core tower with its multi-band zones
            core.Frustum(Dark, Matrix4x4.TRS(new Vector3(0f, -17f, 0f), Quaternion.identity, new Vector3(1f, 8f, 1f)), 8f, 18f, 64, -1);
            core.Frustum(Dark, Matrix4x4.TRS(new Vector3(0f, -22f, 0f), Quaternion.identity, new Vector3(1f, 2f, 1f)), 4f, 8f, 32, -1);
            core.Frustum(Lit, Matrix4x4.TRS(new Vector3(0f, -8.5f, 0f), Quaternion.identity, new Vector3(1f, 9f, 1f)), 17f, 17f, 72, Hull);
            core.Frustum(Glow3, Matrix4x4.TRS(new Vector3(0f, -3.9f, 0f), Quaternion.identity, new Vector3(1f, 0.35f, 1f)), 17.15f, 17.15f, 72, -1);
            core.Frustum(Dark, Matrix4x4.TRS(new Vector3(0f, -3.6f, 0f), Quaternion.identity, new Vector3(1f, 0.6f, 1f)), 17.1f, 15.1f, 72, -1);
            core.Frustum(Lit, Matrix4x4.TRS(new Vector3(0f, 0.6f, 0f), Quaternion.identity, new Vector3(1f, 8f, 1f)), 15f, 15f, 64, Hull);
            core.Frustum(Glow3, Matrix4x4.TRS(new Vector3(0f, 4.7f, 0f), Quaternion.identity, new Vector3(1f, 0.3f, 1f)), 15.15f, 15.15f, 64, -1);
            core.Frustum(Dark, Matrix4x4.TRS(new Vector3(0f, 4.9f, 0f), Quaternion.identity, new Vector3(1f, 0.6f, 1f)), 15.1f, 12.1f, 64, -1);
            core.Frustum(Lit, Matrix4x4.TRS(new Vector3(0f, 8.6f, 0f), Quaternion.identity, new Vector3(1f, 7f, 1f)), 12f, 12f, 56, Hull);
            core.Frustum(Hull, Matrix4x4.TRS(new Vector3(0f, 12.6f, 0f), Quaternion.identity, new Vector3(1f, 1f, 1f)), 13f, 12.4f, 56, -1);
            core.Dome(Glass, new Vector3(0f, 13.1f, 0f), 9f, 5.2f, 48);
            core.Torus(Hull, new Vector3(0f, 13.2f, 0f), 9.3f, 0.55f, 64, 8, 1f);
            core.Torus(Glow3, new Vector3(0f, 13.25f, 0f), 11.4f, 0.2f, 96, 4, 0.3f);

            // ribbed legs to the deck
            for (int i = 0; i < 12; i++) {
                // Twelve legs at 30-degree steps, each topped with a glow cube.
                var t = Quaternion.Euler(0f, i * 30f, 0f);
                core.Box(Dark, Matrix4x4.TRS(t * new Vector3(12.2f, 15f, 0f), t, new Vector3(0.9f, 3.6f, 0.9f)));
                core.Box(Glow3, Matrix4x4.TRS(t * new Vector3(12.2f, 16.9f, 0f), t, new Vector3(0.6f, 0.3f, 0.6f)));
            }

            // six huge straight habitat pods
            for (int i = 0; i < 6; i++) {
                // Six pods, offset by 30 degrees from the axes.
                var t = Quaternion.Euler(0f, i * 60f + 30f, 0f);
                core.Box(Dark, Matrix4x4.TRS(t * new Vector3(21.5f, -9f, 0f), t, new Vector3(9f, 14f, 0.5f)));
                core.Box(Hull, Matrix4x4.TRS(t * new Vector3(21.5f, -1.8f, 0f), t, new Vector3(9.4f, 0.6f, 1f)));
                core.Box(Glow3, Matrix4x4.TRS(t * new Vector3(26.1f, -9f, 0f), t, new Vector3(0.25f, 13f, 0.7f)));
            }

            // tall mastwork with twin strobes
            core.Frustum(Dark, Matrix4x4.TRS(new Vector3(0f, 25.5f, 0f), Quaternion.identity, new Vector3(1f, 20f, 1f)), 1.1f, 0.5f, 12, -1);
            core.Box(Dark, Matrix4x4.TRS(new Vector3(0f, 21f, 0f), Quaternion.identity, new Vector3(9f, 0.5f, 0.5f)));
            core.Box(Dark, Matrix4x4.TRS(new Vector3(0f, 26f, 0f), Quaternion.Euler(0f, 90f, 0f), new Vector3(6f, 0.5f, 0.5f)));
            core.Box(Glow3, Matrix4x4.TRS(new Vector3(4.5f, 21f, 0f), Quaternion.identity, new Vector3(0.7f, 0.7f, 0.7f)));
            core.Box(Glow3, Matrix4x4.TRS(new Vector3(-4.5f, 21f, 0f), Quaternion.identity, new Vector3(0.7f, 0.7f, 0.7f)));
            // The outpost beacon sphere sits at 35.6, the top of the mast; the glow sprite made
            // below is placed at the same point.
            core.Sphere(Beacon, new Vector3(0f, 35.6f, 0f), 1.3f, 16);

            // three lattice spurs, each with two solar wings, walkway lights and a landing pad at the end
            for (int i = 0; i < 3; i++) {
                // Spurs at 60, 180 and 300 degrees, running from radius 18 to 94 at height -15,
                // with pads at radius 100.
                var t = Quaternion.Euler(0f, i * 120f + 60f, 0f);
                Truss(core, t * new Vector3(18f, -15f, 0f), t * new Vector3(94f, -15f, 0f), 3.2f, 0.38f, 14);
                core.Frustum(Hull, Matrix4x4.TRS(t * new Vector3(56f, -15.4f, 0f), t * Quaternion.Euler(0f, 0f, 90f), new Vector3(1f, 76f, 1f)), 0.9f, 0.9f, 12, -1);
                SolarWing(core, t, 36f, 54f, -15f, 10f);
                SolarWing(core, t, 60f, 78f, -15f, 10f);
                // Ten walkway lights 7 units apart, from radius 24 to 87.
                for (int k = 0; k < 10; k++)
                    core.Box(Glow3, Matrix4x4.TRS(t * new Vector3(24f + k * 7f, -13.15f, 0f), t, new Vector3(0.9f, 0.18f, 0.9f)));
                // the landing pad with a parked shuttle
                var pad = t * new Vector3(100f, -15f, 0f);
                core.Frustum(Lit, Matrix4x4.TRS(pad, t, new Vector3(1f, 6f, 1f)), 7f, 6.4f, 32, Hull);
                core.Frustum(Hull, Matrix4x4.TRS(pad + Vector3.up * 3.4f, t, new Vector3(1f, 0.8f, 1f)), 7.4f, 7.2f, 32, -1);
                core.Torus(Glow3, pad + Vector3.up * 3.85f, 6.2f, 0.18f, 48, 4, 0.3f);
                core.Torus(Glow3, pad + Vector3.up * 3.85f, 3.2f, 0.14f, 32, 4, 0.3f);
                // The parked shuttle is baked into the core mesh, turned 90 degrees from the spur,
                // so it never moves.
                ParkedShuttle(core, pad + Vector3.up * 4.9f, t * Quaternion.Euler(0f, 90f, 0f));
            }

            Commit(core, root.transform, "Core");
            // BuildOutpost leaves homeBeacon false, as Clear set it, so this beacon uses the
            // double flash in Update.
            beaconGlow = GlowSprite(root.transform, new Vector3(0f, 35.6f, 0f), 14f);
            Hologram(root.transform, new Vector3(0f, 20f, 0f), 12f);

            // ---- two counter-rotating habitat rings at different depths ----
            var innerRoot = EnvUtil.Child(root.transform, "Inner Ring");
            var inner = new StationKit();
            // Inner ring: radius 38 with 24 bays and three struts toward the core.
            HabitatRing(inner, 38f, 24, 5.4f, 6.2f, 0f);
            inner.Torus(Glow3, new Vector3(0f, 2.85f, 0f), 41.2f, 0.18f, 128, 4, 0.4f);
            inner.Torus(Glow3, new Vector3(0f, 2.85f, 0f), 34.8f, 0.18f, 128, 4, 0.4f);
            // radial struts to the core
            for (int k = 0; k < 3; k++) {
                float a = k * 120f;
                var t = Quaternion.Euler(0f, a, 0f);
                Truss(inner, t * new Vector3(17.5f, 0f, 0f), t * new Vector3(34f, 0f, 0f), 2.2f, 0.28f, 4);
            }
            Commit(inner, innerRoot.transform, "Inner");

            var outerRoot = EnvUtil.Child(root.transform, "Outer Ring");
            var outer = new StationKit();
            // Outer ring: radius 76 with 40 bays, six docking modules at 60-degree steps, and
            // sensor pods 30 degrees between them.
            HabitatRing(outer, 76f, 40, 6.8f, 8f, 0f);
            outer.Torus(Glow3, new Vector3(0f, 3.6f, 0f), 80.2f, 0.22f, 192, 4, 0.4f);
            outer.Torus(Glow3, new Vector3(0f, 3.6f, 0f), 71.8f, 0.22f, 192, 4, 0.4f);
            outer.Torus(Dark, new Vector3(0f, -2.9f, 0f), 76f, 2.8f, 192, 8, 0.5f);
            for (int k = 0; k < 6; k++) {
                float a = k * 60f;
                var t = Quaternion.Euler(0f, a, 0f);
                Truss(outer, t * new Vector3(42f, 1.5f, 0f), t * new Vector3(71f, 1.5f, 0f), 2.4f, 0.3f, 5);
                DockingModule(outer, t, 76f, 1.25f);
                // outboard sensor and antenna pods between the modules
                var u = Quaternion.Euler(0f, a + 30f, 0f);
                var pod = u * new Vector3(85f, 1f, 0f);
                outer.Box(Dark, Matrix4x4.TRS(u * new Vector3(82f, 1f, 0f), u, new Vector3(6f, 0.8f, 0.8f)));
                outer.Dome(Hull, pod + Vector3.up * 0.4f, 3.2f, -1.1f, 24);
                outer.Box(Glow3, Matrix4x4.TRS(pod + Vector3.up * 1.4f, Quaternion.identity, new Vector3(0.4f, 0.4f, 0.4f)));
            }
            Commit(outer, outerRoot.transform, "Outer");
            // The inner ring turns at 4 degrees per second. The outer ring, at -1.6, turns the
            // other way, one full turn every 225 s.
            spinA = innerRoot.transform;
            speedA = 4f;
            spinB = outerRoot.transform;
            speedB = -1.6f; // the big ring turns the other way
            // rim nav lights on the outer ring
            for (int i = 0; i < 24; i++) {
                // 24 rim lights at half steps of 15 degrees, parented to the outer ring so they
                // turn with it.
                float ang = (i + 0.5f) / 24f * 360f;
                var rp = Quaternion.Euler(0f, ang, 0f) * new Vector3(80.6f, 4f, 0f);
                Nav(outerRoot.transform, rp, i % 2 == 0 ? NavRed : NavGreen, 1.8f, i * 0.075f, 3.4f, 0.35f);
            }
            for (int i = 0; i < 6; i++)
                Nav(outerRoot.transform, Quaternion.Euler(0f, i * 60f, 0f) * new Vector3(85.6f, 6.4f, 0f), NavWhite, 2.4f, i * 0.4f, 5.5f, 0.06f);
            // These three strobes hang above the pads, at the same angles and radius 100. They are
            // parented to root, so they stay still like the spurs.
            for (int i = 0; i < 3; i++)
                Nav(root.transform, Quaternion.Euler(0f, i * 120f + 60f, 0f) * new Vector3(100f, -7.5f, 0f), NavWhite, 2f, i * 0.66f, 4.5f, 0.08f);

            // shuttles circling the big outpost, and runs out from the pads
            AddShuttle(root.transform, true, 100f, 0.75f, 4f, 0.2f, 0f, 0.2f);
            // Three orbiting shuttles at radii 100, 118 and 60. The second flies the other way,
            // and the third flies 18 units above the deck.
            AddShuttle(root.transform, true, 118f, 0.85f, -8f, -0.15f, 1.6f, 1.1f);
            AddShuttle(root.transform, true, 60f, 1f, 18f, 0.3f, 3.4f, 2.2f);
            // Three runs start at height -10 over each pad and fly 150 units out, 35 degrees past
            // the spur. Speeds of 0.06, 0.072 and 0.084 and phases of 0, 0.7 and 1.4 keep them out
            // of step.
            for (int k = 0; k < 3; k++) {
                float a = k * 120f + 60f;
                var t = Quaternion.Euler(0f, a, 0f);
                AddRun(root.transform, t * new Vector3(100f, -10f, 0f), t * Quaternion.Euler(0f, 35f, 0f) * new Vector3(150f, 6f, 0f), 0.06f + k * 0.012f, k * 0.7f);
            }
            return root;
        }

        // -------------------------------------------------- building bits --

        /// <summary>A habitat ring: alternating module/strip bays around a ring, each with a
        /// lit window band and a different surface feature — so it reads as a *place*.</summary>
        private void HabitatRing(StationKit kit, float radius, int count, float height, float depth, float y) {
            // bay is the arc of rim per bay; for example, radius 76 with 40 bays gives about
            // 11.94. Modules fill 0.8 of it and the seams between them 0.24.
            float bay = 2f * Mathf.PI * radius / count;
            // Roof height of the bays, used for everything stacked on top of them.
            float top = y + height * 0.5f;
            for (int i = 0; i < count; i++) {
                // Modules are centred on half steps, (i + 0.5) times 360/count degrees, while the
                // seam strips below sit on whole steps, so each seam falls between two modules.
                var rot = Quaternion.Euler(0f, (i + 0.5f) * 360f / count, 0f);
                var centre = rot * new Vector3(radius, y, 0f);
                // Every third module, where i % 3 == 1, takes Dark as its second slot instead of
                // Hull.
                kit.Box(Lit, i % 3 == 1 ? Dark : Hull, Matrix4x4.TRS(centre, rot, new Vector3(depth, height, bay * 0.8f)));
                // the strip between two bays
                var seam = Quaternion.Euler(0f, i * 360f / count, 0f);
                kit.Box(Dark, Matrix4x4.TRS(seam * new Vector3(radius, y, 0f), seam, new Vector3(depth * 0.66f, height * 0.7f, bay * 0.24f)));
                // window band along the roof
                kit.Box(Lit, Lit, Matrix4x4.TRS(rot * new Vector3(radius + depth * 0.18f, top + 0.03f, 0f), rot, new Vector3(depth * 0.22f, 0.06f, bay * 0.66f)));
                // The roof feature repeats every four bays: a raised block with a glow strip,
                // three small stacks, an antenna mast 3.2 high with a glow tip, or a low plate.
                switch (i % 4) {
                    case 0:
                        kit.Box(Dark, Hull, Matrix4x4.TRS(rot * new Vector3(radius - depth * 0.2f, top + 0.45f, 0f), rot, new Vector3(depth * 0.3f, 0.9f, bay * 0.4f)));
                        kit.Box(Glow3, Matrix4x4.TRS(rot * new Vector3(radius - depth * 0.2f, top + 0.92f, 0f), rot, new Vector3(depth * 0.08f, 0.05f, bay * 0.3f)));
                        break;
                    case 1:
                        for (int k = -1; k <= 1; k++)
                            kit.Frustum(Dark, Matrix4x4.TRS(rot * new Vector3(radius - depth * 0.22f, top + 0.35f, k * bay * 0.18f), rot, new Vector3(1f, 0.7f, 1f)), 0.55f, 0.45f, 10, -1);
                        break;
                    case 2:
                        kit.Beam(Dark, rot * new Vector3(radius - depth * 0.25f, top, bay * 0.2f), rot * new Vector3(radius - depth * 0.25f, top + 3.2f, bay * 0.2f), 0.16f);
                        kit.Box(Glow3, Matrix4x4.TRS(rot * new Vector3(radius - depth * 0.25f, top + 3.3f, bay * 0.2f), rot, new Vector3(0.28f, 0.28f, 0.28f)));
                        break;
                    default:
                        kit.Box(Hull, Matrix4x4.TRS(rot * new Vector3(radius - depth * 0.15f, top + 0.25f, 0f), rot, new Vector3(depth * 0.45f, 0.5f, bay * 0.6f)));
                        break;
                }
                // Even bays also get a glow strip along the outer edge of the roof.
                if (i % 2 == 0)
                    kit.Box(Glow3, Matrix4x4.TRS(rot * new Vector3(radius + depth * 0.46f, top + 0.05f, 0f), rot, new Vector3(0.12f, 0.08f, bay * 0.5f)));
            }
        }

        /// <summary>
        /// State for one flying shuttle. Run selects a ping-pong between From and To instead of an
        /// orbit; Radius, Squash, Height and Tilt are read only for orbits.
        /// </summary>
        private sealed class Shuttle {
            public Transform Body;
            public FxSprite Engine;
            public bool Run;
            public float Radius, Squash, Height, Speed, Phase, Tilt;
            public Vector3 From, To;
        }

        /// <summary>A docking module on a ring: a lit block with a roof plate, a docking door
        /// with its glow strip, and a landing ring on top.</summary>
        private void DockingModule(StationKit kit, Quaternion rot, float radius, float scale) {
            // Box sizes scale with scale, while plate thicknesses such as 0.6 and 0.1 stay fixed.
            float s = scale;
            kit.Box(Lit, Hull, Matrix4x4.TRS(rot * (new Vector3(radius + 1f, 0.8f, 0f)), rot, new Vector3(13f * s, 9f * s, 13f * s)));
            kit.Box(Hull, Matrix4x4.TRS(rot * (new Vector3(radius + 1f, 0.8f + 4.8f * s, 0f)), rot, new Vector3(10f * s, 0.6f, 10f * s)));
            kit.Box(Dark, Matrix4x4.TRS(rot * (new Vector3(radius + 7.6f * s, 0.4f, 0f)), rot, new Vector3(0.6f, 5f * s, 8f * s)));
            kit.Box(Glow3, Matrix4x4.TRS(rot * (new Vector3(radius + 7.95f * s, 0.4f, 0f)), rot, new Vector3(0.1f, 4.2f * s, 7.2f * s)));
            kit.Torus(Glow3, rot * (new Vector3(radius + 1f, 0.8f + 5.15f * s, 0f)), 3.4f * s, 0.14f, 32, 4, 0.3f);
        }

        /// <summary>A gigantic two-panel array on a painted lattice spur.</summary>
        private void SolarWing(StationKit kit, Quaternion rot, float r0, float r1, float y, float width) {
            // Example: r0 61 and r1 89 give a 28-unit panel centred at radius 75; with width 9,
            // the two panels sit 6.7 units to either side of the spur.
            float len = r1 - r0;
            float mid = (r0 + r1) * 0.5f;
            // side takes -1 and then 1, giving a panel on each side of the spur; each panel gets
            // four hinge bars, one at each end and one at each third of its length (k from 0 to
            // 3).
            for (int side = -1; side <= 1; side += 2) {
                var c = rot * new Vector3(mid, y, side * (width * 0.5f + 2.2f));
                kit.Box(Dark, Solar, Matrix4x4.TRS(c, rot, new Vector3(len, 0.25f, width))); // the blue panel
                kit.Box(Dark, Matrix4x4.TRS(c + Vector3.up * 0.16f, rot, new Vector3(len + 0.5f, 0.12f, 0.35f))); // busbar
                kit.Box(Dark, Matrix4x4.TRS(rot * new Vector3(mid, y, side * 1.6f), rot, new Vector3(len, 0.4f, 0.4f))); // root struts
                // hinge towers every third of the run
                for (int k = 0; k <= 3; k++)
                    kit.Box(Dark, Matrix4x4.TRS(rot * new Vector3(r0 + len * k / 3f, y + 0.16f, side * (width * 0.5f + 2.2f)), rot, new Vector3(0.35f, 0.12f, width + 0.4f)));
            }
        }

        /// <summary>A shuttle parked on a pad: the same boxed hull as the flying ones, a little larger.</summary>
        private static void ParkedShuttle(StationKit kit, Vector3 at, Quaternion facing) {
            // Scaled by 1.3, against 1.15 for flying shuttles, and committed together with the
            // spur's geometry.
            ShuttleShape(kit, Matrix4x4.TRS(at, facing, Vector3.one * 1.3f));
        }

        /// <summary>A shuttle circling the station on an elliptical path.</summary>
        private void AddShuttle(Transform parent, bool orbit, float radius, float squash, float height,
            float speed, float phase, float tilt) {
            // The orbit flag is stored inverted as Run; both builds pass true here, so their
            // AddShuttle calls make orbiting shuttles.
            var r = MakeShuttle(parent);
            r.Run = !orbit;
            r.Radius = radius;
            r.Squash = squash;
            r.Height = height;
            r.Speed = speed;
            r.Phase = phase;
            r.Tilt = tilt;
            shuttles.Add(r);
            // Steps once at time 0, so the shuttle has a position and heading before the first
            // Update.
            StepShuttle(r, 0f);
        }

        /// <summary>A shuttle that runs between two points and turns around — the way the boats
        /// come and go between an outpost and its home.</summary>
        private void AddRun(Transform parent, Vector3 from, Vector3 to, float speed, float phase) {
            // From and To are local to parent; Radius, Squash and Height are unused for runs.
            var r = MakeShuttle(parent);
            r.Run = true;
            r.From = from;
            r.To = to;
            r.Speed = speed;
            r.Phase = phase;
            shuttles.Add(r);
            StepShuttle(r, 0f);
        }

        /// <summary>
        /// Builds one shuttle from the cached meshes and gives it an engine sprite behind the hull.
        /// </summary>
        private Shuttle MakeShuttle(Transform parent) {
            // The shuttle meshes are built once and shared by every shuttle.
            if (shuttleHull == null) {
                // Clear nulls this cache, so the first shuttle of each new build remakes these
                // meshes; they are added to meshes so that Clear destroys them again.
                var k = new StationKit();
                ShuttleShape(k, Matrix4x4.Scale(Vector3.one * 1.15f));
                shuttleHull = k.Build(Hull, "Station Shuttle 0");
                shuttleDark = k.Build(Dark, "Station Shuttle 1");
                shuttleGlow = k.Build(Glow3, "Station Shuttle 3");
                // Glass is kept only when Build returns a mesh; otherwise shuttleGlass stays null
                // and no canopy part is made.
                var g = k.Build(Glass, "Station Shuttle 2");
                meshes.Add(shuttleHull); meshes.Add(shuttleDark); meshes.Add(shuttleGlow);
                if (g != null) {
                    meshes.Add(g);
                    shuttleGlass = g;
                }
            }
            var root = EnvUtil.Child(parent, "Shuttle");
            var body = root.transform;
            AddPart(body, shuttleHull, hull, true);
            AddPart(body, shuttleDark, dark, true);
            AddPart(body, shuttleGlow, glow, false); // drive glow carries no shadow
            if (shuttleGlass != null) AddPart(body, shuttleGlass, glass, true);
            var engine = new FxSprite("Shuttle Engine", body, spriteMaterial, null, true);
            // The engine sits at z -3.6, behind the drive glow at -2.82. StepShuttle turns +z
            // toward the direction of travel, so the glow trails the shuttle.
            engine.Transform.localPosition = new Vector3(0f, 0f, -3.6f);
            engine.SetScale(5f);
            // Gets the race colour at once; StepShuttle resets its brightness every frame.
            engine.SetColour(raceGlow.linear, 0.8f);
            return new Shuttle { Body = body, Engine = engine };
        }

        /// <summary>A renderer for one shuttle mesh, casting and receiving shadows only when solid.</summary>
        private static void AddPart(Transform parent, Mesh mesh, Material material, bool solid) {
            // Skips parts whose mesh was not built.
            if (mesh == null) return;
            var part = EnvUtil.AddRenderer(EnvUtil.Child(parent, mesh.name), mesh, material);
            part.shadowCastingMode = solid ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            part.receiveShadows = solid;
        }

        /// <summary>
        /// The local function B multiplies m into each part's transform, so the whole shape can be
        /// scaled and placed as one. The nose points along +z and the engines toward -z.
        /// </summary>
        private static void ShuttleShape(StationKit kit, Matrix4x4 m) {
            void B(Vector3 pos, Vector3 scale, int slot, Quaternion? r = null) =>
                kit.Box(slot, m * Matrix4x4.TRS(pos, r ?? Quaternion.identity, scale));
            // Hull = body, Dark = wings and engines, Glow3 = drive glow, Glass = canopy.
            B(new Vector3(0f, 0f, 0f), new Vector3(1.8f, 1.1f, 4.6f), Hull);
            B(new Vector3(0f, -0.05f, 2.75f), new Vector3(1.3f, 0.8f, 1.2f), Hull);
            B(new Vector3(0f, 0.42f, 1.9f), new Vector3(1.0f, 0.45f, 1.1f), Glass);
            B(new Vector3(0f, -0.2f, -0.6f), new Vector3(5.2f, 0.18f, 1.8f), Dark);
            B(new Vector3(0f, 0.75f, -1.6f), new Vector3(0.18f, 1.0f, 1.2f), Dark);
            B(new Vector3(0.55f, 0f, -2.5f), new Vector3(0.6f, 0.6f, 0.6f), Dark);
            B(new Vector3(-0.55f, 0f, -2.5f), new Vector3(0.6f, 0.6f, 0.6f), Dark);
            B(new Vector3(0.55f, 0f, -2.82f), new Vector3(0.42f, 0.42f, 0.06f), Glow3);
            B(new Vector3(-0.55f, 0f, -2.82f), new Vector3(0.42f, 0.42f, 0.06f), Glow3);
            B(new Vector3(2.55f, -0.2f, -0.6f), new Vector3(0.12f, 0.12f, 1.4f), Glow3); // wing tips
            B(new Vector3(-2.55f, -0.2f, -0.6f), new Vector3(0.12f, 0.12f, 1.4f), Glow3);
        }

        /// <summary>A hologram: tilted glow rings that spin together, a ring of data pylons
        /// and a faint race-coloured glow.</summary>
        private void Hologram(Transform parent, Vector3 at, float radius) {
            // The hologram root sits at the given point. A Spin child turns in Update while two
            // tilted children inside it carry the rings, so each tilt is kept as it turns.
            var root = EnvUtil.Child(parent, "Hologram");
            root.transform.localPosition = at;
            var kit = new StationKit();
            kit.Torus(Glow3, Vector3.zero, radius, 0.12f, 96, 4, 1f);
            kit.Torus(Glow3, Vector3.zero, radius * 0.7f, 0.1f, 80, 4, 1f);
            for (int i = 0; i < 12; i++) { // a ring of data pylons
                var t = Quaternion.Euler(0f, i * 30f, 0f);
                kit.Box(Glow3, Matrix4x4.TRS(t * new Vector3(radius * 0.85f, 0f, 0f), t, new Vector3(radius * 0.18f, 0.06f, 0.18f)));
            }
            var spin = EnvUtil.Child(root.transform, "Spin");
            var tilt = EnvUtil.Child(spin.transform, "Tilt A");
            // Tilt A leans 18 degrees about X; Tilt B leans -24 degrees and is turned 60 degrees
            // about Y, so the two ring sets cross.
            tilt.transform.localRotation = Quaternion.Euler(18f, 0f, 0f);
            Commit(kit, tilt.transform, "Holo");
            var kit2 = new StationKit();
            kit2.Torus(Glow3, Vector3.zero, radius * 0.85f, 0.08f, 80, 4, 1f);
            var tilt2 = EnvUtil.Child(spin.transform, "Tilt B");
            tilt2.transform.localRotation = Quaternion.Euler(-24f, 60f, 0f);
            Commit(kit2, tilt2.transform, "Holo B");
            // Only the last hologram built is stored; each build makes exactly one.
            holo = spin.transform;
            // A halo 1.6 times the radius wide, at strength 0.35 in the race colour; it does not
            // flash.
            GlowSprite(root.transform, Vector3.zero, radius * 1.6f)
                .SetColour(raceGlow.linear, 0.35f);
        }

        /// <summary>An additive glow sprite, dark until it is given a colour.</summary>
        private FxSprite GlowSprite(Transform parent, Vector3 at, float size) {
            // Starts at strength 0, so the glow stays dark unless something colours it, as Update
            // does for beaconGlow.
            var s = new FxSprite("Glow", parent, spriteMaterial, null, true) {
                Transform = { localPosition = at }
            };
            s.SetScale(size);
            s.SetColour(BeaconRed, 0f);
            return s;
        }

        /// <summary>A flashing nav light at a point on the station.</summary>
        private void Nav(Transform parent, Vector3 at, Color colour, float size, float phase, float period,
            float duty) {
            // The sprite is not coloured here; Update sets its colour and strength each frame from
            // the NavLight entry.
            var s = new FxSprite("Nav Light", parent, spriteMaterial, null, true);
            s.Transform.localPosition = at;
            s.SetScale(size);
            // Period is halved here, so a call with period 3.2 flashes every 1.6 s.
            navLights.Add(new NavLight { Sprite = s, Colour = colour, Phase = phase, Period = period / 2f, Duty = duty, Size = size });
        }

        /// <summary>The library material a build slot prints with.</summary>
        private Material MaterialFor(int slot) {
            // Any slot not listed, which in practice is Beacon, maps to the per-station beacon
            // material.
            switch (slot) {
                case Hull: return hull;
                case Dark: return dark;
                case Glass: return glass;
                case Glow3: return glow;
                case Lit: return lit;
                case Solar: return solar;
                default: return beacon;
            }
        }

        private void Commit(StationKit kit, Transform parent, string name) {
            // Builds one mesh per slot from 0 to 6 and skips any slot the kit left empty. Each
            // mesh becomes a child renderer named after the batch and the slot, and joins meshes
            // for Clear.
            for (int slot = 0; slot < 7; slot++) {
                var mesh = kit.Build(slot, "Station " + name + " " + slot);
                if (mesh == null) continue;
                meshes.Add(mesh);
                var part = EnvUtil.AddRenderer(EnvUtil.Child(parent, name + " " + slot), mesh, MaterialFor(slot));
                bool solid = slot != Glow3 && slot != Beacon; // emissive surfaces carry no shadow
                part.shadowCastingMode = solid ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
                part.receiveShadows = solid;
            }
        }

        /// <summary>
        /// Undoes a build: destroys the root and every generated mesh, and resets all animated
        /// references so Update has nothing to drive. The materials and spriteMaterial are kept for
        /// the next build, and builtFor is left for Apply to overwrite.
        /// </summary>
        private void Clear() {
            if (current != null) EnvUtil.Destroy(current);
            current = null;
            spinA = spinB = holo = null;
            beaconGlow = null;
            homeBeacon = false;
            navLights.Clear();
            shuttles.Clear();
            foreach (var m in meshes) EnvUtil.Destroy(m);
            meshes.Clear();
            // Nulling the cache makes the next MakeShuttle rebuild the meshes rather than use
            // destroyed ones.
            shuttleHull = shuttleDark = shuttleGlow = shuttleGlass = null;
        }

        /// <summary>
        /// Clear removes the build first; then the materials this station created itself are
        /// destroyed, while the library materials are left alone.
        /// </summary>
        private void OnDestroy() {
            Clear();
            EnvUtil.Destroy(glow);
            EnvUtil.Destroy(beacon);
            EnvUtil.Destroy(spriteMaterial);
        }
    }
}
