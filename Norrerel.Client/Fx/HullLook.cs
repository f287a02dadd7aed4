/*
 * Dresses a ship's root object so its hull looks alive: worn glow from damage, nozzle flames,
 * muzzle flashes, wing-tip strobes, opening wings, a ground shadow and a cloak fade. Build leads
 * to Dress, which keeps the model, sorts its converted materials into glowing and shell lists,
 * places thrusters and then adds strobes and wings. BuildPixel leads to DressPixel, which only
 * measures the model, destroys it and draws a PixelSkin of sprites instead. Both paths end in
 * DressAround, which needs Size already set. Outside callers drive SetDamage, SetGlow, SetCloaked,
 * UpdateThrusters and FlashMuzzle, and a shot also arms the strobe and wing timers. During play,
 * LateUpdate runs Tick each frame to move the shadow, age flashes and step the sparks, skin,
 * strobes and wings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Norrerel.Client.Core;
using Norrerel.Shared;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// A ship hull, made to look like one instead of a loaded mesh: damage wears on its own
    /// (<see cref="SetDamage"/>), the nozzles glow (<see cref="UpdateThrusters"/>) and
    /// every shot lights its muzzle for a moment (<see cref="FlashMuzzle"/>). The same for players and
    /// enemies, so neither is the odd one out.
    ///
    /// <para>A ship whose look has pixel art is drawn as sprites instead of its model
    /// (<see cref="BuildPixel"/>); every other ship keeps its model, with its glowing materials
    /// told apart by name (<see cref="Glowing"/>).</para>
    /// </summary>
    public sealed class HullLook : MonoBehaviour
    {
        /// <summary>
        /// Pixel skins, keyed by the ship's look. When a ship's look is here, its model is only
        /// measured and then thrown away; the sprites take its place.
        /// </summary>
        static readonly Dictionary<string, PixelArt> Arts = new Dictionary<string, PixelArt>
        {
            ["pixel-bat"] = new PixelArt
            {
                Hull = "PixelShips/Bat_Hull",
                Flame = "PixelShips/Bat_Flame",
                Smoke = "PixelShips/Bat_Smoke",
                Width = 48,
                Height = 42,
                Nozzles = new[] { 21.5f, 26.5f },
                FlameWidth = 3,
                FlameHeight = 8,
                IdleFrames = 2,
                ThrustFrames = 4,
                SmokeSize = 6,
                SmokeFrames = 5,
            },
        };

        /// <summary>The sprite's width, relative to the model's widest extent.</summary>
        const float PixelSpan = 1.15f;

        /// <summary>
        /// Set only by DressPixel; SetCloaked, UpdateThrusters, Tick and OnDestroy test it to tell
        /// a sprite ship from a model ship.
        /// </summary>
        PixelSkin pixel;

        /// <summary>
        /// Keyed by ship class. The arguments are colour, cycles per second of the strobe clock,
        /// the lit fraction of each cycle, sprite size as a fraction of hull length, whether the
        /// light swells instead of stepping, and an optional second colour. A class with no entry
        /// gets no strobes.
        /// </summary>
        static readonly Dictionary<string, StrobeStyle> StrobeStyles = new Dictionary<string, StrobeStyle>
        {
            ["warrior"] = new StrobeStyle("#ffb43a", 1.6f, .5f, .09f, false),
            ["assassin"] = new StrobeStyle("#ff2a3c", 3.2f, .28f, .07f, false),
            ["tank"] = new StrobeStyle("#ff7a1a", 1.1f, .55f, .13f, soft: true),
            ["mender"] = new StrobeStyle("#4ff3ff", 1.4f, .6f, .1f, soft: true),
            ["mage"] = new StrobeStyle("#ffd66b", 2.2f, .45f, .09f, soft: true, alternate: "#b48cff"),
        };

        /// <summary>Degrees per second of yaw that count as a turn.</summary>
        const float StrobeTurnRate = 25f;

        /// <summary>How long the strobe keeps flashing after a turn stopped.</summary>
        const float StrobeTurnHold = 0.35f;

        /// <summary>How long the strobe keeps flashing after a shot.</summary>
        const float StrobeBusyHold = 1.2f;

        /// <summary>
        /// Extra factor on a style's size: sprite scale = Size.z × style size × 1.8, so a 10-long
        /// hull with size 0.09 gets a 1.62 sprite.
        /// </summary>
        const float StrobeGrow = 1.8f;

        /// <summary>HDR-ish, so the bloom catches it.</summary>
        const float StrobeGain = 2f;

        /// <summary>
        /// Created only when strobes are built; DisposeStrobes kills it.
        /// </summary>
        Material strobeMaterial;
        /// <summary>
        /// Filled by the TryGetValue in BuildStrobes; read only while strobes exist.
        /// </summary>
        StrobeStyle strobeStyle;

        /// <summary>The style's colour and its alternate, already linear.</summary>
        Color strobeColour;

        /// <summary>
        /// Equals strobeColour when the style has no alternate, so the every-other-cycle switch in
        /// TickStrobes then changes nothing.
        /// </summary>
        Color strobeAlternate;

        /// <summary>
        /// +1 or −1, the sign of the last yaw rate fast enough to count as a turn.
        /// </summary>
        float turnSign;
        /// <summary>
        /// turnUntil and busyUntil are times on strobeClock; the lights act while the clock is
        /// below them.
        /// </summary>
        float turnUntil;
        float busyUntil;

        /// <summary>Seconds since spawn: the rate is per second.</summary>
        float strobeClock;

        /// <summary>Only points at least this far out along x count as a wing tip.</summary>
        const float TipReach = 0.8f;

        /// <summary>
        /// Matched exactly, case and space included, against transform names in BuildWings.
        /// </summary>
        public const string WingHingeLeft = "WingHinge L";
        public const string WingHingeRight = "WingHinge R";

        /// <summary>
        /// Rotation about each hinge's local forward axis at full open; wingSide gives each wing
        /// its sign.
        /// </summary>
        const float WingOpenDegrees = 70f;

        /// <summary>The open eases over this.</summary>
        const float WingSwingSeconds = 0.45f;

        /// <summary>The wings stay open this long after the last shot.</summary>
        const float WingHoldSeconds = 3f;

        /// <summary>Now open, 0..1.</summary>
        float wingOpen;

        /// <summary>Wing clock: follows the total <c>dt</c> of <see cref="Tick"/>.</summary>
        float wingClock;

        /// <summary>A material's glowing part, told apart by material name.</summary>
        static readonly string[] Glowing = { "core", "vent" };

        /// <summary>
        /// A material whose lowercased name ends with this is still converted and owned, so
        /// cloaking and OnDestroy reach it, but damage and glow never touch it.
        /// </summary>
        const string Outline = "outline";

        /// <summary>
        /// Emission fraction left at zero health; SetDamage maps health h to 0.12 + 0.88·h², which
        /// reaches exactly 1 at full health.
        /// </summary>
        const float Dimmest = 0.12f;
        /// <summary>
        /// The opacity the shadow returns to when a cloak ends.
        /// </summary>
        const float ShadowOpacity = 0.62f;

        /// <summary>
        /// The rim colour, strength, power and lift below are the defaults written to each shell
        /// that is neither in HangarDress nor in Tones.
        /// </summary>
        public const string RimColourHex = "#ffe3cc";

        public const float RimStrength = 1.1f;

        public const float RimPower = 2.6f;

        public const float BodyLift = 0.22f;

        /// <summary>Base colour boost for the shell roles.</summary>
        const float ShellGain = 3f;

        /// <summary>
        /// Suffixes of lowercased material names that get the ShellGain boost on their base colour.
        /// </summary>
        static readonly string[] ShellRoles = { "carapace", "limb" };

        /// <summary>Per-material base colour scale, rim strength and rim power.</summary>
        static readonly Dictionary<string, (float Scale, float Rim, float Power)> Tones = new Dictionary<string, (float Scale, float Rim, float Power)>
        {
            // Matched against the name with " (Instance)" removed and case kept, unlike the
            // lowercased suffix tests. An entry's scale multiplies the base colour after any
            // ShellGain, and its rim value replaces RimStrength, so 0 turns the rim off.
            ["Aegis_Hull"] = (1.7f, 0, 3.2f),
            ["GX7_hull"] = (1.7f, 0, 3.2f),
            ["GX7_Blue_Rogue"] = (1.7f, 0, 3.2f),
            ["GX8_Hull"] = (1f, 0, 3.2f),
            ["GX8_Guns"] = (1f, 0, 3.2f),
            ["Ship2_Hull"] = (1f, 0, 3.2f),
            ["YellowJacket_Hull"] = (1f, 0, 3.2f),
            ["GX8_2_Shadow"] = (1.7f, 0, 3.2f),
            ["GX8_2_Missiles"] = (1.7f, 0, 3.2f),
            ["GX8_2_Lasers"] = (1.7f, 0, 3.2f),
            ["GX9_Imperial_Aegis"] = (1.7f, 0, 3.2f),
            ["GX9_Missiles"] = (1.7f, 0, 3.2f),
            ["GX9_Lasers"] = (1.7f, 0, 3.2f),
        };

        /// <summary>Materials that get no rim or body lift at all.</summary>
        static readonly HashSet<string> HangarDress = new HashSet<string>
        {
            "GX7_Blue_Rogue", "Ship1_Hull", "YellowJacket_Hull", "Ship2_Hull", "Ship3_Hull",
        };

        /// <summary>Seconds a muzzle flash takes to fade.</summary>
        const float FlashDecay = 0.07f;

        /// <summary>
        /// Converted to linear once per flash sprite.
        /// </summary>
        const string FlashColour = "#bfe9ff";

        /// <summary>What a cloaked ship's hull fades to.</summary>
        public const float CloakOpacity = 0.28f;

        /// <summary>
        /// Property ids looked up once and shared by every hull; SetCloaked uses them to switch
        /// each material's blending and opacity.
        /// </summary>
        static readonly int SrcBlendId = Shader.PropertyToID("_SrcBlend");
        static readonly int DstBlendId = Shader.PropertyToID("_DstBlend");
        static readonly int OpacityId = Shader.PropertyToID("_Opacity");

        /// <summary>
        /// Transform of the ground shadow sprite; Tick places it every frame.
        /// </summary>
        Transform shadow;
        /// <summary>
        /// Offset under the root: local at setup, then added to the root's world position in Tick.
        /// </summary>
        Vector3 shadowRest;
        /// <summary>
        /// Only created for a hull with no glowing materials.
        /// </summary>
        Sparks sparks;
        Material flashMaterial;
        Material shadowMaterial;
        /// <summary>
        /// Counts every shot; modulo the muzzle count it picks the next muzzle.
        /// </summary>
        int nextMuzzle;
        /// <summary>
        /// The live model, kept for cloaking its renderers; never set on a pixel ship, whose model
        /// is destroyed.
        /// </summary>
        GameObject modelObject;
        /// <summary>
        /// The shadow sprite, kept so cloaking can fade it with the hull.
        /// </summary>
        FxSprite shadowSprite;

        /// <summary>
        /// While cloaked, the model's renderers stop casting shadows and a depth-only copy
        /// (<see cref="BuildCloakDepth"/>) is shown; both are restored when the cloak ends.
        /// </summary>
        bool cloaked;

        /// <summary>The queues the materials had, so uncloaking puts back the same order.</summary>
        int[] restQueues;

        /// <summary>Every renderer under the model.</summary>
        Renderer[] modelRenderers;

        /// <summary>What each renderer was casting: restored when the cloak ends.</summary>
        ShadowCastingMode[] restCasting;

        /// <summary>Whether a glow is currently added to the shells (<see cref="SetGlow"/>).</summary>
        bool glowing;

        /// <summary>
        /// Offset passed to FxGlobals.Queue for the depth copies, below the 0 that cloaked hull
        /// materials take.
        /// </summary>
        const int CloakDepthOrder = -5;

        /// <summary>
        /// Static, so the shader is loaded once and shared by all hulls.
        /// </summary>
        static Shader hullDepthShader;

        /// <summary>
        /// Empty unless BuildStrobes finds a style and wing tips; then TickStrobes returns at once
        /// and BuildWings reparents nothing.
        /// </summary>
        FxSprite[] strobes = new FxSprite[0];

        /// <summary>x sign per light, in the ship's own frame.</summary>
        float[] strobeSide = new float[0];

        /// <summary>Which way the nose points along z, judged from the engines.</summary>
        float noseSign = 1f;

        /// <summary>
        /// NaN until the first strobe tick, so that tick records a yaw without measuring a turn
        /// from an unknown start.
        /// </summary>
        float lastYaw = float.NaN;

        /// <summary>
        /// Empty unless both hinge nodes exist; TickWings, WingsBusy and SetWingsOpen then do
        /// nothing.
        /// </summary>
        Transform[] wings = new Transform[0];

        /// <summary>Rest rotation per <see cref="wings"/>.</summary>
        Quaternion[] wingRest = new Quaternion[0];

        /// <summary>Swing direction per <see cref="wings"/> — mirrored on each wing.</summary>
        float[] wingSide = new float[0];

        /// <summary>Clock until which the wings stay spread.</summary>
        float wingsUntil = -1f;

        /// <summary>
        /// One per engine port, in port order; empty on a pixel ship, whose flames belong to
        /// PixelSkin.
        /// </summary>
        public Thruster[] Thrusters { get; private set; } = new Thruster[0];

        /// <summary>Where each weapon is.</summary>
        public Transform[] Muzzles { get; private set; } = new Transform[0];

        /// <summary>Emissive materials: the damage wear only touches these.</summary>
        readonly List<(Material Material, Vector4 Emission)> emissives = new List<(Material, Vector4)>();

        /// <summary>
        /// Every material copy the conversion produced, outlines included; cloaking switches all of
        /// them, and OnDestroy kills them.
        /// </summary>
        readonly List<Material> owned = new List<Material>();
        /// <summary>
        /// Parallel to Muzzles. A flash life of 1 means just fired; it falls to 0, where the sprite
        /// is hidden.
        /// </summary>
        FxSprite[] flashes = new FxSprite[0];
        float[] flashLife = new float[0];

        /// <summary>The rest of the lit surface: <see cref="SetGlow"/> adds to these.</summary>
        readonly List<(Material Material, Vector4 Emission)> shells = new List<(Material, Vector4)>();

        /// <summary>
        /// Depth-only copies and the materials they share, one per distinct cull value; built on
        /// the first cloak.
        /// </summary>
        readonly List<GameObject> cloakDepth = new List<GameObject>();
        readonly List<Material> cloakDepthMaterials = new List<Material>();

        /// <summary>
        /// Model bounds size in the root's frame after scale and yaw; a pixel ship takes its length
        /// from the art instead.
        /// </summary>
        public Vector3 Size { get; private set; }

        /// <summary>Emissive materials in the model: 0 means it rendered flat.</summary>
        public int Lights => emissives.Count;

        public bool Cloaked => cloaked;

        /// <summary>
        /// True only for a look with a pixel art entry; a null look gives false instead of
        /// throwing.
        /// </summary>
        public static bool CanDraw(string look) => look != null && Arts.ContainsKey(look);

        /// <summary>
        /// Reuses a HullLook already on the root. Arts[look] throws for an unknown look, so callers
        /// check CanDraw first.
        /// </summary>
        public static HullLook BuildPixel(GameObject root, GameObject model, ShipConfig config, string look)
        {
            var hull = root.GetComponent<HullLook>();
            if (hull == null) hull = root.AddComponent<HullLook>();
            hull.DressPixel(model, config, Arts[look]);
            return hull;
        }

        /// <summary>
        /// The model is placed with the same yaw and scale as in Dress only so its bounds can be
        /// measured; it is not recentred because it is destroyed right after.
        /// </summary>
        void DressPixel(GameObject model, ShipConfig config, PixelArt art)
        {
            var root = transform;
            model.transform.SetParent(root, false);
            model.transform.localRotation = Quaternion.Euler(0f, -(float)config.ModelYaw * Mathf.Rad2Deg, 0f);
            model.transform.localScale *= (float)config.ModelScale;
            var bounds = LocalBounds(root, model);
            // Deactivated first so it stops drawing at once, whatever Kill does.
            model.SetActive(false);
            FxGlobals.Kill(model);

            // The sprite width is the widest horizontal extent times 1.15, and unit is the world
            // size of one art pixel. Bounds x 4 and z 5 with a 48×42 bat give width 5.75, unit ≈
            // 0.12 and Size.z ≈ 5.03; Size.y is at least four pixels.
            float width = Mathf.Max(bounds.size.x, bounds.size.z) * PixelSpan;
            float unit = width / art.Width;
            Size = new Vector3(width, Mathf.Max(bounds.size.y, unit * 4f), unit * art.Height);
            // No Thruster objects here, so the loop in UpdateThrusters does nothing and only
            // PixelSkin draws flames.
            Thrusters = new Thruster[0];
            pixel = new PixelSkin(root, art, unit);
            // Runs after Size is set because the shadow and flashes scale from it. The emissives
            // list is never filled on this path, so a pixel ship always gets Sparks.
            DressAround(root, config.Weapon?.Muzzles);
        }

        /// <param name="lit">Present the ship lit. Only ever false while packing.</param>
        public static HullLook Build(GameObject root, GameObject model, ShipConfig config, bool lit = true) =>
            Build(root, model,
                (float)config.ModelScale, (float)config.ModelYaw, config.Engines, config.Weapon?.Muzzles,
                Rules.ClassAccent(config.ShipClass), lit, config.ShipClass);

        /// <summary>Same, for a look clip (no ship config or class accent).</summary>
        public static HullLook Build(GameObject root, GameObject model, float modelScale, float modelYaw,
            IReadOnlyList<EnginePort> engines, IReadOnlyList<HullPoint> muzzles, string accentHex, bool lit,
            string shipClass = null)
        {
            // Like BuildPixel, reuses an existing component on the root.
            var look = root.GetComponent<HullLook>();
            if (look == null) look = root.AddComponent<HullLook>();
            look.Dress(model, modelScale, modelYaw, engines, muzzles, accentHex, lit, shipClass);
            return look;
        }

        /// <summary>
        /// Order matters: WireDamage fills emissives before DressAround decides on sparks, and
        /// BuildStrobes places the lights before BuildWings moves them under the hinges.
        /// </summary>
        void Dress(GameObject model, float modelScale, float modelYaw,
            IReadOnlyList<EnginePort> engines, IReadOnlyList<HullPoint> muzzles,
            string accentHex, bool lit, string shipClass)
        {
            var root = transform;
            modelObject = model;
            model.transform.SetParent(root, false);
            // The yaw arrives in radians and is negated; π/2 turns the model −90° about y.
            model.transform.localRotation = Quaternion.Euler(0f, -modelYaw * Mathf.Rad2Deg, 0f);
            model.transform.localScale *= modelScale;
            var bounds = LocalBounds(root, model);
            // Bounds are in the root's frame, which is also the frame of localPosition, so
            // subtracting the centre puts the model's middle on the root.
            model.transform.localPosition -= bounds.center;
            Size = bounds.size;
            WireDamage(model);

            int count = engines?.Count ?? 0;
            // The radius is 18% of hull length, divided by the square root of the engine count: a
            // 10-long hull with four engines gets 1.8 / 2 = 0.9. Max(count, 1) keeps zero engines
            // from dividing by zero.
            float radius = Size.z * 0.18f / Mathf.Sqrt(Mathf.Max(count, 1));
            Thrusters = new Thruster[count];
            for (int k = 0; k < count; k++)
            {
                var port = engines[k];
                // A port with no scale uses 1; every thruster uses the ion style and the same
                // accent.
                var thruster = new Thruster(root, radius * (float)(port.Scale ?? 1d), accentHex, lit, ThrusterStyle.Ion);
                thruster.Object.transform.localPosition = PortPosition(port, Size);
                // ThreeLocalX keeps the port's X sign, while PortPosition negates X for the
                // object's position.
                thruster.ThreeLocalX = (float)port.X * Size.x;
                thruster.ThreeLocalZ = (float)port.Z * Size.z;
                Thrusters[k] = thruster;
            }

            // BuildStrobes has to run before BuildWings, because BuildWings reparents the strobes
            // it built.
            DressAround(root, muzzles);
            BuildStrobes(model, shipClass, engines);
            BuildWings(model);
        }

        /// <summary>The ground shadow, the sparks of a model without glowing parts, and the muzzles with their flashes.</summary>
        void DressAround(Transform root, IReadOnlyList<HullPoint> muzzles)
        {
            shadowMaterial = FxMaterials.Sprite(FxTextures.Shadow, FxBlend.Alpha, -10, false, true);
            shadowMaterial.SetFloat(FxMaterials.GroundShadowId, 1f);
            var ground = new FxSprite("Ground Shadow", root, shadowMaterial, FxMeshes.FlatQuad, true);
            ground.SetColour(Color.black, ShadowOpacity);
            shadowSprite = ground;
            shadow = ground.Transform;
            // The shadow spreads past the hull: 1.8 times its width and 1.4 times its length.
            shadow.localScale = new Vector3(Size.x * 1.8f, 1f, Size.z * 1.4f);
            // Half the height plus 0.6 below the root's centre.
            shadowRest = new Vector3(0f, -(Size.y * 0.5f + 0.6f), 0f);
            shadow.localPosition = shadowRest;

            // Sparks stand in for wear on a hull whose damage has no glowing material to dim.
            if (emissives.Count == 0) sparks = new Sparks(root, Size);

            int count = muzzles?.Count ?? 0;
            Muzzles = new Transform[count];
            flashes = new FxSprite[count];
            flashLife = new float[count];
            // One additive material shared by all flashes, made only when there is a muzzle to use
            // it.
            if (count > 0) flashMaterial = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 0, true, true);
            for (int k = 0; k < count; k++)
            {
                // Muzzles are children of the root, so their world positions follow the ship.
                var muzzle = new GameObject($"Muzzle {k}").transform;
                muzzle.SetParent(root, false);
                muzzle.localPosition = PortPosition(muzzles[k], Size);
                Muzzles[k] = muzzle;
                var flash = new FxSprite("Flash", muzzle, flashMaterial, null, true);
                // Flashes start transparent and hidden; only FlashMuzzle shows them.
                flash.SetColour(FxColor.Linear(FlashColour), 0f);
                flash.SetScale(Size.z * 0.12f);
                flash.Visible = false;
                flashes[k] = flash;
            }
        }

        /// <summary>
        /// Port coordinates are fractions of the hull size, with x negated: X 0.25, Y 0, Z −0.5 on
        /// a size of (4, 2, 10) gives (−1, 0, −5).
        /// </summary>
        public static Vector3 PortPosition(HullPoint p, Vector3 size) =>
            new Vector3(-(float)p.X * size.x, (float)p.Y * size.y, (float)p.Z * size.z);

        /// <summary>
        /// Converts the model's materials and sorts them: glowing ones become <see cref="emissives"/>,
        /// the rest <see cref="shells"/> with their rim and lift set; outlines are left alone.
        /// </summary>
        void WireDamage(GameObject model)
        {
            // Converted once, then shared by every shell in this model.
            var rim = FxColor.Linear(RimColourHex);
            // The callback runs per converted material with its name and copy; the copy is owned
            // before any test, so even outlines are cleaned up.
            GltfMaterials.Convert(model, (name, copy) =>
            {
                owned.Add(copy);
                string lower = name.ToLowerInvariant();
                // Tested before the glow suffixes, so an outline is never sorted as glowing or as
                // shell.
                if (lower.EndsWith(Outline)) return;

                if (EndsWithAny(lower, Glowing))
                {
                    // The emission is captured before any change; SetDamage always scales from it,
                    // so repeated calls don't compound.
                    emissives.Add((copy, copy.GetVector(GltfMaterials.EmissionId)));
                    return;
                }

                // Every non-glowing, non-outline material is a shell, hangar dress included, so
                // SetGlow reaches all of them.
                shells.Add((copy, copy.GetVector(GltfMaterials.EmissionId)));
                // Hangar dress gets rim, lift and sector set to zero and skips both ShellGain and
                // Tones.
                if (HangarDress.Contains(StripInstance(name)))
                {
                    copy.SetFloat(GltfMaterials.RimStrengthId, 0f);
                    copy.SetFloat(GltfMaterials.BodyLiftId, 0f);
                    copy.SetFloat(GltfMaterials.RimSectorId, 0f);
                    return;
                }

                // The boost keeps alpha and multiplies only the colour channels.
                if (EndsWithAny(lower, ShellRoles))
                {
                    var c = copy.GetVector(GltfMaterials.BaseColorId);
                    copy.SetVector(GltfMaterials.BaseColorId, new Vector4(c.x * ShellGain, c.y * ShellGain, c.z * ShellGain, c.w));
                }

                float strength = RimStrength;
                float power = RimPower;
                // Applied after any ShellGain, so a material matching both ends up 3 × 1.7 = 5.1
                // times its base colour.
                if (Tones.TryGetValue(StripInstance(name), out var tone))
                {
                    var c = copy.GetVector(GltfMaterials.BaseColorId);
                    copy.SetVector(GltfMaterials.BaseColorId, new Vector4(c.x * tone.Scale, c.y * tone.Scale, c.z * tone.Scale, c.w));
                    strength = tone.Rim;
                    power = tone.Power;
                }

                copy.SetVector(GltfMaterials.RimColourId, rim);
                copy.SetFloat(GltfMaterials.RimStrengthId, strength);
                copy.SetFloat(GltfMaterials.RimPowerId, power);
                copy.SetFloat(GltfMaterials.BodyLiftId, BodyLift);
                copy.SetFloat(GltfMaterials.RimSectorId, 1f);
            });
        }

        /// <summary>
        /// Unity names instantiated materials with a " (Instance)" suffix; only one such suffix is
        /// removed.
        /// </summary>
        static string StripInstance(string name) =>
            name.EndsWith(" (Instance)") ? name.Substring(0, name.Length - " (Instance)".Length) : name;

        /// <summary>
        /// Returns on the first suffix that matches, and false for an empty list.
        /// </summary>
        static bool EndsWithAny(string s, string[] suffixes)
        {
            foreach (var suffix in suffixes)
                if (s.EndsWith(suffix)) return true;
            return false;
        }

        /// <summary>Dims the glowing parts as health falls.</summary>
        public void SetDamage(float health)
        {
            // Health is clamped to 0..1 and squared, so wear shows late: health 0.5 gives 0.25 and
            // a scale of 0.12 + 0.22 = 0.34. The sparks get the unclamped value.
            float h = Mathf.Clamp01(health);
            h *= h;
            float scale = Dimmest + 0.88f * h;
            foreach (var (material, emission) in emissives)
                material.SetVector(GltfMaterials.EmissionId,
                    new Vector4(emission.x * scale, emission.y * scale, emission.z * scale, emission.w));
            sparks?.SetDamage(health);
        }

        /// <summary>Adds a glow to the shells; black takes it off again.</summary>
        public void SetGlow(Color c)
        {
            // Any positive channel counts as on. The colour is added to each shell's original
            // emission, so glows never stack, and black writes the originals back. A black call
            // while already off returns early.
            bool on = c.r > 0f || c.g > 0f || c.b > 0f;
            if (!on && !glowing) return;
            glowing = on;
            foreach (var (material, emission) in shells)
                material.SetVector(GltfMaterials.EmissionId,
                    new Vector4(emission.x + c.r, emission.y + c.g, emission.z + c.b, emission.w));
        }

        public void SetCloaked(bool on)
        {
            // A repeated state is ignored, so the saved queues and casting modes are taken only on
            // a real change.
            if (on == cloaked) return;
            cloaked = on;

            // A pixel ship fades through its sprites' colour alpha; its materials have no blend
            // switch here.
            if (pixel != null)
            {
                pixel.SetOpacity(on ? CloakOpacity : 1f);
                shadowSprite?.SetColour(Color.black, on ? CloakOpacity : ShadowOpacity);
                return;
            }

            // The original queues are saved on the first call, before any change, so later cloaks
            // can't record the cloaked queue as the rest value.
            if (restQueues == null)
            {
                restQueues = new int[owned.Count];
                for (int k = 0; k < owned.Count; k++) restQueues[k] = owned[k].renderQueue;
            }
            for (int k = 0; k < owned.Count; k++)
            {
                var material = owned[k];
                // Cloaked, the source is added with One and the destination kept by one minus
                // source alpha; uncloaked, One and Zero overwrite the destination.
                material.SetFloat(SrcBlendId, (float)BlendMode.One);
                material.SetFloat(DstBlendId, on ? (float)BlendMode.OneMinusSrcAlpha : (float)BlendMode.Zero);
                material.SetFloat(OpacityId, on ? CloakOpacity : 1f);
                material.renderQueue = on ? FxGlobals.Queue(0) : restQueues[k];
            }
            shadowSprite?.SetColour(Color.black, on ? CloakOpacity : ShadowOpacity);

            if (modelObject == null) return;
            // Renderers are gathered and depth copies built lazily on the first cloak, after the
            // model is in place.
            if (modelRenderers == null)
            {
                modelRenderers = modelObject.GetComponentsInChildren<Renderer>(true);
                restCasting = new ShadowCastingMode[modelRenderers.Length];
                BuildCloakDepth();
            }
            for (int k = 0; k < modelRenderers.Length; k++)
            {
                var renderer = modelRenderers[k];
                if (renderer == null) continue;
                if (on)
                {
                    // The casting mode is saved at each cloak start, so a change made between
                    // cloaks is what comes back.
                    restCasting[k] = renderer.shadowCastingMode;
                    renderer.shadowCastingMode = ShadowCastingMode.Off;
                }
                else renderer.shadowCastingMode = restCasting[k];
            }
            // The depth copies show only while cloaked.
            foreach (var depth in cloakDepth)
                if (depth != null) depth.SetActive(on);
        }

        /// <summary>A depth-only copy of every mesh renderer in the model, hidden until cloaked.</summary>
        void BuildCloakDepth()
        {
            // If the shader can't be loaded, an error is logged and no copies are built; the cloak
            // still fades without them.
            if (hullDepthShader == null) hullDepthShader = Resources.Load<Shader>("FxHullDepth");
            if (hullDepthShader == null)
            {
                Debug.LogError("[fx] shader Resources/FxHullDepth missing");
                return;
            }

            // One depth material per distinct cull value. A source without _Cull uses 2, Unity's
            // value for back-face culling.
            var byCull = new Dictionary<float, Material>();
            Material DepthFor(Material source)
            {
                float cull = source != null && source.HasProperty("_Cull") ? source.GetFloat("_Cull") : 2f;
                if (byCull.TryGetValue(cull, out var material)) return material;
                material = new Material(hullDepthShader)
                {
                    name = "Fx Cloak Depth",
                    hideFlags = HideFlags.DontSave,
                    renderQueue = FxGlobals.Queue(CloakDepthOrder),
                };
                material.SetFloat("_Cull", cull);
                byCull[cull] = material;
                cloakDepthMaterials.Add(material);
                return material;
            }

            foreach (var renderer in modelRenderers)
            {
                // Only mesh renderers with a mesh get a copy, so skinned renderers have none.
                if (!(renderer is MeshRenderer)) continue;
                var filter = renderer.GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) continue;

                // Parenting with identity local values makes the copy follow the renderer's
                // transform exactly; it keeps the renderer's layer.
                var go = new GameObject("Cloak Depth");
                go.layer = renderer.gameObject.layer;
                go.transform.SetParent(renderer.transform, false);
                go.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                var depth = go.AddComponent<MeshRenderer>();
                var sources = renderer.sharedMaterials;
                var materials = new Material[sources.Length];
                // One depth material per submesh slot, so each submesh keeps its own source's
                // culling.
                for (int k = 0; k < sources.Length; k++) materials[k] = DepthFor(sources[k]);
                depth.sharedMaterials = materials;
                depth.shadowCastingMode = ShadowCastingMode.Off;
                depth.receiveShadows = false;
                depth.lightProbeUsage = LightProbeUsage.Off;
                depth.reflectionProbeUsage = ReflectionProbeUsage.Off;
                go.SetActive(false);
                cloakDepth.Add(go);
            }
        }

        /// <summary>
        /// The pixel skin gets throttle and the absolute time; each thruster gets a phase offset of
        /// 0.37 per index, so their animations don't pulse together.
        /// </summary>
        public void UpdateThrusters(float throttle, float elapsed, ThrusterMotion motion)
        {
            pixel?.Thrust(throttle, elapsed);
            for (int k = 0; k < Thrusters.Length; k++)
                Thrusters[k].Update(throttle, elapsed, k * 0.37f, motion);
        }

        /// <summary>Lights the next muzzle in turn and reports where it is in world space.</summary>
        public bool FlashMuzzle(out float x, out float z)
        {
            // With no muzzles, x and z come back 0 and nothing is lit.
            x = z = 0f;
            if (Muzzles.Length == 0) return false;
            // Shots rotate through the muzzles: with three, they go 0, 1, 2, 0, and so on.
            int k = nextMuzzle % Muzzles.Length;
            nextMuzzle++;
            var at = WorldSpace.FromUnity(Muzzles[k].position);
            x = at.x;
            // The converted position's y is reported as z.
            z = at.y;
            // A new shot restarts the flash at full, even mid-fade.
            flashLife[k] = 1f;
            flashes[k].Visible = true;
            flashes[k].Opacity = 1f;
            // Each shot also keeps the strobes flashing and the wings open.
            StrobeBusy();
            WingsBusy();
            return true;
        }

        /// <summary>
        /// LateUpdate calls this only in play mode; elsewhere a caller must drive it with its own
        /// dt.
        /// </summary>
        public void Tick(float dt)
        {
            if (shadow != null)
            {
                // Set in world space each frame, so the shadow stays flat and level under the root
                // whatever the ship's roll or pitch.
                shadow.rotation = Quaternion.identity;
                shadow.position = transform.position + shadowRest;
            }
            sparks?.Update(dt);
            pixel?.Tick(dt);
            TickStrobes(dt);
            TickWings(dt);
            for (int k = 0; k < flashes.Length; k++)
            {
                if (flashLife[k] <= 0f) continue;
                // Life falls by dt / 0.07 per tick: at dt 0.016 that is about 0.23, so a flash
                // lasts four or five frames.
                flashLife[k] = Mathf.Max(0f, flashLife[k] - dt / FlashDecay);
                flashes[k].Opacity = flashLife[k];
                if (flashLife[k] <= 0f) flashes[k].Visible = false;
            }
        }

        void LateUpdate()
        {
            if (Application.isPlaying) Tick(Time.deltaTime);
        }

        void OnDestroy()
        {
            // Thrusters, sparks and the skin are destroyed first, then every material this hull
            // created, including the strobe and depth materials.
            foreach (var thruster in Thrusters) thruster?.Destroy();
            sparks?.Destroy();
            pixel?.Destroy();
            foreach (var material in owned) FxGlobals.Kill(material);
            FxGlobals.Kill(flashMaterial);
            FxGlobals.Kill(shadowMaterial);
            DisposeStrobes();
            foreach (var material in cloakDepthMaterials) FxGlobals.Kill(material);
        }

        /// <summary>The model's mesh bounds, in <paramref name="root"/>'s own frame.</summary>
        public static Bounds LocalBounds(Transform root, GameObject model)
        {
            // Each mesh's local box gives eight corners, moved into the root's frame; the first
            // corner seeds the bounds. Inactive children count, renderers without a MeshFilter are
            // skipped, and a model with no mesh yields zero-size bounds at the origin.
            var bounds = default(Bounds);
            bool first = true;
            var toLocal = root.worldToLocalMatrix;
            foreach (var renderer in model.GetComponentsInChildren<Renderer>(true))
            {
                var filter = renderer.GetComponent<MeshFilter>();
                var mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null) continue;
                var local = mesh.bounds;
                var to = toLocal * renderer.transform.localToWorldMatrix;
                for (int corner = 0; corner < 8; corner++)
                {
                    var p = local.center + Vector3.Scale(local.extents, new Vector3(
                        (corner & 1) == 0 ? -1 : 1,
                        (corner & 2) == 0 ? -1 : 1,
                        (corner & 4) == 0 ? -1 : 1));
                    var q = to.MultiplyPoint3x4(p);
                    if (first)
                    {
                        bounds = new Bounds(q, Vector3.zero);
                        first = false;
                    }
                    else bounds.Encapsulate(q);
                }
            }
            return bounds;
        }

        /// <summary>
        /// Wing-tip strobes, only for classes with a style. Each light sits on the tip of its wing:
        /// of the points far enough out along x, the one furthest along the nose.
        /// </summary>
        void BuildStrobes(GameObject model, string shipClass, IReadOnlyList<EnginePort> engines)
        {
            // Without a style nothing is built, and noseSign stays 1.
            if (string.IsNullOrEmpty(shipClass) || !StrobeStyles.TryGetValue(shipClass, out strobeStyle)) return;

            // Which way is the nose: the engines, summed, sit behind it.
            float ahead = 0f;
            int engineCount = engines?.Count ?? 0;
            // Engines sit behind the nose, so a positive sum of engine Z means the nose points
            // toward −z: ports at Z 0.4 and 0.45 give 0.85 and noseSign −1.
            for (int i = 0; i < engineCount; i++) ahead += (float)engines[i].Z;
            noseSign = engineCount > 0 && ahead > 0f ? -1 : 1;

            // No wing tips means no strobes; the arrays stay empty.
            if (!WingTips(model, out var tipL, out var tipR)) return;

            strobeColour = FxColor.Linear(strobeStyle.Colour);
            strobeAlternate = strobeStyle.Alternate != null
                ? FxColor.Linear(strobeStyle.Alternate)
                : strobeColour;

            // Each hull makes its own strobe material.
            strobeMaterial = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 5);
            strobes = new FxSprite[2];
            strobeSide = new float[2];
            var tips = new[] { tipL, tipR };
            for (int k = 0; k < 2; k++)
            {
                // Each light hangs under its own parent, so BuildWings can move it under a hinge.
                var parent = new GameObject($"Wing Tip {k}").transform;
                parent.SetParent(transform, false);
                parent.localPosition = tips[k];
                var strobe = new FxSprite("Blinker", parent, strobeMaterial, null, true);
                strobe.SetColour(strobeColour, 0f);
                strobe.SetScale(Size.z * strobeStyle.Size * StrobeGrow);
                strobe.Visible = false;
                strobes[k] = strobe;
                // The side sign of each light, later compared against the turn in TickStrobes.
                strobeSide[k] = Mathf.Sign(tips[k].x);
            }
        }

        /// <summary>
        /// The outline in this hull's own frame, gathered through the transforms the renderers actually
        /// use. Meshes that aren't readable are skipped.
        /// </summary>
        bool WingTips(GameObject model, out Vector3 left, out Vector3 right)
        {
            // Every vertex of each readable mesh, inactive parts included, is moved into the
            // root's frame.
            left = right = default;
            var toLocal = transform.worldToLocalMatrix;
            var points = new List<Vector3>();
            foreach (var filter in model.GetComponentsInChildren<MeshFilter>(true))
            {
                var mesh = filter.sharedMesh;
                if (mesh == null || !mesh.isReadable) continue;
                var to = toLocal * filter.transform.localToWorldMatrix;
                foreach (var v in mesh.vertices) points.Add(to.MultiplyPoint3x4(v));
            }
            if (points.Count == 0) return false;

            float lo = float.MaxValue, hi = float.MinValue;
            foreach (var p in points)
            {
                lo = Mathf.Min(lo, p.x);
                hi = Mathf.Max(hi, p.x);
            }
            // A spread under 0.01 along x has no wings to find.
            if (hi - lo < .01f) return false;

            // A left candidate lies at or beyond 80% of the lowest x, a right one at or beyond 80%
            // of the highest; of each side's candidates, the one furthest toward the nose wins.
            // With lo = −3, points with x ≤ −2.4 compete.
            float forLo = float.MinValue, forHi = float.MinValue;
            foreach (var p in points)
            {
                float ahead = p.z * noseSign;
                if (p.x <= lo * TipReach && ahead > forLo) { forLo = ahead; left = p; }
                if (p.x >= hi * TipReach && ahead > forHi) { forHi = ahead; right = p; }
            }

            // Inset a little from the very edge.
            left.x *= 0.97f;
            // Both tips move 3% toward the centre line.
            right.x *= 0.97f;
            return true;
        }

        /// <summary>
        /// Arms the strobes for 1.2 s of their own clock after a shot.
        /// </summary>
        void StrobeBusy() => busyUntil = strobeClock + StrobeBusyHold;

        /// <summary>
        /// The strobe's whole decision: the phase of its own clock, and which lights are lit. Both flash
        /// while firing; while turning, only the wing on the turn's side.
        /// </summary>
        void TickStrobes(float dt)
        {
            // With no strobes or no elapsed time, nothing moves, not even the clock.
            if (strobes.Length == 0 || dt <= 0f) return;
            strobeClock += dt;

            float yaw = transform.eulerAngles.y;
            if (!float.IsNaN(lastYaw))
            {
                // DeltaAngle wraps, so 359° to 1° counts as 2°, not −358°. One degree over 0.016 s
                // is 62.5°/s, above the 25 threshold.
                float turnRate = Mathf.DeltaAngle(lastYaw, yaw) / dt;
                if (Mathf.Abs(turnRate) > StrobeTurnRate)
                {
                    turnSign = Mathf.Sign(turnRate);
                    turnUntil = strobeClock + StrobeTurnHold;
                }
            }
            lastYaw = yaw;
            bool busy = strobeClock < busyUntil;
            bool turning = strobeClock < turnUntil;

            // Phase within the current cycle, 0..1. With a rate of 1.6 at clock 1.0 the phase is
            // 0.6, past a 0.5 duty, so the light is off.
            float rate = strobeClock * strobeStyle.Rate % 1f;

            // Soft styles swell as a half sine over the on-phase; the others step.
            float on = strobeStyle.Soft
                ? Mathf.Max(0f, Mathf.Sin(Mathf.PI * Mathf.Clamp01(rate / strobeStyle.Duty)))
                : rate < strobeStyle.Duty
                    ? 1f
                    : 0f;
            // Outside the duty every style is dark, soft ones included.
            if (rate >= strobeStyle.Duty) on = 0f;

            // The alternate colour, where a style has one, every other cycle.
            var colour = ((int)(strobeClock * strobeStyle.Rate) & 1) == 0 ? strobeColour : strobeAlternate;

            // While turning, only the light whose side sign equals turnSign × noseSign lights up;
            // the nose sign keeps the choice correct for hulls facing −z.
            float back = turnSign * noseSign;
            for (int k = 0; k < strobes.Length; k++)
            {
                // && binds before ||: firing lights both, turning alone only one.
                bool lit = busy || turning && strobeSide[k] == back;
                var strobe = strobes[k];
                if (!lit || on <= 0f)
                {
                    // Visibility is written only on a change.
                    if (strobe.Visible) strobe.Visible = false;
                    continue;
                }

                strobe.Visible = true;
                // Colour is boosted by StrobeGain; the swell value is the opacity.
                strobe.SetColour(colour * StrobeGain, on);
            }
        }

        void DisposeStrobes() => FxGlobals.Kill(strobeMaterial);

        /// <summary>
        /// One <see cref="WingHingeLeft"/>/<see cref="WingHingeRight"/> transform per side, and the lights re-homed under
        /// their own wing. A model without both hinge nodes never opens.
        /// </summary>
        void BuildWings(GameObject model)
        {
            Transform left = null, right = null;
            // Names are matched among all descendants, inactive ones too; with duplicates, the
            // last match wins.
            foreach (var t in model.GetComponentsInChildren<Transform>(true))
            {
                if (t.name == WingHingeLeft) left = t;
                else if (t.name == WingHingeRight) right = t;
            }
            if (left == null || right == null) return;
            wings = new[] { left, right };
            wingRest = new[] { left.localRotation, right.localRotation };
            // Opposite signs mirror the swing, so the wings open away from each other.
            wingSide = new float[] { -1f, 1f };

            // A strobe keeps its world position through the reparent.
            for (int k = 0; k < strobes.Length; k++)
            {
                var parent = strobes[k]?.Transform.parent;
                if (parent == null) continue;
                // A light goes under the left hinge when its side sign matches the side on which
                // the left hinge sits in the root's frame; reparenting keeps its world position.
                bool onLeft = Mathf.Sign(transform.InverseTransformPoint(left.position).x)
                    == Mathf.Sign(strobeSide[k]);
                parent.SetParent(onLeft ? left : right, true);
            }
        }

        /// <summary>A shot: hold the wings open.</summary>
        void WingsBusy()
        {
            // Each shot pushes the close time three seconds past the wing clock.
            if (wings.Length > 0) wingsUntil = wingClock + WingHoldSeconds;
        }

        /// <summary>The open/close, eased over <see cref="WingSwingSeconds"/>.</summary>
        void TickWings(float dt)
        {
            // Nothing moves while there are no wings or no elapsed time.
            if (wings.Length == 0 || dt <= 0f) return;
            wingClock += dt;

            float target = wingClock < wingsUntil ? 1f : 0f;
            // A settled wing needs no rotation write. Each tick moves openness by dt / 0.45, so a
            // full swing takes 0.45 s.
            if (Mathf.Approximately(wingOpen, target)) return;
            wingOpen = Mathf.MoveTowards(wingOpen, target, dt / WingSwingSeconds);

            // SmoothStep eases both ends: openness 0.5 gives 0.5, so 35°. The swing is applied on
            // top of the rest rotation.
            float angle = Mathf.SmoothStep(0f, 1f, wingOpen) * WingOpenDegrees;
            for (int k = 0; k < wings.Length; k++)
                wings[k].localRotation = Quaternion.AngleAxis(wingSide[k] * angle, Vector3.forward) * wingRest[k];
        }

        /// <summary>Hold the wings open, or shut, on their own, settling at once.</summary>
        public void SetWingsOpen(bool open)
        {
            // MaxValue keeps the wings open until told otherwise, and −1 closes them. Openness is
            // placed just short of the target so the settled check in TickWings fails, and one 1 s
            // tick finishes the move and writes the rotation; that tick also advances the wing
            // clock by a second.
            wingsUntil = open ? float.MaxValue : -1f;
            wingOpen = open ? 1 - 1e-3f : 1e-3f;
            TickWings(1f);
        }

        /// <summary>
        /// Sizes and positions here are in art pixels. Nozzles holds each nozzle's x along the hull
        /// sheet. The flame sheet holds the idle frames, then the thrust frames, in one row; the
        /// smoke sheet holds SmokeFrames stages.
        /// </summary>
        sealed class PixelArt
        {
            public string Hull;
            public string Flame;
            public string Smoke;
            public int Width;
            public int Height;
            public float[] Nozzles;
            public int FlameWidth;
            public int FlameHeight;
            public int IdleFrames;
            public int ThrustFrames;
            public int SmokeSize;
            public int SmokeFrames;
        }

        /// <summary>
        /// One pixel hull: a hull quad, a flame quad per nozzle, and a pool of smoke puffs, on sprites
        /// with their own materials.
        /// </summary>
        sealed class PixelSkin
        {
            /// <summary>
            /// One pooled smoke quad and its motion state.
            /// </summary>
            struct Puff
            {
                public MeshRenderer Renderer;

                /// <summary>Seconds since emission.</summary>
                public float Age;

                public Vector3 Drift;

                public bool Live;
            }

            /// <summary>
            /// Puffs are reused in ring order, so beyond 40 live puffs the oldest is overwritten.
            /// </summary>
            const int SmokePool = 40;

            const float SmokeLife = 0.85f;

            /// <summary>Puffs per second per nozzle, at full throttle.</summary>
            const float SmokeRate = 16f;

            static readonly int ColorId = Shader.PropertyToID("_Color");

            static readonly int MainTexStId = Shader.PropertyToID("_MainTex_ST");

            /// <summary>Smoke alpha, per life stage.</summary>
            static readonly float[] SmokeAlpha = { 0.95f, 0.85f, 0.7f, 0.55f, 0.4f };

            /// <summary>
            /// Static cache shared by all skins. A failed load is stored as null and retried on the
            /// next use.
            /// </summary>
            static readonly Dictionary<string, Texture2D> sheets = new Dictionary<string, Texture2D>();

            /// <summary>
            /// Every material Make created; Destroy kills them.
            /// </summary>
            readonly List<Material> materials = new List<Material>();

            readonly Puff[] puffs = new Puff[SmokePool];
            readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
            static Shader shader;
            readonly PixelArt art;
            readonly float unit;
            readonly Transform root;
            readonly Material hullMaterial;
            readonly Material smokeMaterial;
            readonly MeshRenderer[] flames;
            readonly Material[] flameMaterials;
            readonly Transform smokeRoot;
            readonly Vector3[] nozzleTips;
            float opacity = 1f;
            float throttle;
            float clock;
            float owed;
            int nextPuff;
            /// <summary>
            /// Each skin starts from the same seed, so every skin draws the same sequence of puff
            /// drifts.
            /// </summary>
            uint seed = 2166136261;

            public PixelSkin(Transform root, PixelArt art, float unit)
            {
                this.root = root;
                this.art = art;
                this.unit = unit;
                // Loaded once and shared by all skins.
                if (shader == null) shader = Resources.Load<Shader>("FxPixelSprite");

                // The queue orders passed are 2 for the hull, 1 for flames and 0 for smoke.
                hullMaterial = Make(art.Hull, 2);
                Quad("Pixel Hull", root, hullMaterial).transform.localScale =
                    new Vector3(art.Width * unit, 1f, art.Height * unit);

                int frames = art.IdleFrames + art.ThrustFrames;
                flames = new MeshRenderer[art.Nozzles.Length];
                flameMaterials = new Material[art.Nozzles.Length];
                nozzleTips = new Vector3[art.Nozzles.Length];
                // The rear edge of the hull quad. A nozzle's x is its column minus half the sheet
                // width: 21.5 on a 48-wide bat gives −2.5 units.
                float behind = -art.Height * 0.5f * unit;
                for (int k = 0; k < art.Nozzles.Length; k++)
                {
                    float x = (art.Nozzles[k] - art.Width * 0.5f) * unit;
                    var material = Make(art.Flame, 1);
                    // Tiling shows one frame of the strip; the bat's 2 + 4 frames make each frame
                    // 1/6 wide.
                    material.SetVector(MainTexStId, new Vector4(1f / frames, 1f, 0f, 0f));
                    flameMaterials[k] = material;
                    var flame = Quad($"Pixel Flame {k}", root, material);
                    flame.transform.localScale = new Vector3(art.FlameWidth * unit, 1f, art.FlameHeight * unit);
                    // The flame sits just below the hull plane, centred half its height behind the
                    // rear edge.
                    flame.transform.localPosition = new Vector3(x, -0.01f,
                        behind - art.FlameHeight * 0.5f * unit);
                    flames[k] = flame;
                    // Puffs start 0.6 of the flame height behind the rear edge, inside the flame's
                    // span: 4.8 units back on an 8-unit flame.
                    nozzleTips[k] = new Vector3(x, -0.05f, behind - art.FlameHeight * 0.6f * unit);
                }

                smokeMaterial = Make(art.Smoke, 0);
                smokeRoot = new GameObject("Pixel Smoke").transform;
                smokeRoot.SetParent(root, false);
                for (int k = 0; k < SmokePool; k++)
                {
                    var puff = Quad("Puff", smokeRoot, smokeMaterial);
                    puff.transform.localScale = new Vector3(art.SmokeSize * unit, 1f, art.SmokeSize * unit);
                    // Puffs stay disabled until Emit uses them.
                    puff.enabled = false;
                    puffs[k] = new Puff { Renderer = puff };
                }
            }

            Material Make(string sheet, int order)
            {
                // A sheet is loaded once and cached under its path.
                if (!sheets.TryGetValue(sheet, out var texture) || texture == null)
                {
                    texture = Resources.Load<Texture2D>(sheet);
                    if (texture == null) Debug.LogError($"[fx] pixel sheet Resources/{sheet} missing");
                    else
                    {
                        // Point filtering and clamping keep the pixels hard-edged and stop frames
                        // from bleeding into neighbours.
                        texture.filterMode = FilterMode.Point;
                        texture.wrapMode = TextureWrapMode.Clamp;
                    }
                    sheets[sheet] = texture;
                }
                var material = new Material(shader)
                {
                    name = $"Fx Pixel {sheet}",
                    hideFlags = HideFlags.DontSave,
                    renderQueue = FxGlobals.Queue(order),
                };
                material.SetTexture("_MainTex", texture);
                materials.Add(material);
                return material;
            }

            static MeshRenderer Quad(string name, Transform parent, Material material)
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent, false);
                go.AddComponent<MeshFilter>().sharedMesh = FxMeshes.FlatQuad;
                var renderer = go.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = material;
                renderer.shadowCastingMode = ShadowCastingMode.Off;
                renderer.receiveShadows = false;
                renderer.lightProbeUsage = LightProbeUsage.Off;
                renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
                return renderer;
            }

            /// <summary>The cloak's whole trick: hull and flames fade, and the smoke with them.</summary>
            public void SetOpacity(float value)
            {
                // The value is kept so Tick can fade the smoke with the hull.
                opacity = value;
                hullMaterial.SetVector(ColorId, new Vector4(1, 1, 1, value));
                foreach (var m in flameMaterials) m.SetVector(ColorId, new Vector4(1, 1, 1, value));
            }

            /// <summary>The flame frames: 6 fps idle, 10–20 fps under power.</summary>
            public void Thrust(float value, float elapsed)
            {
                // Only stored; Tick picks frames from this absolute time instead of summing dt.
                throttle = Mathf.Clamp01(value);
                clock = elapsed;
            }

            /// <summary>
            /// The flames change frame by clock; the smoke emitter carries what it owes between frames,
            /// and the puffs drift and age by <paramref name="dt"/>.
            /// </summary>
            public void Tick(float dt)
            {
                int frames = art.IdleFrames + art.ThrustFrames;
                // Throttle below 0.08 counts as idle: idle frames, no smoke, and any owed smoke is
                // dropped.
                bool idle = throttle < 0.08f;
                for (int k = 0; k < flames.Length; k++)
                {
                    // Idle plays at 6 fps offset by the nozzle index; under power the rate climbs
                    // from 10 to 20 fps with throttle, offset by twice the index, inside the
                    // frames after the idle ones. Throttle 0.5 at clock 1.0 on nozzle 0 gives 15 →
                    // 15 % 4 = 3 → frame 5 of 6.
                    int frame = idle
                        ? (int)(clock * 6f + k) % art.IdleFrames
                        : art.IdleFrames + (int)(clock * (10f + 10f * throttle) + k * 2) % art.ThrustFrames;
                    flameMaterials[k].SetVector(MainTexStId,
                        new Vector4(1f / frames, 1f, frame / (float)frames, 0f));
                }

                // The puffs live in world space
                smokeRoot.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
                // The owed fraction carries between frames: full throttle with two nozzles at dt
                // 0.016 owes 0.512 per frame, so a puff every second frame. Nozzles take turns by
                // puff count.
                if (!idle)
                {
                    owed += dt * SmokeRate * throttle * flames.Length;
                    while (owed >= 1f) { owed--; Emit(nextPuff % flames.Length); }
                }
                else owed = 0f;

                for (int k = 0; k < puffs.Length; k++)
                {
                    ref var puff = ref puffs[k];
                    if (!puff.Live) continue;
                    puff.Age += dt;
                    if (puff.Age >= SmokeLife)
                    {
                        puff.Live = false;
                        puff.Renderer.enabled = false;
                        continue;
                    }
                    puff.Renderer.transform.position += puff.Drift * dt;
                    // The life stage picks both the sheet frame and the alpha: age 0.4 of 0.85
                    // with 5 frames gives stage 2, alpha 0.7 × opacity. SmokeAlpha has five
                    // entries, so SmokeFrames must not exceed five.
                    int stage = Mathf.Min(art.SmokeFrames - 1, (int)(puff.Age / SmokeLife * art.SmokeFrames));
                    // A property block per renderer keeps one puff's frame and alpha off the
                    // shared smoke material.
                    puff.Renderer.GetPropertyBlock(block);
                    block.SetVector(MainTexStId,
                        new Vector4(1f / art.SmokeFrames, 1f, stage / (float)art.SmokeFrames, 0f));
                    block.SetVector(ColorId, new Vector4(1f, 1f, 1f, SmokeAlpha[stage] * opacity));
                    puff.Renderer.SetPropertyBlock(block);
                }
            }

            void Emit(int nozzle)
            {
                // Round to the pixel grid, so puffs don't sit a fraction of a pixel apart.
                ref var puff = ref puffs[nextPuff % puffs.Length];
                // The same counter picks the pool slot here and the nozzle in Tick.
                nextPuff++;
                var p = root.TransformPoint(nozzleTips[nozzle]);
                p.x = Mathf.Round(p.x / unit) * unit;
                p.z = Mathf.Round(p.z / unit) * unit;
                // The ship's backward direction flattened to the ground, and its horizontal
                // perpendicular. Drift is 2–4 pixels per second backward plus up to ±1.5 sideways.
                var back = -root.forward;
                back.y = 0f;
                var side = new Vector3(back.z, 0f, -back.x);
                puff.Drift = (back * (2f + Next() * 2f) + side * ((Next() - 0.5f) * 3f)) * unit;
                puff.Age = 0f;
                puff.Live = true;
                var tf = puff.Renderer.transform;
                tf.position = p;
                // A puff takes the ship's heading when emitted and keeps it while drifting.
                tf.rotation = Quaternion.Euler(0f, root.eulerAngles.y, 0f);
                puff.Renderer.enabled = true;
            }

            /// <summary>Xorshift, in [0,1).</summary>
            float Next()
            {
                // Xorshift shifts of 13, 17 and 5; the low 24 bits divided by 2^24 give a value in
                // [0, 1).
                seed ^= seed << 13;
                seed ^= seed >> 17;
                seed ^= seed << 5;
                return (seed & 0xFFFFFF) / 16777216f;
            }

            /// <summary>
            /// Only materials are killed; cached textures stay for later skins.
            /// </summary>
            public void Destroy()
            {
                foreach (var m in materials) FxGlobals.Kill(m);
                materials.Clear();
            }
        }

        /// <summary>
        /// The fields match the StrobeStyles constructor arguments; Alternate is null for
        /// single-colour styles.
        /// </summary>
        readonly struct StrobeStyle
        {
            public readonly string Colour;
            public readonly float Rate;
            public readonly float Duty;
            public readonly float Size;
            public readonly bool Soft;
            public readonly string Alternate;

            public StrobeStyle(string colour, float rate, float duty, float size, bool soft, string alternate = null)
            {
                Colour = colour;
                Rate = rate;
                Duty = duty;
                Size = size;
                Soft = soft;
                Alternate = alternate;
            }
        }
    }
}
