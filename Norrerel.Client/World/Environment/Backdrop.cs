using UnityEngine;
using Norrerel.Client.Core;

namespace Norrerel.Client.World;

/// <summary>
/// The sector's picture behind the playfield: a plate at world height <see cref="Height"/>,
/// following the camera's look-at point at <see cref="Parallax"/>, sized so its edges stay
/// outside the view at every zoom, its edges fading into the tone set by <see cref="SetEdge"/>.
/// </summary>
public sealed class Backdrop : System.IDisposable
{
    public const float Height = -120f;             // world y of the plate
    public const float Parallax = 0.75f;           // share of the camera's motion the plate follows
    public const float DeepParallax = 0.9f;
    public const float Opacity = 0.85f;
    public const float DesignAspect = 1.85f;       // the screen aspect the fit is made for
    public const float Margin = 24f;
    public const float Apron = 500f;

    private readonly GameObject go;
    private readonly Material material;
    private readonly MeshRenderer renderer;
    private PlateFit fit;
    /// <summary>
    /// Set only by SetBounds. Follow scales the look-at point by this value, so the fit and the
    /// scroll use the same parallax.
    /// </summary>
    private float parallax = Parallax;

    /// <summary>The plate's solved size and its z offset from the scrolled centre.</summary>
    public struct PlateFit
    {
        public Vector2 Span;
        public float OffsetZ;
    }

    private static readonly int PlateTexId = Shader.PropertyToID("_VsPlateTex");
    private static readonly int PlateParamsId = Shader.PropertyToID("_VsPlateParams");
    private static readonly int PlateSizeId = Shader.PropertyToID("_VsPlateSize");

    public Backdrop(Transform parent, Shader shader)
    {
        go = EnvUtil.Child(parent, "Backdrop");
        material = EnvUtil.NewMaterial(shader, "Backdrop");
        material.SetFloat("_Opacity", Opacity);
        renderer = EnvUtil.AddRenderer(go, EnvUtil.UnitPlaneXZ("BackdropPlate"), material);
        go.transform.position = new Vector3(0f, Height, 0f);
        renderer.enabled = false;
        // SetBounds also publishes the plate globals, so shaders see a size before any sector's
        // bounds arrive.
        SetBounds(WorldSpace.SectorHalfSize, WorldSpace.SectorHalfSize);   // placeholder span until the sector's bounds are set
    }

    public bool Visible => renderer.enabled;

    /// <summary>
    /// The plate span and z offset that keep the plate's edges at least <see cref="Margin"/>
    /// outside the view, sampled over the camera's zoom range.
    /// </summary>
    public static PlateFit Fit(float halfX, float halfZ, float parallax = Parallax)
    {
        const float pitch = CameraRig.PitchDegrees * Mathf.Deg2Rad;
        const float halfFov = CameraRig.FieldOfView * 0.5f * Mathf.Deg2Rad;
        const float rz = 400f;              // reach beyond the map's sides
        // The share of the camera's motion the plate lags behind. At the default 0.75, the plate
        // falls 0.25 of every step behind the view.
        float m = 1f - parallax;
        float cx = halfX + 3.5f;
        float cz = halfZ + 3.5f;
        float gx = halfX + rz;
        float gz = halfZ + rz;

        var uMax = 0f; var vMax = 0f; var tMax = 0f; var cMax = 0f;
        // Eight camera distances across the zoom range: the view's reach on the plate along x and z.
        for (var step = 0; step < 8; step++)
        {
            // Dividing by 7 reaches both ends of the range: depths 80, about 105.7, and so on up
            // to 260.
            var depth = Mathf.Lerp(80f, 260f, step / 7f);
            var y = Mathf.Sin(pitch) * depth;
            var z = Mathf.Cos(pitch) * depth;
            // This is the camera's height above the plate rather than above the ground. For
            // example, y of 50 gives a of 170.
            var a = y - Height;
            var u = a / (y + 9f);
            var bLo = a / Mathf.Tan(pitch + halfFov);
            var bHi = a / Mathf.Tan(pitch - halfFov);
            var c = a / Mathf.Sin(pitch - halfFov) * Mathf.Cos(halfFov) * Mathf.Tan(halfFov) * DesignAspect;
            var cr = 1f - u - parallax;
            vMax = Mathf.Max(vMax, MaxOfMin(m, c, cr, u * cx, -gx, gx));
            // uMax and tMax only take minima starting from 0, so they stay at or below 0. vMax and
            // cMax stay at or above 0. The span is therefore never below Margin.
            uMax = Mathf.Min(uMax, MinOfMax(m, -c, cr, -u * cx, -gx, gx));
            cMax = Mathf.Max(cMax, MaxOfMin(m, bHi - z, cr, -(1f - u) * z + u * cz, -gz, gz));
            tMax = Mathf.Min(tMax, MinOfMax(m, bLo - z, cr, -(1f - u) * z - u * cz, -gz, gz));
        }

        var span = Mathf.Max(vMax, -uMax) + Margin;
        var depthMax = (cMax - tMax) * 0.5f + Margin;
        // One scale for both axes keeps the plate at the map's aspect, and the larger ratio wins
        // so both reaches are covered. For example, halfX 500, halfZ 400, span 700 and depthMax
        // 480 give max(1.4, 1.2) = 1.4, and a plate of 1400 by 1120.
        var scale = Mathf.Max(span / halfX, depthMax / halfZ);

        // OffsetZ centres the plate between the far and near reach, which need not be symmetric
        // about the look-at point.
        return new PlateFit { Span = new Vector2(halfX * 2f * scale, halfZ * 2f * scale),
            OffsetZ = (cMax + tMax) * 0.5f };
    }

    /// <summary>
    /// Returns the largest value over [lo, hi] of the lower of two lines. That lower envelope is
    /// concave, so its peak is at an end or where the lines cross. The crossing counts only
    /// strictly inside the range, and nearly parallel lines skip it.
    /// </summary>
    static float MaxOfMin(float a1, float b1, float a2, float b2, float lo, float hi)
    {
        float value = Mathf.Max(Mathf.Min(a1 * lo + b1, a2 * lo + b2), Mathf.Min(a1 * hi + b1, a2 * hi + b2));

        if (Mathf.Abs(a1 - a2) > 1e-6f) {
            float t = (b2 - b1) / (a1 - a2);

            if (t > lo && t < hi) {
                value = Mathf.Max(value, a1 * t + b1);
            }
        }

        return value;
    }

    /// <summary>
    /// This mirrors MaxOfMin. The upper envelope is convex, so its lowest value is at an end or at
    /// the crossing.
    /// </summary>
    static float MinOfMax(float a1, float b1, float a2, float b2, float lo, float hi)
    {
        float value = Mathf.Min(Mathf.Max(a1 * lo + b1, a2 * lo + b2), Mathf.Max(a1 * hi + b1, a2 * hi + b2));

        if (Mathf.Abs(a1 - a2) > 1e-6f) {
            float t = (b2 - b1) / (a1 - a2);

            if (t > lo && t < hi) {
                value = Mathf.Min(value, a1 * t + b1);
            }
        }

        return value;
    }

    /// <summary>The plate's solved span for a map of these half extents.</summary>
    public static Vector2 PlateSpan(float halfX, float halfZ, float parallax = Parallax) => Fit(halfX, halfZ, parallax).Span;

    /// <summary>
    /// The fraction of the plate the map's scrolled footprint covers, as a rectangle in plate UVs.
    /// </summary>
    public static Rect PlateWindow(float halfX, float halfZ, float parallax = Parallax)
    {
        var solution = Fit(halfX, halfZ, parallax);

        float footX = halfX * (1f - parallax);
        float footZ = halfZ * (1f - parallax);
        // The horizontal distance for a ray at the rig's pitch to drop 120 to the plate's level,
        // less the plate's z offset.
        float down = -Height / Mathf.Tan(CameraRig.PitchDegrees * Mathf.Deg2Rad) - solution.OffsetZ;
        float w = Mathf.Min(1f, footX * 2f / solution.Span.x);    // width from horizontal extremes
        float v = Mathf.Min(1f, footZ * 2f / solution.Span.y);    // height from vertical extremes
        float cy = Mathf.Clamp01(0.5f - (down + footZ) / solution.Span.y);
        // The window is centred across the plate. Vertically it starts at cy but is capped so it
        // never runs past 1.
        return new Rect((1f - w) / 2f, Mathf.Min(cy, 1f - v), w, v);
    }

    /// <summary>
    /// Fit the plate to the map's half extents and size the quad to the span plus the apron on each side.
    /// </summary>
    public void SetBounds(float halfX, float halfZ, float parallax = Parallax)
    {
        this.parallax = parallax;
        fit = Fit(halfX, halfZ, parallax);
        // Only the fit span is published to shaders. The apron widens the quad by 500 on each
        // side, and the mirrored wrap set in Show fills it. y stays 1 because the plane lies in
        // XZ.
        go.transform.localScale = new Vector3(fit.Span.x + Apron * 2f, 1f, fit.Span.y + Apron * 2f);
        Publish();
    }

    /// <summary>
    /// Show the map picture on the plate; null hides it.
    /// </summary>
    public void Show(Texture2D picture)
    {
        if (picture == null) { Hide(); return; }
        picture.anisoLevel = 16;              // at this pitch the backdrop smears without it
        picture.wrapMode = TextureWrapMode.Mirror;   // the apron mirrors the picture's edges
        material.SetTexture("_BaseMap", picture);
        // Other shaders read the same picture through the global plate texture.
        Shader.SetGlobalTexture(PlateTexId, picture);
        renderer.enabled = true;
    }

    /// <summary>
    /// The plate's edges fade over <paramref name="share"/> of its extent (scaled by the aspect on z)
    /// into an opaque <paramref name="tone"/>.
    /// </summary>
    public void SetEdge(float share, Color tone)
    {
        // Fade widths are fractions of each axis, so the z share is multiplied by x/z to give the
        // same world width on both. A zero z span falls back to 1. The span is read at call time,
        // so call this after SetBounds.
        float aspect = fit.Span.y > 0f ? fit.Span.x / fit.Span.y : 1f;
        material.SetVector("_EdgeFade", new Vector4(share, share * aspect, 0f, 0f));
        material.SetColor("_EdgeTone", new Color(tone.r, tone.g, tone.b, 1f));
    }

    /// <summary>Hide the plate and drop its picture.</summary>
    public void Hide()
    {
        renderer.enabled = false;
        material.SetTexture("_BaseMap", null);
    }

    /// <summary>Scroll the plate with the camera's look-at point at the parallax share.</summary>
    public void Follow(Transform cam)
    {
        // Without a look-at point, the plate stays where it is and the globals are not
        // republished.
        if (!EnvUtil.LookAtPoint(cam, out Vector3 at)) return;
        // The offset is added after the parallax scaling, so it is never scaled.
        go.transform.position = new Vector3(at.x * parallax, Height, at.z * parallax + fit.OffsetZ);
        Publish();
    }

    private void Publish()
    {
        var p = go.transform.position;
        // w carries the background mode from SetBackgroundMode. It is read back here so that
        // Publish never resets it.
        var prev = Shader.GetGlobalVector(PlateParamsId);
        Shader.SetGlobalVector(PlateParamsId, new Vector4(p.x, p.z, fit.Span.x, prev.w));
        Shader.SetGlobalVector(PlateSizeId, new Vector4(fit.Span.x, fit.Span.y, 0f, 0f));
    }

    public static void SetBackgroundMode(int mode)
    {
        // Only w changes; the plate position and span in x, y and z are kept.
        var plate = Shader.GetGlobalVector(PlateParamsId);
        plate.w = mode;
        Shader.SetGlobalVector(PlateParamsId, plate);
    }

    public void Dispose()
    {
        EnvUtil.Destroy(go.GetComponent<MeshFilter>().sharedMesh);
        EnvUtil.Destroy(material);
        EnvUtil.Destroy(go);
    }
}
