using Norrerel.Client.Core;
using Norrerel.Client.Fx;
using Norrerel.Shared;
using UnityEngine;

namespace Norrerel.Client.World
{
    /// One hull as drawn: one prefab imported with its real pivot, turned as whole.
    public sealed class HullView
    {
        public const float LabelHeight = 16f;
        public const float LabelSize = 6f;
        public const string LabelColour = "#8fd8ff";
        /// Group is yellow, rivals red.
        public const string GroupLabelColour = "#ffe14a";
        public const string RivalLabelColour = "#ff4a4a";
        /// Clan-mode pilots: green.
        public const string ClanLabelColour = "#7dff9a";
        public const float OtherLabelSize = 5.4f;
        /// Gap above the hull before nameplate text sits.
        private const float LabelClearance = 0.8f;
        /// Gap above the text nameplate before segmented bars start.
        private const float BarsGap = 0.7f;

        private readonly ModelLibrary models;
        private readonly bool lit;
        private GameObject body;
        public readonly GameObject Root;
        public string ShipId { get; private set; }
        public HullLook Look { get; private set; }
        public ShipConfig Config { get; private set; }
        private TextSprite label;
        private string labelText;
        private RankBadge badge;
        private int? rank;
        /// Effects following the hull.
        private BodyEffects effects;
        /// Where the player's name stands: the drawn hull plus a clearance.
        /// Every nameplate on the field sits at this height.
        public float NameHeight { get; private set; } = LabelHeight;
        /// Where the busier kinds' fill bars stand: a text nameplate higher again, so
        /// a title sits clear of them. Without a shown name, the clearance above the hull alone.
        public float BarsHeight { get; private set; } = LabelHeight;
        /// The body's drawn size, as a factor.
        float drawScale = 1f;
        private float TextHalf => labelSize * 0.3f;
        private float BadgeSize => labelSize * 0.85f;
        private float BadgeGap => labelSize * 0.18f;
        /// What the floating name has to look like right now.
        string labelColour = LabelColour;
        float labelSize = LabelSize;
        bool labelShown = true;

        public HullView(ModelLibrary models, string name, Transform parent, bool lit = false)
        {
            this.models = models;
            this.lit = lit;
            Root = new GameObject(name);
            Root.transform.SetParent(parent, false);
        }

        /// The paint applied now: a closed set, see `HullLook`.
        public string LookId { get; private set; }

        public void SetScale(float scale)
        {
            // Non-positive scales are ignored. Before a body exists the scale is only stored, and
            // Rebuild applies it.
            if (scale <= 0 || Mathf.Approximately(scale, drawScale)) return;
            drawScale = scale;
            if (body == null) return;
            body.transform.localScale = Vector3.one * drawScale;
            PlaceLabel();
        }

        public void SetShip(ShipConfig ship)
        {
            // A config with the same Id neither rebuilds nor replaces Config.
            if (ship == null || ship.Id == ShipId) return;
            ShipId = ship.Id;
            Config = ship;
            Rebuild();
        }

        public string SkinKey { get; private set; }

        /// Apply a cosmetic skin to this ship instance. "" / null = no skin
        /// (the ship's own base look).
        public void SetSkin(string key)
        {
            // Stored even before a ship is set, and the first Rebuild uses it. "" and null count
            // as different keys here.
            if (key == SkinKey) return;
            SkinKey = key;
            // Rebuild so the model swap and the recolour both apply.
            if (Config != null) Rebuild();
        }

        /// <summary>
        /// Paint the hull with a special look. Null puts back
        /// the skinned or the stock ship.
        /// </summary>
        public void SetLook(string look)
        {
            // Undrawable looks fall back to null, so LookId only ever holds a drawable look or
            // null.
            if (!HullLook.CanDraw(look)) look = null;
            if (look == LookId) return;
            LookId = look;
            if (Config != null) Rebuild();
        }

        /// <summary>Replace the drawn body with the current ship, skin and look.</summary>
        private void Rebuild()
        {
            if (body != null) Object.Destroy(body);
            body = new GameObject("Hull " + Config.Id);
            body.transform.SetParent(Root.transform, false);
            body.transform.localScale = Vector3.one * drawScale;
            // The ship's own skin key decides the model -- not whatever the local
            // player happens to be flying, so rivals wear theirs too.
            var hull = Rules.SkinnedHull(Config, SkinKey, path => models.Find(path) != null);
            var model = models.Spawn(hull.Model, null);
            // The old effects go before new ones are built around the new model.
            effects?.Destroy();
            effects = null;

            // The look path returns early, skipping the skin and the shadow settings below.
            if (LookId != null)
            {
                Look = HullLook.BuildPixel(body, model, Config, LookId);
                effects = new BodyEffects(Root.transform, model, Vector3.Scale(Look.Size, body.transform.localScale));
                PlaceLabel();
                return;
            }

            Look = HullLook.Build(body, model, hull, lit);
            effects = new BodyEffects(Root.transform, model, Vector3.Scale(Look.Size, body.transform.localScale));
            models.ApplySkin(model, SkinKey);
            foreach (var renderer in model.GetComponentsInChildren<Renderer>())
            {
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                renderer.receiveShadows = true;
            }
            PlaceLabel();
        }

        /// Keep the plate clear of the hull AS DRAWN.
        /// The clearance scales with the hull's drawn size, so a wider hull is met without a retune.
        void PlaceLabel()
        {
            // 57 deg, the chase tilt, so both corners clear for any yaw.
            float yawTilt = 0.99483764f;
            float cos = Mathf.Cos(yawTilt), sin = Mathf.Sin(yawTilt);
            // Fallback before any hull is drawn. At the 57° tilt, cos ≈ 0.5446 and sin ≈ 0.8387,
            // so the reach is 16 × 0.5446 − 6 ≈ 2.71.
            float reach = LabelHeight * cos - LabelSize;
            if (Look != null && body != null)
            {
                // lossyScale includes drawScale and any parent scale, so the plate follows the
                // hull as it is rendered.
                var half = Vector3.Scale(Look.Size, body.transform.lossyScale) * 0.5f;
                // Screen-space height of the hull box's top corner under the tilt. The widest
                // horizontal half is weighted by sin and the half-height by cos. With half (2, 1,
                // 3): 3 × 0.8387 + 1 × 0.5446 ≈ 3.06.
                reach = Mathf.Max(Mathf.Abs(half.x), Mathf.Abs(half.z)) * sin + half.y * cos;
            }
            // The text is centred on its height; a shown badge may need more room.
            float textHalf = BadgeShown ? Mathf.Max(TextHalf, BadgeSize * 0.42f) : TextHalf;
            // Dividing by cos turns the tilted reach back into a world height. With reach 3.06,
            // clearance 0.8 and textHalf 1.8: 5.66 / 0.5446 ≈ 10.39.
            NameHeight = (reach + LabelClearance + textHalf) / cos;
            // Bars sit above the text only while a label exists and is shown. Otherwise they sit
            // just clear of the hull.
            BarsHeight = label != null && labelShown
                ? NameHeight + (textHalf + BarsGap) / cos
                : (reach + LabelClearance) / cos;
            var at = Root.transform.position + Vector3.up * NameHeight;
            if (label != null) label.Transform.position = at;
            if (badge != null) badge.Transform.position = at;
        }

        /// <summary>
        /// A hidden or inactive badge does not count toward the plate's height.
        /// </summary>
        private bool BadgeShown =>
            badge != null && labelShown && badge.Transform.gameObject.activeSelf;

        public void ShowLabel(bool shown)
        {
            if (shown == labelShown) return;
            labelShown = shown;
            if (label != null) label.Visible = shown;
            // PlaceBadge runs first so that PlaceLabel measures the badge state it leaves behind.
            PlaceBadge();
            PlaceLabel();
        }

        /// Floating name above the hull, in the given colour and size.
        public void SetLabel(string text, string colour = LabelColour, float size = LabelSize)
        {
            if (text == labelText && colour == labelColour && size == labelSize) return;
            labelText = text;
            labelColour = colour;
            labelSize = size;
            // Empty or null text drops the label and hides the badge. The rank is kept, so a later
            // name brings the badge back.
            if (string.IsNullOrEmpty(text))
            {
                label?.Destroy();
                label = null;
                badge?.Hide();
                return;
            }
            if (label == null)
            {
                label = Labels.Create(text, colour, size, Root.transform);
                // A new label takes the current shown state.
                label.Visible = labelShown;
            }
            else Labels.Set(label, text, colour, size);
            PlaceBadge();
            PlaceLabel();
        }

        /// Put the rank beside the name, or take it back off with null
        /// (<see cref="RankBadge"/>).
        public void SetRank(int? value)
        {
            if (value == rank) return;
            rank = value;
            PlaceBadge();
            PlaceLabel();
        }

        /// Float the rank badge beside its name, ahead of the name's left edge.
        /// Called whenever either changes size or arrives, so the pair never clip
        /// and the name never jumps.
        private void PlaceBadge()
        {
            if (label == null || rank == null || !labelShown)
            {
                badge?.Hide();
                return;
            }
            if (badge == null)
            {
                // Created on the first rank while a label is shown. It starts at the label's spot
                // until PlaceLabel moves both.
                badge = new RankBadge(Root.transform, 9);
                badge.Transform.position = label.Transform.position;
            }
            // The badge sits left of the name's left edge. With width 20 at size 6 it sits at −10
            // − 1.08 = −11.08.
            badge.Set((int)rank, BadgeSize, -label.Width * 0.5f - BadgeGap);
        }

        public void SetVisible(bool visible)
        {
            if (Root.activeSelf != visible) Root.SetActive(visible);
            // Hidden hulls clear their effects rather than keep them running.
            if (!visible) effects?.Clear();
        }

        /// <summary>
        /// Drive the hull's effects by their bits and let the look glow with them.
        /// </summary>
        public void Effects(int bits, float dt)
        {
            // No effects exist until the first ship is set.
            if (effects == null) return;
            effects.Set(bits);
            effects.Update(dt);
            Look?.SetGlow(effects.Glow);
        }

        public void Place(double x, double z, double yaw)
        {
            Root.transform.SetPositionAndRotation(WorldSpace.ToUnity((float)x, (float)z), WorldSpace.YawToUnity((float)yaw));
            // Label and badge positions are world positions, so they must follow every move.
            PlaceLabel();
        }

        public void Thrust(float throttle, float elapsed, float x, float z, float yaw, float heading, PuffTrail smoke)
        {
            Look?.UpdateThrusters(Mathf.Clamp01(throttle), elapsed,
                new ThrusterMotion { X = x, Z = z, Yaw = yaw, Heading = heading, Smoke = smoke });
        }

        /// Scuffed paint over the hull, by its health.
        public void SetDamage(float health) => Look?.SetDamage(health);

        public void Destroy()
        {
            label?.Destroy();
            badge?.Destroy();
            effects?.Destroy();
            // Destroying Root also removes the body.
            Object.Destroy(Root);
        }

    }
}
