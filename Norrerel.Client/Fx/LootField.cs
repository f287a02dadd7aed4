using System;
using System.Collections.Generic;
using UnityEngine;
using Norrerel.Client.Core;
using Norrerel.Shared;

namespace Norrerel.Client.Fx
{
	/// <summary>
	/// Loot on the map: each pickup a model over a warm or cool glow, bobbing and turning on its
	/// own phase, drawn from fixed pools per kind. Bonus pickups are shown as bonus boxes.
	/// </summary>
	public sealed class LootField
	{
		/// <summary>
		/// Each non-bonus kind can show at most 8 pickups at once. Extra ones get no visual until a
		/// slot frees.
		/// </summary>
		private const int SlotsPerKind = 8;

		/// <summary>
		/// Bonus pickups get a larger pool than the other kinds.
		/// </summary>
		private const int BonusSlots = 32;

		/// <summary>
		/// Alive means bound to an id. X and Z are the glide target in game coordinates, and Phase
		/// offsets the bob and the turn.
		/// </summary>
		private sealed class Slot
		{
			public GameObject Object;
			public Transform Model;
			public float Phase;
			public BonusBox Bonus;
			public bool Alive;
			public int Kind;
			public float X;
			public float Z;
		}

		public readonly GameObject Root;

		// One halo material per warmth rather than per kind, so the field does not multiply
		// material switches by the kind count.
		private Material haloWarm;
		private Material haloCool;

		/// <summary>
		/// These are keyed by index into Rules.LootKinds, which is the value carried in row.K.
		/// </summary>
		private readonly Dictionary<int, Slot[]> slots = new();
		/// <summary>
		/// Maps each loot id to the slot that currently shows it.
		/// </summary>
		private readonly Dictionary<int, Slot> bound = new();
		/// <summary>
		/// seen and drop are reused on every snapshot so that reconciling allocates nothing.
		/// </summary>
		private readonly HashSet<int> seen = new();
		private readonly List<int> drop = new();
		private readonly List<Material> owned = new();

		/// <summary>
		/// <paramref name="instantiateModel"/> makes a model instance by name; without it pickups are bare glows.
		/// </summary>
		public LootField(
			Func<string, GameObject> instantiateModel,
			Transform parent = null
		)
		{
			Root = new GameObject("Fx Loot");
			Root.transform.SetParent(parent, false);
			haloWarm = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 0, billboard: true, depthTest: true, untonemapped: false, pixels: false, 0.9f);
			haloCool = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 0, billboard: true, depthTest: true, untonemapped: false, pixels: false, 0.9f);

			var kinds = Rules.LootKinds;
			for (int k = 0; k < kinds.Count; k++)
			{
				string kind = kinds[k];
				var config = Rules.LootTable[kind];

				if (kind == "bonus")
				{
					// Bonus slots carry no model or glow sprite; the BonusBox root is the whole
					// object.
					var oversize = new Slot[BonusSlots];
					for (int i = 0; i < BonusSlots; i++)
					{
						var bonus = new BonusBox(Root.transform, BonusBoxDesign.Kristal);
						bonus.Root.SetActive(false);
						oversize[i] = new Slot
						{
							Object = bonus.Root,
							Phase = i * 1.7f,
							Bonus = bonus,
							Kind = k,
						};
					}
					slots[k] = oversize;
					continue;
				}

				var built = new Slot[SlotsPerKind];
				for (int i = 0; i < SlotsPerKind; i++)
				{
					var root = new GameObject("Loot " + kind);
					root.transform.SetParent(Root.transform, false);

					Transform model = null;
					// The factory runs once per slot, so every slot owns its own instance. A null
					// result leaves the slot as a bare glow.
					var template = instantiateModel != null ? instantiateModel(config.Model) : null;
					if (template != null)
					{
						model = template.transform;
						model.SetParent(root.transform, false);
						model.localScale *= (float)config.ModelScale;
						// Converted material copies are collected here and destroyed in Destroy.
						GltfMaterials.Convert(template, (_, copy) => owned.Add(copy));
					}

					// Bullion gets the cool halo. Every other kind is warm.
					var glow = new FxSprite("Glow", root.transform, kind == "bullion" ? haloCool : haloWarm);
					glow.SetColour(FxColor.Linear(kind == "bullion" ? "#9ad2ff" : "#ffd08a"), 0.5f);
					glow.SetScale((float)config.ModelScale * 4f);

					root.SetActive(false);
					built[i] = new Slot
					{
						Object = root,
						Model = model,
						Phase = i * 1.7f,
						Kind = k,
					};
				}
				slots[k] = built;
			}
		}

		/// <summary>
		/// Reconcile the field against the latest visible loot: bind new ids to free slots, glide
		/// each pickup toward its position, and release the ones that are gone.
		/// </summary>
		public void ApplySnapshot(IReadOnlyList<LootSnapshot> loot, float dt, float elapsed)
		{
			seen.Clear();
			int live = loot?.Count ?? 0;
			for (int i = 0; i < live; i++)
			{
				var row = loot[i];
				int id = (int)row.Id;
				int kind = (int)row.K;
				seen.Add(id);

				// A kind with no pool is skipped, but its id was already added to seen, so an
				// existing binding is kept.
				if (!slots.ContainsKey(kind)) continue;

				// Rebind when the id is new, or when it was bound to a slot of another kind.
				if (!bound.TryGetValue(id, out var slot) || (slot != null && slot.Kind != kind))
				{
					if (slot != null) // the same id arrived as a different kind: rebind, do not tween across
					{
						slot.Alive = false;
						slot.Object.SetActive(false);
						bound.Remove(id);
						slot = null;
					}
					slot = FreeSlot(kind);
					// When the pool is exhausted the id stays unbound, and every later snapshot
					// retries it.
					if (slot == null) continue;
					slot.Alive = true;
					// A fresh binding snaps to its position, so it does not glide in from wherever
					// the slot was last used.
					slot.Object.transform.position = WorldSpace.ToUnity((float)row.X, (float)row.Z);
					bound[id] = slot;
				}

				// The target is kept on the slot; the object glides toward it.
				slot.X = (float)row.X;
				slot.Z = (float)row.Z;
				if (!slot.Object.activeSelf) slot.Object.SetActive(true);
				Vector3 target = WorldSpace.ToUnity(slot.X, slot.Z);
				Vector3 now = slot.Object.transform.position;
				// Frame-rate independent easing. At dt 1/60, blend ≈ 0.26 of the remaining gap per
				// frame; at dt 1/30, ≈ 0.45.
				float blend = 1f - Mathf.Exp(-18f * dt);
				now.x += (target.x - now.x) * blend;
				now.z += (target.z - now.z) * blend;

				if (slot.Bonus != null)
				{
					// Bonus boxes stay at ground height. Any motion they have comes from Animate.
					now.y = 0f;
					slot.Object.transform.position = now;
					slot.Bonus.Animate(elapsed, slot.Phase);
				}
				else
				{
					// The bob is ±1.1 units with a period of 2π / 1.6 ≈ 3.9 s. Slot phases 0, 1.7,
					// 3.4… keep neighbours out of step.
					now.y = Mathf.Sin(elapsed * 1.6f + slot.Phase) * 1.1f;
					slot.Object.transform.position = now;
					if (slot.Model != null)
					{
						// Every pickup turns at the same rate from its own phase.
						slot.Model.localRotation = Quaternion.Euler(0f, 180f - (elapsed * 0.7f + slot.Phase) * Mathf.Rad2Deg, 0f);
					}
				}
			}

			// Anything that was bound but is absent now is gone (collected or removed).
			drop.Clear();
			// Ids are gathered first because bound cannot be changed while it is being enumerated.
			foreach (var entry in bound)
			{
				if (!seen.Contains(entry.Key)) drop.Add(entry.Key);
			}
			for (int i = 0; i < drop.Count; i++)
			{
				var slot = bound[drop[i]];
				slot.Alive = false;
				slot.Object.SetActive(false);
				bound.Remove(drop[i]);
			}
		}

		private Slot FreeSlot(int kind)
		{
			var list = slots[kind];
			// This returns the first free slot in index order.
			foreach (var slot in list) if (!slot.Alive) return slot;
			return null; // pool exhausted: drop the visual, never grow at runtime
		}

		/// <summary>Nearest live bonus box inside <paramref name="radius"/>.</summary>
		public bool BonusNear(float x, float z, float radius, out int id)
		{
			id = -1;
			// The search starts at radius, so only boxes within it qualify, one exactly at radius
			// included. On a tie the later entry wins.
			float best = radius;
			foreach (var entry in bound)
			{
				var slot = entry.Value;
				if (slot.Bonus == null || !slot.Alive) continue;
				float d = Mathf.Sqrt((slot.X - x) * (slot.X - x) + (slot.Z - z) * (slot.Z - z));
				if (d > best) continue;
				id = entry.Key;
				best = d;
			}
			return id >= 0;
		}

		/// <summary>
		/// Hides and unbinds everything. The next snapshot rebinds ids and snaps them into place.
		/// </summary>
		public void Clear()
		{
			foreach (var list in slots.Values)
			{
				foreach (var slot in list)
				{
					slot.Alive = false;
					slot.Object.SetActive(false);
				}
			}
			bound.Clear();
		}

		/// <summary>
		/// Converted copies and both halos are killed before Root, whose hierarchy takes the
		/// sprites and models with it.
		/// </summary>
		public void Destroy()
		{
			for (int i = 0; i < owned.Count; i++) FxGlobals.Kill(owned[i]);
			FxGlobals.Kill(haloWarm);
			FxGlobals.Kill(haloCool);
			FxGlobals.Kill(Root);
		}
	}
}
