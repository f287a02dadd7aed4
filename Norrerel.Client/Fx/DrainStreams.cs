/*
 * Draws each drain cast as one of 48 pooled slots, which can overlap. A slot has a glow at the
 * source, a tether with a core and four pulses toward the shooter, an arrival glow there, and a
 * volley of motes that fall from a disc around the source into the shooter. Spawn fills the next
 * slot round-robin. Update, run each frame with a locator, ages every active slot, follows the
 * shooter, rewrites the quads and uploads all six batches. Retire hides a slot but uploads
 * nothing, so Update and Clear upload after it.
 */
using UnityEngine;
using Norrerel.Client.Core;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// Draincharge's soul-draw as rendered streaks. One slot per cast, so a
    /// second cast overlapping the first can neither blank it nor retarget it.
    /// </summary>
    public sealed class DrainStreams
    {
        /// <summary>
        /// Where a unit is right now, for following one in flight; false once
        /// it can no longer be found.
        /// </summary>
        public delegate bool Locate(int id, out float x, out float z);

        /// <summary>
        /// The drain's blue.
        /// </summary>
        public static readonly Color Colour = FxColor.Linear("#1e5bff");

        /// <summary>
        /// The lighter blue of the tether core and the pulses.
        /// </summary>
        public static readonly Color Core = FxColor.Linear("#5c9dff");
        /// <summary>
        /// Slots are handed out round-robin, so the 49th Spawn wraps to slot 0 and overwrites that
        /// cast, whether it is still running or not.
        /// </summary>
        const int PoolSize = 48;

        /// <summary>
        /// Mote entries reserved for each stream, 1056 in all, indexed the same way in both motes
        /// and the streaks batch.
        /// </summary>
        const int MaxMotes = 22;
        const float MoteWidth = 4.2f;
        const float Travel = 0.55f;     // seconds a mote takes to fall in
        const float Stagger = 0.02f;    // seconds between spawns within a volley
        /// <summary>
        /// Height at which every quad of the effect is placed.
        /// </summary>
        const float Height = 1.1f;
        const int Pulses = 4;

        /// <summary>
        /// Slot the next Spawn will take; it wraps modulo PoolSize.
        /// </summary>
        int next;
        /// <summary>
        /// Spawn sets this and Update recomputes it, so an idle pool skips the whole Update loop.
        /// </summary>
        bool any;
        /// <summary>
        /// A stream whose Life is zero or less is idle, which is how default entries start.
        /// </summary>
        readonly Stream[] streams = new Stream[PoolSize];

        // Slot-major: stream s owns [s*MaxMotes, (s+1)*MaxMotes).
        readonly Mote[] motes = new Mote[PoolSize * MaxMotes];

        /// <summary>
        /// streakMaterial serves the direction-aligned batches (motes, tethers, cores, pulses) and
        /// glowMaterial the billboarded glows and arrivals. Destroy releases each material once
        /// even though several batches share it.
        /// </summary>
        readonly Material streakMaterial;
        readonly Material glowMaterial;
        readonly QuadBatch streaks;
        readonly QuadBatch glows;

        // The tether, its core and the pulses travelling along it, plus the
        // glow where the line arrives.
        readonly QuadBatch tethers;
        readonly QuadBatch cores;
        readonly QuadBatch pulses;
        readonly QuadBatch arrivals;

        public readonly GameObject Root;

        /// <summary>
        /// Builds every batch at full capacity, then hides and uploads all of its quads so nothing
        /// draws before the first Spawn.
        /// </summary>
        public DrainStreams(Transform parent = null)
        {
            Root = new GameObject("Fx Drain Streams");
            Root.transform.SetParent(parent, false);

            streakMaterial = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 8, false, true, false, false, 0.90f);
            glowMaterial = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 8, true, true, false, false, 0.9f);
            streaks = new QuadBatch("Drain Motes", Root.transform, streakMaterial, PoolSize * MaxMotes);
            glows = new QuadBatch("Drain Glows", Root.transform, glowMaterial, PoolSize);

            tethers        = new QuadBatch("Drain Tethers",  Root.transform, streakMaterial, PoolSize);
            cores          = new QuadBatch("Drain Cores",    Root.transform, streakMaterial, PoolSize);

            // Four pulses per stream.
            pulses         = new QuadBatch("Drain Pulses",   Root.transform, streakMaterial, PoolSize * 4);
            arrivals       = new QuadBatch("Drain Arrivals", Root.transform, glowMaterial,   PoolSize);
            for (int s = 0; s < PoolSize; s++)
            {
                tethers.Hide(s);
                cores.Hide(s);
                arrivals.Hide(s);
            }
            for (int i = 0; i < PoolSize * 4; i++) pulses.Hide(i);
            tethers.Upload();
            cores.Upload();
            pulses.Upload();
            arrivals.Upload();

            for (int k = 0; k < PoolSize * MaxMotes; k++) streaks.Hide(k);
            for (int s = 0; s < PoolSize; s++) glows.Hide(s);
            streaks.Upload();
            glows.Upload();
        }

        /// <summary>
        /// Starts a cast whose motes fall from random points within radius of (x, z) toward the
        /// shooter. The shooter is passed both as an id to follow and as a starting end point.
        /// </summary>
        public void Spawn(float x, float z, int shooter,
                          float shooterX, float shooterZ, float radius = 7f)
        {
            // Takes the slot without checking whether its cast is still live.
            int s = next;
            next = (next + 1) % PoolSize;

            // Fewer motes on low-end devices.
            bool low = FxGlobals.Low;
            int live = low ? 8 : MaxMotes;
            float last = 0f;
            for (int i = 0; i < MaxMotes; i++)
            {
                // Mote slots past the live count are hidden so that leftovers from an earlier,
                // larger volley in this slot do not draw.
                if (i >= live)
                {
                    streaks.Hide(s * MaxMotes + i);
                    continue;
                }
                float angle = Random.value * Mathf.PI * 2f;
                // The square root of a uniform value spreads start points evenly over the disc's
                // area instead of bunching them at the centre.
                float r = radius * Mathf.Sqrt(Random.value);
                // Delays rise 0.02 s per mote plus up to 0.03 s of jitter. With 22 motes the last
                // one starts at about 0.42 to 0.45 s, so Life comes to about 0.97 to 1.0 s; with 8
                // motes it comes to about 0.69 to 0.72 s.
                float delay = i * Stagger + Random.value * 0.03f;
                last = Mathf.Max(last, delay);
                // Bend lies between -9 and 9 and sets how far, and to which side, the mote's path
                // swings.
                motes[s * MaxMotes + i] = new Mote
                {
                    StartX = x + Mathf.Sin(angle) * r,
                    StartZ = z + Mathf.Cos(angle) * r,
                    Delay = delay,
                    Bend = (Random.value * 2f - 1f) * 9f
                };
            }

            // Life is set so the stream ends just as its last mote arrives.
            streams[s] = new Stream
            {
                X = x,
                Z = z,
                Age = 0f,
                Life = last + Travel,
                Shooter = shooter,
                Motes = live,
                ToX = shooterX,
                ToZ = shooterZ
            };
            any = true;
        }

        public void Update(float dt, Locate locate)
        {
            if (!any) return;
            // Stays false unless some slot survives this frame. Slots retired this frame still
            // have their hides uploaded below before any is cleared.
            bool stillUp = false;

            for (int s = 0; s < PoolSize; s++)
            {
                ref var stream = ref streams[s];
                if (stream.Life <= 0f) continue;

                stream.Age += dt;
                if (stream.Age >= stream.Life)
                {
                    Retire(s);
                    continue;
                }
                stillUp = true;

                // Follows the shooter while it can be found; otherwise the end
                // point stays where it was last seen.
                if (locate != null && locate(stream.Shooter, out float status, out float target))
                {
                    // When locate fails, the end point from the previous frame is kept.
                    stream.ToX = status;
                    stream.ToZ = target;
                }

                // The backing glow around the source, swelling early in the
                // cast and fading toward its end.
                float u = stream.Age / stream.Life;
                // The swell term peaks at u = 0.3125 and is zero from u = 0.625 on. The radius
                // therefore runs from 16 up to 25, back down to 16, and stays there.
                float radius = 16f + 9f * Mathf.Sin(Mathf.Min(1f, u * 1.6f) * Mathf.PI);

                // Alpha falls linearly from 0.75 at spawn to zero at retirement.
                float fade = 0.75f * (1f - u);
                glows.SetBillboard(s, WorldSpace.ToUnity(stream.X, Height, stream.Z), radius, radius,
                                   new Color(Colour.r, Colour.g, Colour.b, fade));

                // The tether: one line joining source and caster.
                float segmentDx = stream.ToX - stream.X;
                float segmentDz = stream.ToZ - stream.Z;
                float segmentLength = Mathf.Sqrt(segmentDx * segmentDx + segmentDz * segmentDz);
                // Peaks near u = 0.36 and is zero from about u = 0.71. The tether, core, pulses
                // and arrival glow are therefore gone well before the last motes land.
                float appear = Mathf.Sin(Mathf.Min(1f, u * 1.4f) * Mathf.PI);
                // A line shorter than half a unit has no usable direction, so its quads are hidden
                // instead.
                if (segmentLength > 0.5f)
                {
                    Vector3 mid = WorldSpace.ToUnity(
                        stream.X + segmentDx * .5f,
                        Height,
                        stream.Z + segmentDz * .5f);
                    // The direction has z negated, the same convention the motes pass to SetFlat
                    // below.
                    var along = new Vector2(
                        segmentDx / segmentLength,
                        -segmentDz / segmentLength);

                    tethers.SetFlat(s, mid, along, 9f, segmentLength,
                                    new Color(Colour.r, Colour.g, Colour.b, 0.6f * appear), Vector2.zero, false);
                    cores.SetFlat(s, mid, along, 1.6f, segmentLength,
                                  new Color(Core.r, Core.g, Core.b, 0.55f * appear), Vector2.zero, false);

                    // Four pulses down the line, staggered in phase.
                    for (int q = 0; q < 4; q++)
                    {
                        // Each pulse cycles every 1/2.2 ≈ 0.45 s, and the four are a quarter cycle
                        // apart. Squaring the phase makes them speed up toward the shooter's end.
                        // Their sine alpha is zero at both ends, so the wrap back to the source
                        // shows no pop.
                        float phase = (stream.Age * 2.2f + q / 4f) % 1f;
                        float travelled = phase * phase;
                        float pulseX = stream.X + segmentDx * travelled;
                        float pulseZ = stream.Z + segmentDz * travelled;
                        // Index s*4+q matches the pulses batch, which is sized PoolSize*4. Each
                        // pulse also lengthens from 5 to 14 as it travels.
                        pulses.SetFlat(s * 4 + q, WorldSpace.ToUnity(pulseX, Height, pulseZ), along, 4.5f,
                                       5f + 9f * phase,
                                       new Color(Core.r, Core.g, Core.b, 0.7f * appear *
                                                 Mathf.Sin(phase * Mathf.PI)),
                                       Vector2.zero, false);
                    }

                    // The glow at the end of the line.
                    float arriveSize = 10f + 6f * appear;
                    arrivals.SetBillboard(s, WorldSpace.ToUnity(stream.ToX, Height, stream.ToZ), arriveSize, arriveSize,
                                          new Color(Colour.r, Colour.g, Colour.b, 0.5f * appear));
                }
                else
                {
                    tethers.Hide(s);
                    cores.Hide(s);
                    arrivals.Hide(s);
                    for (int q = 0; q < 4; q++) pulses.Hide(s * 4 + q);
                }

                // Only the first Motes entries were filled at Spawn; the rest are already hidden.
                for (int i = 0; i < stream.Motes; i++)
                {
                    var mote = motes[s * MaxMotes + i];
                    int draw = s * MaxMotes + i;

                    // Stays negative until the mote's own delay has passed.
                    float age = stream.Age - mote.Delay;
                    float f = Mathf.Clamp01(age / Travel);

                    // A mote holds its start for its own delay, and is
                    // gone the instant it arrives.
                    if (age >= Travel)
                    {
                        streaks.Hide(draw);
                        continue;
                    }

                    // Recomputed every frame, so the motes follow a moving
                    // shooter.
                    float dx = stream.ToX - mote.StartX;
                    float dz = stream.ToZ - mote.StartZ;
                    float dist = Mathf.Sqrt(dx * dx + dz * dz);
                    // Guards the division below when a mote starts on the end point itself.
                    if (dist < 0.01f)
                    {
                        streaks.Hide(draw);
                        continue;
                    }
                    float forwardX = dx / dist, forwardZ = dz / dist;

                    // A cubic ease, so at f = 0.5 the mote has covered only an eighth of the way.
                    float eased = f * f * f;

                    // Zero at both ends, which is why the rake moves
                    // the motes without moving where they begin or end.
                    float rake = Mathf.Sin(f * Mathf.PI) * mote.Bend * (1f - f);
                    // The rake is applied along the perpendicular (-forwardZ, forwardX). At f =
                    // 0.5 it equals half of Bend, up to 4.5 units sideways.
                    float x = mote.StartX + dx * eased - forwardZ * rake;
                    float z = mote.StartZ + dz * eased + forwardX * rake;

                    float key = 3f * f * f;
                    // Before release the mote is a 1.4-long stub. Afterwards it stretches with
                    // progress and with the start-to-end distance, up to 15.6 at most. For
                    // example, f = 1 with dist 20 gives 1.6 + 3 × 20 × 0.08 = 6.4.
                    float length = age < 0f ? 1.4f : 1.6f + Mathf.Min(14f, key * dist * .08f);
                    // Fades in over the 0.12 s before release (age -0.06 gives 0.35), then drops
                    // from 0.75 to 0.3 by arrival.
                    float alpha = age < 0f ? Mathf.Clamp01(1f + age / 0.12f) * 0.7f
                                           : 0.75f * (1f - f * f * 0.6f);

                    // The quad's centre is set half a length back along the travel direction, so
                    // the streak trails behind the mote point.
                    streaks.SetFlat(draw, WorldSpace.ToUnity(x - forwardX * length * .5f, Height, z - forwardZ * length * .5f),
                                    new Vector2(forwardX, -forwardZ), MoteWidth, length,
                                    new Color(Colour.r, Colour.g, Colour.b, alpha),
                                    default, false);
                }
            }

            // Runs every frame the pool is active, including the frame its last slot retires.
            streaks.Upload();
            glows.Upload();
            tethers.Upload();
            cores.Upload();
            pulses.Upload();
            arrivals.Upload();

            any = stillUp;
        }

        void Retire(int s)
        {
            // Setting Life to zero marks the slot idle for Update. Nothing is uploaded here, so
            // callers must upload afterwards.
            streams[s].Life = 0f;
            glows.Hide(s);
            tethers.Hide(s);
            cores.Hide(s);
            arrivals.Hide(s);
            for (int p = 0; p < 4; p++) pulses.Hide(s * 4 + p);
            for (int i = 0; i < MaxMotes; i++) streaks.Hide(s * MaxMotes + i);
        }

        /// <summary>
        /// Retires every slot at once and pushes the hidden state to all six batches.
        /// </summary>
        public void Clear()
        {
            for (int s = 0; s < PoolSize; s++)
            {
                Retire(s);
            }
            streaks.Upload();
            glows.Upload();
            tethers.Upload();
            cores.Upload();
            pulses.Upload();
            arrivals.Upload();
            any = false;
        }

        /// <summary>
        /// Releases the batches, both shared materials and the root object.
        /// </summary>
        public void Destroy()
        {
            streaks.Destroy();
            glows.Destroy();
            tethers.Destroy();
            cores.Destroy();
            pulses.Destroy();
            arrivals.Destroy();
            FxGlobals.Kill(streakMaterial);
            FxGlobals.Kill(glowMaterial);
            FxGlobals.Kill(Root);
        }

        /// <summary>
        /// Per-mote data fixed at Spawn; only the end point the mote falls toward changes later.
        /// </summary>
        struct Mote
        {
            public float StartX, StartZ;
            public float Delay;
            public float Bend;
        }

        /// <summary>
        /// X and Z stay fixed for the whole cast, while ToX and ToZ track the shooter. Motes is how
        /// many mote entries are in use.
        /// </summary>
        struct Stream
        {
            public float X, Z;
            public float Age, Life;
            public int Shooter;
            public int Motes;
            public float ToX, ToZ;
        }
    }
}
