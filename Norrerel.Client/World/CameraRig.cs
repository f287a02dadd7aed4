/*
 * Keeps a perspective camera at a fixed 57° pitch, aimed at a focus point on the y = 0 plane, at a
 * distance clamped to 80–260. Each LateUpdate turns the mouse wheel and two-finger pinch into a
 * desired distance. It then either follows the target, easing focus and distance toward their
 * goals, or reapplies the current pose. Apply rebuilds the eye from focus, distance and pitch,
 * then adds a shake offset that scales with the square of trauma. Shake raises trauma, and only
 * Follow decays it.
 */
using UnityEngine;
using Norrerel.Client.Core;

namespace Norrerel.Client.World;

[RequireComponent(typeof(Camera))]
public class CameraRig : MonoBehaviour
{
    public const float PitchDegrees = 57f;
    public const float FieldOfView = 48f;
    public const float Near = 1f;
    public const float Far = 12000f;
    public const float MinDistance = 80f, MaxDistance = 260f, StartDistance = 260f;
    public float wheelPerNotch = 0.12f;
    public const float SnapDistance = 60f;

    public Transform target;
    /// <summary>True when a wheel event over this screen position must not zoom the camera (HUD/panel).</summary>
    public System.Func<Vector2, bool> WheelBlocked;

    private float distance = StartDistance, desiredDistance = StartDistance;
    private Vector3 focus;
    private float trauma;
    private float shakeSeed;
    private Camera cam;

    public float Zoom => distance;

    void Awake()
    {
        cam = GetComponent<Camera>();
        Configure(cam);
    }

    public static void Configure(Camera c)
    {
        c.fieldOfView = FieldOfView;
        c.nearClipPlane = Near;
        c.farClipPlane = Far;
    }

    void Start()
    {
        // Snapping at Start places the camera over the target at once, so it does not glide in
        // from the origin on the first frame.
        if (target != null) SnapTo(target.position);
    }

    public void ZoomBy(float delta) =>
        desiredDistance = Mathf.Clamp(desiredDistance * (1f + delta * 0.0012f), MinDistance, MaxDistance);
    public void SetDistance(float d) => desiredDistance = Mathf.Clamp(d, MinDistance, MaxDistance);

    public void SnapTo(Vector3 p)
    {
        focus = new Vector3(p.x, 0f, p.z);
        Apply();
    }

    public void Shake(float amount) => trauma = Mathf.Min(1f, trauma + amount);

    void LateUpdate()
    {
        float wheel = Input.mouseScrollDelta.y;
        if (wheel != 0f && WheelBlocked != null && WheelBlocked(Input.mousePosition)) wheel = 0f;
        // Dividing by 0.0012 cancels the factor in ZoomBy, so each notch scales the desired
        // distance by (1 - wheel * wheelPerNotch); one notch up at 260 gives 260 * 0.88 = 228.8.
        if (wheel != 0f) ZoomBy(-wheel * wheelPerNotch / 0.0012f);
        // Pinch: ratio of finger separations (start/now), so the hold distance just scales.
        if (Input.touchCount == 2)
        {
            var a = Input.GetTouch(0);
            var b = Input.GetTouch(1);
            var now = Vector2.Distance(a.position, b.position);
            var before = Vector2.Distance(a.position - a.deltaPosition, b.position - b.deltaPosition);
            // Fingers spreading from 100 to 125 px scale the distance by 0.8, which zooms in. The
            // 1 px guard keeps the ratio away from a near-zero divisor.
            if (now > 1f && before > 1f) SetDistance(desiredDistance * before / now);
        }
        // With no target, the distance does not ease toward desiredDistance and trauma does not
        // decay, because only Follow does both.
        if (target != null) Follow(target.position, Time.deltaTime);
        else Apply();
    }

    public void Follow(Vector3 p, float dt)
    {
        // A target jump of more than 60 units resets the focus outright, so the camera does not
        // slide across the map.
        if (Vector2.Distance(new Vector2(p.x, p.z), new Vector2(focus.x, focus.z)) > SnapDistance)
            focus = new Vector3(p.x, 0f, p.z);
        focus.x = Damp(focus.x, p.x, 9f, dt);
        focus.z = Damp(focus.z, p.z, 9f, dt);
        distance = Damp(distance, desiredDistance, 6f, dt);
        // Trauma falls by 1.9 per second, so a full shake fades in about 0.53 s.
        trauma = Mathf.Max(0f, trauma - dt * 1.9f);
        shakeSeed += dt;
        Apply();
    }

    /// <summary>
    /// This is a frame-rate independent exponential approach. With lambda 9 and dt 1/60, it covers
    /// 1 - e^-0.15 ≈ 13.9% of the gap each frame.
    /// </summary>
    private static float Damp(float x, float y, float lambda, float dt) =>
        Mathf.Lerp(x, y, 1f - Mathf.Exp(-lambda * dt));

    void Apply()
    {
        float pitch = PitchDegrees * Mathf.Deg2Rad;
        // At distance 260, the eye sits about 218 units up and about 142 units back along -z.
        var eye = new Vector3(focus.x,
                              Mathf.Sin(pitch) * distance,
                              focus.z - Mathf.Cos(pitch) * distance);
        transform.position = eye;
        transform.LookAt(focus, Vector3.up);
        if (trauma > 0.001f)
        {
            // At trauma 1 and distance 260, the offset reaches 15.6 units. It is added after
            // LookAt, so the aim is not re-solved for the shaken position.
            float m = trauma * trauma * distance * 0.06f;
            float t = shakeSeed;
            transform.position = eye + new Vector3(
                Mathf.Sin(t * 47f) * m,
                Mathf.Sin(t * 53f + 1.7f) * m,
                -Mathf.Sin(t * 41f + 3.1f) * m * 0.6f);
        }
    }
}
