using UnityEngine;
using Norrerel.Client.Core;

namespace Norrerel.Client.Fx
{
	/// <summary>
	/// Module effects: pooled cast waves (a flash, a ring, an optional echo and arcs) and the
	/// held auras around the player.
	/// </summary>
	public sealed class ModuleFx
	{
		/// <summary>
		/// At most six casts show at once. A seventh reuses the oldest slot and cuts it short.
		/// </summary>
		private const int PoolSize = 6;

		public readonly GameObject Root;

		private readonly Aura shock;
		private readonly Aura barrier;
		private readonly Aura repair;
		private readonly Material glowMaterial;
		private readonly Material flatMaterial;

		/// <summary>
		/// The next wave slot to reuse, in round-robin order.
		/// </summary>
		private int next;
		private readonly Wave[] waves = new Wave[PoolSize];

		public ModuleFx(Transform parent = null)
		{
			Root = new GameObject("Fx Modules");
			Root.transform.SetParent(parent, false);
			glowMaterial = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 8, billboard: true, depthTest: true, untonemapped: false, pixels: false, 0.9f);
			flatMaterial = FxMaterials.Sprite(null, FxBlend.Additive, 7, billboard: false, depthTest: true, untonemapped: false, pixels: false, 0.9f);

			var fullRing = FxMeshes.Ring(0.9f, 1f, 64, 0f, Mathf.PI * 2f);
			var bandRing = FxMeshes.Ring(0.8f, 1f, 64, 0f, Mathf.PI * 2f);
			var fullArcs = FxMeshes.Arcs(0.86f, 1f, 6, 0.55f, 6);

			for (int i = 0; i < PoolSize; i++)
			{
				waves[i] = new Wave
				{
					Flash = Hidden(new FxSprite("Flash", Root.transform, glowMaterial)),
					Ring = Hidden(new FxSprite("Ring", Root.transform, flatMaterial, fullRing)),
					Echo = Hidden(new FxSprite("Echo", Root.transform, flatMaterial, bandRing)),
					Arcs = Hidden(new FxSprite("Arcs", Root.transform, flatMaterial, fullArcs)),
				};
			}

			shock = MakeAura("Shock Field", FxMeshes.Arcs(0.82f, 1f, 5, 0.42f, 7), FxMeshes.Arcs(0.7f, 0.8f, 5, 0.3f, 5));
			barrier = MakeAura("Barrier", FxMeshes.Arcs(0.9f, 1f, 8, 0.9f, 6), FxMeshes.Ring(0.72f, 0.78f, 48, 0f, Mathf.PI * 2f));
			repair = MakeAura("Repair Bot", FxMeshes.Arcs(0.88f, 1f, 8, 1.4f, 3), FxMeshes.Arcs(0.66f, 0.74f, 8, 1.2f, 3));
		}

		private static FxSprite Hidden(FxSprite sprite)
		{
			sprite.Visible = false;
			return sprite;
		}

		private Aura MakeAura(string name, Mesh outer, Mesh inner)
		{
			var root = new GameObject(name).transform;
			root.SetParent(Root.transform, false);
			return new Aura
			{
				Glow = Hidden(new FxSprite("Glow", root, glowMaterial)),
				Ring = Hidden(new FxSprite("Ring", root, flatMaterial, FxMeshes.Ring(0.96f, 1f, 64, 0f, Mathf.PI * 2f))),
				ArcsA = Hidden(new FxSprite("Arcs A", root, flatMaterial, outer)),
				ArcsB = Hidden(new FxSprite("Arcs B", root, flatMaterial, inner)),
			};
		}

		/// <summary>
		/// Fire one cast. <paramref name="reach"/> is used when the look sets no reach of its own,
		/// and then never below 30.
		/// </summary>
		public void Fire(ModuleFxKind kind, float x, float z, float reach = 0f)
		{
			// The enum value indexes Looks directly, so kinds must number 0 to 4 in the same
			// order.
			Fire(Looks[(int)kind], x, z, reach);
		}

		/// <summary>Fire one cast with an explicit look.</summary>
		public void Fire(Look look, float x, float z, float reach = 0f)
		{
			// Wave is a struct; ref makes the edits land in the array.
			ref var wave = ref waves[next];
			next = (next + 1) % PoolSize;

			wave.Look = look;
			wave.Duration = wave.Life = look.Duration;
			// A look's own Reach wins. Otherwise the caller's reach is floored at 30, so a shock
			// fired with reach 12 spans 30.
			wave.Reach = look.Reach > 0 ? look.Reach : Mathf.Max(30f, reach);
			// Random start angle, so repeated casts of one kind do not show identical arcs.
			wave.Spin = Random.Range(0f, 360f);

			// The ground layers sit at distinct heights (0.85, 0.9, 0.95) so coplanar quads do not
			// fight for depth.
			var op = WorldSpace.ToUnity(x, 2f, z);
			wave.Flash.Transform.localPosition = op;
			wave.Ring.Transform.localPosition = WorldSpace.ToUnity(x, 0.9f, z);
			wave.Echo.Transform.localPosition = WorldSpace.ToUnity(x, 0.85f, z);
			wave.Arcs.Transform.localPosition = WorldSpace.ToUnity(x, 0.95f, z);

			wave.Flash.Visible = wave.Ring.Visible = true;
			wave.Echo.Visible = look.Double;
			wave.Arcs.Visible = look.Arcs;
			Step(ref wave); // so the first frame already has size
		}

		/// <summary>
		/// Advance every wave and fade each held aura in or out by its own flag.
		/// </summary>
		public void Update(float dt, float x, float z, bool shocked, bool barred, bool repairing)
		{
			for (int i = 0; i < PoolSize; i++)
			{
				ref var wave = ref waves[i];
				// Life ≤ 0 marks an idle slot. Never-fired slots have Life 0 and a zero Duration,
				// and this test keeps them out of Step.
				if (wave.Life <= 0) continue;

				// Clamping to 0 lets the last frame reach age 1 exactly and the equality test
				// below hide the wave.
				wave.Life = Mathf.Max(0f, wave.Life - dt);
				Step(ref wave);

				// A spent wave is hidden outright.
				if (wave.Life == 0f)
				{
					wave.Flash.Visible = wave.Ring.Visible = wave.Echo.Visible = wave.Arcs.Visible = false;
				}
			}

			var at = WorldSpace.ToUnity(x, 1f, z);
			StepAura(shock, shocked, dt, at, 17f, Looks[(int)ModuleFxKind.Shock], flicker: true, 0f);
			StepAura(barrier, barred, dt, at, 15f, Looks[(int)ModuleFxKind.Barrier], flicker: false, 40f);
			StepAura(repair, repairing, dt, at, 14f, Looks[(int)ModuleFxKind.Repair], flicker: false, 90f);
		}

		/// <summary>One frame of one wave, as a function of how far through its life it is.</summary>
		private static void Step(ref Wave wave)
		{
			var look = wave.Look;
			// Age runs 0 to 1 and needs Duration > 0. Reach for inward waves goes 1 → 0.1; for
			// outward waves age 0.25 gives 0.5.
			float age = 1f - wave.Life / wave.Duration;

			// Inward waves start at full reach and shrink; outward ones grow.
			float reach = look.Inward
				? 1f - Mathf.Pow(age, 0.7f) * 0.9f
				: Mathf.Pow(age, 0.5f);

			// Fade: quadratic for inward waves, linear otherwise.
			float flash = look.Inward ? 1f - age * age : 1f - age;

			wave.Flash.SetScale(look.Flash * (0.6f + age * 0.8f));
			// The flash alpha reaches zero at age ≈ 0.45, well before the ring finishes.
			wave.Flash.SetColour(look.Core, Mathf.Max(0f, 1f - age * 2.2f));

			// Never below one unit.
			float radius = Mathf.Max(1f, wave.Reach * reach);

			wave.Ring.SetScale(radius);
			wave.Ring.SetColour(look.Edge, 0.9f * flash);

			if (look.Double)
			{
				// The echo starts a little later, reaches less far and stays dimmer than the ring.
				float late = Mathf.Clamp01((age - 0.12f) / 0.88f);
				// late stays 0 until age 0.12 and then runs 0 to 1 over the rest of the life.
				wave.Echo.SetScale(Mathf.Max(1f, wave.Reach * 0.82f * Mathf.Pow(late, 0.6f)));
				wave.Echo.SetColour(look.Core, 0.55f * (1f - late));
			}

			if (look.Arcs)
			{
				wave.Arcs.SetScale(radius * 0.94f);
				wave.Arcs.Transform.localRotation = Quaternion.Euler(0f, wave.Spin + age * 160f, 0f);
				wave.Arcs.SetColour(look.Core, 0.8f * flash);
			}
		}

		/// <summary>
		/// One held aura. <paramref name="flicker"/> re-seats the arcs on a clock; otherwise they
		/// rotate steadily at <paramref name="spin"/>.
		/// </summary>
		private static void StepAura(Aura a, bool on, float dt, Vector3 at, float radius, Look look, bool flicker, float spin)
		{
			// Level moves at 5 per second, so a full fade in or out takes 0.2 s whichever way the
			// flag flips.
			a.Level = Mathf.MoveTowards(a.Level, on ? 1f : 0f, dt * 5f);

			bool shown = a.Level > 0f;
			a.Glow.Visible = a.Ring.Visible = a.ArcsA.Visible = a.ArcsB.Visible = shown;
			// Time is reset while hidden, so each showing restarts its beat and spin from zero.
			if (!shown) { a.Time = 0f; return; }

			a.Time += dt;
			var beat = 0.75f + 0.25f * Mathf.Sin(a.Time * 7f);

			a.Glow.Transform.localPosition = at + Vector3.up * 1f;
			a.Glow.SetScale(radius * 2.2f);
			a.Glow.SetColour(look.Edge, 0.32f * a.Level * beat);

			a.Ring.Transform.localPosition = at;
			a.Ring.SetScale(radius * (1f + 0.04f * Mathf.Sin(a.Time * 5f)));
			a.Ring.SetColour(look.Edge, 0.75f * a.Level * beat);

			a.ArcsA.Transform.localPosition = at + Vector3.up * 0.05f;
			a.ArcsB.Transform.localPosition = at + Vector3.up * 0.1f;
			a.ArcsA.SetScale(radius);
			a.ArcsB.SetScale(radius);

			if (flicker)
			{
				// The arcs jump to a new angle 20 times a second, by 137.5° and −97.3° per step.
				int beat2 = Mathf.FloorToInt(a.Time * 20f);
				a.ArcsA.Transform.localRotation = Quaternion.Euler(0f, beat2 * 137.5f, 0f);
				a.ArcsB.Transform.localRotation = Quaternion.Euler(0f, -beat2 * 97.3f, 0f);
				// The weight takes values 0, 0.25 … 1 per step. Step 1 gives 7919 % 5 = 4 → 1.0,
				// and step 2 gives 3 → 0.75.
				float weight = (beat2 * 7919 % 5) / 4f;
				a.ArcsA.SetColour(look.Core, a.Level * (0.5f + 0.5f * weight));
				a.ArcsB.SetColour(look.Edge, a.Level * (1f - 0.5f * weight));
			}
			else
			{
				a.ArcsA.Transform.localRotation = Quaternion.Euler(0f, a.Time * spin, 0f);
				a.ArcsB.Transform.localRotation = Quaternion.Euler(0f, -a.Time * spin * 1.6f, 0f);
				a.ArcsA.SetColour(look.Core, 0.85f * a.Level);
				a.ArcsB.SetColour(look.Edge, 0.7f * a.Level * beat);
			}
		}

		public void Destroy()
		{
			FxGlobals.Kill(glowMaterial);
			FxGlobals.Kill(flatMaterial);
			FxGlobals.Kill(Root);
		}

		/// <summary>One parameter set per kind, indexed by <see cref="ModuleFxKind"/>.</summary>
		private static readonly Look[] Looks =
		{
			new(0.85f, 26f, 0f, "#e6f8ff", "#3cc8ff", arcs: true),
			new(0.60f, 22f, 26f, "#fff6d8", "#ffc23c", arcs: false),
			new(0.80f, 20f, 30f, "#e2ffe6", "#3cff7a", arcs: true),
			new(0.70f, 18f, 46f, "#f1dcff", "#a24bff", arcs: false, inward: true),
			new(1.40f, 70f, 0f, "#fff4e0", "#ff7a2a", arcs: false, twice: true),
		};

		/// <summary>The magnitudes of one cast: colours, span, and which lines it draws.</summary>
		public readonly struct Look
		{
			/// <summary>
			/// Duration is in seconds. Flash scales the glow, and Reach 0 means use the caller's
			/// reach. Arcs, Inward and Double select the extra lines.
			/// </summary>
			public readonly float Duration;
			public readonly float Flash;
			public readonly float Reach;
			public readonly Color Core;
			public readonly Color Edge;
			public readonly bool Arcs;
			public readonly bool Inward;
			public readonly bool Double;

			public Look(float duration, float flash, float reach, string core, string edge,
				bool arcs, bool inward = false, bool twice = false)
			{
				Duration = duration;
				Flash = flash;
				Reach = reach;
				Core = FxColor.Linear(core);
				Edge = FxColor.Linear(edge);
				Arcs = arcs;
				Inward = inward;
				Double = twice;
			}
		}

		/// <summary>
		/// One held aura's quads and its fade level; one exists per held module.
		/// </summary>
		private sealed class Aura
		{
			public FxSprite Glow;
			public FxSprite Ring;
			public FxSprite ArcsA;
			public FxSprite ArcsB;
			/// <summary>
			/// Level is 0 hidden to 1 full. Time counts seconds since the aura last became visible.
			/// </summary>
			public float Level;
			public float Time;
		}

		private struct Wave
		{
			public FxSprite Flash;
			public FxSprite Ring;
			public FxSprite Echo;
			public FxSprite Arcs;
			/// <summary>
			/// Life counts down from Duration, and 0 means idle.
			/// </summary>
			public float Life;
			public float Duration;
			public float Reach;
			public float Spin;
			public Look Look;
		}
	}
}
