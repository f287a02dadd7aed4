/*
 * Sets up an off-screen UI panel that draws into a wide texture, with one insignia element per
 * rank laid left to right, and returns that texture.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.UI;

// Renders every rank's insignia side by side into one RenderTexture, one
// square cell per rank.
public static class RankBadgeAtlas
{
    /// <summary>
    /// Square cell side in pixels; the texture is Cell × Count wide and Cell tall.
    /// </summary>
    public const int Cell = 128;

    public static int Count => UiCatalog.Ranks.Count;

    public static RenderTexture Build(PanelSettings template, Transform parent)
    {
        // Mipmaps with trilinear filtering keep badges smooth when sampled smaller.
        var badges = new RenderTexture(Cell * Count, Cell, 0, RenderTextureFormat.ARGB32)
        {
            name = "Rank Badges",
            useMipMap = true,
            autoGenerateMips = true,
            filterMode = FilterMode.Trilinear,
            wrapMode = TextureWrapMode.Clamp,
            anisoLevel = 2,
        };
        badges.Create();

        // A template's settings are copied, so the template itself stays unchanged.
        var settings = template != null
            ? Object.Instantiate(template)
            : ScriptableObject.CreateInstance<PanelSettings>();
        settings.name = "Rank Badges Panel";
        settings.targetTexture = badges;
        // One UI pixel maps to one texel, so each insignia fills exactly its cell.
        settings.scaleMode = PanelScaleMode.ConstantPixelSize;
        settings.scale = 1f;
        // Clears to transparent so areas outside the badges stay see-through.
        settings.clearColor = true;
        settings.colorClearValue = Color.clear;

        // The host stays inactive until the document has its panel settings,
        // so the tree is built against the badge panel.
        var host = new GameObject("Rank Badges");
        host.SetActive(false);
        host.transform.SetParent(parent, false);
        var document = host.AddComponent<UIDocument>();
        document.panelSettings = settings;
        host.SetActive(true);

        VisualElement root = document.rootVisualElement;
        root.pickingMode = PickingMode.Ignore;
        root.style.position = Position.Absolute;
        root.style.left = 0;
        root.style.top = 0;
        root.style.width = Cell * Count;
        root.style.height = Cell;
        root.style.flexDirection = FlexDirection.Row;
        for (int i = 0; i < Count; i++)
        {
            // Each insignia gets its rank index and the cell size; the row layout places it at
            // index × Cell.
            root.Add(new RankInsignia(i, Cell));
        }
        return badges;
    }
}
