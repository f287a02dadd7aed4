using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// A click-through layer over its whole parent, shaded from one colour at the top to
    /// another at the bottom, with the parent's rounded corners.
    /// </summary>
    public class VerticalWash : VisualElement
    {
        readonly Color _top, _bottom;

        public VerticalWash(Color top, Color bottom, float radius)
        {
            _top = top;
            _bottom = bottom;
            // Clicks and hovers pass through to whatever lies under the wash.
            pickingMode = PickingMode.Ignore;
            style.position = Position.Absolute;
            style.left = style.top = style.right = style.bottom = 0;
            style.borderTopLeftRadius = style.borderTopRightRadius = radius;
            style.borderBottomLeftRadius = style.borderBottomRightRadius = radius;
            style.overflow = Overflow.Hidden;
            generateVisualContent += Draw;
        }

        void Draw(MeshGenerationContext context)
        {
            var r = contentRect;
            // Before the first layout, or when the parent collapses, the rect is empty, so nothing
            // is allocated.
            if (r.width <= 0f || r.height <= 0f) return;
            // Four corners make two triangles that share the top-right to bottom-left diagonal.
            var data = context.Allocate(4, 6);
            // The top pair of vertices gets _top and the bottom pair gets _bottom; the tint is
            // interpolated between them, which gives the vertical blend.
            data.SetNextVertex(new Vertex { position = new Vector3(r.xMin, r.yMin, Vertex.nearZ), tint = _top });
            data.SetNextVertex(new Vertex { position = new Vector3(r.xMax, r.yMin, Vertex.nearZ), tint = _top });
            data.SetNextVertex(new Vertex { position = new Vector3(r.xMin, r.yMax, Vertex.nearZ), tint = _bottom });
            data.SetNextVertex(new Vertex { position = new Vector3(r.xMax, r.yMax, Vertex.nearZ), tint = _bottom });
            // Both triangles wind the same way as 0,1,2 (top-left, top-right, bottom-left); keep
            // this order if the corners change.
            data.SetNextIndex(0);
            data.SetNextIndex(1);
            data.SetNextIndex(2);
            data.SetNextIndex(1);
            data.SetNextIndex(3);
            data.SetNextIndex(2);
        }
    }
}
