/*
 * Draws a faint ground disc and a brighter outer outline around the sector's base, at the base's
 * position and in its race's colour. Apply moves and tints both parts, or hides the whole rig when
 * there is no base. Dispose frees each part's mesh and material.
 */
using UnityEngine;
using Norrerel.Client.Core;

namespace Norrerel.Client.World;

/// <summary>
/// The home base's ground disc and ring, tinted by the base's race, hidden while the sector has no base.
/// </summary>
public sealed class BaseRing : System.IDisposable
{
    /// <summary>
    /// Any race other than the two named ones, including null, gets the third colour.
    /// </summary>
    public static Color RaceColour(string race) =>
        race switch { "varkon" => EnvUtil.Hex(0xE04770), "elexis" => EnvUtil.Hex(0x47E09A), _ => EnvUtil.Hex(0x47E0D0) };

    private readonly GameObject root;
    /// <summary>
    /// Each part owns its mesh and material, which is why Dispose destroys both for each entry.
    /// </summary>
    private readonly (GameObject go, Material mat)[] parts = new (GameObject, Material)[2];

    public BaseRing(Transform parent, Shader shader)
    {
        root = EnvUtil.Child(parent, "BaseRing");
        const float ringSide = 170f;
        parts[0] = Part(shader, "Disc", EnvUtil.Ring("BaseDisc", 0f, ringSide, 128), 0.05f, -2.6f);
        // The outline is a 2.2-unit band ending at the disc's 170 edge, drawn at 0.5 opacity
        // against the disc's 0.05, slightly above it.
        parts[1] = Part(shader, "Ring", EnvUtil.Ring("BaseRingOuter", ringSide - 2.2f, ringSide, 128), 0.5f, -2.4f);
        root.SetActive(false);
    }

    private (GameObject, Material) Part(Shader shader, string name, Mesh mesh, float opacity, float y)
    {
        var go = EnvUtil.Child(root.transform, name);
        go.transform.localPosition = new Vector3(0f, y, 0f);
        var mat = EnvUtil.NewMaterial(shader, "BaseRing" + name);
        mat.SetFloat("_Opacity", opacity);
        EnvUtil.AddRenderer(go, mesh, mat);
        return (go, mat);
    }

    public void Apply(SectorLook look)
    {
        // The activation is set before the early return, so a sector without a base hides a ring
        // left from an earlier sector.
        root.SetActive(look.HasBase);
        if (!look.HasBase) return;
        root.transform.position = WorldSpace.ToUnity(look.BaseXZ.x, look.BaseXZ.y);
        var c = RaceColour(look.BaseRace);
        foreach (var (_, m) in parts) m.SetColor("_Color", c);
    }

    public void Dispose()
    {
        foreach (var (go, m) in parts) { EnvUtil.Destroy(go.GetComponent<MeshFilter>().sharedMesh); EnvUtil.Destroy(m); }
        EnvUtil.Destroy(root);
    }
}
