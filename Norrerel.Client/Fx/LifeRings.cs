using System.Collections.Generic;
using UnityEngine;
using Norrerel.Client.Core;
using Norrerel.Shared;

namespace Norrerel.Client.Fx
{
	/// <summary>
	/// Rings on the ground around units, in friend or foe colour. The ring's radius is the
	/// unit's radius, so the ground shows the size of the body it stands around.
	/// </summary>
	public sealed class LifeRings
	{
		/// <summary>
		/// Both colours are converted to linear once, so the per-frame pass only sets alpha.
		/// </summary>
		private static readonly Color Friend = FxColor.Linear("#46f0a0");
		private static readonly Color Foe = FxColor.Linear("#ff4a5a");
		private const float FadeSeconds = 1.0f;

		private struct Drawn
		{
			public GameObject Group;
			public FxSprite Edge;
			public FxSprite Fill;
		}

		public readonly GameObject Root;
		private readonly Material material;
		private readonly List<Drawn> pool = new();

		public LifeRings(Transform parent = null)
		{
			Root = new GameObject("Fx Life Rings");
			Root.transform.SetParent(parent, false);
			material = FxMaterials.Sprite(null, FxBlend.Additive, 0, billboard: false, depthTest: true, untonemapped: true, pixels: false, 0.9f);
		}

		public void Update(IReadOnlyList<RingSnapshot> rows, float time)
		{
			// Null rows count as an empty list and hide every pooled ring. The pool only grows,
			// and surplus groups stay inactive.
			int live = rows?.Count ?? 0;
			while (pool.Count < live) pool.Add(Build());

			for (int index = 0; index < pool.Count; index++)
			{
				var drawn = pool[index];
				bool shown = index < live;
				// SetActive is called only when the state changes, not on every ring every frame.
				if (drawn.Group.activeSelf != shown) drawn.Group.SetActive(shown);
				if (!shown) continue;

				var row = rows[index];
				// The meshes have an outer radius of 1, so a scale of R gives a ring of world
				// radius R, lifted 0.3 off the ground.
				drawn.Group.transform.position = WorldSpace.ToUnity((float)row.X, 0.3f, (float)row.Z);
				float radius = (float)row.R;
				drawn.Group.transform.localScale = new Vector3(radius, radius, radius);

				// Any F other than 1 is drawn in the foe colour.
				var base_ = row.F == 1 ? Friend : Foe;
				// Both rings fade from full strength over the last second, so a departing unit's
				// ground marker says goodbye rather than vanishing on the wire message.
				float fade = Mathf.Min(1f, (float)row.T / FadeSeconds);
				// The pulse swings between 0.8 and 1.0 four radians a second. Only the edge
				// pulses; the fill stays steady.
				float pulse = 0.8f + 0.2f * Mathf.Sin(time * 4f);
				drawn.Edge.SetColour(base_, 0.85f * pulse * fade);
				drawn.Fill.SetColour(base_, 0.10f * fade);
			}
		}

		private Drawn Build()
		{
			var group = new GameObject("Life Ring");
			group.transform.SetParent(Root.transform, false);
			// The fill stops at 0.97, where the edge begins, so the two additive layers never
			// overlap and double up.
			var fill = new FxSprite("Fill", group.transform, material, FxMeshes.Disc(0.97f, 96), useBlock: true);
			var edge = new FxSprite("Edge", group.transform, material, FxMeshes.Ring(0.97f, 1.0f, 96, 0f, Mathf.PI * 2f), useBlock: true);
			group.SetActive(false);
			return new Drawn { Group = group, Edge = edge, Fill = fill };
		}

		/// <summary>
		/// The material is shared by every ring, so it is killed once here rather than per group.
		/// </summary>
		public void Destroy()
		{
			FxGlobals.Kill(material);
			FxGlobals.Kill(Root);
		}
	}
}
