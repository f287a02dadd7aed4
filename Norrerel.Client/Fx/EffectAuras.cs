/*
 * Draws status-effect auras in immediate mode. Each frame the caller runs Begin, then Draw once
 * per effect to show, then End. Draw looks up the kind's style in a fixed table, takes the next
 * pooled slot of three sprites (glow, ring and arcs) and poses them from a clock-driven motion.
 * End hides every slot not taken this frame and advances the clock. The pool only grows, by one
 * slot whenever Draw finds every slot in use, and arc meshes are cached per arc count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Norrerel.Client.Fx
{
    public sealed class EffectAuras
    {
        /// <summary>
        /// Arguments in order are core and edge colour, motion, arc yaw speed in degrees per second
        /// (ignored by Flicker), glow strength (0 would hide the glow sprite), arc count (0 hides
        /// the arcs), and lift and size as multiples of the radius. Kinds not listed draw nothing.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<string, Style> Styles = new System.Collections.Generic.Dictionary<string, Style>
        {
            ["stun"]    = S("#fff6c0", "#ffd23c", Motion.Orbit,   420f, 0.35f, 5, .9f, .55f),
            ["blind"]   = S("#e6d0ff", "#7a3cff", Motion.Spin,    -60f,  0.55f, 3, 0f,   1.05f),
            ["slow"]    = S("#e8fbff", "#5cc8ff", Motion.Steady,   20f,  0.25f, 6, 0f,   1f),
            ["burn"]    = S("#fff0c8", "#ff6a1a", Motion.Flicker,   0f,  0.6f,  5, 0f,   0.9f),
            ["taunt"]   = S("#ffd0d0", "#ff2a2a", Motion.Throb,     0f,  0.3f,  0, 0f,   1.15f),
            ["hex"]     = S("#ffd6e0", "#ff2a5a", Motion.Spin,     90f,  0.2f,  4, 0f,   1.2f),
            ["expose"]  = S("#ffe0e8", "#ff4a7a", Motion.Flicker,   0f,  0.2f,  3, 0f,   1f),
            ["breach"]  = S("#e0f0ff", "#4a8aff", Motion.Flicker,   0f,  0.2f,  4, 0f,   1f),
            ["weaken"]  = S("#e8e8e8", "#9a9aa8", Motion.Steady,   30f,  0.15f, 3, 0f,   1f),
            ["dull"]    = S("#e0e0e8", "#8a8aa0", Motion.Steady,  -30f,  0.15f, 3, 0f,   1f),
            ["root"]    = S("#eaffd8", "#7ac83c", Motion.Steady,    0f,  0.2f,  6, 0f,   .85f),
            ["guard"]   = S("#fff6dc", "#ffc83c", Motion.Throb,     0f,  0.45f, 6, 0f,   1.2f),
            ["immune"]  = S("#ffffff", "#c8e8ff", Motion.Throb,     0f,  0.5f,  6, 0f,   1.25f),
            ["empower"] = S("#fff0d0", "#ff9a2a", Motion.Spin,    140f,  0.35f, 3, 0f,   1f),
            ["stance"]  = S("#dcfff8", "#2ae0c8", Motion.Spin,   -120f, 0.3f,  4, 0f,   1f),
            ["leech"]   = S("#ffd8dc", "#d8283c", Motion.Spin,    200f, 0.3f,  2, 0f,   1f),
            ["haste"]   = S("#ffffff", "#8ae8ff", Motion.Spin,    480f, 0.2f, 6, 0f,   1.1f),
            ["mend"]    = S("#e2ffe6", "#3cff7a", Motion.Spin,     70f, 0.3f, 3),
            ["regen"]   = S("#e2ffe6", "#3cff7a", Motion.Spin,    -70f, 0.25f, 3),
            ["charge"]  = S("#e6f8ff", "#3cc8ff", Motion.Flicker,   0f,  0.3f,  5, 0f,   1f),
        };

        static Style S(string core, string edge, Motion motion, float speed, float glow, int arcs,
                       float lift = 0f, float size = 1f)
        {
            return new Style
            {
                Core = FxColor.Linear(core),
                Edge = FxColor.Linear(edge),
                Motion = motion,
                Speed = speed,
                Glow = glow,
                Arcs = arcs,
                Lift = lift,
                Size = size
            };
        }

        public readonly GameObject Root;
        readonly Material glowMaterial;
        readonly Material flatMaterial;
        readonly Mesh ring;
        readonly Dictionary<int, Mesh> arcs = new Dictionary<int, Mesh>();
        readonly List<Slot> pool = new List<Slot>();
        int used;
        float clock;

        /// <summary>
        /// Null-safe, and true for exactly the kinds Draw will render.
        /// </summary>
        public static bool Shows(string kind) => kind != null && Styles.ContainsKey(kind);

        public EffectAuras(Transform parent, string name)
        {
            Root = new GameObject(name);
            Root.transform.SetParent(parent, false);
            glowMaterial = FxMaterials.Sprite(FxTextures.Glow,   FxBlend.Additive, 8, true, true, false, false, 0.9f);
            flatMaterial = FxMaterials.Sprite(null,              FxBlend.Additive, 7, false, true, false, false, 0.90f);
            ring = FxMeshes.Ring(0.9f, 1f, 64, 0f, Mathf.PI * 2f);
        }

        /// <summary>
        /// Must run before the frame's Draw calls so that slots are reused from the start of the
        /// pool.
        /// </summary>
        public void Begin() => used = 0;

        public void Draw(string kind, Vector3 at, float radius, int seed = 0)
        {
            if (kind == null || !Styles.TryGetValue(kind, out var style)) return;

            var slot = Take(style.Arcs);
            // The seed offsets the clock for each caller, so auras of the same kind do not pulse
            // in step.
            float t = clock + seed * 0.37f;
            // At least 3 units wide, whatever the radius.
            float size = Mathf.Max(3f, radius * style.Size);
            var anchor = at + Vector3.up * (0.6f + style.Lift * radius);

            // This local ring is a pulse factor that shadows the mesh field. It feeds only width
            // and glow.
            float ring = 1f, glow = 0.8f, width = size;
            switch (style.Motion)
            {
            // The throb period is 2π/6 ≈ 1.05 s. Width swells by up to 8% and glow runs from 0.45
            // to 0.95.
            case Motion.Throb:
                ring = 0.5f + 0.5f * Mathf.Sin(t * 6f);
                width = size * (1f + 0.08f * ring);
                glow = 0.45f + 0.5f * ring;
                break;
            case Motion.Flicker:
                // The frame steps 16 times a second, and (frame × 7919) mod 7 picks one of seven
                // glow levels from 0.45 to 1.0. For example, frame 3 gives 23757 mod 7 = 6, so
                // glow is 1.0.
                int frame = Mathf.FloorToInt(t * 16f) + seed;
                glow = 0.45f + 0.55f * ((frame * 7919) % 7) / 6f;
                break;
            case Motion.Orbit:
                glow = 0.9f;
                break;
            // Spin and Steady: ring sways between 0.7 and 1.0, so glow sways between 0.49 and 0.7.
            default:
                ring = 0.85f + 0.15f * Mathf.Sin(t * 4f);
                glow = 0.7f * ring;
                break;
            }

            slot.Glow.Visible = style.Glow > 0f;
            if (slot.Glow.Visible)
            {
                slot.Glow.Transform.position = anchor + Vector3.up * 0.8f;
                slot.Glow.SetScale(width * 2.1f);
                slot.Glow.SetColour(style.Edge, style.Glow * glow);
            }

            slot.Ring.Visible = true;
            slot.Ring.Transform.position = anchor;
            slot.Ring.SetScale(width);
            slot.Ring.SetColour(style.Edge, glow);

            slot.Arcs.Visible = style.Arcs > 0;
            if (slot.Arcs.Visible)
            {
                slot.Arcs.Transform.position = anchor + Vector3.up * 0.05f;
                // Orbit arcs sit at full width; other motions keep them inside the ring at 82%.
                slot.Arcs.SetScale(width * (style.Motion == Motion.Orbit ? 1f : 0.82f));
                // Flicker jumps 137.5° on each 16 Hz step; other motions turn smoothly at Speed.
                float yaw = style.Motion == Motion.Flicker
                    ? (Mathf.FloorToInt(t * 16f) + seed) * 137.5f
                    : t * style.Speed + seed * 47f;
                slot.Arcs.Transform.rotation = Quaternion.Euler(0f, yaw, 0f);
                slot.Arcs.SetColour(Color.Lerp(style.Core, style.Edge, 0.55f), Mathf.Clamp01(glow * .85f));
            }
        }

        /// <summary>
        /// The clock advances only after the frame's draws, so all of them used the same time.
        /// Slots past used stay hidden until Take hands them out again.
        /// </summary>
        public void End(float dt)
        {
            clock += dt;
            for (int i = used; i < pool.Count; i++)
            {
                var slot = pool[i];
                slot.Glow.Visible = slot.Ring.Visible = slot.Arcs.Visible = false;
            }
        }

        Slot Take(int arcCount)
        {
            // A new slot's arcs mesh needs at least one arc, even for kinds with none; those arcs
            // simply stay hidden.
            if (used == pool.Count)
            {
                pool.Add(new Slot
                {
                    Glow  = new FxSprite("Glow",  Root.transform, glowMaterial, null, true),
                    Ring  = new FxSprite("Ring",  Root.transform, flatMaterial, ring, true),
                    Arcs  = new FxSprite("Arcs",  Root.transform, flatMaterial, ArcsMesh(Mathf.Max(1, arcCount)), true),
                    ArcCount = Mathf.Max(1, arcCount)
                });
            }

            var slot = pool[used++];
            // A reused slot with a different arc count gets the cached mesh for that count. A
            // count of 0 leaves the old mesh in place, and Draw hides it.
            if (arcCount > 0 && slot.ArcCount != arcCount)
            {
                slot.Arcs.GameObject.GetComponent<MeshFilter>().sharedMesh = ArcsMesh(arcCount);
                slot.ArcCount = arcCount;
            }
            return slot;
        }

        Mesh ArcsMesh(int count)
        {
            if (!arcs.TryGetValue(count, out var mesh))
            {
                // Arc length shrinks as the count grows: 1 gives 1.4, 2 gives 1.3 and 4 gives
                // 0.65.
                mesh = FxMeshes.Arcs(0.86f, 0.97f, 8, Mathf.Min(1.4f, 2.6f / count), count);
                arcs[count] = mesh;
            }
            return mesh;
        }

        public void Destroy()
        {
            FxGlobals.Kill(glowMaterial);
            FxGlobals.Kill(flatMaterial);
            FxGlobals.Kill(Root);
        }

        sealed class Style
        {
            public Color Core, Edge;
            public Motion Motion;
            public float Speed, Glow, Lift, Size;
            public int Arcs;
        }

        sealed class Slot
        {
            public FxSprite Glow, Ring, Arcs;
            /// <summary>
            /// Holds -1 only until Take sets it when the slot is built.
            /// </summary>
            public int ArcCount = -1;
        }

        enum Motion { Spin, Flicker, Throb, Orbit, Steady }
    }
}
