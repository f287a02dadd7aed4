/*
 * Pools and animates explosion sprites: a short flash-and-ring burst, and a larger creature death
 * that adds a core flash, a smoke shell and a spread of embers. Both kinds live in fixed arrays
 * that are reused round-robin, so once a pool is full the oldest slot is restarted even if it is
 * still fading. Triggering an effect sets a slot's Life and poses its sprites at once. Update must
 * then be called each frame with elapsed seconds to count Life down, reshape the sprites and hide
 * them at zero. Destroy releases the materials and the root object.
 */
using UnityEngine;
using static Norrerel.Client.Fx.FxTextures;

namespace Norrerel.Client.Fx
{
    public sealed class Explosions
    {
        /// <summary>
        /// Fourteen burst slots; a fifteenth Burst lands back on slot 0 whether or not that slot
        /// has finished.
        /// </summary>
        private const int PoolSize = 14;
        private const float Duration = 0.9f;

        public readonly GameObject Root;
        private readonly Material flashMaterial;
        private readonly Material ringMaterial;
        private int next;

        /// <summary>
        /// Builds every sprite up front, hidden, so triggering an effect allocates nothing. The
        /// bursts and bigs arrays are field initialisers, so they exist before this body runs. The
        /// ring meshes come from the FxMeshes cache and are shared by all slots.
        /// </summary>
        public Explosions(Transform parent = null)
        {
            Root = new GameObject("Fx Explosions");
            Root.transform.SetParent(parent, false);
            // Render orders 0, 7 and 8 map through FxGlobals.Queue to queues 3000, 3007 and 3008,
            // so embers draw after rings and rings draw after flashes; core and smoke reuse the
            // flash and ring materials and queues.
            flashMaterial = FxMaterials.Sprite(Glow, FxBlend.Additive, renderOrder: 0, billboard: true, depthTest: true);
            ringMaterial = FxMaterials.Sprite(null, FxBlend.Additive, renderOrder: 7, depthTest: true);
            var rim = FxMeshes.Ring(0.62f, 0.78f, 40);
            for (var i = 0; i < PoolSize; i++)
            {
                var flash = new FxSprite("Flash", Root.transform, flashMaterial);
                var ring = new FxSprite("Ring", Root.transform, ringMaterial, rim);
                flash.Visible = false;
                ring.Visible = false;
                bursts[i] = new BurstSlot { Flash = flash, Ring = ring };
            }

            emberMaterial = FxMaterials.Sprite(Glow, FxBlend.Additive, renderOrder: 8, billboard: true, depthTest: true);
            var fullRing = FxMeshes.Ring(0.93f, 1f, 64);
            for (var i = 0; i < BigPool; i++)
            {
                var core = new FxSprite("Core", Root.transform, flashMaterial);
                var smoke = new FxSprite("Smoke ring", Root.transform, ringMaterial, fullRing);
                core.Visible = false;
                smoke.Visible = false;
                var embers = new FxSprite[Embers];
                for (var j = 0; j < Embers; j++)
                {
                    embers[j] = new FxSprite("Ember", Root.transform, emberMaterial);
                    embers[j].Visible = false;
                }
                bigs[i] = new BigSlot { Core = core, Smoke = smoke, EmberSprites = embers, Embers = new Ember[Embers] };
            }
        }

        private const int BigPool = 8;
        private const int Embers = 16;
        private const float BigDuration = 1.1f;
        private const float CoreDuration = 0.28f;
        private static readonly Color CoreColour = FxColor.Linear("#fff6e0");
        private static readonly Color SmokeColour = FxColor.Linear("#ffb070");
        private static readonly Color EmberHot = FxColor.Linear("#ffd27a");
        private static readonly Color EmberCool = FxColor.Linear("#ff4a1a");

        private struct BigSlot
        {
            public FxSprite Core, Smoke;
            public FxSprite[] EmberSprites;
            public Ember[] Embers;
            public float Life, Size, X, Z;
        }

        private struct Ember
        {
            public float Dx, Dz, Speed, Life, Size;
        }

        private readonly Material emberMaterial;
        private int nextBig;

        /// <summary>
        /// The big death: a regular burst plus a hot core flash that swells
        /// and fades, a smoke shell that expands and thins, and a shower of
        /// embers flung outward.
        /// </summary>
        public void CreatureDeath(float x, float z, float size)
        {
            Burst(x, z, size);
            ref var b = ref bigs[nextBig];
            nextBig = (nextBig + 1) % BigPool;
            b.Life = BigDuration;
            b.Size = size;
            b.X = x;
            b.Z = z;
            b.Core.SetColour(CoreColour, 0f);
            b.Smoke.SetColour(SmokeColour, 0f);
            b.Core.Transform.localPosition = Core.WorldSpace.ToUnity(x, 2.2f, z);
            b.Smoke.Transform.localPosition = Core.WorldSpace.ToUnity(x, 0.6f, z);
            b.Core.Visible = true;
            b.Smoke.Visible = true;
            for (var i = 0; i < Embers; i++)
            {
                // Each ember stays in its own sixteenth of the circle, jittered by up to 0.8 of
                // that sector, so neighbours remain at least 0.2 of a sector apart; ember 3 lands
                // between 3/16 and 3.8/16 of a turn.
                var ang = (i + Random.value * 0.8f) / Embers * Mathf.PI * 2f;
                b.Embers[i] = new Ember
                {
                    Dx = Mathf.Cos(ang),
                    Dz = Mathf.Sin(ang),
                    Speed = size * Random.Range(2.2f, 4.2f),
                    Life = Random.Range(0.5f, 0.95f),
                    Size = size * Random.Range(0.3f, 0.5f),
                };
                b.EmberSprites[i].SetColour(EmberHot, 0f);
                b.EmberSprites[i].Visible = true;
            }
            // Applies the age-zero pose at once, so the newly visible sprites never show the
            // previous user's scale or opacity.
            StepBig(ref b);
        }

        private static void StepBig(ref BigSlot b)
        {
            var age = BigDuration - b.Life;

            // White core: an instant flash that swells and fades out over CoreDuration.
            var c = Mathf.Clamp01(age / CoreDuration);
            // The core starts at 1.1 times Size and grows to 2.4 times Size as c reaches 1;
            // opacity is 1 - c squared, so at 0.14 s c is 0.5 and opacity 0.75.
            b.Core.SetScale(b.Size * (BigDuration + c * 1.3f));
            b.Core.Opacity = 1f - c * c;

            // Smoke: expands fast then stalls, dull grey-orange, gone by 3/5.
            var shell = Mathf.Clamp01(age / (BigDuration * 0.6f));
            // The square root front-loads growth from 0.6 to 3.8 times Size: a quarter of the way
            // through its 0.66 s the shell is already 2.2 times Size.
            b.Smoke.SetScale(b.Size * (0.6f + Mathf.Pow(shell, 0.5f) * 3.2f));
            b.Smoke.Opacity = 0.7f * (1f - shell) * (1f - shell);

            for (var i = 0; i < b.Embers.Length; i++)
            {
                ref var e = ref b.Embers[i];
                var sprite = b.EmberSprites[i];
                var t = Mathf.Clamp01(age / e.Life);
                if (t >= 1f)
                {
                    sprite.Visible = false;
                    continue;
                }
                // Ease-out travel: at t = 0.5 an ember has covered three quarters of Speed*Life,
                // and all of it at t = 1.
                var travel = e.Speed * e.Life * (1f - (1f - t) * (1f - t));
                var height = 2.5f + Mathf.Sin(t * Mathf.PI) * b.Size * 0.25f;
                sprite.Transform.localPosition = Core.WorldSpace.ToUnity(
                    b.X + e.Dx * travel, height, b.Z + e.Dz * travel);
                sprite.Colour = Color.Lerp(EmberHot, EmberCool, t);
                // Opacity holds at 1 until t passes about 0.29, then falls linearly to 0, while
                // the scale shrinks to 40 percent.
                sprite.Opacity = Mathf.Min(1f, (1f - t) * 1.4f);
                sprite.SetScale(e.Size * (1f - t * 0.6f));
            }
        }

        private struct BurstSlot
        {
            public FxSprite Flash;
            public FxSprite Ring;
            public float Life;
            public float Size;
        }

        /// <summary>
        /// Slots are changed in place through ref locals; a Life of 0, the default, marks a slot as
        /// idle.
        /// </summary>
        private readonly BurstSlot[] bursts = new BurstSlot[PoolSize];
        private readonly BigSlot[] bigs = new BigSlot[BigPool];

        public void Burst(float x, float z, float size)
        {
            Burst(x, z, size, BurstTint.Fire);
        }

        public void Burst(float x, float z, float size, BurstTint tint)
        {
            ref var slot = ref bursts[next];
            next = (next + 1) % PoolSize;
            slot.Life = Duration;
            slot.Size = size;
            slot.Flash.SetColour(tint.Flash, 0f);
            slot.Ring.SetColour(tint.Ring, 0f);
            // The flash is placed at 1.5 and the ring at 0.8 on the middle ToUnity coordinate, the
            // same coordinate StepBig fills with ember height.
            slot.Flash.Transform.localPosition = Core.WorldSpace.ToUnity(x, 1.5f, z);
            slot.Ring.Transform.localPosition = Core.WorldSpace.ToUnity(x, 0.8f, z);
            slot.Flash.Visible = true;
            slot.Ring.Visible = true;
            Step(ref slot, 0f);
        }

        public void At(Vector3 unityPosition, float size, BurstTint? tint = null)
        {
            var pos = Core.WorldSpace.FromUnity(unityPosition);
            // FromUnity returns the ground-plane point with its second coordinate in y, which is
            // passed on as z; a null tint falls back to fire.
            Burst(pos.x, pos.y, size, tint ?? BurstTint.Fire);
        }

        public void Update(float dt)
        {
            // Idle slots are skipped. Life is clamped at 0 so the last Step shows the final pose,
            // and the exact-zero test hides the sprites once.
            for (var i = 0; i < PoolSize; i++)
            {
                ref var b = ref bursts[i];
                if (b.Life <= 0f) continue;
                b.Life = Mathf.Max(0f, b.Life - dt);
                Step(ref b, dt);
                if (b.Life == 0f)
                {
                    b.Flash.Visible = false;
                    b.Ring.Visible = false;
                }
            }

            for (var i = 0; i < BigPool; i++)
            {
                ref var b = ref bigs[i];
                if (b.Life <= 0f) continue;
                b.Life = Mathf.Max(0f, b.Life - dt);
                StepBig(ref b);
                if (b.Life == 0f)
                {
                    b.Core.Visible = false;
                    b.Smoke.Visible = false;
                    foreach (var e in b.EmberSprites) e.Visible = false;
                }
            }
        }

        private static void Step(ref BurstSlot b, float dt)
        {
            // Age runs from 0 to 1 over the 0.9 s burst. The flash grows from 0.6 to 2.0 times
            // size and is fully faded at age 1/2.4, which is 0.375 s. The ring grows quickly from
            // 0.5 to 3.9 times size while fading linearly from 0.85.
            var age = 1f - b.Life / Duration;
            b.Flash.SetScale(b.Size * (0.6f + age * 1.4f));
            b.Flash.Opacity = Mathf.Max(0f, 1f - age * 2.4f);
            b.Ring.SetScale(b.Size * (0.5f + Mathf.Pow(age, 0.55f) * 3.4f));
            b.Ring.Opacity = Mathf.Max(0f, 0.85f * (1f - age));
        }

        public void Destroy()
        {
            FxGlobals.Kill(flashMaterial);
            FxGlobals.Kill(ringMaterial);
            FxGlobals.Kill(emberMaterial);
            FxGlobals.Kill(Root);
        }
    }
}
