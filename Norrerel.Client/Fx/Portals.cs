using System;
using System.Collections.Generic;
using UnityEngine;
using Norrerel.Client.Core;
using Norrerel.Shared;

namespace Norrerel.Client.Fx
{
    /// The arena gates. A waiting packet train, a guard ring that lights when
    /// you're sheltered beside it, and the accelerator running faster as you
    /// charge it. Each gate owns its glow so it can brighten when you're near
    /// without turning the others on.
    public sealed class Portals
    {
        /// Colour, speed and arc span of each packet train circling the rail.
        private static readonly (string hex, float speed, float span)[] PacketSpecs = new[]
        {
            ("#7ad0ff", 0.85f, 0.3f),
            ("#ff7ae0", 0.62f, 0.42f),
            ("#ffc46b", 1.12f, 0.22f),
        };
        /// <summary>
        /// Stroke colours as hex. The linear Color fields below are what the animate pass uses.
        /// </summary>
        private const string Open = "#7ad0ff";
        private const string Charging = "#c8f4ff";
        private const string Locked = "#ff8a5c";
        public const string GateModel = "gates/Accelerator";

        // Focus tints the train toward white-hot rather than rescaling it.
        private static readonly Color OpenColour = FxColor.Linear("#7ad0ff");
        private static readonly Color ChargingColour = FxColor.Linear("#c8f4ff");

        private static readonly Color LockedColour = FxColor.Linear("#ff8a5c");
        private static readonly Color SafeColour = FxColor.Linear("#4ade5a");
        private static readonly Color StarColour = FxColor.Linear("#c9a6ff");

        // Interned once: the per-frame animate pass writes these on every gate.
        private static readonly int FocusId = Shader.PropertyToID("_Focus");
        private static readonly int SwirlId = Shader.PropertyToID("_Swirl");
        private static readonly int InflowId = Shader.PropertyToID("_Inflow");
        private static readonly int ColourId = Shader.PropertyToID("_Colour");

        /// <summary>
        /// Sigil properties. All but Clock, Near and Locked are written once, when the star gate is
        /// built.
        /// </summary>
        private static readonly int KindId = Shader.PropertyToID("_Kind");
        private static readonly int SidesId = Shader.PropertyToID("_Sides");
        private static readonly int PrimaryId = Shader.PropertyToID("_Primary");
        private static readonly int AccentId = Shader.PropertyToID("_Accent");
        private static readonly int BackMidId = Shader.PropertyToID("_BackMid");
        private static readonly int BackDeepId = Shader.PropertyToID("_BackDeep");
        private static readonly int LockColourId = Shader.PropertyToID("_LockColour");
        private static readonly int ClockId = Shader.PropertyToID("_Clock");
        private static readonly int PiecesId = Shader.PropertyToID("_Pieces");
        private static readonly int HaveId = Shader.PropertyToID("_Have");
        private static readonly int LiveId = Shader.PropertyToID("_Live");
        private static readonly int NearId = Shader.PropertyToID("_Near");
        private static readonly int LockedId = Shader.PropertyToID("_Locked");
        private static readonly int ExtentId = Shader.PropertyToID("_Extent");

        /// How far from a gate its proximity hint reaches.
        private const float HintRadius = 120f;
        /// <summary>
        /// Every layer is placed relative to this height. The well is at +0.15, the swirl at +0.2,
        /// the jump ring at −0.15 and the sanctuary at −0.4.
        /// </summary>
        private const float RingY = -2f;
        /// <summary>
        /// Boosters sit at −90°, 30° and 150°. Dress binds Throat_0..2 and Lamp_0..2 to them by
        /// that index.
        /// </summary>
        private const int BoosterCount = 3;

        public readonly GameObject Root;
        /// <summary>
        /// Builds a plinth from a side count and a plate size. It may be null, and the single-gate
        /// constructor never sets it.
        /// </summary>
        private readonly Func<int, float, GameObject> platform;
        private readonly Func<GameObject> instantiate;
        /// <summary>
        /// Order follows sector.Portals. SetState and FocusOf index into this list.
        /// </summary>
        private readonly List<Gate> gates = new List<Gate>();

        private sealed class Booster
        {
            public float Angle;
            public Material Throat;
            public Material Lamps;
        }

        private sealed class Packet
        {
            public Transform Object;
            public Material Head;
            public Material Tail;
            /// <summary>
            /// Speed multiplies PacketClock into radians, Span is the tail's arc in radians, and
            /// Phase spaces the trains 2π/3 apart.
            /// </summary>
            public float Speed, Span, Phase;
            public Color Colour;
        }

        private sealed class Gate
        {
            public PortalConfig Config;
            public SectorConfig Destination;
            public Color Tone = OpenColour;
            public GameObject Object;
            public Material Ring, Safe, RailGlow;
            /// A copy of the machine's rail material, lit by emission with the
            /// gate's state.
            public Material Rail;
            public Material Well, Swirl;
            public Booster[] Boosters;
            public Packet[] Packets;
            /// <summary>
            /// Target is the requested charge and Focus the shown one. Hold is 0 when idle, above 0
            /// for seconds left at full light, and −1 once spent.
            /// </summary>
            public float Focus, Target, Hold, PacketClock, SwirlPhase, InflowPhase;
            public bool Locked, Near, Guarded;
            public string Key;
            public PortalGate Star;
            public TextSprite Label;
            public Material Sigil;
            /// <summary>
            /// Every material this gate creates or converts. KillOwn and Destroy free them.
            /// </summary>
            public readonly List<Material> Owned = new List<Material>();
        }

        public Portals(SectorConfig sector, Func<GameObject> instantiateGate, Transform parent = null, Func<int, float, GameObject> instantiatePlatform = null)
        {
            Root = new GameObject("Fx Portals");
            Root.transform.SetParent(parent, false);
            instantiate = instantiateGate;
            platform = instantiatePlatform;
            foreach (var destination in sector.Portals)
            {
                gates.Add(BuildGate(destination, Rules.SectorById(destination.To), instantiateGate));
            }
        }

        /// <summary>
        /// A single gate with no platform factory, so star gates built here get no plinth.
        /// </summary>
        public Portals(PortalConfig config, Func<GameObject> instantiateGate, Transform parent = null)
        {
            Root = new GameObject("Fx Portals");
            Root.transform.SetParent(parent, false);
            instantiate = instantiateGate;
            gates.Add(BuildGate(config, Rules.SectorById(config.To), instantiateGate));
        }

        /// Arena-star gates placed in this sector, reconciled by their key.
        private readonly List<Gate> owns = new List<Gate>();

        /// Text size of the label a star gate shows above its plate.
        private const float OwnLabelSize = 9f;
        /// <summary>
        /// The sigil disc spans 42 × 1.18 ≈ 49.6 units.
        /// </summary>
        private const float StarPlate = 42f;
        private const float StarExtent = 1.18f;

        /// Height of a star gate's label over its plate.
        private static readonly float OwnLabelHeight =
            (StarPlate * Mathf.Sin(57f * Mathf.Deg2Rad) + 14f)
            / Mathf.Cos(57f * Mathf.Deg2Rad);

        /// <summary>
        /// Two passes. First, drop held gates whose key has vanished; then build the keys not yet
        /// held. An unchanged key keeps its objects and its animation.
        /// </summary>
        public void SetOwnGates(IReadOnlyList<PortalGate> stars)
        {
            int count = stars != null ? stars.Count : 0;
            for (int i = owns.Count - 1; i >= 0; i--)
            {
                bool still = false;
                for (int j = 0; j < count; j++) still |= OwnKey(stars[j]) == owns[i].Key;
                if (!still) { KillOwn(owns[i]); owns.RemoveAt(i); }
            }
            for (int i = 0; i < count; i++)
            {
                var gate = stars[i];
                // Null entries are skipped. Their key is null, which never matches a held key.
                if (gate == null) continue;
                string key = OwnKey(gate);
                if (owns.Exists(held => held.Key == key)) continue;
                // The config is used here only for position. A star gate's Locked comes from
                // SetOwnLocked, not from MinLevel.
                var config = new PortalConfig { To = "star-portal", X = gate.X, Z = gate.Z, MinLevel = 15 };
                var built = BuildStarGate(config, gate.Kind);
                built.Key = key;
                built.Star = gate;
                built.Label = Labels.Create(OwnLabel(gate), StarTone(gate.Kind), OwnLabelSize, built.Object.transform);
                // (42 · sin 57° + 14) / cos 57° ≈ (35.2 + 14) / 0.545 ≈ 90 units above the gate.
                built.Label.Transform.localPosition = Vector3.up * OwnLabelHeight;
                owns.Add(built);
            }
        }

        /// Distinct per type, per sector, per position and per wave.
        private static string OwnKey(PortalGate gate) =>
            gate == null ? null :
                $"{gate.Kind}@{gate.Sector}@{gate.X}@{gate.Z}@{gate.Wave}";

        private static string OwnLabel(PortalGate gate)
        {
            // Falls back to the raw kind when no star-portal entry exists.
            string name = Rules.StarPortalById(gate.Kind)?.Label ?? gate.Kind;
            // A wave of 0 or less shows the bare name.
            return gate.Wave > 0 ? $"{name} · Dalga {gate.Wave:0}" : name;
        }

        /// The reader's one tinted region per variant, told apart by name.
        private static string StarTone(string kind)
        {
            return StarPortalLook.PrimaryHex(kind);
        }

        private Gate BuildStarGate(PortalConfig config, string kind)
        {
            var gate = new Gate
            {
                Config = config,
                Destination = Rules.StarPortalArena,
                Tone = FxColor.Linear(StarTone(kind)),
            };

            var root = new GameObject("Star Portal " + kind);
            root.transform.SetParent(Root.transform, false);
            root.transform.position = WorldSpace.ToUnity((float)config.X, (float)config.Z);
            gate.Object = root;

            var look = StarPortalLook.For(kind);
            var sigil = new Material(FxGlobals.StarSigilShader)
            {
                name = "Fx Star Sigil " + kind,
                hideFlags = HideFlags.DontSave,
                renderQueue = FxGlobals.Queue(0),
            };
            sigil.SetFloat(KindId, look.Index);
            sigil.SetFloat(SidesId, look.Sides);
            sigil.SetVector(PrimaryId, (Vector4)look.Primary.linear);
            sigil.SetVector(AccentId, (Vector4)look.Accent.linear);
            sigil.SetVector(BackMidId, (Vector4)look.BackMid.linear);
            sigil.SetVector(BackDeepId, (Vector4)look.BackDeep.linear);
            sigil.SetVector(LockColourId, (Vector4)LockedColour);
            // An unknown kind defaults to 30 pieces. Have is set equal to Pieces, so the sigil is
            // drawn complete.
            double pieces = Rules.StarPortalById(kind)?.Pieces ?? 30d;
            sigil.SetFloat(PiecesId, (float)pieces);
            sigil.SetFloat(HaveId, (float)pieces);
            sigil.SetFloat(LiveId, 1f);
            sigil.SetFloat(ExtentId, StarExtent);
            gate.Owned.Add(sigil);
            gate.Sigil = sigil;

            new FxSprite("Sigil", root.transform, sigil, FxMeshes.Disc(StarPlate * StarExtent, 96), false)
                .Transform.localPosition = new Vector3(0, -2.2f, 0);

            // The plinth is optional. Without it RailGlow stays null and AnimateStar skips the
            // trim glow.
            var plinth = platform != null ? platform(look.Sides, StarPlate) : null;
            if (plinth != null)
            {
                plinth.transform.SetParent(root.transform, false);
                plinth.transform.localPosition = new Vector3(0, -2.2f, 0);
                gate.RailGlow = Light(gate, StarTone(kind), 0.75f, false);
                foreach (var renderer in plinth.GetComponentsInChildren<Renderer>(true))
                {
                    // Only renderers named Trim are rebound; the rest of the plinth keeps its
                    // materials.
                    if (renderer.gameObject.name == "Trim") renderer.sharedMaterial = gate.RailGlow;
                }
            }
            return gate;
        }

        /// Slower than the charging gate: a trophy turns over, it does not run.
        private static void AnimateStar(Gate gate, float elapsed)
        {
            if (gate.RailGlow != null)
            {
                var colour = gate.Locked ? LockedColour : gate.Tone;
                // Opacity swings 0.43 to 0.67, plus 0.3 while near, up to 0.97.
                float nowOpacity = 0.55f + Mathf.Sin(elapsed * 2.2f) * 0.12f + (gate.Near ? 0.3f : 0f);
                gate.RailGlow.SetVector(FxMaterials.ColorId, FxColor.WithOpacity(colour, nowOpacity));
            }
            gate.Sigil.SetFloat(ClockId, elapsed);
            gate.Sigil.SetFloat(NearId, gate.Near ? 1f : 0f);
            gate.Sigil.SetFloat(LockedId, gate.Locked ? 1f : 0f);
        }

        /// <summary>
        /// The label goes first, then the owned materials, then the object, which takes its child
        /// sprites with it.
        /// </summary>
        private void KillOwn(Gate gate)
        {
            gate.Label?.Destroy();
            foreach (var material in gate.Owned) FxGlobals.Kill(material);
            FxGlobals.Kill(gate.Object);
        }

        /// Nearest arena-star gate in the sector (xz), and whether any — each
        /// gate keeps its own near state for the plate glow.
        public bool OwnGate(float x, float z, out float distance, out PortalGate nearest)
        {
            distance = float.PositiveInfinity;
            nearest = null;
            foreach (var held in owns)
            {
                // Near is refreshed for every star gate on each call, before the nearest is
                // chosen. Distance stays infinite when none exist.
                float d = Mathf.Sqrt(Sq((float)held.Config.X - x) + Sq((float)held.Config.Z - z));
                held.Near = d < 34;
                if (d < distance) { distance = d; nearest = held.Star; }
            }
            return nearest != null;
        }

        public void SetOwnLocked(bool locked)
        {
            foreach (var gate in owns) gate.Locked = locked;
        }

        private static Material Light(Gate gate, string hex, float opacity, bool doubleSided, int order = 0)
        {
            // Each call makes a fresh material, so no two gates or layers share one.
            var material = FxMaterials.Sprite(null, FxBlend.Additive, order, false, true, true, false, 0.95f);
            // Two-sided for the flat ground rings and throats; back-culled otherwise.
            material.SetFloat("_Cull", doubleSided ? (float)UnityEngine.Rendering.CullMode.Off : (float)UnityEngine.Rendering.CullMode.Back);
            material.SetVector(FxMaterials.ColorId, FxColor.WithOpacity(FxColor.Linear(hex), opacity));
            gate.Owned.Add(material);
            return material;
        }

        private Gate BuildGate(PortalConfig config, SectorConfig destination, Func<GameObject> instantiateGate)
        {
            var gate = new Gate { Config = config, Destination = destination };
            var root = new GameObject("Gate → " + config.To);
            root.transform.SetParent(Root.transform, false);
            root.transform.position = WorldSpace.ToUnity((float)config.X, (float)config.Z);
            gate.Object = root;

            // RailGlow and the boosters always exist on a built gate, so AnimateGate writes them
            // without null checks.
            gate.RailGlow = Light(gate, "#7ad0ff", 0.3f, false);
            gate.Boosters = new Booster[BoosterCount];
            for (int i = 0; i < BoosterCount; i++)
            {
                gate.Boosters[i] = new Booster
                {
                    Angle = -Mathf.PI / 2 + i / (float)BoosterCount * Mathf.PI * 2,
                    Throat = Light(gate, "#7ad0ff", 0.4f, true),
                    Lamps = Light(gate, "#7ad0ff", 0.85f, false),
                };
            }

            // The machine model sits at ring height, turned to face the camera.
            var machine = instantiateGate != null ? instantiateGate() : null;
            // The machine is optional. Without it Rail stays null and the emission step is
            // skipped.
            if (machine != null)
            {
                machine.transform.SetParent(root.transform, false);
                machine.transform.localPosition = new Vector3(0, RingY, 0);
                machine.transform.localRotation = Quaternion.Euler(0, 180, 0);
                gate.Rail = Dress(machine, gate);
            }

            // The same 34 is the distance that sets Near.
            float railRadius = 34f;
            gate.Packets = new Packet[PacketSpecs.Length];
            for (int i = 0; i < PacketSpecs.Length; i++)
            {
                var (packetHex, speed, span) = PacketSpecs[i];
                var packetRoot = new GameObject("Packet " + i).transform;
                packetRoot.SetParent(root.transform, false);
                // The mesh is an absolute coordinate transform: a train's own
                // rotation rides on top of it from this pivot, at the ring.
                packetRoot.localPosition = new Vector3(0, RingY, 0);
                var head = Light(gate, packetHex, 0.95f, false);
                var tail = Light(gate, packetHex, 0.3f, false);
                // The head covers the leading 40% of the span and is thicker than the tail, 1.55
                // against 1.05.
                new FxSprite("Head", packetRoot, head, FxMeshes.ArcTube(railRadius, span * 0.4f, 1.55f, 16, 6), false);
                new FxSprite("Tail", packetRoot, tail, FxMeshes.ArcTube(railRadius, span, 1.05f, 16, 6), false);
                gate.Packets[i] = new Packet
                {
                    Object = packetRoot,
                    Head = head,
                    Tail = tail,
                    Speed = speed,
                    Span = span,
                    Phase = i / (float)PacketSpecs.Length * Mathf.PI * 2,
                    Colour = FxColor.Linear(packetHex),
                };
            }

            // The jump ring spans 32.2 to 34, just inside the rail.
            gate.Ring = Light(gate, "#7ad0ff", 0.55f, true);
            new FxSprite("Jump Ring", root.transform, gate.Ring, FxMeshes.Ring(railRadius - 1.8f, railRadius, 72, 0f, Mathf.PI * 2), false)
                .Transform.localPosition = new Vector3(0, RingY - 0.15f, 0);

            // The sanctuary ground: wide enough that a waiting party clears it
            // rather than straddling the ring.
            float safeRadius = railRadius + 40;
            // With safeRadius 74 the sanctuary line runs 72.8 to 74. Proximity logic uses
            // Rules.PortalRadius, not this mesh.
            gate.Safe = Light(gate, "#4ade5a", 0.22f, true);
            new FxSprite("Sanctuary", root.transform, gate.Safe, FxMeshes.Ring(safeRadius - 1.2f, safeRadius, 96, 0f, Mathf.PI * 2), false)
                .Transform.localPosition = new Vector3(0, RingY - 0.4f, 0);

            // The well and its swirl share one disc inside the ring.
            var portalSurface = FxMeshes.Disc(railRadius - 1.2f, 128);
            // The well is alpha-blended in queue 0. The swirl adds light in queue 1 and 0.05
            // higher, so it draws over the well.
            gate.Well = new Material(FxGlobals.BlackHoleShader)
            {
                name = "Fx Well",
                hideFlags = HideFlags.DontSave,
                renderQueue = FxGlobals.Queue(0),
            };
            gate.Well.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            gate.Well.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            gate.Swirl = new Material(FxGlobals.BlackHoleShader)
            {
                name = "Fx Swirl",
                hideFlags = HideFlags.DontSave,
                renderQueue = FxGlobals.Queue(1),
            };
            gate.Swirl.EnableKeyword("_SWIRL");
            gate.Swirl.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            gate.Swirl.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.One);
            gate.Owned.Add(gate.Well);
            gate.Owned.Add(gate.Swirl);

            new FxSprite("Well", root.transform, gate.Well, portalSurface, false).Transform.localPosition = new Vector3(0, RingY + 0.15f, 0);
            new FxSprite("Swirl", root.transform, gate.Swirl, portalSurface, false).Transform.localPosition = new Vector3(0, RingY + 0.2f, 0);
            return gate;
        }

        /// Give the machine's throats, lamps and trim the gate's own glow
        /// materials, matched by object name, and return a private copy of
        /// the rail's material.
        private static Material Dress(GameObject machine, Gate gate)
        {
            // A machine named "Gate Machine" keeps its materials unconverted.
            Material rail = null;
            // Imported models get their materials converted; the copies are
            // the gate's to destroy.
            if (machine.name != "Gate Machine")
                GltfMaterials.Convert(machine, (_, copy) => gate.Owned.Add(copy));
            foreach (var renderer in machine.GetComponentsInChildren<Renderer>(true))
            {
                var name = renderer.gameObject.name;
                // The suffix after '_' is the booster index. A non-numeric suffix, or an index of
                // 3 or more, leaves the renderer as it is.
                if ((name.StartsWith("Throat_") || name.StartsWith("Lamp_"))
                    && name.Length > 0 && int.TryParse(name.Substring(name.IndexOf('_') + 1), out int i)
                    && i < gate.Boosters.Length)
                {
                    var booster = gate.Boosters[i];
                    renderer.sharedMaterial = name.StartsWith("Throat_") ? booster.Throat : booster.Lamps;
                    continue;
                }
                if (name == "Trim")
                {
                    renderer.sharedMaterial = gate.RailGlow;
                    continue;
                }
                if (name == "Rail")
                {
                    // A private copy, so the emission set each frame changes only this gate's
                    // rail.
                    rail = new Material(renderer.sharedMaterial) { hideFlags = HideFlags.DontSave };
                    gate.Owned.Add(rail);
                    renderer.sharedMaterial = rail;
                }
            }
            return rail;
        }

        /// Update the proximity hint for every gate (xz), and report which gate
        /// is closest (for the arrival brief). `true` if any is within reach.
        public bool UpdateRules(float x, float z, double level, bool sheltered, out PortalTarget nearest, string race = "aitarion", int groupMembers = 1, float gateLock = 0f)
        {
            nearest = default;
            bool any = false;
            // Locked, Near and Guarded are set on every gate, even beyond HintRadius.
            foreach (var gate in gates)
            {
                float d = Mathf.Sqrt(Sq((float)gate.Config.X - x) + Sq((float)gate.Config.Z - z));
                // Whether this race may enter the destination at all.
                bool raceShut = !Rules.RaceMayEnter(race, gate.Destination, double.MaxValue);
                // A foreign realm's gate asks for at least level 20.
                double gateLevel = Rules.ForeignTo(race, gate.Destination)
                    ? Math.Max(gate.Config.MinLevel, 20)
                    : gate.Config.MinLevel;
                // The party gate wants enough group members.
                bool tooSmall = !Rules.GroupGateOpen(gate.Destination.Id, groupMembers);
                bool stayLocked = gateLock > 0f;
                // Lock reasons are checked in order: race, level, group, combat. Only the first
                // one is reported.
                bool locked = raceShut || level < gateLevel || tooSmall || stayLocked;
                gate.Locked = locked;
                gate.Near = d < 34;
                gate.Guarded = d <= Rules.PortalRadius && sheltered;
                // Gates beyond 120 units keep their state but never become the reported target.
                if (d > HintRadius) continue;
                // nearest.Distance is read only once any is true, so the default value is never
                // compared.
                if (!any || d < nearest.Distance)
                {
                    any = true;
                    var blockedBy = raceShut ? GateBlock.Race : level < gateLevel ? GateBlock.Level : tooSmall ? GateBlock.Group : stayLocked ? GateBlock.Combat : GateBlock.None;
                    // The number shown is combat lock time, required members (2 when no entry
                    // exists) or required level. With MinLevel 10 in a foreign realm that is 20.
                    float blockValue = blockedBy == GateBlock.Combat ? gateLock
                        : blockedBy == GateBlock.Group ? (Rules.GroupGates.TryGetValue(gate.Destination.Id, out double need) ? (float)need : 2f)
                        : blockedBy == GateBlock.Level ? (float)gateLevel
                        : 0f;
                    nearest = new PortalTarget
                    {
                        Config = gate.Config,
                        Destination = gate.Destination,
                        Ready = d <= Rules.PortalRadius && !locked,
                        BlockedBy = blockedBy,
                        BlockValue = blockValue,
                        Distance = d,
                    };
                }
            }
            return any;
        }

        /// The backdrop of the sector a gate within `within` leads into, else null.
        public string BackdropAhead(float x, float z, float within)
        {
            string backdrop = null;
            float nearest = within;
            foreach (var gate in gates)
            {
                if (gate.Destination == null || string.IsNullOrEmpty(gate.Destination.Backdrop)) continue;
                float d = Mathf.Sqrt(Sq((float)gate.Config.X - x) + Sq((float)gate.Config.Z - z));
                // within is inclusive. Destinations without a backdrop are skipped.
                if (d > nearest) continue;
                nearest = d;
                backdrop = gate.Destination.Backdrop;
            }
            return backdrop;
        }

        public void SetState(int gateIndex, bool locked, bool near, bool guarded)
        {
            var gate = gates[gateIndex];
            gate.Locked = locked;
            gate.Near = near;
            gate.Guarded = guarded;
        }

        /// Your charge over one gate: `to` names its sector, `fraction` 0..1 of
        /// the cost in hand. Everything else settles; pass null to clear all.
        public void SetFocus(string to, float fraction)
        {
            // Every gate whose To matches receives the clamped fraction; all others settle toward
            // 0.
            foreach (var gate in gates) gate.Target = to != null && gate.Config.To == to ? Mathf.Clamp01(fraction) : 0f;
        }

        public void Animate(float elapsed)
        {
            // The first call yields dt 0. A stall or a clock going backwards is clamped to 0..0.1,
            // so a 0.5 s gap counts as 0.1.
            float dt = Mathf.Min(0.1f, Mathf.Max(0f, elapsed - (lastElapsed < 0 ? elapsed : lastElapsed)));
            lastElapsed = elapsed;
            foreach (var gate in gates) AnimateGate(gate, dt, elapsed);
            foreach (var gate in owns)
            {
                if (gate.Sigil != null) AnimateStar(gate, elapsed);
                else AnimateGate(gate, dt, elapsed);
            }
        }

        private float lastElapsed = -1;

        private void AnimateGate(Gate gate, float dt, float elapsed)
        {
            Follow(gate, dt);
            bool locked = gate.Locked;
            float focus = gate.Focus;
            // Charging bleaches the train toward white-hot; it does not shrink it.
            var colour = locked ? LockedColour : focus > 0 ? ChargingColour : gate.Tone;
            // Charging speeds it up — the pull is legible without screen noise.
            float speed = 1f + focus * 7f;
            // The speed multiplier runs 1 idle to 8 at full charge.
            gate.PacketClock += dt * speed;
            // The swirl runs 0.8 rad/s idle up to 5 at full focus, and the inflow 0.25 up to 1.85.
            gate.SwirlPhase += dt * (0.8f + 4.2f * focus);
            gate.InflowPhase += dt * (0.25f + 1.6f * focus);

            foreach (var packet in gate.Packets)
            {
                // The train's pivot carries its heading on the ring, so the
                // mesh need not know where its riders are.
                float angle = packet.Phase + gate.PacketClock * packet.Speed;
                packet.Object.localRotation = Quaternion.Euler(0, angle * Mathf.Rad2Deg, 0);
                var pc = locked ? LockedColour : packet.Colour;
                packet.Head.SetVector(FxMaterials.ColorId, FxColor.WithOpacity(pc, locked ? 0.4f : 1f));
                packet.Tail.SetVector(FxMaterials.ColorId, FxColor.WithOpacity(pc, (locked ? 0.16f : 0.45f) + focus * 0.3f));
            }
            // A throat relights as a packet goes under it, so the openings
            // read as the machine working rather than as fixed angles.
            foreach (var booster in gate.Boosters)
            {
                float lit = 0f;
                foreach (var packet in gate.Packets)
                {
                    // Span · 0.19 shifts the lit point forward from the pivot angle along the
                    // train.
                    float at = packet.Phase + gate.PacketClock * packet.Speed + packet.Span * 0.19f;
                    float passing = Mathf.Abs((float)Rules.WrapAngle(booster.Angle - at));
                    // Light is 1 with a packet directly over the throat and falls to 0 at 0.3 rad;
                    // 0.15 rad away gives 0.5.
                    lit = Mathf.Max(lit, Mathf.Max(0, 1 - passing / 0.3f));
                }
                booster.Throat.SetVector(FxMaterials.ColorId, FxColor.WithOpacity(colour, (locked ? 0.1f : 0.26f) + lit * 0.62f + focus * 0.25f));
                booster.Lamps.SetVector(FxMaterials.ColorId, FxColor.WithOpacity(colour, (locked ? 0.3f : 0.7f) + focus * 0.25f));
            }
            gate.RailGlow.SetVector(FxMaterials.ColorId, FxColor.WithOpacity(colour, (locked ? 0.14f : 0.26f) + focus * 0.45f));
            // The machine's own segments take the same state, as emission.
            if (gate.Rail != null)
            {
                float heat = 0.05f + focus * 0.3f;
                gate.Rail.SetVector(GltfMaterials.EmissionId, new Vector4(colour.r * heat, colour.g * heat, colour.b * heat, 1));
            }

            float ringOpacity;
            // While charging, the ring flickers faster as focus rises: 8 rad/s at the start, 24 at
            // full.
            if (focus > 0) ringOpacity = 0.55f + focus * 0.35f + Mathf.Sin(elapsed * (8f + focus * 16f)) * 0.1f;
            else ringOpacity = gate.Near ? 0.4f + Mathf.Sin(elapsed * 5f) * 0.25f : 0.5f;
            gate.Ring.SetVector(FxMaterials.ColorId, FxColor.WithOpacity(colour, ringOpacity));

            gate.Well.SetFloat(FocusId, focus);
            gate.Swirl.SetFloat(FocusId, focus);
            gate.Swirl.SetFloat(SwirlId, gate.SwirlPhase);
            gate.Swirl.SetFloat(InflowId, gate.InflowPhase);
            gate.Swirl.SetVector(ColourId, colour);

            // The guarded sanctuary pulses between 0.30 and 0.60; otherwise it holds at 0.18.
            float safeOpacity = gate.Guarded ? 0.45f + Mathf.Sin(elapsed * 3f) * 0.15f : 0.18f;
            gate.Safe.SetVector(FxMaterials.ColorId, FxColor.WithOpacity(SafeColour, safeOpacity));
        }

        /// Eases the shown focus toward the charge, holding full light briefly
        /// once a charge ends before it ebbs.
        private static void Follow(Gate gate, float dt)
        {
            float target = gate.Target;
            if (target <= 0)
            {
                // A charge that ended at full light holds it a moment first.
                if (gate.Focus >= 0.9f && gate.Hold == 0) gate.Hold = 1.2f;
                // Worked case: focus 0.95 and the charge stops. It holds and creeps to 1 for 1.2
                // s, then ebbs at 2.5/s, reaching 0 after 0.4 s.
                if (gate.Hold > 0)
                {
                    gate.Hold = Mathf.Max(0, gate.Hold - dt);
                    gate.Focus = Mathf.Min(1, gate.Focus + dt / 3f);
                    if (gate.Hold > 0) return;
                    // −1 stops the hold re-arming while an ebbing focus is still ≥ 0.9.
                    gate.Hold = -1f;   // spent: ebb until some charge returns
                }
                gate.Focus = Mathf.Max(0, gate.Focus - dt * 2.5f);
                // Settle, so the next approach climbs as before rather than
                // starting already bright.
                if (gate.Focus == 0) gate.Hold = 0;
                return;
            }
            // Any live charge cancels a pending hold.
            gate.Hold = 0;
            // A fresh charge, or one well below the shown focus, starts from
            // the target itself.
            if (gate.Focus == 0 || target < gate.Focus - 0.25f) gate.Focus = target;
            // Climbs at least dt/3 per second, plus an exponential pull toward the target at rate
            // 6.
            float rise = gate.Focus + dt / 3f;
            rise += (target - rise) * (1 - Mathf.Exp(-6f * dt));
            // Capped at 1 and at target + 0.08, so a target of 0.5 never shows more than 0.58.
            gate.Focus = Mathf.Max(0, Mathf.Min(Mathf.Min(1, rise), target + 0.08f));
        }

        /// The gate pulling at (x,z): a charging one first, else the nearest
        /// within its sanctuary. `amount` is the smooth-stepped charge.
        public bool Pull(float x, float z, out float amount, out float gx, out float gz)
        {
            amount = 0f; gx = gz = 0f;
            Gate nearest = null;
            float best = float.PositiveInfinity;
            foreach (var gate in gates)
            {
                // A charging gate pulls regardless of distance.
                if (gate.Focus > 0)
                {
                    // The first charging gate in list order wins. Amount is 0 until focus 0.7,
                    // then smoothsteps: focus 0.85 gives 0.5.
                    float f = Mathf.Clamp01((gate.Focus - 0.7f) / 0.3f);
                    amount = f * f * (3f - 2f * f);
                    gx = (float)gate.Config.X; gz = (float)gate.Config.Z;
                    return true;
                }
                float d = Mathf.Sqrt(Sq((float)gate.Config.X - x) + Sq((float)gate.Config.Z - z));
                if (d < best) { nearest = gate; best = d; }
            }
            // For a non-charging gate the amount stays 0; only the centre is reported. Star gates
            // never pull.
            if (nearest == null || best > Rules.PortalRadius) return false;
            gx = (float)nearest.Config.X; gz = (float)nearest.Config.Z;
            return true;
        }

        /// Whether (x,z) is within any gate's sanctuary ring.
        public bool Covers(float x, float z)
        {
            foreach (var gate in gates)
            {
                // The boundary is inclusive, matching Pull and Ready.
                if (Mathf.Sqrt(Sq((float)gate.Config.X - x) + Sq((float)gate.Config.Z - z)) <= Rules.PortalRadius) return true;
            }
            return false;
        }

        /// The shown charge of a gate, 0 idle to 1 full.
        public float FocusOf(int gateIndex) => gates[gateIndex].Focus;

        private static float Sq(float v) => v * v;

        public void Destroy()
        {
            // Star gates go through KillOwn so their labels are freed too. Root then takes every
            // remaining object.
            foreach (var gate in gates) foreach (var material in gate.Owned) FxGlobals.Kill(material);
            gates.Clear();
            foreach (var gate in owns) KillOwn(gate);
            owns.Clear();
            FxGlobals.Kill(Root);
        }
    }
}
