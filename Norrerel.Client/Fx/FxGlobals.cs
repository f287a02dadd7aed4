/*
 * Holds process-wide effect state that is pushed to shaders as globals: tone exposure, a screen
 * pixel scale, a sector rim tint and a shadow gain, plus lazily loaded shared shaders. Refresh
 * reads the quality tier and pushes exposure and pixel scale. It also runs by itself the first
 * time Low is read or any shader is loaded, so materials built on these shaders find the globals
 * set. The rim tint and shadow gain are sent only by SetSector; until it is called they keep their
 * defaults on the C# side alone.
 */
using UnityEngine;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// Process-wide shader globals and shared shaders for FX materials.
    /// </summary>
    public static class FxGlobals
    {
        // Property ids cached so the Set* calls don't re-hash the names.
        private static readonly int ToneExposureId = Shader.PropertyToID("_FxToneExposure");
        private static readonly int PixelScaleId = Shader.PropertyToID("_FxPixelScale");

        private static float toneExposure = 1.15f;

        /// <summary>The shared fragment's exposure multiplier.</summary>
        public static float ToneExposure
        {
            get => toneExposure;
            set
            {
                // The value is clamped to at least 0.01 and sent at once; later Refresh calls
                // resend the stored value.
                toneExposure = Mathf.Max(0.01f, value);
                Shader.SetGlobalFloat(ToneExposureId, toneExposure);
            }
        }

        private static readonly int SectorRimId = Shader.PropertyToID("_FxSectorRim");
        private static readonly int ShadowGainId = Shader.PropertyToID("_FxShadowGain");

        private static bool refreshed;
        private static bool low;

        /// <summary>True when the active quality level is named Low.</summary>
        public static bool Low
        {
            get
            {
                if (!refreshed) Refresh();
                return low;
            }
        }

        /// <summary>Re-read the quality tier; call from a boot-time driver.</summary>
        public static void Refresh()
        {
            refreshed = true;
            var level = QualitySettings.GetQualityLevel();
            var names = QualitySettings.names;
            // The level is range-checked before indexing names, so an out-of-range level counts as
            // not Low.
            low = level >= 0 && level < names.Length && names[level] == "Low";
            Shader.SetGlobalFloat(ToneExposureId, toneExposure);
            // Pixel scale is screen height over 1080, never below 1: 2160 px gives 2, and 720 px
            // gives 1.
            Shader.SetGlobalFloat(PixelScaleId, Mathf.Max(1f, Screen.height / 1080f));
        }

        public const float SectorRimPull = 0.4f;
        public const float SectorRimSaturation = 0.3f;
        public const float ShadowGainBright = 1.3f;
        public const float ShadowLumaLow = 0.09f;
        public const float ShadowLumaHigh = 0.22f;

        // Sectors with an authored rim tone and shadow gain, used instead of
        // the derived ones.
        private static readonly System.Collections.Generic.Dictionary<string, (string Hex, float Shadow)> SectorTones =
            new System.Collections.Generic.Dictionary<string, (string, float)>
            {
                ["aurora"] = ("#ffcfa8", 0.7f),
            };

        public static Color SectorRim
        {
            get;
            private set;
        } = new Color(1f, 0.77f, 0.6f);

        public static float ShadowGain { get; private set; } = 1f;

        /// <summary>
        /// Derives the sector rim tint from the grid's hue and the shadow gain
        /// from the sky's luma. A sector named in SectorTones uses its
        /// authored tone and shadow gain instead.
        /// </summary>
        public static void SetSector(Color skyMean, Color gridMajor,
                                    string sectorId = null)
        {
            // An authored entry wins and skips the derivation; a null or unknown id falls through
            // to it.
            if (sectorId != null
                && SectorTones.TryGetValue(sectorId, out var tone))
            {
                SectorRim = FxColor.Linear(tone.Hex);
                Shader.SetGlobalVector(SectorRimId, new Vector4(
                    SectorRim.r, SectorRim.g, SectorRim.b, 1f));
                ShadowGain = tone.Shadow;
                Shader.SetGlobalFloat(ShadowGainId, ShadowGain);
                return;
            }
            Color.RGBToHSV(gridMajor, out var hue, out _, out _);
            // Only the grid colour's hue is kept. The tint is that hue at saturation 0.3 and full
            // value, taken 40 percent of the way from a warm base.
            var hued = Color.HSVToRGB(hue, SectorRimSaturation, 1f).linear;
            SectorRim = Color.Lerp(FxColor.Linear("#ffe3cc"), hued, SectorRimPull);
            Shader.SetGlobalVector(SectorRimId, new Vector4(
                SectorRim.r, SectorRim.g, SectorRim.b, 1f));

            // This is Rec. 709 luma of the sky colour. At or below 0.09 the gain stays 1, at or
            // above 0.22 it is 1.3, and it eases smoothly in between, so luma 0.155 gives 1.15.
            var luma = 0.2126f * skyMean.r + 0.7152f * skyMean.g + 0.0722f * skyMean.b;
            ShadowGain = Mathf.Lerp(1f, ShadowGainBright, Mathf.SmoothStep(
                0f, 1f, Mathf.InverseLerp(ShadowLumaLow, ShadowLumaHigh, luma)));
            Shader.SetGlobalFloat(ShadowGainId, ShadowGain);
        }

        private static Shader sprite;
        private static Shader bolt;
        private static Shader missile;
        private static Shader plume;
        private static Shader blackHole;
        private static Shader hullLit;
        private static Shader starSigil;

        public static Shader SpriteShader
        {
            // Each shader is loaded once from Resources and cached. A failed load leaves the field
            // null, so the next access tries again and logs again.
            get => sprite != null ? sprite : sprite = Load("FxSprite");
        }

        public static Shader BoltShader
        {
            get => bolt != null ? bolt : bolt = Load("FxBolt");
        }

        public static Shader MissileShader
        {
            get => missile != null ? missile : missile = Load("FxMissile");
        }

        public static Shader PlumeShader
        {
            get => plume != null ? plume : plume = Load("FxPlume");
        }

        public static Shader BlackHoleShader
        {
            get => blackHole != null ? blackHole : blackHole = Load("FxBlackHole");
        }

        public static Shader HullLitShader
        {
            get => hullLit != null ? hullLit : hullLit = Load("FxHullLit");
        }

        public static Shader StarSigilShader
        {
            get => starSigil != null ? starSigil : starSigil = Load("FxStarSigil");
        }

        private static Shader Load(string name)
        {
            var shader = Resources.Load<Shader>(name);
            if (shader == null)
            {
                Debug.LogError($"[fx] shader Resources/{name} missing");
            }
            if (!refreshed) Refresh();
            return shader;
        }

        /// <summary>
        /// 3000 is Unity's Transparent queue, so renderOrder n draws in queue 3000 + n, after
        /// opaque geometry.
        /// </summary>
        public static int Queue(int renderOrder) => 3000 + renderOrder;

        /// <summary>Destroys the object; immediately when not in play mode.</summary>
        public static void Kill(Object o)
        {
            if (o == null) return;
            // Destroy is deferred to the end of the frame in play mode, while edit mode needs
            // DestroyImmediate; a null or already destroyed object is ignored.
            if (Application.isPlaying) Object.Destroy(o);
            else Object.DestroyImmediate(o);
        }
    }
}
