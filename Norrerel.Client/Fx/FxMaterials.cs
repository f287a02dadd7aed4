/*
 * Builds a new sprite material on every call from the shared sprite shader, setting texture, blend
 * factors, depth test, tone cap, keywords and queue. The caller owns the material and must destroy
 * it.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Norrerel.Client.Fx
{
    public static class FxMaterials
    {
        public static readonly int ColorId = Shader.PropertyToID("_Color");
        public static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        public static readonly int GroundShadowId = Shader.PropertyToID("_GroundShadow");

        public static Material Sprite(Texture texture, FxBlend blend, int renderOrder,
                                      bool billboard = false, bool depthTest = true,
                                      bool untonemapped = false, bool pixels = false,
                                      float toneCap = 0.9f)
        {
            var m = new Material(FxGlobals.SpriteShader)
            {
                name = "Fx Sprite",
                hideFlags = HideFlags.DontSave,
            };
            // A null texture falls back to Unity's white texture, so the sprite shows its colour
            // alone.
            m.SetTexture(MainTexId, texture != null ? texture : Texture2D.whiteTexture);
            m.SetFloat("_SrcBlend", 5f); // SrcAlpha
            m.SetFloat("_DstBlend", blend == FxBlend.Additive ? 1f : 10f); // One / OneMinusSrcAlpha
            // With depthTest off the sprite uses ZTest Always and draws over geometry in front of
            // it.
            m.SetFloat("_ZTest", depthTest ? (float)CompareFunction.LessEqual : (float)CompareFunction.Always);
            // The tonemapping ceiling.
            m.SetFloat("_ToneCap", toneCap);
            if (billboard) m.EnableKeyword("_BILLBOARD");
            if (pixels) m.EnableKeyword("_PIXELS");
            if (untonemapped) m.EnableKeyword("_UNTONEMAP");
            if (blend == FxBlend.Additive) m.EnableKeyword("_WEBADD");
            m.SetVector(ColorId, Vector4.one);
            // For example, renderOrder 7 gives queue 3007.
            m.renderQueue = FxGlobals.Queue(renderOrder);
            return m;
        }
    }
}
