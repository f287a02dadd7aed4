/*
 * Renders a 1024 by 32 lookup texture from a supplied shader, using the camera's current URP
 * tonemapping mode, post-exposure and HDR state. It publishes the texture and its sampling
 * parameters as global shader values. Refresh can be called repeatedly: Read collects the state
 * from the camera and a private volume stack, and Build runs only when that state differs from the
 * last build or the texture is missing. Dispose zeroes the global parameters and releases the
 * texture, material and stack.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Norrerel.Client.World
{
    /// Maintained view of the camera's tone curve.
    public sealed class ToneCompensation : IDisposable
    {
        /// <summary>
        /// Height of the texture in texels, also passed to the build shader as its sample count.
        /// </summary>
        public const int Size = 32;

        private static readonly int LutId = Shader.PropertyToID("_VsInvToneLut");
        private static readonly int ParamsId = Shader.PropertyToID("_VsInvToneParams");
        private static readonly int CapId = Shader.PropertyToID("_VsEnvSceneCap");
        private static readonly int LutParamsId = Shader.PropertyToID("_LutParams");
        private static readonly int ExposureId = Shader.PropertyToID("_Exposure");
        private static readonly int SceneMaxId = Shader.PropertyToID("_SceneMax");

        private readonly Material build;
        private RenderTexture lut;
        private VolumeStack stack;
        /// <summary>
        /// The mode, exposure and HDR flag of the last build. A NaN exposure never compares equal,
        /// though a null texture already forces the first build.
        /// </summary>
        private (TonemappingMode, float, bool) built = (TonemappingMode.None, float.NaN, false);

        public ToneCompensation(Shader buildShader)
        {
            build = EnvUtil.NewMaterial(buildShader, "ToneInverseBuild");
            // Zero parameters stay published until the first build, and Dispose restores them.
            Shader.SetGlobalVector(ParamsId, Vector4.zero);
            Shader.SetGlobalFloat(CapId, 0f);
        }

        public float SceneCap { set => Shader.SetGlobalFloat(CapId, value); }

        public void Refresh(Camera cam)
        {
            if (cam == null) return;
            // When Read returns false, the volume system is not initialized yet, so the current
            // texture stays and the next Refresh tries again.
            if (!Read(cam, out var mode, out var exposure, out var hdr)) return;
            // A texture that has lost its contents (IsCreated false) is rebuilt even when the
            // state is unchanged.
            if (lut != null && lut.IsCreated()
                && built.Item1 == mode
                && Mathf.Approximately(built.Item2, exposure)
                && built.Item3 == hdr) return;
            Build(mode, exposure, hdr);
        }

        private bool Read(Camera cam, out TonemappingMode mode, out float exposure, out bool hdr)
        {
            mode = TonemappingMode.None;
            exposure = 1f;
            var data = cam.GetComponent<UniversalAdditionalCameraData>();
            bool post = data != null && data.renderPostProcessing;
            var asset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            hdr = cam.allowHDR && asset != null && asset.supportsHDR;
            // With post-processing off, the defaults None and 1 stand and the volume stack is
            // never touched, but hdr is still reported.
            if (!post) return true;

            var vm = VolumeManager.instance;
            if (!vm.isInitialized) return false;
            // The stack is created once and reused, and recreated only if it becomes invalid.
            if (stack == null || !stack.isValid) stack = vm.CreateStack();
            vm.Update(stack, cam.transform, data.volumeLayerMask);
            var tone = stack.GetComponent<Tonemapping>();
            if (tone != null && tone.IsActive()) mode = tone.mode.value;
            var color = stack.GetComponent<ColorAdjustments>();
            // postExposure is in stops: 1 gives a factor of 2, and -1 gives 0.5.
            if (color != null && color.active) exposure = Mathf.Pow(2f, color.postExposure.value);
            return true;
        }

        private void Build(TonemappingMode mode, float exposure, bool hdr)
        {
            const int w = 1024, h = Size;
            if (lut == null)
            {
                // Half-float is preferred, with ARGB32 as the fallback where it is unsupported.
                var format = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf)
                    ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.ARGB32;
                lut = new RenderTexture(w, h, 0, format, RenderTextureReadWrite.Linear)
                {
                    name = "VsInvToneLut", filterMode = FilterMode.Bilinear,
                    wrapMode = TextureWrapMode.Clamp, useMipMap = false,
                    autoGenerateMips = false, hideFlags = HideFlags.DontSave,
                };
                lut.Create();
            }
            // The values passed are 32, the half-texel offsets 0.5/1024 and 0.5/32, and the factor
            // 32/31.
            build.SetVector(LutParamsId, new Vector4(Size, 0.5f / w, 0.5f / h, Size / (Size - 1f)));
            build.SetFloat(ExposureId, exposure);
            // Only a half-float LUT holds an HDR scene range.
            bool fp16 = lut.format == RenderTextureFormat.ARGBHalf;
            // With HDR and a half-float texture the range is 50 divided by exposure, e.g. 25 at
            // exposure 2; otherwise it is 1.
            build.SetFloat(SceneMaxId, (hdr && fp16) ? 50f / exposure : 1f);
            // Both keywords are cleared first so no keyword from an earlier build stays on; modes
            // other than ACES and Neutral leave both off.
            build.DisableKeyword("_TONEMAP_ACES");
            build.DisableKeyword("_TONEMAP_NEUTRAL");
            if (mode == TonemappingMode.ACES) build.EnableKeyword("_TONEMAP_ACES");
            else if (mode == TonemappingMode.Neutral) build.EnableKeyword("_TONEMAP_NEUTRAL");

            var cmd = new CommandBuffer { name = "Norrerel inverse tone LUT" };
            cmd.SetRenderTarget(lut);
            // Pass 0 runs as one three-vertex procedural draw into the texture; the buffer runs at
            // once and is then released.
            cmd.DrawProcedural(Matrix4x4.identity, build, 0, MeshTopology.Triangles, 3);
            Graphics.ExecuteCommandBuffer(cmd);
            cmd.Release();

            Shader.SetGlobalTexture(LutId, lut);
            // Reciprocal texture width and height, the last texel index (31), and 1.
            Shader.SetGlobalVector(ParamsId,
                new Vector4(1f / w, 1f / h, Size - 1f, 1f));
            built = (mode, exposure, hdr);
            Debug.Log($"[env] inverse tone LUT: {mode}, exposure {exposure:F3}, hdr {hdr}, {lut.format}");
        }

        public void Dispose()
        {
            Shader.SetGlobalVector(ParamsId, Vector4.zero);
            // The texture is released before being destroyed, and the field is cleared so a second
            // Dispose skips it.
            if (lut != null) { lut.Release(); EnvUtil.Destroy(lut); lut = null; }
            EnvUtil.Destroy(build);
            if (stack != null) { stack.Dispose(); stack = null; }
        }
    }
}
