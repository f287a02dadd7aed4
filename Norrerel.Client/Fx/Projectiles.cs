/*
 * Simulates shots on the client and draws them. A fixed ring of ProjectileState slots is paired
 * with per-slot arrays for length, width, colour, shot kind and seed, and each live slot is drawn
 * as a quad in either the bolt batch or the missile batch. Spawn turns a ShotEvent into a Shot:
 * laser shots go through Volley, which fires one bolt and queues delayed echoes, while rockets and
 * team-1 shots go straight to Fire. Update must run every frame to release echoes, age arrivals,
 * steer and step shots, emit rocket puffs and upload both batches. RetireAt pairs a reported hit
 * with a live shot or, failing that, with a recent arrival.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Norrerel.Client.Core;
using Norrerel.Shared;
using Math = System.Math;
using Rules = Norrerel.Shared.Rules;

namespace Norrerel.Client.Fx
{
	public sealed class Projectiles
	{
		/// <summary>
		/// Launch takes slots round-robin and does not check Alive, so with all 384 slots in use
		/// the next shot overwrites the oldest one.
		/// </summary>
		public const int PoolSize = 384;

		public const int VolleyBolts = 3;
		public const float VolleyGap = 0.12f;

		public const int SalvoBolts = 5;
		public const float SalvoGap = 0.10f;
		public const float SalvoWidth = 2.1f;

		/// <summary>
		/// Every rocket gets this width, whatever width the event carries.
		/// </summary>
		public const float RocketWidth = 5.10f;

		private const float RocketScale = 0.75f;
		private const float RocketPuff = 1.8f;
		/// <summary>
		/// A shot can only be matched to a hit at most 12 units behind it and 18 units to either
		/// side of its line; the 18 also caps the radius for matching arrivals.
		/// </summary>
		private const float RetireBehind = 12f;
		private const float RetireAcross = 18f;
		/// <summary>
		/// Seconds an arrival waits to be claimed by RetireAt.
		/// </summary>
		private const float ArrivalGrace = 0.6f;
		private const float PuffSpacing = 7f;
		/// <summary>
		/// Bow amplitude is 0.18 of the rocket's run, capped at 22. A 50-unit run bows 9 units, and
		/// a 200-unit run bows 22.
		/// </summary>
		private const float RocketBow = 0.18f;
		private const float RocketBowMax = 22f;
		private const float Height = 0.6f;

		private const int MaxPending = 96;
		private const int MaxArrivals = 64;

		public readonly GameObject Root;
		public readonly RocketTrail Trail;
		public HitFlares Flares;

		private readonly QuadBatch batch;
		private readonly Material material;
		private readonly QuadBatch missiles;
		private readonly Material missileMaterial;
		private readonly ProjectileState[] bolts = new ProjectileState[PoolSize];
		private readonly float[] lengths = new float[PoolSize];
		private readonly float[] widths = new float[PoolSize];
		private readonly bool[] rockets = new bool[PoolSize];
		private readonly bool[] echoes = new bool[PoolSize];
		private readonly Color[] colours = new Color[PoolSize];
		private readonly float[] seeds = new float[PoolSize];
		private readonly float[] sincePuff = new float[PoolSize];
		private readonly float[] bows = new float[PoolSize];
		/// <summary>
		/// Flips sign on each rocket, so successive rockets bow to alternate sides.
		/// </summary>
		private float nextBow = 1f;

		private readonly PendingEcho[] pending = new PendingEcho[MaxPending];
		private int pendingCount;

		private readonly Arrival[] arrivals = new Arrival[MaxArrivals];
		private int arrivalCount;
		private int next;
		private float time;
		/// <summary>
		/// One ShotSpec is refilled on every launch instead of being created per shot.
		/// </summary>
		private readonly ShotSpec spec = new ShotSpec();

		private static readonly int TimeId = Shader.PropertyToID("_FxTime");
		/// <summary>
		/// Drain shots are stepped but never drawn. They get no muzzle flare and no burn-out puffs.
		/// </summary>
		private readonly bool[] drains = new bool[PoolSize];

		public Projectiles(Transform parent = null)
		{
			Root = new GameObject("Fx Projectiles");
			Root.transform.SetParent(parent, false);

			var boltMaterial = new Material(FxGlobals.BoltShader) { name = "Fx Bolt", hideFlags = HideFlags.DontSave, renderQueue = FxGlobals.Queue(6) };
			material = boltMaterial;
			batch = new QuadBatch("Bolts", Root.transform, material, PoolSize);

			var missileMat = new Material(FxGlobals.MissileShader) { name = "Fx Missile", hideFlags = HideFlags.DontSave, renderQueue = FxGlobals.Queue(6) };
			missileMaterial = missileMat;
			missiles = new QuadBatch("Missiles", Root.transform, missileMaterial, PoolSize);

			Trail = new RocketTrail(Root.transform);

			for (var i = 0; i < PoolSize; i++)
			{
				// Slots are created once and reused. The hidden quads are uploaded here so nothing
				// is drawn before the first Update.
				bolts[i] = Rules.CreateProjectile();
				widths[i] = 0.9f;
				batch.Hide(i);
				missiles.Hide(i);
			}
			batch.Upload();
			missiles.Upload();
		}

		public ProjectileState[] All => bolts;

		public bool IsRocket(int slot) => rockets[slot];

		public bool IsEcho(int slot) => echoes[slot];

		public void Spawn(ShotEvent shot, float fromX, float fromZ, VolleyOrigin origin = null)
		{
			var bolt = shot.Team == 1;
			var rocket = shot.Rk == true;

			var tier = shot.Lt;
			// Ammo is looked up only for a laser shot that has a tier. Otherwise it stays null and
			// the colour falls back to the fixed default.
			var laser = tier == null || bolt || rocket ? null : Rules.LaserAmmoByTier(tier.GetValueOrDefault());

			// Damage is always zero here. Target kind and id are both set only when the event
			// carries both; otherwise both are -1. A width of 0 falls back to 0.9 in Launch.
			var shot_ = new Shot
			{
				Speed = (float)shot.Speed,
				Range = (float)shot.Range,
				Damage = 0,
				Length = (float)shot.Len,
				Colour = FxColor.Linear(bolt ? (rocket ? "#b8ff3c" : "#ff5a3c") : rocket ? Rules.Rocket.Colour : laser != null ? laser.Colour : "#41b6ff"),
				Width = rocket ? RocketWidth : shot.W != null ? (float)shot.W : 0,
				Rocket = rocket,
				Drain = !rocket && !bolt && tier != null && Rules.LaserAmmoByTier(tier.GetValueOrDefault()) is { Drain: true },
				TargetKind = shot.Tk != null && shot.Tid != null ? (int)shot.Tk : -1,
				TargetId = shot.Tk != null && shot.Tid != null ? (int)shot.Tid : -1,
			};

			// Ammo with a Cooldown makes a salvo, which is 2.1 times wider: a shot with no width
			// becomes 0.9 × 2.1 = 1.89. A team-1 shot with such a tier is also widened, but it is
			// still fired singly.
			var salvo = !rocket && tier != null && Rules.LaserAmmoByTier(tier.GetValueOrDefault()) is { Cooldown: not null };
			if (salvo)
				shot_.Width = (shot_.Width > 0 ? shot_.Width : 0.9f) * SalvoWidth;
			if (!rocket && !bolt)
				Volley(fromX, fromZ, (float)shot.Yaw, shot_, (int)shot.Team, origin, salvo);
			else
				Fire(fromX, fromZ, (float)shot.Yaw, shot_, (int)shot.Team);
		}

		/// <summary>A volley: the first bolt carries the damage, the echoes follow a beat apart and do none.</summary>
		public void Volley(float x, float z, float yaw, Shot shot, int team = 0, VolleyOrigin origin = null, bool salvo = false)
		{
			Fire(x, z, yaw, shot, team);

			var count = salvo ? SalvoBolts : VolleyBolts;
			var gap = salvo ? SalvoGap : VolleyGap;
			// Echo i leaves i × gap after the first bolt: 0.12 s and 0.24 s for a volley, 0.10 s
			// to 0.40 s for a salvo. Echoes that do not fit in the 96-entry queue are dropped.
			for (var i = 1; i < count && pendingCount < MaxPending; i++)
			{
				var echo = shot;
				echo.Damage = 0;
				pending[pendingCount++] = new PendingEcho { Left = i * gap, X = x, Z = z, Yaw = yaw, Shot = echo, Team = team, Origin = origin };
			}
		}

		public void Fire(float x, float z, float yaw, Shot shot, int team = 0) => Launch(x, z, yaw, shot, team, false);

		private void Launch(float x, float z, float yaw, Shot shot, int team, bool echo)
		{
			var s = next;
			next = (next + 1) % PoolSize;
			var b = bolts[s];
			spec.Speed = shot.Speed;
			spec.Range = shot.Range;
			spec.Damage = shot.Damage;
			Rules.LaunchProjectile(b, x, z, yaw, spec, team);
			// Target fields are written only for guided shots.
			if (shot.TargetKind >= 0)
			{
				b.Tk = shot.TargetKind;
				b.Tid = shot.TargetId;
			}

			// Rockets are drawn at three quarters of their reported length.
			lengths[s] = shot.Rocket ? shot.Length * RocketScale : shot.Length;
			widths[s] = shot.Width > 0 ? shot.Width : 0.9f;
			rockets[s] = shot.Rocket;
			echoes[s] = echo;
			colours[s] = shot.Colour;
			drains[s] = shot.Drain;
			// This per-slot random value goes to the shader in the second UV's y.
			seeds[s] = UnityEngine.Random.value;
			sincePuff[s] = 0;
			if (shot.Rocket)
			{
				bows[s] = nextBow;
				nextBow = -nextBow;
			}
			// A drain shot gets neither the muzzle flare nor the launch puffs.
			if (shot.Drain)
				return;
			Flares?.Spawn(shot.Rocket ? HitFlares.Kind.RocketMuzzle : HitFlares.Kind.LaserMuzzle, x, z, shot.Rocket ? HitFlares.RocketFire : shot.Colour, yaw);

			if (!shot.Rocket)
				return;

			/* It leaves under its own power: a few hot ones at the tail. */
			var dirX = -Mathf.Sin(yaw);
			var dirZ = -Mathf.Cos(yaw);
			// Puffs are placed 4, 8 and 12 units back with heat 1.35, 1.10 and 0.85, each times
			// 1.8, which gives 2.43, 1.98 and 1.53.
			for (var i = 0; i < 3; i++)
			{
				var back = 4 + i * 4;
				Trail.Puff(x + dirX * back, z + dirZ * back, shot.Colour, (1.35f - i * 0.25f) * RocketPuff);
			}
		}

		/// <summary>Retires the team's live shot that best matches a reported hit at the given point.</summary>
		public ShotLanded RetireAt(float x, float z, int team) => RetireAt(x, z, team, out _);

		/// <summary>As <see cref="RetireAt(float,float,int)"/>, but also gives the colour of the shot that was retired.</summary>
		public ShotLanded RetireAt(float x, float z, int team, out Color colour)
		{
			colour = default;
			var slot = -1;
			var ahead = 0d;
			var best = double.PositiveInfinity;
			// Only live, non-echo shots of the given team are candidates. Forward is the signed
			// distance along the heading, and across is the distance from the line of flight.
			for (var i = 0; i < PoolSize; i++)
			{
				var b = bolts[i];
				if (!b.Alive || b.Team != team || echoes[i])
					continue;
				var dx = x - b.X;
				var dz = z - b.Z;
				var forward = dx * b.DirX + dz * b.DirZ;
				var across = Math.Abs(dx * b.DirZ - dz * b.DirX);
				if (forward < -RetireBehind || across > RetireAcross)
					continue;
				// Across counts in full and distance ahead counts one tenth. A shot 3 across and
				// 20 ahead scores 5, so it loses to one 4 across and 0 ahead, which scores 4.
				var score = across + Math.Max(0, forward) * 0.1;
				if (score < best)
				{
					slot = i;
					ahead = forward;
					best = score;
				}
			}
			// When no shot in flight fits, the hit may belong to a guided shot that already
			// reached its target.
			if (slot < 0)
				return TakeArrival(x, z, team, out colour);

			var bolt = bolts[slot];
			colour = colours[slot];
			// A hit at or behind the shot ends it now. Otherwise its range is capped at the
			// distance travelled plus the gap ahead, so it is still drawn as it closes that gap.
			if (ahead <= 0)
				bolt.Alive = false;
			else
				bolt.Range = Math.Min(bolt.Range, bolt.Travelled + ahead);
			return rockets[slot] ? ShotLanded.Rocket : ShotLanded.Bolt;
		}

		private ShotLanded TakeArrival(float x, float z, int team, out Color colour)
		{
			colour = default;
			var slot = -1;
			// Starting at RetireAcross means only arrivals within 18 units qualify. The nearest
			// one wins, and on a tie the later index wins.
			var best = RetireAcross;
			for (var i = 0; i < arrivalCount; i++)
			{
				if (arrivals[i].Team != team)
					continue;
				var d = Mathf.Sqrt((arrivals[i].X - x) * (arrivals[i].X - x) + (arrivals[i].Z - z) * (arrivals[i].Z - z));
				if (d > best)
					continue;
				slot = i;
				best = d;
			}
			if (slot < 0)
				return ShotLanded.None;

			var rocket = arrivals[slot].Rocket;
			colour = arrivals[slot].Colour;
			// Removal swaps the last entry into the freed index, so arrival order is not kept.
			arrivals[slot] = arrivals[--arrivalCount];
			return rocket ? ShotLanded.Rocket : ShotLanded.Bolt;
		}

		public void Update(float dt, SectorBounds bounds, TargetLocator locate = null)
		{
			// Time wraps every 1000 seconds, which keeps the value fed to both shaders small.
			time = (time + dt) % 1000;
			material.SetFloat(TimeId, time);
			missileMaterial.SetFloat(TimeId, time);

			/* Echo bolts leave once their delay has run out, from where the shooter now stands if it is known. */
			for (var i = pendingCount - 1; i >= 0; i--)
			{
				pending[i].Left -= dt;
				if (pending[i].Left > 0)
					continue;

				var f = pending[i];
				pending[i] = pending[--pendingCount];

				var x = f.X;
				var z = f.Z;
				// Origin gives the shooter's current position. If it is null or returns false, the
				// position recorded at fire time is used.
				if (f.Origin != null && f.Origin(out var fromX, out var fromZ))
				{
					x = fromX;
					z = fromZ;
				}
				Launch(x, z, f.Yaw, f.Shot, f.Team, true);
			}

			/* An unclaimed arrival waits for a short grace and then closes. */
			for (var i = arrivalCount - 1; i >= 0; i--)
			{
				arrivals[i].Age += dt;
				if (arrivals[i].Age > ArrivalGrace)
					arrivals[i] = arrivals[--arrivalCount];
			}

			for (var i = 0; i < PoolSize; i++)
			{
				var b = bolts[i];
				if (!b.Alive)
				{
					batch.Hide(i);
					missiles.Hide(i);
					continue;
				}

				// Stays -1 unless the shot was guided this frame. Then it holds the remaining
				// distance to the target, which the bow below uses.
				var aim = -1f;

				/* A guided shot steers towards where its target stands and is noted as an arrival when it gets there. */
				if (b.Tk >= 0 && locate != null && locate((int)b.Tk, (int)b.Tid, out var tx, out var tz))
				{
					var dist = Rules.GuideProjectile(b, tx, tz);
					aim = (float)dist;
					// An arrival is recorded only for a non-echo shot and while fewer than 64 are
					// held. The shot then ends without being stepped.
					if (Rules.BoltArrives(b, dist, dt))
					{
						if (!echoes[i] && arrivalCount < MaxArrivals)
							arrivals[arrivalCount++] = new Arrival { X = tx, Z = tz, Team = (int)b.Team, Rocket = rockets[i], Colour = colours[i], Age = 0 };
						b.Alive = false;
						batch.Hide(i);
						missiles.Hide(i);
						continue;
					}
				}
				else if (b.Tk >= 0)
				{
					/* The target can no longer be found: a rocket burns out where it is, anything else flies
					   straight on. */
					if (rockets[i])
					{
						b.Alive = false;
						batch.Hide(i);
						missiles.Hide(i);
						if (!echoes[i] && !drains[i])
							for (var p = 0; p < 3; p++)
								Trail.Puff((float)b.X - (float)b.DirX * p * 4, (float)b.Z - (float)b.DirZ * p * 4, colours[i], (1.4f - p * 0.3f) * RocketPuff);
						continue;
					}
					// Dropping the target makes the shot fly straight from here on.
					b.Tk = -1;
				}

				Rules.StepProjectile(b, dt, bounds);
				if (!b.Alive)
				{
					batch.Hide(i);
					missiles.Hide(i);
					continue;
				}
				if (drains[i])
				{
					batch.Hide(i);
					missiles.Hide(i);
					continue;
				}

				var x = (float)b.X;
				var z = (float)b.Z;
				var dx = (float)b.DirX;
				var dz = (float)b.DirZ;
				if (rockets[i] && aim >= 0)
				{
					/* A guided rocket bows to one side on a half sine over the distance it runs to its target,
					   and its drawn heading follows the slope of that arc. */
					var travelled = (float)b.Travelled;
					// Ahead is the whole run, travelled plus remaining, and s is the fraction
					// done. With 30 travelled and 10 left, the run is 40, s is 0.75, the amplitude
					// is min(22, 7.2) = 7.2 and the swing is sin(0.75π) × 7.2 ≈ 5.1. Both values
					// are recomputed each frame, so the arc follows a moving target.
					var ahead = travelled + aim;
					if (ahead > 1e-3f)
					{
						var s = Mathf.Clamp01(travelled / ahead);
						var amp = Mathf.Min(RocketBowMax, ahead * RocketBow) * bows[i];
						var swing = Mathf.Sin(Mathf.PI * s) * amp;
						// Rate is the swing's slope per unit of distance run, used below to tilt
						// the drawn heading.
						var rate = Mathf.PI * Mathf.Cos(Mathf.PI * s) * amp / ahead;

						// The offset lies along (dz, −dx), which is perpendicular to the heading.
						x += dz * swing;
						z -= dx * swing;

						var nx = dx + dz * rate;
						var nz = dz - dx * rate;
						var length = Mathf.Sqrt(nx * nx + nz * nz);
						// When the tilted vector is near zero, the straight heading is kept.
						if (length > 1e-4f)
						{
							dx = nx / length;
							dz = nz / length;
						}
					}
				}

				if (rockets[i])
				{
					// One puff is emitted per 7 units flown, with the remainder carried over. At
					// speed 100 and dt 0.02, that is 2 units a frame, about one puff every 3.5
					// frames. Each puff sits half a length behind the drawn centre.
					sincePuff[i] += (float)b.Speed * dt;
					while (sincePuff[i] >= PuffSpacing)
					{
						sincePuff[i] -= PuffSpacing;
						var back = lengths[i] * 0.5f;
						Trail.Puff(x - dx * back, z - dz * back, colours[i], RocketPuff);
					}
				}

				// Life is 1 at launch and 0 at full range.
				var life = 1f - (float)(b.Travelled / b.Range);

				/* A shot shrinks over the last part of its range. */
				var shown = rockets[i] ? lengths[i] : lengths[i] * Mathf.Min(1f, life * 4f);

				/* The quad writes both slots; the one it does not own is hidden. */
				var target = rockets[i] ? missiles : batch;
				var away = rockets[i] ? batch : missiles;
				away.Hide(i);
				// The second UV's x marks a rocket with 1, and its y carries the slot's seed.
				target.SetFlat(i, WorldSpace.ToUnity(x, Height, z), new Vector2(dx, -dz), widths[i], shown, colours[i], new Vector2(rockets[i] ? 1f : 0f, seeds[i]), true);
			}
			// Both meshes are uploaded once, after every slot has been written or hidden.
			batch.Upload();
			missiles.Upload();
			Trail.Update(dt);
		}

		public void Clear()
		{
			// Quads are not hidden here. The next Update hides every slot that is no longer alive.
			foreach (var p in bolts)
				p.Alive = false;
			arrivalCount = pendingCount = 0;
			Trail.Clear();
		}

		public void Destroy()
		{
			batch.Destroy();
			missiles.Destroy();
			FxGlobals.Kill(missileMaterial);
			Trail.Destroy();
			FxGlobals.Kill(material);
			FxGlobals.Kill(Root);
		}

		private struct Arrival
		{
			public float X;
			public float Z;
			public float Age;
			public int Team;
			public bool Rocket;
			public Color Colour;
		}

		private struct PendingEcho
		{
			public float Left;
			public float X;
			public float Z;
			public float Yaw;
			public Shot Shot;
			public int Team;
			public VolleyOrigin Origin;
		}
	}
}
