// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): MeshGenerationContext, Painter2D, gradients and vertices.
// The stand-in has no renderer: the pen keeps its settings, and paths, fills and strokes draw nothing.
using System;

namespace UnityEngine.UIElements
{
    public enum LineCap { Butt, Round }
    public enum LineJoin { Miter, Bevel, Round }
    public enum ArcDirection { Clockwise, CounterClockwise }
    public enum FillRule { NonZero, OddEven }
    public enum AddressMode { Wrap, Clamp, Mirror }

    public struct Vertex
    {
        public static readonly float nearZ = -1f;
        public Vector3 position;
        public Color32 tint;
        public Vector2 uv;
    }

    public class MeshWriteData
    {
        internal MeshWriteData(int vertexCount, int indexCount) { this.vertexCount = vertexCount; this.indexCount = indexCount; }
        public int vertexCount { get; }
        public int indexCount { get; }
        int vertex, index;
        /// <summary>
        /// Each vertex and index is only counted and then dropped here; in Unity it is written into
        /// the element's mesh.
        /// </summary>
        public void SetNextVertex(Vertex vertex) { if (this.vertex++ >= vertexCount) throw new ArgumentOutOfRangeException(nameof(vertex)); }
        public void SetNextIndex(ushort index) { if (this.index++ >= indexCount) throw new ArgumentOutOfRangeException(nameof(index)); }
    }

    public class MeshGenerationContext
    {
        internal MeshGenerationContext(VisualElement element) { visualElement = element; }
        public VisualElement visualElement { get; }
        public Painter2D painter2D { get; } = new Painter2D();
        /// <summary>
        /// The texture argument is ignored here; in Unity the allocated mesh is drawn with it.
        /// </summary>
        public MeshWriteData Allocate(int vertexCount, int indexCount, Texture texture = null) => new MeshWriteData(vertexCount, indexCount);
    }

    public struct FillGradient
    {
        public Gradient gradient;
        public Vector2 start, end;
        public AddressMode addressMode;

        public static FillGradient MakeLinearGradient(Gradient gradient, Vector2 start, Vector2 end, AddressMode addressMode = AddressMode.Clamp)
            => new FillGradient { gradient = gradient, start = start, end = end, addressMode = addressMode };

        public static FillGradient MakeLinearGradient(Color startColor, Color endColor, Vector2 start, Vector2 end, AddressMode addressMode = AddressMode.Clamp)
        {
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(startColor, 0f), new GradientColorKey(endColor, 1f) },
                             new[] { new GradientAlphaKey(startColor.a, 0f), new GradientAlphaKey(endColor.a, 1f) });
            return MakeLinearGradient(gradient, start, end, addressMode);
        }
    }

    public class Painter2D : IDisposable
    {
        public float lineWidth { get; set; } = 1f;
        public Color strokeColor { get; set; } = Color.black;
        public Color fillColor { get; set; } = Color.black;
        public FillGradient fillGradient { get; set; }
        public FillGradient strokeFillGradient { get; set; }
        public LineJoin lineJoin { get; set; }
        public LineCap lineCap { get; set; }
        public float miterLimit { get; set; } = 10f;

        public void BeginPath() { }
        public void ClosePath() { }
        public void MoveTo(Vector2 pos) { }
        public void LineTo(Vector2 pos) { }
        public void ArcTo(Vector2 p1, Vector2 p2, float radius) { }
        public void Arc(Vector2 center, float radius, Angle startAngle, Angle endAngle, ArcDirection direction = ArcDirection.Clockwise) { }
        public void BezierCurveTo(Vector2 p1, Vector2 p2, Vector2 p3) { }
        public void QuadraticCurveTo(Vector2 p1, Vector2 p2) { }
        public void SetDashPattern(float dash, float gap) { }
        public void Stroke() { }
        public void Fill(FillRule fillRule = FillRule.NonZero) { }
        public void Clear() { }
        public void Dispose() { }
    }
}
