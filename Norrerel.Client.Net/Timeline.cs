using System;
using System.Collections.Generic;
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    /// <summary>
    /// The clock every remote thing moves on: one timeline of which tick each entity was in, sampled
    /// <see cref="InterpDelay"/> ticks in the past so both neighbours of the render instant are already on
    /// hand. Renderers read a <see cref="Pose"/>, never a packet.
    ///
    /// Shared by every tick-stamped stream — ships, hostiles.
    ///
    /// Each track keeps a running arrival spacing; the render instant for that track is pulled back by
    /// the spacing's excess over one tick, slewed at <see cref="SpacingSlew"/> per tick of clock so it
    /// cannot overshoot.
    /// </summary>
    public sealed class Timeline
    {
        /// <summary>
        /// The planted interpolation delay, in ticks. Jitter adds up to <see cref="MaxExtraDelay"/> on top.
        /// </summary>
        public const double InterpDelay = 2.0;
        private const double MaxExtraDelay = 6.0;
        private const double CatchupGain = 0.1;
        /// <summary>
        /// Bounds the clock rate to between 0.75 and 1.25 of real time.
        /// </summary>
        private const double MaxRateAdjust = 0.25;
        private const double DriftSmoothing = 0.25;
        /// <summary>
        /// Also used as the tick rate to turn seconds into ticks. Changing it changes both the
        /// resync window and that conversion.
        /// </summary>
        private const double ResyncTicks = 20.0;    // 1 s at 20 Hz
        /// <summary>
        /// Applied once per newer frame. After 60 such frames, held jitter falls to about half
        /// (0.9886^60 ≈ 0.50).
        /// </summary>
        private const double JitterDecay = 0.9886;
        /// <summary>
        /// How fast a track's extra delay follows its spacing target, in ticks of delay per tick of clock —
        /// limited, not smoothed.
        /// </summary>
        private const double SpacingSlew = 0.5;
        /// <summary>
        /// How hard each newly observed arrival gap is believed, applied once per sample.
        /// </summary>
        private const double SpacingSmoothing = 0.3;
        /// <summary>
        /// The list capacity is one more than this because a sample is added before the oldest is
        /// removed.
        /// </summary>
        private const int Samples = 64;
        private const double StaleTicks = 12.0;     // 0.6 s of no stream

        private sealed class Track
        {
            /// <summary>
            /// Observed arrival spacing of this track's samples, in ticks; 1 when every tick arrives.
            /// </summary>
            public double Spacing;
            /// <summary>
            /// How far this track's read instant trails the clock: spacing minus 1, pursued at
            /// <see cref="SpacingSlew"/> rather than held.
            /// </summary>
            public double Extra;
            /// <summary>The clock time <see cref="Extra"/> was last slewed at.</summary>
            public double SlewedAt;
            public readonly List<SampleFrame> Samples = new List<SampleFrame>(Timeline.Samples + 1);
        }

        private struct SampleFrame
        {
            public double Tick;
            public double X, Z, Heading, Yaw, Vel;
        }

        private readonly Dictionary<int, Track> tracks = new Dictionary<int, Track>();
        /// <summary>
        /// A single Pose is reused by every Sample call, so a caller must copy its fields before
        /// sampling again.
        /// </summary>
        private readonly Pose pose = new Pose();
        /// <summary>
        /// No entity is ignored until SetSelf is called.
        /// </summary>
        private int self = -1;
        private double newestTick;
        /// <summary>
        /// Seconds since the newest tick arrived.
        /// </summary>
        private double sinceNewest;
        private double clock;
        private double smoothedDrift;
        private double jitterTicks;
        private bool running;
        private int resyncCount;

        /// <summary>
        /// The id whose frames this timeline ignores — the player's own ship, which is drawn from prediction.
        /// </summary>
        public void SetSelf(int id) => self = id;

        /// <summary>The tick the render instant is at — the clock every sampled position is read from.</summary>
        public double RenderTick => clock;
        /// <summary>Whether the clock has started, i.e. at least one frame has arrived.</summary>
        public bool Started => running;
        /// <summary>How far the render instant trails the newest tick the wire has delivered.</summary>
        public double Lag => newestTick - clock;
        /// <summary>The planted <see cref="InterpDelay"/> plus the extra delay jitter earns on top,
        /// up to <see cref="MaxExtraDelay"/>.</summary>
        public double Delay => InterpDelay + System.Math.Min(MaxExtraDelay, jitterTicks);
        /// <summary>
        /// The decay-filtered arrival-timing error the clock measured, in ticks.
        /// </summary>
        public double Jitter => jitterTicks;
        /// <summary>
        /// Resync pins the clock has taken.
        /// </summary>
        public int Resyncs => resyncCount;
        /// <summary>Every entity the timeline has a track for.</summary>
        public IEnumerable<int> Ids => tracks.Keys;
        /// <summary>Whether the timeline has a track for this entity.</summary>
        public bool Has(int id) => tracks.ContainsKey(id);

        /// <summary>Drop an entity's buffered history.</summary>
        public void Forget(int id) => tracks.Remove(id);
        /// <summary>Drop every track and stop the clock — a new session is not a gap to interpolate across.</summary>
        public void Clear()
        {
            // The resync count is not reset here, so Resyncs accumulates across clears.
            tracks.Clear();
            running = false;
            smoothedDrift = 0;
            jitterTicks = 0;
            sinceNewest = 0;
            newestTick = 0;
            clock = 0;
        }

        /// <summary>Buffer one tick's ship set.</summary>
        public void Ingest(double tick, IReadOnlyList<ShipSnapshot> ships)
        {
            BeginFrame(tick);
            for (int i = 0; i < ships.Count; i++)
            {
                ShipSnapshot sh = ships[i];
                File(tick, sh.Id, sh.X, sh.Z, sh.Heading, sh.Yaw, sh.Vel);
            }
        }

        /// <summary>
        /// Buffer one tick's hostile set onto the <i>same</i> clock the ships sit on.
        /// </summary>
        public void Ingest<T>(double tick, IReadOnlyList<T> things) where T : MotionSnapshot
        {
            BeginFrame(tick);
            for (int i = 0; i < things.Count; i++)
            {
                T th = things[i];
                File(tick, (int)th.Id, th.X, th.Z, th.Heading, th.Yaw, th.Vel);
            }
        }

        // -- frame bookkeeping: advance the shared clock and test the jitter ---------------------

        private void BeginFrame(double tick)
        {
            // For example, with newest tick 500, tick 480 (< 488) resets the timeline, while tick
            // 490 does not.
            if (running && tick < newestTick - StaleTicks) Clear();   // a server reset must drop stale tracks
            if (!running)
            {
                // Starting InterpDelay behind the first tick leaves room for the next frame to
                // arrive before it is needed.
                clock = tick - InterpDelay;
                running = true;
            }
            else if (tick > newestTick)
            {
                // Compare the observed gap with the ticks the local clock expected since the newest frame.
                double gap = tick - newestTick;
                // For example, 0.1 s since the newest frame expects 2 ticks. A gap of 3 gives an
                // error of 1.
                double expected = sinceNewest * ResyncTicks;
                double error = System.Math.Abs(expected - gap);
                // The decay is the filter; an error of a whole resync window or more does not feed jitter.
                double heldJitter = jitterTicks * JitterDecay;
                // Jitter jumps at once to a larger error and otherwise decays. A stall of a second
                // or more is left to the resync pin.
                jitterTicks = error < ResyncTicks ? System.Math.Max(heldJitter, error) : heldJitter;
            }
            // Ships and hostiles ingest the same tick one after the other. The second call sees
            // tick == newestTick, so it neither feeds jitter nor resets sinceNewest.
            if (tick > newestTick)
            {
                newestTick = tick;
                sinceNewest = 0;
            }
        }

        /// <summary>File one sample onto the track's buffer and measure its arrival gap against
        /// the last.</summary>
        private void File(double tick, int id, double x, double z, double heading, double yaw, double vel)
        {
            if (id == self) return;   // see SetSelf

            if (!tracks.TryGetValue(id, out Track track))
            {
                // SlewedAt starts at the current clock so a new track does not slew across time
                // before it existed.
                track = new Track { Spacing = 1, Extra = 0, SlewedAt = clock };
                tracks[id] = track;
            }
            List<SampleFrame> b = track.Samples;
            if (b.Count > 0)
            {
                SampleFrame last = b[b.Count - 1];
                // An equal tick is also skipped, so the first sample filed for a tick is the one
                // kept.
                if (tick <= last.Tick) return; // out-of-order duplicate — the older frame is already buffered
                double gap = tick - last.Tick;
                if (gap > StaleTicks)
                {
                    // A gap no instant can carry: re-seed the track from this frame.
                    b.Clear();
                    track.Spacing = 1;
                    track.Extra = 0;
                }
                else if (b.Count == 1)
                    track.Spacing = gap;
                else
                    // Once per sample; a two-sample track takes the gap outright.
                    track.Spacing += (gap - track.Spacing) * SpacingSmoothing;
            }
            b.Add(new SampleFrame { Tick = tick, X = x, Z = z, Heading = heading, Yaw = yaw, Vel = vel });
            if (b.Count > Samples) b.RemoveAt(0);
        }

        /// <summary>Collapse one entity's buffer to its newest sample, so the next read holds there.</summary>
        public void Snap(int id)
        {
            // A track with fewer than two samples keeps its spacing and extra delay.
            if (!tracks.TryGetValue(id, out Track track) || track.Samples.Count < 2) return;
            SampleFrame newest = track.Samples[track.Samples.Count - 1];
            track.Samples.Clear();
            track.Samples.Add(newest);
            track.Spacing = 1;    // the stream has just taken a new cadence — start relearning it
            track.Extra = 0;      // and this track's picture has skipped — no delay to carry into the new one
        }

        // -- the contact-time clock ---------------------------------------------------------------

        /// <summary>Advance the clock by one frame, in seconds.</summary>
        public void Advance(double dt)
        {
            if (!running) return;
            sinceNewest += dt;

            // For example, newest tick 100 with 0.05 s elapsed and no jitter gives 100 + 1 - 2 =
            // 99.
            double target = newestTick + (sinceNewest * ResyncTicks) - Delay;
            double drift = target - clock;
            // Pin on a drift of more than a resync window, either direction.
            if (System.Math.Abs(drift) > ResyncTicks)
            {
                clock = target;
                smoothedDrift = 0;
                resyncCount++;
                return;
            }
            // Otherwise chase the smoothed drift by dilating the clock rate, within a bounded adjustment.
            smoothedDrift += (drift - smoothedDrift) * System.Math.Min(1.0, dt / DriftSmoothing);
            // For example, a smoothed drift of 1 tick runs the clock at 1.1×. Drift beyond 2.5
            // ticks hits the 1.25 cap.
            double dilation = 1.0 + Rules.Clamp(smoothedDrift * CatchupGain, -MaxRateAdjust, MaxRateAdjust);
            clock += dt * ResyncTicks * dilation;
        }

        // -- sampling -----------------------------------------------------------------------------

        /// <summary>The entity's pose at the render instant, or null while it has no samples or its
        /// stream has gone stale. Before the first sample or past the last, the pose reads as that
        /// sample.</summary>
        public Pose Sample(int id)
        {
            if (!tracks.TryGetValue(id, out Track track) || track.Samples.Count == 0)
                return null;   // nothing buffered for that entity

            List<SampleFrame> b = track.Samples;
            SampleFrame first = b[0];
            SampleFrame last = b[b.Count - 1];

            // A stream that has gone quiet has no live sample to interpolate toward.
            if (newestTick - last.Tick > StaleTicks)
                return null;

            // Slew the track's extra delay toward its spacing target before reading — limited, not
            // smoothed, by the clock time elapsed since the track's last read.
            double target = System.Math.Max(0.0, track.Spacing - 1.0);
            // The floor at zero stops a clock pinned backwards from producing a negative limit.
            // One tick of clock lets Extra move by at most 0.5.
            double limit = System.Math.Max(0.0, clock - track.SlewedAt) * SpacingSlew;
            track.Extra += Rules.Clamp(target - track.Extra, -limit, limit);
            track.SlewedAt = clock;

            double at = clock - track.Extra;   // read the pose where the arrivals actually are
            // Past the clamps below, find the latest sample whose tick is <= at.
            if (at <= first.Tick) return Write(first, first, 0);
            if (at >= last.Tick) return Write(last, last, 0);

            // Scans from the newest pair back, since the read instant usually sits near the newest
            // samples.
            for (int i = b.Count - 2; i >= 0; i--)
            {
                SampleFrame a = b[i], c = b[i + 1];
                if (at < a.Tick) continue;
                double span = c.Tick - a.Tick;
                double alpha = span > 0 ? (at - a.Tick) / span : 0;
                return Write(a, c, alpha);
            }
            return Write(first, first, 0);
        }

        private Pose Write(SampleFrame a, SampleFrame b, double alpha)
        {
            pose.X = Rules.Lerp(a.X, b.X, alpha);
            pose.Z = Rules.Lerp(a.Z, b.Z, alpha);
            pose.Yaw = Rules.LerpAngle(a.Yaw, b.Yaw, alpha);
            pose.Heading = Rules.LerpAngle(a.Heading, b.Heading, alpha);
            // Speed eases along the span alongside position and yaw.
            pose.Vel = Rules.Lerp(a.Vel, b.Vel, alpha);
            // Turn rate over the span the two samples were taken, per second.
            double spanSeconds = (b.Tick - a.Tick) / ResyncTicks;
            // ShortestAngle wraps the difference into [-π, π], so a heading crossing the wrap
            // turns the short way. For example, 3.1 to -3.1 is about +0.08 rad, not -6.2.
            pose.TurnRate = spanSeconds > 0 ? ShortestAngle(b.Heading - a.Heading) / spanSeconds : 0;
            return pose;
        }

        private static double ShortestAngle(double delta)
            => System.Math.Atan2(System.Math.Sin(delta), System.Math.Cos(delta));
    }
}
