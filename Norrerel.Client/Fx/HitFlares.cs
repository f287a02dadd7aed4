using Norrerel.Client.Core;
using UnityEngine;

namespace Norrerel.Client.Fx {
	/// <summary>Burst flares that need no source entity of their own – muzzle flashes and
	/// impacts with their sparks. Pooled rather than spawned: a burst is fleeting.</summary>
	public sealed class HitFlares {
		private const int MaxSparks = 10;
		private const int PoolSize  = 48;
		private const int Stride    = 1 + MaxSparks;

		// The sparks travel at the hull's mid-height.
		private const float Height = 0.9f;

		public enum Kind {
			LaserMuzzle,
			RocketMuzzle,
			LaserHit,
			RocketHit
		}

		private struct Style {
			public float Life;
			public float Core;
			public float Sparks;
			public int   SparkCount;
			public float SparkSpeed;
			public float SparkLength;
			public float SparkWidth;
			/// <summary>Spread of the sparks either side of the yaw; π or more throws them all round.</summary>
			public float Cone;
		}

		private static readonly Style[] Styles = {
			new Style { Life = 0.14f, Core = 5.5f, SparkCount = 3, SparkSpeed = 75f,
				SparkLength = 4.2f, SparkWidth = 0.75f, Cone = 0.35f },
			new Style { Life = 0.20f, Core = 7.0f, SparkCount = 5, SparkSpeed = 55f,
				SparkLength = 3.8f, SparkWidth = 0.80f, Cone = 0.6f },
			new Style { Life = 0.32f, Core = 8.0f, SparkCount = 8, SparkSpeed = 55f,
				SparkLength = 4.5f, SparkWidth = 0.90f, Cone = Mathf.PI },
			new Style { Life = 0.45f, Core = 9.0f, SparkCount = 10, SparkSpeed = 62f,
				SparkLength = 4.2f, SparkWidth = 0.80f, Cone = Mathf.PI }
		};

		/// <summary>The colour of a hurt flash.</summary>
		public static readonly Color Hurt = FxColor.Linear("#ff6a4a");

		/// <summary>The colour of rocket fire.</summary>
		public static readonly Color RocketFire = FxColor.Linear("#ffb066");

		private struct Flare {
			public float   X, Z;
			public float   Age, Life;
			public Kind    Kind;
			public Color   Colour;
			public int     Sparks;
		}

		private struct Spark {
			public float DirX, DirZ;
			public float Speed;
		}

		public readonly GameObject Root;

		private readonly QuadBatch cores;
		private readonly QuadBatch streaks;
		private readonly Material  coreMaterial;
		private readonly Material  streakMaterial;

		// Retired slots have a life of zero and are skipped.
		private readonly Flare[] flares = new Flare[PoolSize];
		/// <summary>
		/// Each flare slot owns MaxSparks consecutive entries, starting at slot × MaxSparks.
		/// </summary>
		private readonly Spark[] sparks = new Spark[PoolSize * MaxSparks];
		private int  next;
		private bool any;

		public HitFlares(Transform parent = null) {
			Root = new GameObject("Fx Hit Flares");
			Root.transform.SetParent(parent, false);

			// One batch of billboarded cores, one batch of flat streaks for the sparks.
			coreMaterial   = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 7, true, true, false, false, Height);
			streakMaterial = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 7, false, true, false, false, Height);
			cores   = new QuadBatch("Flare Cores",  Root.transform, coreMaterial,   PoolSize);
			streaks = new QuadBatch("Flare Sparks", Root.transform, streakMaterial, PoolSize * MaxSparks);
			for (var i = 0; i < PoolSize; i++) cores.Hide(i);
			for (var i = 0; i < PoolSize * MaxSparks; i++) streaks.Hide(i);
			cores.Upload();
			streaks.Upload();
		}

		public void Spawn(Kind kind, float x, float z, Color colour, float yaw = 0f) {
			var style = Styles[(int) kind];
			var slot  = next;
			// A ring pool: the 49th spawn reuses the oldest slot, even if that flare is still
			// burning.
			next      = (next + 1) % PoolSize;

			// Low quality keeps at most two sparks.
			var count = FxGlobals.Low
				? Mathf.Min(2, style.SparkCount) : style.SparkCount;
			flares[slot] = new Flare {
				X      = x,
				Z      = z,
				Age    = 0f,
				Life   = style.Life,
				Kind   = kind,
				Colour = colour,
				Sparks = count
			};

			// halfCone is true when the cone reaches π; those sparks are then spread evenly all
			// round instead of within the cone.
			var halfCone = style.Cone >= Mathf.PI;
			for (var i = 0; i < MaxSparks; i++) {
				// Unused streaks of a reused slot are hidden, so a smaller burst does not keep the
				// sparks of a larger one.
				if (i >= count) { streaks.Hide(slot * MaxSparks + i); continue; }

				// Evenly all round, or within the cone around the yaw.
				var bearing = halfCone
					? (i + Random.value * 0.8f) / count * (Mathf.PI * 2f)
					: yaw + (Random.value * 2f - 1f) * style.Cone;
				sparks[slot * MaxSparks + i] = new Spark {
					DirX  = Mathf.Sin(bearing),
					DirZ  = Mathf.Cos(bearing),
					Speed = style.SparkSpeed * (0.6f + Random.value * 0.6f)
				};
			}
			// Wakes Update, which skips all work, uploads included, while nothing is live.
			any = true;
		}

		public void Update(float dt) {
			if (!any) return;

			var live = false;
			for (var i = 0; i < PoolSize; i++) {
				ref var flare = ref flares[i];
				if (flare.Life <= 0f) continue;

				flare.Age += dt;
				if (flare.Age >= flare.Life) {
					// A life of zero marks the slot retired; Spawn is the only thing that gives a
					// slot a life again.
					flare.Life = 0f;
					cores.Hide(i);
					for (var j = 0; j < MaxSparks; j++) streaks.Hide(i * MaxSparks + j);

					continue;
				}
				live = true;

				var style = Styles[(int) flare.Kind];
				var k     = flare.Age / flare.Life;

				// The core swells as it fades.
				var core = style.Core * (0.55f + 0.75f * Mathf.Sqrt(k));
				var fade = (1f - k) * (1f - k);

				// The core is held a touch toward white.
				var c = flare.Colour;
				// Cores sit at height 1.1, slightly above the sparks, and are mixed 45 % toward
				// white.
				cores.SetBillboard(i, WorldSpace.ToUnity(flare.X, 1.1f, flare.Z), core, core,
					new Color(Mathf.Lerp(1f, c.r, 0.55f), Mathf.Lerp(1f, c.g, 0.55f), Mathf.Lerp(1f, c.b, 0.55f), fade));

				// Sparks slow down and shorten as the burst ages.
				var travelled = flare.Age * (1f - 0.45f * k);
				var stretch   = 1f - 0.5f * k;
				var life      = 1f - k;

				for (var j = 0; j < flare.Sparks; j++) {
					var spark = sparks[i * MaxSparks + j];
					var s     = spark.Speed * travelled;
					var len   = style.SparkLength * stretch;

					// Positioned halfway along the streak so growth stays strictly downrange.
					var position = WorldSpace.ToUnity(
						flare.X + spark.DirX * (s + len * 0.5f),
						Height,
						flare.Z + spark.DirZ * (s + len * 0.5f));

					streaks.SetFlat(i * MaxSparks + j, position, new Vector2(spark.DirX, -spark.DirZ),
						style.SparkWidth, len, new Color(c.r, c.g, c.b, life));
				}
			}
			cores.Upload();
			streaks.Upload();
			// Once every flare retires, later Updates do nothing until the next Spawn.
			any = live;
		}

		public void Clear() {
			for (var i = 0; i < PoolSize; i++) {
				flares[i].Life = 0f;
				cores.Hide(i);
				for (var j = 0; j < MaxSparks; j++) streaks.Hide(i * MaxSparks + j);
			}
			cores.Upload();
			streaks.Upload();
			any = false;
		}

		public void Destroy() {
			cores.Destroy();
			streaks.Destroy();
			FxGlobals.Kill(coreMaterial);
			FxGlobals.Kill(streakMaterial);
			FxGlobals.Kill(Root);
		}
	}
}
