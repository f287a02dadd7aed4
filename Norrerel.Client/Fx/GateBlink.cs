using Norrerel.Client.Core;
using UnityEngine;

namespace Norrerel.Client.Fx {
	/// <summary>The pale-blue flash where a swallowed ship vanishes. It opens out like a
	/// shockwave and fades.</summary>
	public sealed class GateBlink {
		/// <summary>Fixed seconds, not scaled by anything: it is a flash, not a stretch.</summary>
		public const float Life = 0.45f;

		/// <summary>The disc is this many times the hull's wider horizontal span.</summary>
		public const float SpanScale = 1.6f;

		/// <summary>
		/// Parsed once in the constructor; the sprite's colour is never set again, and only its
		/// opacity changes per frame.
		/// </summary>
		public const string ColourHex = "#d8f6ff";

		private readonly FxSprite sprite;
		private readonly Material material;
		private          float    age;
		private          float    size;

		public GateBlink(Transform parent) {
			material = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 0, true, true, true, false, 0.95f);
			sprite   = new FxSprite("Gate Blink", parent, material);
			// Opacity starts at zero, so nothing shows before the first Fire.
			sprite.SetColour(FxColor.Linear(ColourHex), 0f);
			sprite.Visible = false;
		}

		/// <summary>True while the flash is out.</summary>
		public bool Burning { get { return sprite.Visible; } }

		/// <summary>Seconds since fired.</summary>
		public float Age { get { return age; } }

		/// <summary>Fires at <paramref name="localPosition"/>, sized to the hull's span.</summary>
		public void Fire(Vector3 localPosition, float hullSpan) {
			age   = 0f;
			size  = hullSpan * SpanScale;
			sprite.Transform.localPosition = localPosition;
			sprite.Visible = true;
			// Draws the first frame at once, so the flash never shows the previous flash's scale
			// or a zero opacity.
			Draw(0f);
		}

		/// <summary>One frame. Retires itself at <see cref="Life"/>; further calls are
		/// harmless no-ops until the next <see cref="Fire"/>.</summary>
		public void Step(float dt) {
			if (!sprite.Visible) return;
			age += dt;
			var t = age / Life;
			// Hidden rather than drawn at t = 1, where the opacity would be zero anyway.
			if (t >= 1f) { sprite.Visible = false; return; }
			Draw(t);
		}

		// `0.6 + 1.4·√t` over `(1−t)²` – the ring opens fast, out to 2× before
		// it is gone, which reads as a shockwave rather than a fade in place.
		private void Draw(float t) {
			// With a 10-unit hull, size is 16: the scale goes from 9.6 at t = 0, to 20.8 at t =
			// 0.25 (opacity 0.5625), to 32 at the end.
			sprite.SetScale(size * (0.6f + 1.4f * Mathf.Sqrt(t)));
			sprite.Opacity = (1f - t) * (1f - t);
		}

		public void Destroy() {
			FxGlobals.Kill(sprite.GameObject);
			FxGlobals.Kill(material);
		}
	}

	/// <summary>What a gate does to the ship it sweeps up: pulled toward the gate, lowered,
	/// scaled down, and past <see cref="Vanish"/> hidden with a <see cref="GateBlink"/> at
	/// the spot it left.</summary>
	public sealed class GateSwallow {
		/// <summary>The swallow amount at which the ship vanishes.</summary>
		public const float Vanish = 0.85f;

		/// <summary>Seconds for the swallow to ease back out when the amount drops.</summary>
		public const float Release = 0.25f;

		/// <summary>Height of the blink above the ship root.</summary>
		public const float BlinkLift = 1f;

		private readonly Transform root;
		private          float     swallow;
		private          bool      vanished;

		public GateSwallow(Transform shipRoot) {
			root = shipRoot;
			Blink = new GateBlink(shipRoot);
		}

		public GateBlink Blink { get; }

		/// <summary>The swallow amount, eased.</summary>
		public float Swallowed { get { return swallow; } }

		/// <summary>True once the ship is all the way gone – hull hidden.</summary>
		public bool Vanished { get { return vanished; } }

		/// <summary>One frame. Draws the hull at the pulled position and fires the
		/// <see cref="GateBlink"/> when the swallow crosses <see cref="Vanish"/>.
		/// <paramref name="canLand"/> is whether a vanished ship may come back this frame.</summary>
		public float Step(HullLook look, float amount, float gateX, float gateZ,
				float drawnX, float drawnZ, float dt, bool canLand = true) {
			// The blink ages first, so a blink fired below in this call is drawn at age zero on
			// this frame.
			Blink.Step(dt);

			Transform body = look != null ? look.transform : null;

			if (vanished) {
				// Stay hidden while the amount holds or the ship may not come back yet.
				if (amount >= GateSwallow.Vanish || !canLand) {
					if (body != null && body.gameObject.activeSelf) body.gameObject.SetActive(false);
					return swallow;
				}

				// Bring the hull back where it belongs, with a blink where it reappears.
				vanished = false;
				// Snaps straight back to full size at the root, so there is no eased return after
				// a vanish.
				swallow  = 0f;
				Place(body, 0f, 0f, 0f, 0f, 0f);
				if (body != null) body.gameObject.SetActive(true);
				Blink.Fire(new Vector3(0f, GateSwallow.BlinkLift, 0f), Span(look));
				return 0f;
			}

			// Rising amounts are taken at once; falling ones drain out over Release so the
			// ship does not pop back to full size.
			swallow = amount >= swallow ? amount : Mathf.Max(amount, swallow - dt / GateSwallow.Release);

			float amountAfter = swallow;
			if (amountAfter >= GateSwallow.Vanish) {
				vanished = true;
				// The blink takes the hull's pulled local x and z before the hull is hidden, so it
				// marks the spot the ship left.
				var pos = body != null ? body.localPosition : Vector3.zero;
				Blink.Fire(new Vector3(pos.x, GateSwallow.BlinkLift, pos.z), Span(look));
				if (body != null) body.gameObject.SetActive(false);
				return amountAfter;
			}

			// Smoothstep of the amount. At 0.5 the pull is 0.5; just below Vanish it is about 0.94
			// (0.85² × 1.3), so the hull shrinks to about 0.67 before it goes.
			Place(body, amountAfter * amountAfter * (3f - 2f * amountAfter),
				gateX, gateZ, drawnX, drawnZ);
			return amountAfter;
		}

		/// <summary>Put the hull back as if nothing ever happened.</summary>
		public void Reset(HullLook look) {
			vanished = false;
			swallow  = 0f;
			var body = look != null ? look.transform : null;
			Place(body, 0f, 0f, 0f, 0f, 0f);
			if (body != null && !body.gameObject.activeSelf) body.gameObject.SetActive(true);
		}

		public void Destroy() {
			Blink.Destroy();
		}

		private void Place(Transform body, float pull, float gateX, float gateZ,
				float drawnX, float drawnZ) {
			if (body == null) return;
			// Zero pull puts the hull back at the root with unit scale.
			if (pull <= 0f) {
				body.localPosition = Vector3.zero;
				body.localScale    = Vector3.one;
				return;
			}
			// Sets the world position relative to the ship root. At full pull the hull reaches the
			// gate offset and drops 1.5, and the local scale goes to 0.65.
			body.position   = root.position
				+ WorldSpace.ToUnity((gateX - drawnX) * pull, -1.5f * pull, (gateZ - drawnZ) * pull);
			body.localScale = Vector3.one * (1f - 0.35f * pull);
		}

		private static float Span(HullLook look) {
			// A missing look gets a 10 × 10 span, so the blink still has a size of 16.
			var size = look != null ? look.Size : new Vector3(10f, 0f, 10f);
			return Mathf.Max(size.x, size.z);
		}
	}
}
