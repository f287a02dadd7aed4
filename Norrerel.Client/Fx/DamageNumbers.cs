using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Client.Core;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// Damage popups, drawn in the overlay instead of in the world.
    ///
    /// A fixed pool of UI Toolkit labels, placed from world positions each
    /// frame. The format writer does its own thousands grouping into a
    /// reused buffer.
    /// </summary>
    public sealed class DamageNumbers
    {
        /// <summary>
        /// Looks up a unit's world position, for anchored damage. Returns
        /// false when the unit cannot be found.
        /// </summary>
        public DamageAnchorLocator Locate;

        /// <summary>
        /// One entry per pool slot, sharing its index with nodes. Live marks a slot in use; Fresh
        /// marks a label claimed but not yet placed by Place.
        /// </summary>
        struct Entry
        {
            public float X, Z;
            public float Age;
            public bool Live;
            public bool Fresh;

            /// <summary>
            /// If not World, the label re-reads its unit's position each frame.
            /// </summary>
            public DamageAnchor Anchor;
            public int Id;
        }

        /// <summary>
        /// In seconds, since Update adds dt to Age.
        /// </summary>
        const float Lifetime = 1.1f;
        /// <summary>
        /// World units the label climbs by the end of its lifetime.
        /// </summary>
        const float Rise = 9.0f;
        /// <summary>
        /// Slots are reused in turn, so once Pool numbers are live, a new spawn replaces the oldest
        /// one.
        /// </summary>
        const int Pool = 28;

        public DamageNumbers() { }

        public DamageNumbers(UnityEngine.Transform parent) { }

        public void Attach(VisualElement parent)
        {
            // Runs only once. A second call is ignored while the layer exists, and Destroy clears
            // the layer so Attach can run again.
            if (parent == null || layer != null) return;
            layer = new VisualElement
            {
                name = "damage-layer",
                pickingMode = PickingMode.Ignore
            };
            layer.AddToClassList("damage-layer");

            nodes = new Label[Pool];
            for (int i = 0; i < Pool; i++)
            {
                var label = new Label { pickingMode = PickingMode.Ignore };
                label.AddToClassList("damage");
                label.style.display = DisplayStyle.None;
                layer.Add(label);
                nodes[i] = label;
            }
            parent.Add(layer);
        }

        public void Spawn(float x, float z, float amount, DamageKind kind = DamageKind.Bolt,
                          bool taken = false, DamageAnchor anchor = DamageAnchor.World, int id = 0)
        {
            // The slot is claimed even without an overlay, so liveCount, newest and the ages stay
            // consistent.
            int slot = Claim(x, z, anchor, id);

            if (nodes == null) return;
            // The floor of 1 keeps FormatTr's input positive and shows at least "1". For example,
            // 0.3 rounds to 0 and is shown as 1.
            int digits = FormatTr(Mathf.Max(1, Mathf.RoundToInt(amount)), buffer);
            var node = nodes[slot];
            // A heal of 1234.4 reads "+1.234".
            node.text = kind == DamageKind.Heal
                ? "+" + new string(buffer, 0, digits)
                : new string(buffer, 0, digits);

            node.EnableInClassList("damage--heal", kind == DamageKind.Heal);
            node.EnableInClassList("damage--crit",
                                   kind == DamageKind.Heavy || kind == DamageKind.Crit);
            node.EnableInClassList("damage--struck", kind == DamageKind.Crit);
            node.EnableInClassList("damage--rocket", kind == DamageKind.Rocket);
            node.EnableInClassList("damage--ability", kind == DamageKind.Ability);
            node.EnableInClassList("damage--drain", kind == DamageKind.Drain);
            node.EnableInClassList("damage--burn", kind == DamageKind.Burn);
            // Every class is set on every spawn because the label is reused and may still carry
            // the previous occupant's classes.
            node.EnableInClassList("damage--miss", false);
            node.EnableInClassList("damage--taken", taken);
        }

        /// <summary>
        /// A text label in place of a figure, for a blow that did no damage.
        /// </summary>
        public void SpawnMiss(float x, float z, string label, bool taken = false,
                              DamageAnchor anchor = DamageAnchor.World, int id = 0)
        {
            int slot = Claim(x, z, anchor, id);

            if (nodes == null) return;
            var node = nodes[slot];
            node.text = label;
            node.EnableInClassList("damage--crit", false);
            node.EnableInClassList("damage--struck", false);
            node.EnableInClassList("damage--rocket", false);
            node.EnableInClassList("damage--ability", false);
            node.EnableInClassList("damage--miss", true);
            node.EnableInClassList("damage--heal", false);
            node.EnableInClassList("damage--drain", false);
            node.EnableInClassList("damage--burn", false);
            node.EnableInClassList("damage--taken", taken);
        }

        /// <summary>
        /// Takes the next slot in rotation, whether or not it is still live. This is the slot
        /// spawned Pool spawns ago, so it is the oldest one.
        /// </summary>
        int Claim(float x, float z, DamageAnchor anchor, int id)
        {
            int slot = next;
            next = (next + 1) % Pool;
            // The write below overwrites the occupant without going through
            // a kill, so the count must be made here or it only ever grows.
            if (!entries[slot].Live) liveCount++;
            entries[slot] = new Entry
            {
                X = x, Z = z, Age = 0f, Live = true, Fresh = true,
                Anchor = anchor, Id = id
            };
            newest = slot;
            if (nodes != null)
            {
                // Kept invisible until Place has positioned it, so it does not flash at the
                // previous occupant's spot.
                nodes[slot].style.opacity = 0f;
                nodes[slot].style.display = DisplayStyle.Flex;
            }
            return slot;
        }

        public void Update(float dt)
        {
            if (liveCount == 0) return;
            for (int i = 0; i < Pool; i++)
            {
                ref var e = ref entries[i];
                if (!e.Live) continue;
                e.Age += dt;
                if (e.Age >= Lifetime)
                {
                    e.Live = false;
                    liveCount--;
                    if (nodes != null) nodes[i].style.display = DisplayStyle.None;
                }
            }
        }

        /// <summary>
        /// Drives the labels forward. The camera argument is unused.
        /// </summary>
        public void Update(Camera camera, float dt)
        {
            Update(dt);
        }

        /// <summary>
        /// Positions the live labels on the panel through the given camera.
        /// </summary>
        public void Place(Camera camera)
        {
            // nodes and layer are set together in Attach and cleared together in Destroy, so layer
            // is non-null here.
            if (liveCount == 0 || nodes == null) return;
            var panel = layer.panel;
            if (camera == null || panel == null) return;

            // The camera's up, not straight screen-up.
            var imageUp = camera.transform.up;

            for (int i = 0; i < Pool; i++)
            {
                ref var e = ref entries[i];
                if (!e.Live) continue;
                var node = nodes[i];
                Follow(ref e);

                // u runs from 0 up to just under 1. The square root makes the rise fast at first,
                // then slow: at u = 0.25 the label is already 4.5 of its 9 units up.
                float u = e.Age / Lifetime;
                var anchor = WorldSpace.ToUnity(e.X, 0f, e.Z) + imageUp * (Rise * Mathf.Sqrt(u));

                // WorldToViewportPoint's z is the depth along the camera's
                // forward axis, so this rejects points behind the lens.
                if (camera.WorldToViewportPoint(anchor).z <= 0f)
                {
                    node.style.display = DisplayStyle.None;
                    continue;
                }

                var screen = RuntimePanelUtils.CameraTransformWorldToPanel(panel, anchor, camera);
                float w = node.resolvedStyle.width;
                float h = node.resolvedStyle.height;
                // Before first layout both are NaN.
                if (float.IsNaN(w)) w = 0f;
                if (float.IsNaN(h)) h = 0f;
                // Subtracts half the size so the label is centred on the projected point.
                node.style.translate = new Translate(
                    new Length(screen.x - w * 0.5f, LengthUnit.Pixel),
                    new Length(screen.y - h * 0.5f, LengthUnit.Pixel));

                // The first placement comes before the label has a laid-out size, so it stays
                // hidden for that frame. After that it is fully opaque until 35% of its life, then
                // fades linearly: at u = 0.675 the opacity is 0.5.
                node.style.opacity = e.Fresh ? 0f
                                             : (u < 0.35f ? 1f : 1f - (u - 0.35f) / 0.65f);

                // Shown again, because a frame with the point behind the camera will have hidden
                // it.
                node.style.display = DisplayStyle.Flex;
                e.Fresh = false;
            }
        }

        /// <summary>
        /// Re-reads a floater's anchor unit and rewrites its position. No-op
        /// for world-anchored numbers; one whose unit can no longer be found
        /// stays where it was and becomes world-anchored.
        /// </summary>
        void Follow(ref Entry e)
        {
            if (e.Anchor == DamageAnchor.World) return;
            // The located point's x and y are the world X and Z.
            if (Locate != null && Locate(e.Anchor, e.Id, out var at))
            {
                e.X = at.x;
                e.Z = at.y;
                return;
            }
            // Degrade to a number left where it stood.
            e.Anchor = DamageAnchor.World;
        }

        /// <summary>
        /// Whether the newest number is marked as damage taken.
        /// </summary>
        public bool NewestIsTaken => newest >= 0 && nodes != null
                                     && nodes[newest].ClassListContains("damage--taken");

        /// <summary>
        /// Where the newest label is and where its line starts, in panel
        /// pixels, plus how long it has been on screen.
        /// </summary>
        public bool ProbeNewest(Camera camera, out Vector2 label, out Vector2 anchor, out float age)
        {
            anchor = label = default;
            age = 0f;
            if (newest < 0 || nodes == null || camera == null || layer.panel == null) return false;
            var e = entries[newest];
            // A display of None covers both an expired label and one hidden for being behind the
            // camera.
            if (!e.Live || nodes[newest].resolvedStyle.display == DisplayStyle.None) return false;
            age = e.Age;
            // worldBound is in panel space, the same space as the anchor below.
            label = nodes[newest].worldBound.center;
            // Where the line starts, projected the same way Place does.
            anchor = RuntimePanelUtils.CameraTransformWorldToPanel(
                layer.panel, WorldSpace.ToUnity(e.X, 0f, e.Z), camera);
            return true;
        }

        public void Clear()
        {
            for (int i = 0; i < Pool; i++)
            {
                // next is left as it is, so the rotation carries on from where it was.
                entries[i].Live = false;
                if (nodes != null) nodes[i].style.display = DisplayStyle.None;
            }
            liveCount = 0;
            // -1 makes NewestIsTaken and ProbeNewest report nothing until the next spawn.
            newest = -1;
        }

        /// <summary>
        /// Drops the overlay.
        /// </summary>
        public void Destroy()
        {
            Clear();
            layer?.RemoveFromHierarchy();
            layer = null;
            nodes = null;
        }

        // Most-recently-spawned slot.
        int newest = -1;

        VisualElement layer;
        Label[] nodes;
        int next;
        int liveCount;
        readonly Entry[] entries = new Entry[Pool];

        // Reused for every spawn.
        readonly char[] buffer = new char[32];

        /// <summary>
        /// Writes the value with '.' as thousands separator into the buffer
        /// and returns the number of characters written.
        /// </summary>
        static int FormatTr(int value, char[] into)
        {
            // value must be non-negative. The do-while loops make 0 come out as "0". Example:
            // 1234567 has length 7, groups 2 and total 9, giving "1.234.567". int.MaxValue needs
            // 13 characters, which fits the 32-character buffer.
            int length = 0;
            int rest = value;
            do { length++; rest /= 10; } while (rest > 0);

            int groups = (length - 1) / 3;
            int total = length + groups;
            int write = total - 1;
            int emitted = 0;
            rest = value;
            do
            {
                // Digits are written right to left, with a dot before every fourth, seventh, …
                // digit.
                if (emitted > 0 && emitted % 3 == 0) into[write--] = '.';
                into[write--] = (char)('0' + rest % 10);
                rest /= 10;
                emitted++;
            } while (rest > 0);
            return total;
        }
    }
}
