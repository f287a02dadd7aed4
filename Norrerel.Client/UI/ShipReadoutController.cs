using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.UI
{
    // The pilot's own figures, kept near the hull as an element of the
    // document, so it is styled, laid out, and hidden like any other.
    public sealed class ShipReadoutController
    {
        // World units the anchor is moved down along the camera's up axis,
        // so the figures clear the hull rather than overlapping it.
        public const float Drop = 8.5f;

        const float BadgeSize = 18f;

        readonly VisualElement _root;
        readonly Label _pilot;
        readonly Label _hull;
        readonly Label _shield;
        readonly Label _docked;
        readonly RankInsignia _rank;

        public ShipReadoutController(VisualElement root)
        {
            _root = UiBuild.Need<VisualElement>(root, "ship-readout");
            _pilot = UiBuild.Need<Label>(root, "readout-pilot");
            _hull = UiBuild.Need<Label>(root, "readout-hull");
            _shield = UiBuild.Need<Label>(root, "readout-shield");
            _docked = UiBuild.Need<Label>(root, "readout-docked");

            var header = new VisualElement { name = "readout-pilot-row", pickingMode = PickingMode.Ignore };
            header.style.flexDirection = FlexDirection.Row;
            header.style.alignItems = Align.Center;
            header.style.justifyContent = Justify.Center;
            // The row takes the pilot label's old place, and the label then moves into it, so its
            // position in the layout is kept.
            _pilot.parent.Insert(_pilot.parent.IndexOf(_pilot), header);

            _rank = new RankInsignia(0, BadgeSize);
            _rank.style.marginRight = 3;
            header.Add(_rank);
            header.Add(_pilot);

            // Hidden until a rank is set.
            UiText.Show(_rank, false);

            // Left and top stay at zero, so the translate in PlaceAt alone decides the position.
            _root.pickingMode = PickingMode.Ignore;
            _root.style.left = 0;
            _root.style.top = 0;
            UiText.Show(_root, false);
            UiText.Show(_docked, false);
            UiText.Show(_hull, false);
            UiText.Show(_shield, false);

            // The status label hard-blinks with no fade, driven by the panel
            // scheduler, which needs nothing but the element.
            _docked.schedule.Execute(() => _docked.ToggleInClassList("is-dim")).Every(600);
        }

        public void SetPilot(string name)
        {
            // A null name shows as empty.
            _pilot.text = name ?? "";
        }

        public void SetRank(int rank)
        {
            // The setter clamps out-of-range ranks.
            _rank.rank = rank;
            UiText.Show(_rank, true);
        }

        public void Hide()
        {
            UiText.Show(_root, false);
        }

        public void Update(Camera camera, Vector3 shipWorld,
            float hull, float maxHull, float shield, float maxShield, string status)
        {
            SetFigures(hull, maxHull, shield, maxShield, status);
            Place(camera, shipWorld);
        }

        // The figures carry no geometry, so this stays when placement does
        // not: an orbit gives the ship a screen position but no point in the
        // world to project the figures from.
        public void SetFigures(float hull, float maxHull, float shield, float maxShield, string status)
        {
            // A null status hides the label and leaves its old text in place.
            UiText.Show(_docked, status != null);
            if (status != null) UiText.Set(_docked, status);
        }

        // Projected from the world into the panel's own space.
        public void Place(Camera camera, Vector3 shipWorld)
        {
            var panel = _root.panel;
            if (camera == null || panel == null) { Hide(); return; }

            // The ship is flattened onto the y 0 plane, then pushed opposite the camera's up,
            // which lowers it on screen.
            Vector3 anchor = new Vector3(shipWorld.x, 0f, shipWorld.z) - camera.transform.up * Drop;

            // A point behind the camera would still project somewhere, so the readout is hidden
            // instead.
            if (camera.WorldToViewportPoint(anchor).z <= 0f)
            {
                Hide();
                return;
            }

            PlaceAt(RuntimePanelUtils.CameraTransformWorldToPanel(panel, anchor, camera));
        }

        // The orbit's caller works in panel pixels already, so it places rather
        // than computing a point in the world first.
        public void UpdateAt(Vector2 panelPoint, float hull, float maxHull, float shield, float maxShield, string status)
        {
            SetFigures(hull, maxHull, shield, maxShield, status);
            PlaceAt(panelPoint);
        }

        void PlaceAt(Vector2 panelPoint)
        {
            // Shown first so it takes part in layout. Its width is NaN until the first layout
            // pass, and in that case the left edge sits at the point.
            UiText.Show(_root, true);
            float width = _root.resolvedStyle.width;
            if (float.IsNaN(width)) width = 0f;
            // Centred horizontally on the point, with the top edge at the point.
            _root.style.translate = new Translate(panelPoint.x - width * .5f, panelPoint.y);
        }

        public Rect Bounds => _root.worldBound;
        public IPanel Panel => _root.panel;
        public VisualElement Layer => _root.parent;
    }
}
