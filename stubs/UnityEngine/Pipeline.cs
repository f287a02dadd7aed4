// Stand-in for the Unity engine API (render pipeline, URP, Playables, Animations): settings objects that keep their
// values, command buffers that run nothing, and animation graphs that evaluate nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume = 4, CustomProvided }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum IndexFormat { UInt16, UInt32 }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum CullMode { Off, Front, Back }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum AmbientMode { Skybox, Trilight, Flat = 3, Custom }
    public enum GraphicsDeviceType { Null = 4, Direct3D11 = 2, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }

    public readonly struct GlobalKeyword
    {
        public readonly string name;
        GlobalKeyword(string name) { this.name = name; }
        public static GlobalKeyword Create(string name) => new GlobalKeyword(name);
        public override string ToString() => name;
    }
    /// <summary>Records nothing to draw; the only lasting effects are the ones that need no GPU.</summary>
    public class CommandBuffer : IDisposable
    {
        readonly List<Action> commands = new List<Action>();
        public string name { get; set; }
        public void Clear() => commands.Clear();
        public void Release() => commands.Clear();
        public void Dispose() => Release();
        internal void Execute() { foreach (var c in commands) c(); }
        public void SetRenderTarget(RenderTargetIdentifier rt) => commands.Add(() => RenderTexture.active = rt.texture as RenderTexture);
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1) { }
        public void DrawProcedural(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, int vertexCount) { }
        public void Blit(Texture source, RenderTargetIdentifier dest) { }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => commands.Add(() => Shader.SetGlobalTexture(nameID, value.texture));
        public void SetGlobalFloat(int nameID, float value) => commands.Add(() => Shader.SetGlobalFloat(nameID, value));
        public void SetGlobalVector(int nameID, Vector4 value) => commands.Add(() => Shader.SetGlobalVector(nameID, value));
    }
    public readonly struct RenderTargetIdentifier
    {
        internal readonly Texture texture;
        public RenderTargetIdentifier(Texture tex) { texture = tex; }
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
        public static implicit operator RenderTargetIdentifier(RenderTexture tex) => new RenderTargetIdentifier(tex);
    }

    public abstract class RenderPipelineAsset : ScriptableObject { }
    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline => QualitySettings.renderPipeline ?? defaultRenderPipeline;
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
    }

    // ---- volumes (post-processing settings) ----
    public abstract class VolumeParameter
    {
        public bool overrideState;
        internal abstract void CopyFrom(VolumeParameter other);
    }
    public class VolumeParameter<T> : VolumeParameter
    {
        public T value;
        public VolumeParameter(T value = default, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }
        public void Override(T v) { overrideState = true; value = v; }
        internal override void CopyFrom(VolumeParameter other) { if (other is VolumeParameter<T> o) value = o.value; }
    }
    public class FloatParameter : VolumeParameter<float> { public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { } }
    /// <summary>
    /// The min and max arguments are ignored, so value can be set outside the range, unlike Unity,
    /// whose ClampedFloatParameter clamps its value to them.
    /// </summary>
    public class ClampedFloatParameter : FloatParameter { public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { } }
    /// <summary>
    /// The min argument is ignored, so value can go below it, unlike Unity, whose MinFloatParameter
    /// clamps its value to at least min.
    /// </summary>
    public class MinFloatParameter : FloatParameter { public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { } }
    public class ColorParameter : VolumeParameter<Color> { public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { } }

    public abstract class VolumeComponent : ScriptableObject
    {
        public bool active = true;
        internal IEnumerable<VolumeParameter> Parameters()
            => GetType().GetFields().Where(f => typeof(VolumeParameter).IsAssignableFrom(f.FieldType)).Select(f => (VolumeParameter)f.GetValue(this));
    }
    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public bool TryGet<T>(out T component) where T : VolumeComponent { component = components.OfType<T>().FirstOrDefault(); return component != null; }
        public bool Has<T>() where T : VolumeComponent => components.OfType<T>().Any();
        /// <summary>
        /// Adding a component type the profile already has adds a second copy in this stub; Unity
        /// throws an InvalidOperationException instead.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            if (overrides) foreach (var p in c.Parameters()) p.overrideState = true;
            components.Add(c);
            return c;
        }
    }
    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float weight = 1f;
        public float priority;
        public VolumeProfile sharedProfile;
        VolumeProfile own;
        public VolumeProfile profile
        {
            get { if (own == null) { own = Instantiate(sharedProfile ?? ScriptableObject.CreateInstance<VolumeProfile>()); own.components = own.components.Select(Instantiate).ToList(); } return own; }
            set => own = value;
        }
        internal VolumeProfile Effective => own ?? sharedProfile;
    }
    public sealed class VolumeStack : IDisposable
    {
        internal readonly Dictionary<Type, VolumeComponent> components = new Dictionary<Type, VolumeComponent>();
        internal bool valid = true;
        public bool isValid => valid;
        public T GetComponent<T>() where T : VolumeComponent
        {
            if (!components.TryGetValue(typeof(T), out var c)) components[typeof(T)] = c = ScriptableObject.CreateInstance<T>();
            return (T)c;
        }
        public void Dispose() => valid = false;
    }
    /// <summary>Blends the global volumes' overridden values into a stack (highest priority wins; no partial weights).</summary>
    public sealed class VolumeManager
    {
        public static VolumeManager instance { get; } = new VolumeManager();
        public bool isInitialized => true;
        public VolumeStack stack { get; set; } = new VolumeStack();
        public VolumeStack CreateStack() => new VolumeStack();
        public void Update(Transform trigger, LayerMask layerMask) => Update(stack, trigger, layerMask);
        /// <summary>
        /// The trigger and layerMask arguments are ignored here, unlike Unity, which only blends
        /// volumes on layers in the mask and uses the trigger's position to weight local volumes.
        /// </summary>
        public void Update(VolumeStack stack, Transform trigger, LayerMask layerMask)
        {
            foreach (var kv in stack.components.ToArray()) stack.components[kv.Key] = ScriptableObject.CreateInstance(kv.Key) as VolumeComponent;
            foreach (var v in Object.FindObjectsByType<Volume>(FindObjectsSortMode.None).Where(v => v.isActiveAndEnabled && v.isGlobal && v.weight > 0f).OrderBy(v => v.priority))
            {
                var profile = v.Effective;
                if (profile == null) continue;
                foreach (var c in profile.components)
                {
                    if (!c.active) continue;
                    if (!stack.components.TryGetValue(c.GetType(), out var into)) stack.components[c.GetType()] = into = (VolumeComponent)ScriptableObject.CreateInstance(c.GetType());
                    var src = c.Parameters().ToArray(); var dst = into.Parameters().ToArray();
                    for (int i = 0; i < src.Length; i++) if (src[i].overrideState) { dst[i].CopyFrom(src[i]); dst[i].overrideState = true; }
                }
            }
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum TonemappingMode { None, Neutral, ACES }
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }
    public sealed class TonemappingModeParameter : VolumeParameter<TonemappingMode> { public TonemappingModeParameter(TonemappingMode value, bool overrideState = false) : base(value, overrideState) { } }
    public sealed class Tonemapping : VolumeComponent
    {
        public TonemappingModeParameter mode = new TonemappingModeParameter(TonemappingMode.None);
        public bool IsActive() => active && mode.value != TonemappingMode.None;
    }
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
        public bool IsActive() => active;
    }
    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
        public ColorParameter tint = new ColorParameter(Color.white);
        public bool IsActive() => active && intensity.value > 0f;
    }
    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public AntialiasingMode antialiasing { get; set; }
        public LayerMask volumeLayerMask { get; set; } = 1;
    }
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public bool supportsHDR { get; set; } = true;
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }
    public enum PlayState { Paused, Playing }

    /// <summary>Keeps the graph's shape, times and weights; evaluating poses nothing.</summary>
    public struct PlayableGraph
    {
        internal sealed class Data { public string name; public DirectorUpdateMode mode; public bool valid = true; public bool playing; }
        internal Data data;
        public static PlayableGraph Create() => Create(null);
        public static PlayableGraph Create(string name) => new PlayableGraph { data = new Data { name = name } };
        public bool IsValid() => data != null && data.valid;
        /// <summary>
        /// Only the graph's own flag is cleared: playables created for it keep IsValid true, unlike
        /// Unity, where destroying a graph destroys all of its playables.
        /// </summary>
        public void Destroy() { if (data != null) data.valid = false; }
        public void SetTimeUpdateMode(DirectorUpdateMode mode) => data.mode = mode;
        public void Play() => data.playing = true;
        public void Stop() => data.playing = false;
        public void Evaluate() { }
        public void Evaluate(float deltaTime) { }
        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort) where U : struct, IPlayable where V : struct, IPlayable
        {
            var s = source.GetHandle(); var d = destination.GetHandle();
            while (d.inputs.Count <= destinationInputPort) d.inputs.Add(null);
            d.inputs[destinationInputPort] = s;
            return true;
        }
    }
    public interface IPlayable { PlayableHandle GetHandle(); }
    public interface IPlayableOutput { }
    public sealed class PlayableHandle
    {
        internal readonly List<PlayableHandle> inputs = new List<PlayableHandle>();
        internal readonly List<float> weights = new List<float>();
        internal double time;
        internal double speed = 1;
        internal PlayState state = PlayState.Playing;
        internal bool valid = true;
    }
    public static class PlayableExtensions
    {
        public static bool IsValid<U>(this U p) where U : struct, IPlayable => p.GetHandle() != null && p.GetHandle().valid;
        public static void Destroy<U>(this U p) where U : struct, IPlayable { if (p.GetHandle() != null) p.GetHandle().valid = false; }
        public static void SetTime<U>(this U p, double time) where U : struct, IPlayable => p.GetHandle().time = time;
        public static double GetTime<U>(this U p) where U : struct, IPlayable => p.GetHandle().time;
        public static void SetSpeed<U>(this U p, double speed) where U : struct, IPlayable => p.GetHandle().speed = speed;
        public static void Pause<U>(this U p) where U : struct, IPlayable => p.GetHandle().state = PlayState.Paused;
        public static void Play<U>(this U p) where U : struct, IPlayable => p.GetHandle().state = PlayState.Playing;
        public static PlayState GetPlayState<U>(this U p) where U : struct, IPlayable => p.GetHandle().state;
        public static int GetInputCount<U>(this U p) where U : struct, IPlayable => p.GetHandle().inputs.Count;
        /// <summary>
        /// The input count only ever grows here, unlike Unity, where setting a smaller count
        /// removes the extra inputs.
        /// </summary>
        public static void SetInputCount<U>(this U p, int n) where U : struct, IPlayable { var h = p.GetHandle(); while (h.inputs.Count < n) h.inputs.Add(null); }
        public static void SetInputWeight<U>(this U p, int input, float weight) where U : struct, IPlayable
        {
            var h = p.GetHandle();
            while (h.weights.Count <= input) h.weights.Add(0f);
            h.weights[input] = weight;
        }
        public static float GetInputWeight<U>(this U p, int input) where U : struct, IPlayable { var h = p.GetHandle(); return input < h.weights.Count ? h.weights[input] : 0f; }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationClipPlayable : IPlayable
    {
        PlayableHandle handle;
        AnimationClip clip;
        public PlayableHandle GetHandle() => handle;
        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) => new AnimationClipPlayable { handle = new PlayableHandle(), clip = clip };
        public void SetApplyFootIK(bool value) { }
    }
    public struct AnimationMixerPlayable : IPlayable
    {
        PlayableHandle handle;
        public PlayableHandle GetHandle() => handle;
        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
        {
            var m = new AnimationMixerPlayable { handle = new PlayableHandle() };
            m.SetInputCount(inputCount);
            return m;
        }
    }
    public struct AnimationPlayableOutput : IPlayableOutput
    {
        PlayableHandle source;
        public Animator target { get; private set; }
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) => new AnimationPlayableOutput { target = target };
        public void SetSourcePlayable<U>(U playable) where U : struct, IPlayable => source = playable.GetHandle();
        public void SetTarget(Animator value) => target = value;
    }
}
