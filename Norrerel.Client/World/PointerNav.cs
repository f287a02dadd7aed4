using System;
using UnityEngine;
// `Input`/`KeyCode` are Unity's, not System.Windows.Input's.
using Input = UnityEngine.Input;

namespace Norrerel.Client.World
{
    public sealed partial class PointerNav
    {
        public event Action<float, float, CoursePhase> Course;
        public event Action Halt;
        /// <summary>
        /// The bool marks a final heading. It is sent on release, and as (0, 0) when a pinch ends a
        /// live stick.
        /// </summary>
        public event Action<float, float, bool> Steer;

        /// <summary>Off while something else has the pointer.</summary>
        public bool Enabled = true;

        /// <summary>Continuous steering in place of the drag-to-place course: a virtual stick
        /// anchored at the first touch, steering the ship until the finger lifts.</summary>
        public bool Stick;

        /// <summary>
        /// Caps Drag courses at 20 per second, on unscaled time so a paused timescale doesn't stall
        /// them.
        /// </summary>
        const float DragInterval = 0.05f;
        static readonly Plane FlightPlane = new Plane(Vector3.up, Vector3.zero);

        /// <summary>
        /// Null means nothing counts as HUD.
        /// </summary>
        public Func<Vector2, bool> IsOverUi;

        bool dragging, stickLive;
        float lastEmit;
        Vector2 anchor;      // Where the stick is fixed: the first deliberate touch.
        Vector2 knob;        // Its charging ring: where the thumb is NOW.
        Vector2 lastAt;      // "No finger" leaves the pointer where it ended, not at the origin.

        /// <summary>The stick's state, its centre and its knob in screen pixels.
        /// HUD and scene read these and nothing else — the stick isn't theirs to compute.</summary>
        public bool StickLive => stickLive;
        public Vector2 StickCentre => anchor;
        public Vector2 StickKnob => knob;
        /// <summary>11% of screen height with a 48px floor.</summary>
        public static float StickRadius => Mathf.Max(48f, Screen.height * 0.11f);
        /// <summary>Below this, nothing said: a finger at rest is not a heading.</summary>
        static float StickDeadZone => Mathf.Max(12f, Screen.height * 0.025f);

        public void Update(Camera cam)
        {
            // Disabling drops a drag or a stick without an End course or a final Steer.
            if (!Enabled || cam == null) { dragging = stickLive = false; return; }
            // X stops the ship.
            if (Input.GetKeyDown(KeyCode.X)) Halt?.Invoke();

            // A second finger is a pinch, and a pinch is the CAMERA's gesture — borrowing two
            // touch points as a drag or a stick turned every pinch into a course and a heading.
            // End it, and don't restart until the screen is clear of fingers again.
            if (Input.touchCount >= 2)
            {
                // Only the stick gets a closing message; a plain drag ends with no End course.
                // Lifting one of two fingers leaves a touch that never reports Began, so nothing
                // restarts until a fresh press.
                if (stickLive) Steer?.Invoke(0f, 0f, true);
                dragging = stickLive = false;
                return;
            }

            ReadPointer(out var at, out var down, out var held);

            if (down)
            {
                // A tap that lands on the HUD is ITS tap. Checked on the finger itself AND
                // around it in the stick form: a tap right next to a button used to anchor the
                // stick there and actuate the button's handler at the same time.
                if (OverUi(at)) return;
                dragging = true;
                stickLive = false;
                anchor = knob = at;
                lastEmit = Time.unscaledTime;
                // Start goes out even in the stick form, before it is known whether this is a tap
                // or a steer.
                Emit(cam, at, CoursePhase.Start);
            }
            else if (dragging && Stick && held)
            {
                UpdateStick(cam, at);
            }
            else if (dragging && held)
            {
                if (Time.unscaledTime - lastEmit < DragInterval) return;
                lastEmit = Time.unscaledTime;
                Emit(cam, at, CoursePhase.Drag);
            }
            else if (dragging)
            {
                dragging = false;
                // A stick that never left the dead zone falls through as a tap and issues an End
                // course.
                if (stickLive)
                {
                    stickLive = false;
                    // Letting go says something: a deflected stick IS its final heading.
                    if (StickHeading(cam, out float x, out float z)) Steer?.Invoke(x, z, true);
                }
                // A drag that ended on the HUD in the stick form issues no course.
                else if (!(Stick && OverUi(at))) Emit(cam, at, CoursePhase.End);
            }
        }

        /// <summary>Where the pointer is and whether it went down this frame. On a device the thumb
        /// speaks for it. During the LIFTING frame there is no finger at all, and `mousePosition`
        /// is a resting point somewhere in the window — so hold the pointer still until the drag
        /// ends, or the release steers the ship toward wherever the mouse happens to be parked.</summary>
        void ReadPointer(out Vector2 at, out bool down, out bool held)
        {
            if (Input.touchCount == 1)
            {
                var touch = Input.GetTouch(0);
                at = lastAt = touch.position;
                down = touch.phase == TouchPhase.Began;
                held = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
                return;
            }
            // A device reporting no touches on a frame where the pointer was down is the finger
            // lifting between two polls. Hold the last position and say nothing happened.
            if (Input.touchCount == 0 && Input.touchSupported && dragging && !Input.GetMouseButton(0))
            {
                at = lastAt;
                down = held = false;
                return;
            }
            at = lastAt = Input.mousePosition;
            down = Input.GetMouseButtonDown(0);
            held = Input.GetMouseButton(0);
        }

        /// <summary>A press on the HUD belongs to the HUD. In the stick form a ring around the press
        /// is checked too, so a thumb beside a control doesn't anchor the stick there.</summary>
        bool OverUi(Vector2 at)
        {
            if (IsOverUi == null) return false;
            if (IsOverUi(at)) return true;
            if (!Stick) return false;
            // For example, 326 dpi gives about 29 px; with dpi unknown, a 1080 px screen gives
            // 32.4 px.
            float reach = TouchSlop;
            // Eight samples, 45° apart on that ring. Points between them and inside the ring are
            // not tested.
            for (int i = 0; i < 8; i++)
            {
                float angle = i * Mathf.PI * 0.25f;
                if (IsOverUi(at + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * reach)) return true;
            }
            return false;
        }

        /// <summary>How far a finger may sit from a HUD control and still count as on it: 0.09 inch
        /// where the screen's DPI is known, otherwise a flat fraction of the screen.</summary>
        static float TouchSlop
        {
            get
            {
                return Screen.dpi > 0 ? Screen.dpi * 0.09f : Mathf.Max(14f, Screen.height * 0.03f);
            }
        }

        /// <summary>The virtual stick: the ship steers by the finger, continuously, until it lifts.
        /// The anchor is fixed where the finger first landed; past the radius the anchor follows.</summary>
        void UpdateStick(Camera cam, Vector2 at)
        {
            var offset = at - anchor;
            if (!stickLive)
            {
                // For example, a 1080 px screen has a 27 px dead zone. This is checked only until
                // the stick goes live; after that it stays live until the lift, even back at the
                // anchor.
                if (offset.magnitude < StickDeadZone) return;  // pressed, not yet steering
                stickLive = true;
            }
            var radius = StickRadius;
            // For example, with a radius of 118.8 px (1080 px screen) and the finger 150 px right
            // of the anchor, the anchor moves 31.2 px right.
            if (offset.magnitude > radius) anchor = at - offset.normalized * radius;
            knob = at;
            // Reported every frame while the stick is live.
            if (StickHeading(cam, out float x, out float z)) Steer?.Invoke(x, z, false);
        }

        bool StickHeading(Camera cam, out float x, out float z)
        {
            x = z = 0f;
            if (!Project(cam, anchor, out float ax, out float az)) return false;
            if (!Project(cam, knob, out float bx, out float bz)) return false;
            x = bx - ax;
            z = bz - az;
            // 1e-6 on the squared length means a length of 0.001 in plane units.
            return x * x + z * z > 1e-6f;   // A length in the plane, not an angle on screen.
        }

        void Emit(Camera cam, Vector2 screen, CoursePhase phase)
        {
            // When Project fails, no Course fires, End included.
            if (Project(cam, screen, out float x, out float z)) Course?.Invoke(x, z, phase);
        }
    }
}
