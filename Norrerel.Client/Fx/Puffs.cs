/*
 * Draws short-lived glowing puffs on the ground plane. PuffTuning holds the settings for a kind of
 * puff and has two presets. PuffTrail keeps a ring of puff slots drawn as squares in one additive
 * QuadBatch. Puff writes the next slot, overwriting the oldest when the ring is full. Update must
 * run each frame to move, slow, recolour and upload the puffs, and it does nothing once a pass
 * finds no puff alive.
 */
using System;
using UnityEngine;
using Norrerel.Client.Core;

namespace Norrerel.Client.Fx
{
	/// <summary>Settings for soft puffs on the XZ plane that drift, grow and cool towards a smoke colour.</summary>
	public sealed class PuffTuning
	{
		/// <summary>
		/// Number of slots, and so the most puffs alive at once.
		/// </summary>
		public int Pool;
		public float Life;

		/// <summary>Whether a puff's life scales with its heat.</summary>
		public bool LifeByHeat;
		public string Smoke;
		public float Size;
		public float Grow;
		public float Spread;
		public float Glow;
		public float Height;

		public static readonly PuffTuning Rocket = new PuffTuning
		{
			Pool = 192, Life = 0.9f, LifeByHeat = true, Smoke = "#8892a6",
			Size = 2.2f, Grow = 7f, Spread = 2.4f, Glow = 1.15f, Height = 0.45f,
		};

		public static readonly PuffTuning Exhaust = new PuffTuning
		{
			Pool = 2048, Life = 1.6f, LifeByHeat = false, Smoke = "#5a6478",
			Size = 1.8f, Grow = 5f, Spread = 1.2f, Glow = 0.24f, Height = 0.30f,
		};
		/// <summary>
		/// Copies every setting and changes only the pool size.
		/// </summary>
		public PuffTuning WithPool(int pool) => new PuffTuning { Pool = pool, Life = Life, LifeByHeat = LifeByHeat, Smoke = Smoke, Size = Size, Grow = Grow, Spread = Spread, Glow = Glow, Height = Height };
	}

	public class PuffTrail
	{
		public GameObject GameObject => Batch.GameObject;
		public readonly QuadBatch Batch;

		private readonly PuffTuning tuning;
		private readonly PuffSlot[] puffs;
		private readonly Color smoke;
		private int next;
		private bool any;

		public PuffTrail(PuffTuning tuning, Transform parent = null)
		{
			this.tuning = tuning;
			smoke = FxColor.Linear(tuning.Smoke);
			puffs = new PuffSlot[tuning.Pool];

			var material = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, renderOrder: 5);
			Batch = new QuadBatch("Fx Puffs", parent, material, tuning.Pool);
			for (var i = 0; i < tuning.Pool; i++)
				Batch.Hide(i);
			Batch.Upload();
		}

		/// <summary>Heat runs 1 to 0 and scales the puff's spread, size and growth.</summary>
		public void Puff(float x, float z, Color colour, float heat = 1f, float vx = 0f, float vz = 0f)
		{
			var i = next;
			// Slots are taken round-robin, so a full ring overwrites a puff that may still be
			// alive.
			next = (next + 1) % tuning.Pool;
			ref var p = ref puffs[i];
			p.X = x;
			p.Z = z;

			var cast = tuning.Spread * heat;
			// Each axis gets up to ±half of Spread × heat of random velocity on top of the given
			// drift.
			p.Vx = vx + (UnityEngine.Random.value - 0.5f) * cast;
			p.Vz = vz + (UnityEngine.Random.value - 0.5f) * cast;

			var life = tuning.Life * (tuning.LifeByHeat ? heat : 1f);
			// Life varies from 0.75 to 1.25 of base. A Rocket puff at heat 0.5 has base 0.45, so
			// it lives 0.34 to 0.56 s.
			p.Life = life * (0.75f + UnityEngine.Random.value * 0.5f);
			p.Span = p.Life;
			p.Size = tuning.Size * (1f + UnityEngine.Random.value * 0.45f) * heat;
			p.Grow = tuning.Grow * (1f + UnityEngine.Random.value * 0.4f) * heat;
			p.Tint = colour;
			any = true;
		}

		public void Update(float dt)
		{
			if (!any)
				return;

			var live = false;
			var glow = tuning.Glow;
			for (var i = 0; i < puffs.Length; i++)
			{
				ref var p = ref puffs[i];
				if (p.Life <= 0)
					continue;
				live = true;
				p.Life -= dt;
				if (p.Life <= 0)
				{
					Batch.Hide(i);
					continue;
				}

				p.X += p.Vx * dt;
				p.Z += p.Vz * dt;
				// Velocity loses 2.4 × dt of its value each frame: at dt 0.02 it keeps 0.952. With
				// dt at or above about 0.42, it stops.
				var drag = 1f - Mathf.Min(1f, dt * 2.4f);
				p.Vx *= drag;
				p.Vz *= drag;

				// T is the fraction of life spent, 0 to 1. Colour moves towards smoke on t to the
				// power 0.6, and brightness falls as Glow × (1 − t) to the power 1.3.
				var t = Mathf.Clamp01(1f - p.Life / p.Span);
				var colour = FxColor.Lerp(p.Tint, smoke, Mathf.Pow(t, 0.6f));
				colour = FxColor.Scale(colour, glow * Mathf.Pow(1f - t, 1.3f));
				colour.a = 1;

				var size = p.Size + p.Grow * t;
				Batch.SetFlatSquare(i, WorldSpace.ToUnity(p.X, tuning.Height, p.Z), size, colour);
			}

			// A puff that expires in this pass still counts as live, so one more pass runs before
			// Update goes idle.
			any = live;
			Batch.Upload();
		}

		public void Clear()
		{
			for (var i = 0; i < puffs.Length; i++)
			{
				puffs[i].Life = 0;
				Batch.Hide(i);
			}
			Batch.Upload();
			any = false;
		}

		public void Destroy() => Batch.Destroy();

		private struct PuffSlot
		{
			public float X;
			public float Z;
			public float Vx;
			public float Vz;
			public float Life;
			public float Span;
			public float Size;
			public float Grow;
			public Color Tint;
		}
	}

	/// <summary>A puff trail tuned for rocket exhaust.</summary>
	public sealed class RocketTrail : PuffTrail
	{
		public RocketTrail(Transform parent = null) : base(PuffTuning.Rocket, parent) { }
	}
}
