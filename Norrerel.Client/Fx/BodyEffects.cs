/*
 * Turns a bitmask of carried effect kinds into particle emitters around one combatant. BitOf or
 * BitsOf build the mask, and Set switches emitters on or off, creating an emitter from the Styles
 * table the first time its kind lights. Update must then run every frame: it fades each emitter's
 * level, ages and moves its motes and smoke puffs, spawns new ones at a rate set by the level, and
 * uploads the batches. Emitters are kept until Destroy, so a kind turned off keeps its pool for
 * reuse. Motes are born at surface points sampled once in the constructor, in the combatant's
 * local space.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// Effects the combatant is carrying, drawn as motes emitted from her body. One emitter per
    /// carried effect, so that "poisoned and on fire" shows both side by side.
    ///
    /// To add one: a Style below.
    ///
    /// They are drawn in the combatant's parent space rather than inside the model, so motes already
    /// out keep going where they were until their life is over.
    /// </summary>
    public sealed class BodyEffects
    {
        /// <summary>
        /// Per-kind look and motion, built only through S. A mote's colour runs through Hot, Mid
        /// and Cool as it ages. Pool sizes its ring of motes and Life is the base lifetime in
        /// seconds. Size and Speed are multiplied by ScaleOf, and Aspect stretches the billboard's
        /// height.
        /// </summary>
        private sealed class Style
        {
            public Color Hot, Mid, Cool;
            public Motion Motion;
            public int Pool;
            /// <summary>
            /// Drag is the share of velocity removed per second in StepMotes. Ember is the chance
            /// that a mote is spawned short-lived, small and fast.
            /// </summary>
            public float Life, Size, Speed, Aspect = 1f, Drag;
            public float Ember;
            /// <summary>
            /// Attached motes keep body-local positions and are converted only when drawn. Spot
            /// confines births to a patch around SpotAt and caps the scale at SpotReach.
            /// </summary>
            public bool Attached;
            public bool Spot;
            /// <summary>Smoke given off alongside the motes. It is never attached, so it stays where
            /// it was emitted and thins out behind her.</summary>
            public Color Smoke;
            /// <summary>
            /// A SmokePool of zero means no smoke batch is created at all.
            /// </summary>
            public int SmokePool;
            public float SmokeAlpha;
            public float SmokeSize = 0.25f;
            /// <summary>
            /// Light, LightStrength and Pulse feed Glow only while BodyLight is true.
            /// </summary>
            public Color Light;
            public float LightStrength;
            public Pulse Pulse;
        }
        /// <summary>
        /// Motion chooses a mote's starting velocity in EmitMote. Spiral instead recomputes the
        /// step from the mote's offset to centre every frame.
        /// </summary>
        private enum Motion { Rise, Fall, Crackle, Spiral, Shard, Inward, Trail }
        /// <summary>
        /// Flicker follows Perlin noise and Throb a sine wave. Both are offset by the emitter's
        /// index in live.
        /// </summary>
        private enum Pulse { Steady, Flicker, Throb }

        // Size is a share of the body's reach.
        static readonly Dictionary<string, Style> Styles = new Dictionary<string, Style>
        {
            ["burn"]    = S("#fff2c4", "#ff8a24", "#c8280a", Motion.Rise,    18, 0.55f, 0.16f, 0.8f, "#ff5a14", 0f,    Pulse.Flicker, aspect: 1.65f, drag: 1.8f, ember: 0.25f, smoke: "#2a1c16", smokePool: 6, smokeAlpha: 0.4f, smokeSize: 0.3f, spot: true),
            ["slow"]    = S("#ffffff", "#aee8ff", "#3c8cff", Motion.Fall,    26, 1.0f, 0.07f, 0.18f, "#5cc8ff", 0.55f, Pulse.Steady, attached: true),
            ["stun"]    = S("#ffffff", "#fff6a0", "#ffd23c", Motion.Crackle, 22, 0.12f,0.11f, 0f,    "#ffd23c", 0.6f,  Pulse.Flicker, attached: true),
            ["blind"]   = S("#f0e0ff", "#a070ff", "#4a1aa0", Motion.Rise,    14, 1.2f, 0.09f, 0.15f, "#7a3cff", 0.35f, Pulse.Steady, drag: 0.8f, smoke: "#3a1060", smokePool: 10, smokeAlpha: 0.5f, smokeSize: 0.32f),
            ["root"]    = S("#eaffd8", "#7ac83c", "#2a6a14", Motion.Spiral,  24, 1.1f, 0.07f, 0.22f, "#7ac83c", 0.4f,  Pulse.Steady, attached: true),
            ["taunt"]   = S("#ffd0d0", "#ff2a2a", "#801010", Motion.Rise,    20, 0.5f, 0.09f, 0.7f,  "#ff2a2a", 0.7f,  Pulse.Throb,   drag: 1.2f),
            ["hex"]     = S("#ffd6e0", "#ff2a5a", "#801040", Motion.Spiral,  24, 0.9f, 0.08f, 0.35f, "#ff2a5a", 0.5f,  Pulse.Throb,   attached: true),
            ["expose"]  = S("#ffe0e8", "#ff4a7a", "#802040", Motion.Shard,   16, 0.35f,0.06f, 1.1f,  "#ff4a7a", 0.3f,  Pulse.Flicker, drag: 3f),
            ["breach"]  = S("#e0f0ff", "#4a8aff", "#203080", Motion.Shard,   16, 0.35f,0.06f, 1.1f,  "#4a8aff", 0.3f,  Pulse.Flicker, drag: 3f),
            ["weaken"]  = S("#e8e8e8", "#9a9aa8", "#404048", Motion.Fall,    18, 1.1f, 0.06f, 0.15f, "#9a9aa8", 0.15f, Pulse.Steady, smoke: "#303038", smokePool: 6, smokeAlpha: 0.3f),
            ["dull"]    = S("#e0e0e8", "#8a8aa0", "#383850", Motion.Fall,    18, 1.1f, 0.06f, 0.15f, "#8a8aa0", 0.15f, Pulse.Steady, smoke: "#2c2c40", smokePool: 6, smokeAlpha: 0.3f),
            ["guard"]   = S("#fff6dc", "#ffc83c", "#a06010", Motion.Crackle, 30, 0.5f, 0.08f, 0f,    "#ffc83c", 0.45f, Pulse.Throb,  attached: true),
            ["immune"]  = S("#ffffff", "#e0f0ff", "#88b8ff", Motion.Crackle, 30, 0.5f, 0.08f, 0f,    "#c8e8ff", 0.55f, Pulse.Throb,  attached: true),
            ["empower"] = S("#fff0d0", "#ff9a2a", "#803000", Motion.Rise,    20, 0.6f, 0.08f, 0.6f,  "#ff9a2a", 0.4f,  Pulse.Throb,   drag: 1.2f),
            ["stance"]  = S("#dcfff8", "#2ae0c8", "#0a6050", Motion.Spiral,  22, 0.9f, 0.07f, 0.4f,  "#2ae0c8", 0.3f,  Pulse.Steady, attached: true),
            ["leech"]   = S("#ffd8dc", "#d8283c", "#600010", Motion.Inward,  18, 0.5f, 0.07f, 1.0f,  "#d8283c", 0.3f,  Pulse.Throb,   attached: true),
            ["haste"]   = S("#ffffff", "#8ae8ff", "#2060a0", Motion.Trail,   30, 0.4f, 0.09f, 0f,    "#8ae8ff", 0.25f, Pulse.Steady),
            ["mend"]    = S("#e2ffe6", "#3cff7a", "#0a6020", Motion.Rise,    20, 0.9f, 0.07f, 0.35f, "#3cff7a", 0.35f, Pulse.Throb,   drag: 0.6f),
            ["regen"]   = S("#e2ffe6", "#3cff7a", "#0a6020", Motion.Rise,    14, 0.9f, 0.06f, 0.3f,  "#3cff7a", 0.25f, Pulse.Throb,   drag: 0.6f),
            ["charge"]  = S("#e6f8ff", "#3cc8ff", "#1060a0", Motion.Crackle, 20, 0.15f,0.09f, 0f,    "#3cc8ff", 0.4f,  Pulse.Flicker, attached: true),
        };

        /// <summary>None of the carried effects lights her yet. The lights are computed either way,
        /// so turning it back on is a question of taste rather than of code.</summary>
        static readonly bool BodyLight = false;

        /// <summary>
        /// Positional arguments follow the order Hot, Mid, Cool, motion, pool, life, size, speed,
        /// light colour, light strength, pulse. The named ones default to a style with no smoke,
        /// unattached, with no drag, ember or spot.
        /// </summary>
        static Style S(string hot, string mid, string cool, Motion motion, int pool, float life,
                       float size, float speed, string light, float lightStrength, Pulse pulse,
                       float aspect = 1f, float drag = 0f, float ember = 0f, bool attached = false,
                       string smoke = null, int smokePool = 0, float smokeAlpha = 0f, float smokeSize = 0.25f,
                       bool spot = false)
            => new Style { Hot = FxColor.Linear(hot), Mid = FxColor.Linear(mid), Cool = FxColor.Linear(cool),
                           Motion = motion, Pool = pool, Life = life, Size = size, Speed = speed, Aspect = aspect,
                           Drag = drag, Ember = ember, Attached = attached, Spot = spot, Smoke = smoke == null ? new Color() : FxColor.Linear(smoke),
                           SmokePool = smokePool, SmokeAlpha = smokeAlpha, SmokeSize = smokeSize,
                           Light = FxColor.Linear(light), LightStrength = lightStrength, Pulse = pulse };

        /// <summary>Whether a carried effect of this kind draws anything.</summary>
        public static bool Shows(string kind) => kind != null && Styles.ContainsKey(kind);

        /// <summary>The EffectKinds index is the bit.</summary>
        public static int BitOf(string kind)
        {
            // Kinds that are not found, and indices of 31 or more, give 0, so the mask never
            // reaches the sign bit. For example, index 3 gives 8.
            int i = Norrerel.Shared.Rules.EffectKinds.IndexOf(kind);
            return i >= 0 && i < 31 ? 1 << i : 0;
        }

        /// <summary>
        /// Builds the same mask as BitOf from rows: each row's K is the bit index, and rows whose D
        /// is in BareEffects are skipped. A null list gives 0, indices outside 0 to 30 are dropped,
        /// and a repeated kind just sets the same bit again.
        /// </summary>
        public static int BitsOf(IReadOnlyList<Norrerel.Shared.EffectView> rows)
        {
            int bits = 0;
            if (rows == null) return 0;
            for (int i = 0; i < rows.Count; i++)
                if (!Norrerel.Shared.Rules.BareEffects.Contains(rows[i].D))
                {
                    int k = (int)rows[i].K;
                    if (k >= 0 && k < 31) bits |= 1 << k;
                }
            return bits;
        }

        /// <summary>
        /// Sum of the emitters' light, scaled so its largest channel is at most 1. It stays black
        /// while BodyLight is false.
        /// </summary>
        public Color Glow { get; private set; }

        /// <summary>
        /// body is the combatant's root and space is its parent, or the root itself when there is
        /// no parent. Motes that are not attached are stored in space coordinates.
        /// </summary>
        readonly Transform body, space;
        readonly Vector3[] points;  // the sampled surface, in the combatant's local space
        /// <summary>
        /// Average of the sampled points. It is the pivot for Spiral, Shard and Inward motion.
        /// </summary>
        readonly Vector3 centre;
        /// <summary>
        /// At least 4 units. It scales every speed and size, with spot styles capped through
        /// ScaleOf.
        /// </summary>
        readonly float reach;

        /// <summary>
        /// Seconds accumulated by Update. It drives only the light pulse.
        /// </summary>
        float clock;

        const int SurfacePoints = 96;
        /// <summary>
        /// Seconds for Level to climb from 0 to 1 and fall from 1 to 0. At 60 frames a second,
        /// fading in takes about 15 frames.
        /// </summary>
        const float FadeIn = 0.25f, FadeOut = 0.5f;

        /// <summary>The largest scale a spot style emits at.</summary>
        const float SpotReach = 7f;

        /// <summary>
        /// The surface is sampled once, so later changes to the mesh or pose are not seen.
        /// </summary>
        public BodyEffects(Transform root, GameObject model, Vector3 size)
        {
            body = root;
            space = root.parent != null ? root.parent : root;
            // For example, a size of (2, 3, 6) gives 6, and any size under 4 in both x and z gives
            // 4.
            reach = Mathf.Max(4f, Mathf.Max(size.x, size.z));  // the wider horizontal extent of the body
            points = SamplePoints(root, model, size);
            Vector3 mid = Vector3.zero;
            foreach (Vector3 p in points) mid += p;
            // SamplePoints returns at least one point, so the Max only guards the division.
            centre = mid / Mathf.Max(1, points.Length);
        }

        /// <summary>
        /// Walks every known kind up to index 30 and applies its bit. Kinds with no Style never get
        /// an emitter. An emitter that already exists only has On flipped, so its Level fades
        /// rather than jumping.
        /// </summary>
        public void Set(int bits)
        {
            for (int i = 0; i < Norrerel.Shared.Rules.EffectKinds.Count && i < 31; i++)
            {
                bool on = (bits & (1 << i)) != 0;
                string kind = Norrerel.Shared.Rules.EffectKinds[i];
                Emitter e;
                if (emitters.TryGetValue(kind, out e))
                {
                    // Re-read at ignition rather than at creation: she may have moved since.
                    if (on && !e.On && e.Level <= 0f && !e.Any)
                        e.SpotAt = SurfacePoint();
                    e.On = on;
                }
                else if (on && Styles.TryGetValue(kind, out Style s))
                    Make(kind, s).On = true;
            }
        }

        /// <summary>
        /// Holds the same emitters as live. This one is for lookup by kind; live gives the order
        /// Update walks, and the position in that order offsets the pulse.
        /// </summary>
        readonly Dictionary<string, Emitter> emitters = new Dictionary<string, Emitter>();
        readonly List<Emitter> live = new List<Emitter>();

        Emitter Make(string kind, Style style)
        {
            // FxGlobals.Low halves both pools, with floors of 4 motes and 2 puffs. For example,
            // burn's 18 motes and 6 puffs become 9 and 3.
            bool low = FxGlobals.Low;
            var e = new Emitter
            {
                Style = style,
                Pool = new Mote[Mathf.Max(4, low ? style.Pool / 2 : style.Pool)],
                Puffs = new Mote[style.SmokePool > 0 ? Mathf.Max(2, low ? style.SmokePool / 2 : style.SmokePool) : 0],
                SpotAt = SurfacePoint(),
            };
            // Each emitter gets its own materials, which Destroy kills along with the batches.
            Material m = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 6, true, true, false, false, 0.9f);
            e.Motes = new QuadBatch("Fx Body " + kind, space, m, e.Pool.Length);
            // Every slot starts hidden and is uploaded once, so nothing shows before the first
            // mote is emitted.
            for (int i = 0; i < e.Pool.Length; i++) e.Motes.Hide(i);
            e.Motes.Upload();
            if (e.Puffs.Length > 0)
            {
                Material s = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Alpha, 5, true, true, false, false, 0.9f);
                e.Smoke = new QuadBatch("Fx Body " + kind + " Smoke", space, s, e.Puffs.Length);
                for (int i = 0; i < e.Puffs.Length; i++) e.Smoke.Hide(i);
                e.Smoke.Upload();
            }
            // Nothing removes an emitter from either collection before Destroy.
            emitters[kind] = e; live.Add(e);
            return e;
        }

        public void Update(float dt)
        {
            clock += dt;
            Color glow = Color.black;
            // Emit only while her body is shown; the motes already out keep going either way.
            bool front = body.gameObject.activeInHierarchy;

            for (int n = 0; n < live.Count; n++)
            {
                Emitter e = live[n];
                // Level moves toward On by dt / FadeIn or dt / FadeOut and is clamped to the range
                // 0 to 1.
                e.Level = e.On ? Mathf.Min(1f, e.Level + dt / FadeIn) : Mathf.Max(0f, e.Level - dt / FadeOut);
                // A fully idle emitter drops any fraction of a mote it was owed, so it does not
                // emit an extra one on its next ignition.
                if (e.Level <= 0f && !e.Any) { e.Owed = e.OwedPuff = 0f; continue; }
                Style s = e.Style;

                // The non-short-circuit | makes sure both pools are stepped even when the motes
                // already report something live.
                bool any = StepMotes(e, dt) |
                           StepSmoke(e, dt);
                if (e.Level > 0f && front)
                {
                    // Aims at 90% of the pool being replaced each Life. For example, burn at full
                    // level emits 18 / 0.55 × 0.9 ≈ 29.5 motes a second. The loop emits several
                    // motes in one frame when dt is large.
                    e.Owed += e.Pool.Length / s.Life * 0.9f * e.Level * dt;
                    while (e.Owed >= 1f) { e.Owed -= 1f; EmitMote(e); any = true; }
                    if (e.Puffs.Length > 0)
                    {
                        // Smoke uses the fixed SmokeLife instead of the style's Life. For example,
                        // burn's 6 puffs give 6 / 1.3 × 0.8 ≈ 3.7 puffs a second.
                        e.OwedPuff += e.Puffs.Length / SmokeLife * 0.8f * e.Level * dt;
                        while (e.OwedPuff >= 1f) { e.OwedPuff -= 1f; EmitPuff(e); any = true; }
                    }
                }
                // Also uploads when something was live last frame, so the frame in which the last
                // mote is hidden still reaches the batch.
                if (any || e.Any) { e.Motes.Upload(); e.Smoke?.Upload(); }
                // Any is kept for the next frame's idle check and for Set's decision about whether
                // to pick a new spot.
                e.Any = any;

                if (BodyLight)
                {
                    // Flicker ranges from 0.75 to 1, Throb from 0.3 to 1, and Steady stays at 1.
                    float pulse = s.Pulse == Pulse.Flicker ? 0.75f + 0.25f * Mathf.PerlinNoise(clock * 9f, n * 3.1f)
                                : s.Pulse == Pulse.Throb    ? 0.65f + 0.35f * Mathf.Sin(clock * 6f + n)
                                : 1f;
                    glow += s.Light * (s.LightStrength * e.Level * pulse);
                }
            }

            // For example, a glow of (1.5, 0.6, 0.3) becomes (1, 0.4, 0.2).
            float m = Mathf.Max(glow.r, Mathf.Max(glow.g, glow.b));
            Glow = m > 1f ? glow / m : glow;  // keep hue when clamping
        }


        /// <summary>Where a mote is drawn: attached motes are kept body-local and follow her, the
        /// rest are already in the parent's space and stay where they were emitted.</summary>
        Vector3 Shown(Emitter e, Vector3 p)
            => !e.Style.Attached ? p : space.InverseTransformPoint(body.TransformPoint(p));

        /// <summary>
        /// Returns whether any slot was live at the start of this step. A mote that expires this
        /// frame is hidden but still counts as live.
        /// </summary>
        bool StepMotes(Emitter e, float dt)
        {
            Style s = e.Style;
            bool any = false;
            for (int n = 0; n < e.Pool.Length; n++)
            {
                ref Mote m = ref e.Pool[n];
                // A Life of zero or less marks a free slot.
                if (m.Life <= 0f) continue;
                any = true;
                m.Life -= dt;
                if (m.Life <= 0f) { e.Motes.Hide(n); continue; }
                if (s.Motion == Motion.Spiral)
                {
                    // A spiral mote's step comes from its offset to centre, not from Velocity, so
                    // its sideways speed grows with distance from the centre.
                    Vector3 off = m.Position - centre;
                    Vector3 spin = new Vector3(-off.z, 0f, off.x) * (s.Speed * 4f);  // orbit, slowly lifting
                    m.Position += (spin + Vector3.up * reach * s.Speed * 0.5f) * dt;
                }
                else m.Position += m.Velocity * dt;
                // Drag is applied as a per-frame multiplier clamped at zero. For example, drag 3
                // at dt 0.016 keeps about 95% of the velocity each frame.
                if (s.Drag > 0f) m.Velocity *= Mathf.Max(0f, 1f - s.Drag * dt);

                // age runs from 0 at birth to 1 at death.
                float age = 1f - m.Life / m.Max;
                // The colour ramps from Hot to Mid over the first 35% of life, then from Mid to
                // Cool.
                Color c = age < 0.35f ? Color.Lerp(s.Hot, s.Mid, age / 0.35f)
                                      : Color.Lerp(s.Mid, s.Cool, (age - 0.35f) / 0.65f);
                // The size grows from 55% to full over the first 20% of life, then shrinks to 35%.
                float size = m.Size * (age < 0.2f ? Mathf.Lerp(0.55f, 1f, age / 0.2f)
                                                  : Mathf.Lerp(1f, 0.35f, (age - 0.2f) / 0.8f));
                // Fades in over the first 8% of life, then out linearly. For example, age 0.5
                // gives an alpha of 0.475.
                float alpha = Mathf.Clamp01(age / 0.08f) * (1f - age) * 0.95f;
                if (s.Motion == Motion.Crackle && Random.value < 0.3f) alpha *= 0.3f;  // arcs flicker
                float width = size, height = size * s.Aspect;
                e.Motes.SetBillboard(n, Shown(e, m.Position), width, height,
                                     new Color(c.r, c.g, c.b, alpha));
            }
            return any;
        }

        /// <summary>How long a puff of smoke lasts.</summary>
        const float SmokeLife = 1.3f;

        /// <summary>
        /// Puffs are always in parent space and have no drag. Each grows from 0.6 to 2 times its
        /// size as it ages.
        /// </summary>
        bool StepSmoke(Emitter e, float dt)
        {
            Style s = e.Style;
            bool any = false;
            for (int n = 0; n < e.Puffs.Length; n++)
            {
                ref Mote m = ref e.Puffs[n];
                if (m.Life <= 0f) continue;
                any = true;
                m.Life -= dt;
                if (m.Life <= 0f) { e.Smoke.Hide(n); continue; }
                m.Position += m.Velocity * dt;
                float age = 1f - m.Life / m.Max;
                float size = m.Size * (0.6f + age * 1.4f);  // puffier
                // Fades in over the first 20% of life, with the peak scaled by SmokeAlpha.
                float alpha = Mathf.Clamp01(age / 0.2f) * (1f - age) * s.SmokeAlpha;
                e.Smoke.SetBillboard(n, m.Position, size, size,
                                     new Color(s.Smoke.r, s.Smoke.g, s.Smoke.b, alpha));
            }
            return any;
        }

        /// <summary>A random point of the sampled surface.</summary>
        Vector3 SurfacePoint() => points[Random.Range(0, points.Length)];

        /// <summary>
        /// For example, a spot style on a reach of 10 emits at scale 7, and a reach of 4 stays at
        /// 4.
        /// </summary>
        float ScaleOf(Style s) => s.Spot ? Mathf.Min(reach, SpotReach) : reach;

        /// <summary>Where a spawned mote starts: the sampled surface for a body-wide style, and a
        /// small patch around the point read at ignition for a spot one.</summary>
        Vector3 BirthPoint(Emitter e)
        {
            // The patch is 7% of the scale wide. At scale 7, births fall within ±0.245
            // horizontally and up to 0.245 above SpotAt.
            if (!e.Style.Spot) return SurfacePoint();
            float s = ScaleOf(e.Style) * 0.07f;
            return e.SpotAt + new Vector3((Random.value - 0.5f) * s,
                                          Random.value * s * 0.5f,
                                          (Random.value - 0.5f) * s);
        }

        void EmitMote(Emitter e)
        {
            Style s = e.Style;
            // Slots are reused in ring order, so a slot that is still live is overwritten once the
            // ring wraps.
            int n = e.Next; e.Next = (e.Next + 1) % e.Pool.Length;
            ref Mote m = ref e.Pool[n];
            Vector3 at = BirthPoint(e);
            float scale = ScaleOf(s);
            // pace is the base speed before the Motion factors. For example, burn at scale 7 gives
            // 7 × 0.8 = 5.6, and it rises at 0.7 to 1.3 times that.
            float pace = scale * s.Speed;
            Vector3 drift = new Vector3(Random.value - 0.5f, 0f, Random.value - 0.5f);
            switch (s.Motion)
            {
                case Motion.Rise:    m.Velocity = drift * pace * 0.3f + Vector3.up * pace * (0.7f + Random.value * 0.6f); break;
                // Falling motes start 15% of reach above their surface point.
                case Motion.Fall:    at += Vector3.up * reach * 0.15f; m.Velocity = drift * pace * 0.6f + Vector3.down * pace * (0.6f + Random.value * 0.6f); break;
                case Motion.Shard:   // outward off the surface, and upward
                    // Shards are forced upward by taking the absolute height and adding 10% of
                    // reach.
                    Vector3 outward = at - centre; outward.y = Mathf.Abs(outward.y) + reach * 0.1f;
                    m.Velocity = (outward.normalized + drift * 0.6f) * pace; break;
                case Motion.Inward:  // pulled in towards her from around her body
                    Vector3 towards = (at - centre).normalized;
                    // Guards a birth point at the centre, which would otherwise give no direction.
                    if (towards.sqrMagnitude < 0.01f) towards = Vector3.forward;
                    at += towards * (reach * 0.6f); m.Velocity = -towards * pace; break;
                default:             m.Velocity = Vector3.zero; break;  // Crackle, Spiral and Trail do not drift on their own
            }
            // 'Attached' keeps the point body-local, so it moves with her. Otherwise the point is
            // put in the parent's space now and stays where it has landed.
            m.Position = s.Attached ? at : space.InverseTransformPoint(body.TransformPoint(at));
            // The velocity is converted as well, so its direction still matches the position's
            // space.
            if (!s.Attached) m.Velocity = space.InverseTransformDirection(body.TransformDirection(m.Velocity));
            bool big = s.Ember > 0f && Random.value < s.Ember;  // a minority sent much further
            // A big mote lives 0.45 times as long, is 0.3 of the style's size, and moves 1.6 times
            // as fast. For example, burn's ordinary motes live 0.385 to 0.66 seconds and its big
            // ones 0.17 to 0.30 seconds.
            m.Max = m.Life = (big ? 0.45f : 1f) * s.Life * (0.7f + Random.value * 0.5f);
            m.Size = scale * (big ? s.Size * 0.3f : s.Size * (0.75f + Random.value * 0.5f));
            if (big) m.Velocity *= 1.6f;
        }

        /// <summary>
        /// Reuses BirthPoint, so a spot style's smoke rises from the same patch as its motes. Puffs
        /// are stored in parent space and stay where they were emitted.
        /// </summary>
        void EmitPuff(Emitter e)
        {
            Style s = e.Style;
            // Same ring order as the motes, over the puff pool.
            int n = e.NextPuff; e.NextPuff = (e.NextPuff + 1) % e.Puffs.Length;
            ref Mote m = ref e.Puffs[n];
            float scale = ScaleOf(s);
            // A little above where the motes start: it rises off them.
            m.Position = space.InverseTransformPoint(body.TransformPoint(BirthPoint(e) + Vector3.up * scale * 0.15f));
            m.Velocity = new Vector3((Random.value - 0.5f) * scale * 0.15f, scale * (0.35f + Random.value * 0.25f),
                                     (Random.value - 0.5f) * scale * 0.15f);
            m.Max = m.Life = SmokeLife * (0.7f + Random.value * 0.5f);
            m.Size = scale * s.SmokeSize * (0.9f + Random.value * 0.5f);
        }

        /// <summary>
        /// Resets every emitter but keeps its batches. A later Set relights it, and because Level
        /// is 0 and Any is false, it reads a fresh SpotAt.
        /// </summary>
        public void Clear()
        {
            foreach (Emitter e in live)
            {
                e.On = false; e.Level = e.Owed = e.OwedPuff = 0f;
                for (int n = 0; n < e.Pool.Length; n++) { e.Pool[n].Life = 0f; e.Motes.Hide(n); }
                for (int n = 0; n < e.Puffs.Length; n++) { e.Puffs[n].Life = 0f; e.Smoke.Hide(n); }
                e.Motes.Upload(); e.Smoke?.Upload(); e.Any = false;
            }
            Glow = Color.black;
        }

        /// <summary>Up to <see cref="SurfacePoints"/> vertices of the model's upper half, mapped into
        /// the combatant's local space; or a scatter built from the size if no mesh is readable.</summary>
        static Vector3[] SamplePoints(Transform root, GameObject model, Vector3 size)
        {
            var vertices = new List<Vector3>();
            Matrix4x4 toLocal = root.worldToLocalMatrix;
            // Inactive children are searched too, and a null model gives no renderers.
            foreach (Renderer r in model != null ? model.GetComponentsInChildren<Renderer>(true) : new Renderer[0])
            {
                var skinned = r as SkinnedMeshRenderer;
                Mesh mesh = skinned != null ? skinned.sharedMesh
                          : r.GetComponent<MeshFilter>() != null ? r.GetComponent<MeshFilter>().sharedMesh
                          : null;
                // Meshes that are missing or not readable are skipped. If none are left, the
                // scatter below is used.
                if (mesh == null || !mesh.isReadable) continue;
                // Maps mesh vertices into the root's local space as it stands at sampling time.
                Matrix4x4 toLocalFrame = toLocal * r.transform.localToWorldMatrix;
                Vector3[] vs = mesh.vertices;
                // Keeps about SurfacePoints vertices per mesh. For example, 1000 vertices give a
                // stride of 10 and 100 samples.
                int step = Mathf.Max(1, vs.Length / SurfacePoints);
                for (int i = 0; i < vs.Length; i += step) vertices.Add(toLocalFrame.MultiplyPoint3x4(vs[i]));
            }
            if (vertices.Count == 0)
            {
                // 96 points spread over 80% of the width and depth, centred on the origin, and the
                // lower half of the height.
                var fake = new Vector3[SurfacePoints];
                for (int i = 0; i < fake.Length; i++)
                    fake[i] = new Vector3((Random.value - 0.5f) * size.x * 0.8f, size.y * Random.value * 0.5f,
                                          (Random.value - 0.5f) * size.z * 0.8f);
                return fake;
            }
            // The mean vertex height splits the mesh, and only the points at or above it are kept.
            float mid = 0f;
            foreach (Vector3 v in vertices) mid += v.y;
            mid /= vertices.Count;
            var upper = vertices.FindAll(p => p.y >= mid);
            // Falls back to all vertices when fewer than 8 lie in the upper half.
            var source = upper.Count >= 8 ? upper : vertices;

            var points = new Vector3[Mathf.Min(SurfacePoints, source.Count)];
            // Picks evenly spaced indices. For example, 300 source points and 96 outputs take the
            // points at 0, 3, 6, 9 and so on.
            for (int i = 0; i < points.Length; i++) points[i] = source[i * source.Count / points.Length];
            return points;
        }

        /// <summary>
        /// Kills each material before destroying its batch, then empties both collections, so
        /// Update and Clear afterwards have nothing to walk.
        /// </summary>
        public void Destroy()
        {
            foreach (Emitter e in live)
            {
                FxGlobals.Kill(e.Motes.Renderer.sharedMaterial);
                e.Motes.Destroy();
                if (e.Smoke != null) { FxGlobals.Kill(e.Smoke.Renderer.sharedMaterial); e.Smoke.Destroy(); }
            }
            live.Clear(); emitters.Clear();
        }

        /// <summary>
        /// Mutable state for one effect kind, shared by Set, Update and Clear.
        /// </summary>
        sealed class Emitter
        {
            public Style Style;
            public QuadBatch Motes, Smoke;
            public Mote[] Pool, Puffs;
            public int Next, NextPuff;
            /// <summary>
            /// Owed and OwedPuff are fractions of a mote or puff carried between frames. Level is
            /// the fade, from 0 to 1.
            /// </summary>
            public float Owed, OwedPuff, Level;
            /// <summary>
            /// On is the requested state. Any records whether something was live after the last
            /// Update.
            /// </summary>
            public bool On, Any;
            public Vector3 SpotAt;  // 'Spot' styles only: where they stand
        }
        /// <summary>
        /// Life of zero or less marks a free slot, and Max keeps the starting life so age can be
        /// computed.
        /// </summary>
        struct Mote { public Vector3 Position, Velocity; public float Life, Max, Size; }
    }
}
