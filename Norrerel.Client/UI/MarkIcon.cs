using UnityEngine;
using UnityEngine.UIElements;

// The glyph as an element of its own. Reads its paint from the cascade rather than holding one,
// so the ink comes from whichever style rule applies to the element.

namespace Norrerel.Client.UI
{
    [UxmlElement]
    public partial class MarkIcon : VisualElement
    {
        static readonly CustomStyleProperty<Color> IconColor = new CustomStyleProperty<Color>("--icon-color");
        [UxmlAttribute] public string mark { get => _mark; set { _mark = value; MarkDirtyRepaint(); } }
        [UxmlAttribute] public float strokeWidth { get => _strokeWidth; set { _strokeWidth = value; MarkDirtyRepaint(); } }
        string _mark = "mote";
        Color _colour = Color.white;
        bool _hasCustom;
        float _strokeWidth = 1.7f;

        public MarkIcon() : this("mote") { }

        public MarkIcon(string mark)
        {
            _mark = mark;
            AddToClassList("chip__mark");
            // Picking is ignored so that pointer events reach the element beneath the glyph.
            pickingMode = PickingMode.Ignore;
            generateVisualContent += Draw;
            RegisterCallback<CustomStyleResolvedEvent>(OnStyle);
        }

        // Reading `--icon-color` off the resolved cascade lets the ink hang off the same modifier
        // rules as everything else; without it the element's resolved colour is used.
        void OnStyle(CustomStyleResolvedEvent evt)
        {
            // The flag is reset on every resolve, so removing the `--icon-color` rule falls back
            // to the element's own resolved colour.
            _hasCustom = evt.customStyle.TryGetValue(IconColor, out var colour);
            if (_hasCustom) _colour = colour;
            MarkDirtyRepaint();
        }

        void Draw(MeshGenerationContext context)
        {
            var rect = contentRect;
            var viewBox = Mathf.Min(rect.width, rect.height);
            // Nothing is drawn before layout gives the element a size, or while it is collapsed.
            if (viewBox <= 0) return;
            var scale = viewBox / 24f;
            // The glyph sits in the largest centred square. A 40 by 24 rect gives a 24 box, scale
            // 1, and a left inset of 8.
            var origin = new Vector2(rect.x + (rect.width - viewBox) / 2f, rect.y + (rect.height - viewBox) / 2f);
            var paint = context.painter2D;
            paint.strokeColor = _hasCustom ? _colour : resolvedStyle.color;
            // The stroke scales with the box, so 1.7 units in a 48 box becomes 3.4.
            paint.lineWidth = _strokeWidth * scale;
            paint.lineCap = LineCap.Round;
            paint.lineJoin = LineJoin.Round;
            paint.BeginPath();
            // An unknown mark name is drawn as the mote.
            SvgPath.Trace(paint, Marks.PathFor(_mark), origin, scale);
            paint.Stroke();
        }
    }
}
