/*
 * Builds a floating pair of bars, hull above and shield below, each a dark track with a coloured
 * fill, flanked by two light end caps, all under one Root raised to the given height. Update
 * forces Root to identity world rotation so the bars ignore the parent's turning, then resizes
 * both fills from their fractions.
 */
using UnityEngine;

namespace Norrerel.Client.Fx {

public sealed class StatusBars {
    private const float Width = 12.3f;
    private const float Height = 0.56f;
    private const float Gap = 0.75f;
    /// <summary>
    /// Half of the 2.37 cap height, which is the vertical extent of the whole widget.
    /// </summary>
    public const float HalfHeight = 1.185f;

    public readonly GameObject Root;

    /// <summary>
    /// Shared by every instance and built only on first use.
    /// </summary>
    private static Material trackMaterial;
    private static Material fillMaterial;

    private readonly FxSprite hullFill;
    private readonly FxSprite shieldFill;

    public StatusBars(Transform parent, float height) {
        if (trackMaterial == null) trackMaterial = FxMaterials.Sprite(null, FxBlend.Alpha, 12, true, false, true, false, 0.9f);
        if (fillMaterial == null) fillMaterial = FxMaterials.Sprite(null, FxBlend.Alpha, 13, true, false, true, false, 0.9f);

        Root = new GameObject("Status Bars");
        Root.transform.SetParent(parent, false);
        Root.transform.localPosition = new Vector3(0, height, 0);

        FxSprite shieldTrack = Bar("Shield Track", "#173347", 0.9f, trackMaterial);
        FxSprite hullTrack = Bar("Hull Track", "#173347", 0.9f, trackMaterial);
        shieldFill = Bar("Shield", "#3ba9ff", 1, fillMaterial);
        hullFill = Bar("Hull", "#4ade5a", 1, fillMaterial);

        // Rows sit 0.655 above and below Root's origin.
        float offset = 0.655f;
        hullTrack.Transform.localPosition = new Vector3(0, offset, 0);
        hullFill.Transform.localPosition = new Vector3(0, offset, 0);
        shieldTrack.Transform.localPosition = new Vector3(0, -offset, 0);
        shieldFill.Transform.localPosition = new Vector3(0, -offset, 0);

        FxSprite left = Bar("Cap L", "#cfe6ff", 0.55f, trackMaterial);
        FxSprite right = Bar("Cap R", "#cfe6ff", 0.55f, trackMaterial);
        float capHeight = 2.37f;
        left.SetScale(0.55f, capHeight);
        right.SetScale(0.55f, capHeight);
        // Caps sit just outside the 12.3-wide bars, whose ends are at plus or minus 6.15.
        left.Transform.localPosition = new Vector3(-7.05f, 0, 0);
        right.Transform.localPosition = new Vector3(7.05f, 0, 0);
    }

    private FxSprite Bar(string name, string hex, float opacity, Material material) {
        FxSprite sprite = new FxSprite(name, Root.transform, material, null, true);
        sprite.SetColour(FxColor.Linear(hex), opacity);
        sprite.SetScale(Width, Height);
        return sprite;
    }

    public void Update(float hullFraction, float shieldFraction) {
        Root.transform.rotation = Quaternion.identity;
        SetFill(hullFill, hullFraction);
        SetFill(shieldFill, shieldFraction);
    }

    private static void SetFill(FxSprite sprite, float fraction) {
        float clamped = Mathf.Clamp01(fraction);
        // Fractions at or below 0.001 hide the fill instead of drawing a sliver.
        sprite.Visible = clamped > 0.001f;
        sprite.SetScale(Width * clamped, Height);
        Vector3 position = sprite.Transform.localPosition;
        // Shifting left by half the missing width keeps the fill's left end fixed; a fraction of
        // 0.25 gives width 3.075 centred at -4.6125.
        sprite.Transform.localPosition = new Vector3(-(Width * (1 - clamped)) / 2, position.y, position.z);
    }

    public void Destroy() => FxGlobals.Kill(Root);
}

}
