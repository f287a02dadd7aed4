/*
 * Draws a target marker made of a ring, ticks and, for Claim.Mine only, a turning gear, with each
 * stroke paired with a black edge sprite on its own shadow material. The marker stays hidden until
 * Update places it, and Clear hides it again. Update colours the ring by claim and sizes the whole
 * marker to the target radius or a zoom-based minimum. It also sets a fixed 45-degree yaw and dims
 * every part when the target is out of range.
 */
using UnityEngine;
using Norrerel.Client.Core;

namespace Norrerel.Client.Fx {

public sealed class TargetReticle {
    public readonly GameObject Root;

    private const float MinScreenShare = 0.04f;
    private const float Margin = 1.15f;
    private const string TickColour = "#dfe8f2";
    // One turn every 9s at 1x.
    private const float GearSpin = 40;
    public const string FriendColour = "#3ddc84";

    // Indexed by Claim.
    public static readonly string[] ClaimColours = { "#ff3b3b", "#2f8cff", "#ff3b3b" };

    private readonly FxSprite ring;
    private readonly FxSprite ticks;
    private readonly FxSprite ringShadow;
    private readonly FxSprite tickShadow;
    private readonly FxSprite gear;
    private readonly FxSprite gearShadow;
    private readonly Transform gearPivot;
    private readonly Material lineMaterial;
    private readonly Material shadowMaterial;
    /// <summary>
    /// Starts at the enum's default value, so a ringColour passed to the constructor stays until
    /// Update brings a different claim.
    /// </summary>
    private Claim claim;

    public TargetReticle(Transform parent = null, string ringColour = null, string name = "Fx Target Reticle") {
        Root = new GameObject(name);
        Root.transform.SetParent(parent, false);
        lineMaterial = FxMaterials.Sprite(null, FxBlend.Alpha, 9, false, false, true, false, 0.9f);
        shadowMaterial = FxMaterials.Sprite(null, FxBlend.Alpha, 8, false, false, true, false, 0.9f);

        // Black edges are only drawn outside of the strokes.
        ringShadow = new FxSprite("Ring Edge", Root.transform, shadowMaterial, FxMeshes.Ring(0.81f, 1.05f, 96, 0, Mathf.PI * 2), true);
        tickShadow = new FxSprite("Tick Edge", Root.transform, shadowMaterial, FxMeshes.Arcs(0.575f, 1.025f, 4, 0.2f, 4), true);

        ring = new FxSprite("Ring", Root.transform, lineMaterial, FxMeshes.Ring(0.835f, 1.025f, 96, 0, Mathf.PI * 2), true);
        ticks = new FxSprite("Ticks", Root.transform, lineMaterial, FxMeshes.Arcs(0.6f, 1, 4, 0.15f, 4), true);

        gearPivot = new GameObject("Gear").transform;
        gearPivot.SetParent(Root.transform, false);
        gearShadow = new FxSprite("Gear Edge", gearPivot, shadowMaterial, FxMeshes.Arcs(1.08f, 1.26f, 12, 0.95f, 4), true);
        gear = new FxSprite("Gear", gearPivot, lineMaterial, FxMeshes.Arcs(1.1f, 1.24f, 12, 0.9f, 4), true);

        // ClaimColours[0] is the fallback ring colour, and ClaimColours[1] always colours the
        // gear.
        ring.SetColour(FxColor.Linear(ringColour ?? ClaimColours[0]), 1);
        ticks.SetColour(FxColor.Linear(TickColour), 0.9f);
        gear.SetColour(FxColor.Linear(ClaimColours[1]), 0.95f);
        ringShadow.SetColour(Color.black, 0.7f);
        tickShadow.SetColour(Color.black, 0.7f);
        gearShadow.SetColour(Color.black, 0.7f);
        // The gear stays hidden until a Mine claim arrives.
        gearPivot.gameObject.SetActive(false);

        Root.SetActive(false);
    }

    public void Clear() => Root.SetActive(false);

    public void Update(float x, float z, float radius, float elapsed, bool inRange, Claim claimNow = Claim.None,
        float zoom = 0) {
        // Checked first so the object isn't re-activated every frame.
        if (!Root.activeSelf) Root.SetActive(true);
        Root.transform.position = WorldSpace.ToUnity(x, 1.2f, z);
        // Ring colour and gear visibility change only when the claim differs from the previous
        // call.
        if (claimNow != claim) {
            claim = claimNow;
            ring.Colour = FxColor.Linear(ClaimColours[(int) claim]);
            gearPivot.gameObject.SetActive(claim == Claim.Mine);
        }

        // The maximum of these two.
        float diameter = Mathf.Max(radius * Margin, zoom * MinScreenShare);
        // Example: radius 10 gives 11.5 and zoom 400 gives 16, so the diameter is 16.
        Root.transform.localScale = new Vector3(diameter, diameter, diameter);
        // The local yaw is reset to 45 degrees on every call.
        Root.transform.localRotation = Quaternion.Euler(0, 45, 0);

        // All three edge sprites share this opacity: 0.7 in range, 0.45 otherwise.
        float lineOpacity = inRange ? 0.7f : 0.45f;
        ring.Opacity = inRange ? 1 : 0.7f;
        ticks.Opacity = inRange ? 0.95f : 0.65f;
        ringShadow.Opacity = lineOpacity;
        tickShadow.Opacity = lineOpacity;

        if (claim == Claim.Mine) {
            // The angle is wrapped to 0 to 360; elapsed 10 gives 400 mod 360 = 40 degrees.
            gearPivot.localRotation = Quaternion.Euler(0, elapsed * GearSpin % 360, 0);
            gear.Opacity = inRange ? 0.95f : 0.6f;
            gearShadow.Opacity = lineOpacity;
        }
    }

    /// <summary>
    /// Both per-instance materials are destroyed along with Root.
    /// </summary>
    public void Destroy() {
        FxGlobals.Kill(lineMaterial);
        FxGlobals.Kill(shadowMaterial);
        FxGlobals.Kill(Root);
    }
}

}
