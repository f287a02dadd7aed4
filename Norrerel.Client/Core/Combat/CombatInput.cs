using System;
using Norrerel.Client.World;
using Norrerel.Shared;
using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.Core.Combat
{
    /// The keyboard sheet of the settings page, read each frame and handed
    /// to the fight; silent while a text field has the focus.
    public sealed class CombatInput
    {
        /// <summary>
        /// Q, W and E cast ability slots 0, 1 and 2 in array order. A key added here becomes the
        /// next slot with no other change.
        /// </summary>
        private static readonly KeyCode[] AbilityKeys = { KeyCode.Q, KeyCode.W, KeyCode.E };

        private readonly CombatController controller;

        /// Whether a text field has the focus; null reads as never.
        public Func<bool> IsTyping;

        /// Off outside the world: no key is read.
        public bool Enabled;

        /// <summary>
        /// A null controller is refused when the input is built, not on the first key press.
        /// </summary>
        public CombatInput(CombatController controller)
        {
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
        }

        /// True while a text field inside any of the documents holds the focus.
        public static Func<bool> TextFocusIn(params UIDocument[] documents)
        {
            // The lambda keeps the documents array and reads it on every call. A document that is
            // null or has no panel yet is skipped instead of failing.
            return () =>
            {
                foreach (var document in documents)
                {
                    var panel = document != null ? document.rootVisualElement?.panel : null;
                    // Walks from the focused element up through its parents, so focus on an inner
                    // part of a text field still counts as typing.
                    for (var e = panel?.focusController?.focusedElement as VisualElement; e != null; e = e.parent)
                        if (e is TextField) return true;
                }
                return false;
            };
        }

        public void Update()
        {
            // The aim cursor is cleared even when disabled, so no box stays on screen after
            // leaving the world.
            if (!Enabled) { BoxCursor.Aim(AimKind.None); return; }
            // While typing, nothing is read, not even the aim, so the cursor keeps its last aim.
            if (IsTyping != null && IsTyping()) return;

            var eye = Camera.main;
            // The aim is cleared when there is no main camera or the pointer does not project onto
            // the plane.
            BoxCursor.Aim(eye != null && PointerNav.Project(eye, Input.mousePosition, out float x, out float z)
                ? controller.AimAt(x, z) : AimKind.None);

            if (Input.GetKeyDown(KeyCode.Escape)) controller.Escape();
            if (Input.GetKeyDown(KeyCode.Space)) controller.ToggleFire();
            if (Input.GetKeyDown(KeyCode.Tab)) controller.TargetNearest();
            for (int slot = 0; slot < AbilityKeys.Length; slot++)
                if (Input.GetKeyDown(AbilityKeys[slot])) controller.CastAbility(slot);
            // 1-4 choose the laser ammo, 5 arms the salvo.
            for (int tier = 1; tier <= 5; tier++)
                if (Input.GetKeyDown(KeyCode.Alpha0 + tier)) controller.SelectLaser(tier);
            // Each slot's key comes from the rules table and is added to Alpha0, so a key value of
            // 6 reads Alpha6. UseModule gets the slot index, not the key.
            for (int slot = 0; slot < Rules.SideModules.Count; slot++)
                if (Input.GetKeyDown(KeyCode.Alpha0 + (int)Rules.SideModuleKeyAt(slot))) controller.UseModule(slot);
            if (Input.GetKeyDown(KeyCode.X)) controller.Halt();
            if (Input.GetKeyDown(KeyCode.J)) controller.RequestJump();
            if (Input.GetKeyDown(KeyCode.B)) controller.ToggleShop();
            if (Input.GetKeyDown(KeyCode.L)) controller.ToggleJournal();
            if (Input.GetKeyDown(KeyCode.M)) controller.ToggleGalaxy();
            if (Input.GetKeyDown(KeyCode.K))
            {
                // Either shift key with K cycles the minimap size instead of showing or hiding it.
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) controller.CycleMinimapSize();
                else controller.ToggleMinimap();
            }
            if (Input.GetKeyDown(KeyCode.T)) controller.ToggleDrill();
            if (Input.GetKeyDown(KeyCode.F)) controller.ToggleHud();
            if (Input.GetKeyDown(KeyCode.G)) controller.ToggleMute();
        }
    }
}
