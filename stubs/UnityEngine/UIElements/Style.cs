// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): inline style values, the inline style and
// the resolved style (read from the style in effect - inline values over style sheet rules - and the last layout pass).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }
    public enum DisplayStyle { Flex, None }
    public enum Position { Relative, Absolute }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum Wrap { NoWrap, Wrap, WrapReverse }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum Visibility { Visible, Hidden }
    public enum Overflow { Visible, Hidden }
    public enum WhiteSpace { Normal, NoWrap }
    public enum TextOverflow { Clip, Ellipsis }
    public enum PickingMode { Position, Ignore }
    public enum AngleUnit { Degree, Gradian, Radian, Turn }

    public struct Length : IEquatable<Length>
    {
        public float value;
        public LengthUnit unit;
        public Length(float value) : this(value, LengthUnit.Pixel) { }
        public Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; }
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static implicit operator Length(float value) => new Length(value);
        internal float Of(float whole) => unit == LengthUnit.Percent ? whole * value / 100f : value;
        public bool Equals(Length other) => value == other.value && unit == other.unit;
        public override bool Equals(object obj) => obj is Length l && Equals(l);
        public override int GetHashCode() => value.GetHashCode() ^ (int)unit;
        public override string ToString() => unit == LengthUnit.Percent ? value + "%" : value + "px";
    }

    public struct Angle
    {
        public float value;
        public AngleUnit unit;
        public Angle(float value, AngleUnit unit = AngleUnit.Degree) { this.value = value; this.unit = unit; }
        public static Angle Degrees(float value) => new Angle(value);
        public static Angle Radians(float value) => new Angle(value, AngleUnit.Radian);
        public float ToDegrees() => unit switch
        {
            AngleUnit.Radian => value * Mathf.Rad2Deg,
            AngleUnit.Gradian => value * 0.9f,
            AngleUnit.Turn => value * 360f,
            _ => value,
        };
        public float ToRadians() => ToDegrees() * Mathf.Deg2Rad;
        public static implicit operator Angle(float value) => new Angle(value);
    }

    public struct Translate
    {
        public Length x, y;
        public float z;
        public Translate(Length x, Length y) : this(x, y, 0f) { }
        public Translate(Length x, Length y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Scale
    {
        public Vector3 value;
        public Scale(Vector2 scale) { value = new Vector3(scale.x, scale.y, 1f); }
        public Scale(Vector3 scale) { value = scale; }
    }

    public struct Rotate
    {
        public Angle angle;
        public Rotate(Angle angle) { this.angle = angle; }
    }

    public struct TransformOrigin
    {
        public Length x, y;
        public float z;
        public TransformOrigin(Length x, Length y) : this(x, y, 0f) { }
        public TransformOrigin(Length x, Length y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Background
    {
        public Texture2D texture;
        public Sprite sprite;
        public RenderTexture renderTexture;
        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
        public static Background FromSprite(Sprite s) => new Background { sprite = s };
        public static Background FromRenderTexture(RenderTexture t) => new Background { renderTexture = t };
    }

    // One inline value: set (keyword Undefined), or a keyword (Null = not set in the inline style).
    public struct StyleLength
    {
        public Length value; public StyleKeyword keyword;
        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
    }

    public struct StyleFloat
    {
        public float value; public StyleKeyword keyword;
        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword k) { value = 0f; keyword = k; }
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static implicit operator StyleFloat(StyleKeyword k) => new StyleFloat(k);
    }

    public struct StyleInt
    {
        public int value; public StyleKeyword keyword;
        public StyleInt(int v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleInt(StyleKeyword k) { value = 0; keyword = k; }
        public static implicit operator StyleInt(int v) => new StyleInt(v);
        public static implicit operator StyleInt(StyleKeyword k) => new StyleInt(k);
    }

    public struct StyleColor
    {
        public Color value; public StyleKeyword keyword;
        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static implicit operator StyleColor(StyleKeyword k) => new StyleColor(k);
    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public T value; public StyleKeyword keyword;
        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static implicit operator StyleEnum<T>(StyleKeyword k) => new StyleEnum<T>(k);
    }

    public struct StyleBackground
    {
        public Background value; public StyleKeyword keyword;
        public StyleBackground(Background v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
        public StyleBackground(Sprite v) : this(Background.FromSprite(v)) { }
        public StyleBackground(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);
        public static implicit operator StyleBackground(StyleKeyword k) => new StyleBackground(k);
    }

    public struct StyleTranslate
    {
        public Translate value; public StyleKeyword keyword;
        public StyleTranslate(Translate v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleTranslate(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleTranslate(Translate v) => new StyleTranslate(v);
        public static implicit operator StyleTranslate(StyleKeyword k) => new StyleTranslate(k);
    }

    public struct StyleScale
    {
        public Scale value; public StyleKeyword keyword;
        public StyleScale(Scale v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleScale(Vector2 v) : this(new Scale(v)) { }
        public StyleScale(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleScale(Scale v) => new StyleScale(v);
        public static implicit operator StyleScale(Vector2 v) => new StyleScale(v);
        public static implicit operator StyleScale(StyleKeyword k) => new StyleScale(k);
    }

    public struct StyleRotate
    {
        public Rotate value; public StyleKeyword keyword;
        public StyleRotate(Rotate v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleRotate(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleRotate(Rotate v) => new StyleRotate(v);
        public static implicit operator StyleRotate(StyleKeyword k) => new StyleRotate(k);
    }

    public struct StyleTransformOrigin
    {
        public TransformOrigin value; public StyleKeyword keyword;
        public StyleTransformOrigin(TransformOrigin v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleTransformOrigin(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleTransformOrigin(TransformOrigin v) => new StyleTransformOrigin(v);
        public static implicit operator StyleTransformOrigin(StyleKeyword k) => new StyleTransformOrigin(k);
    }

    /// <summary>The inline style of one element. A property never set reads as keyword Null.</summary>
    public interface IStyle
    {
        /// <summary>
        /// Declares only a subset of Unity's inline style properties. Unity's IStyle also has
        /// others, such as cursor, so code that sets those will not compile against this stub.
        /// </summary>
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Wrap> flexWrap { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength maxHeight { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength fontSize { get; set; }
        StyleLength letterSpacing { get; set; }
        StyleLength flexBasis { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
        StyleFloat borderLeftWidth { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleFloat borderRightWidth { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleFloat opacity { get; set; }
        StyleColor color { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleColor borderBottomColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleTranslate translate { get; set; }
        StyleScale scale { get; set; }
        StyleRotate rotate { get; set; }
        StyleTransformOrigin transformOrigin { get; set; }
    }

    internal sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;
        public StyleEnum<Position> position { get; set; } = StyleKeyword.Null;
        public StyleEnum<Visibility> visibility { get; set; } = StyleKeyword.Null;
        public StyleEnum<Overflow> overflow { get; set; } = StyleKeyword.Null;
        public StyleEnum<FlexDirection> flexDirection { get; set; } = StyleKeyword.Null;
        public StyleEnum<Wrap> flexWrap { get; set; } = StyleKeyword.Null;
        public StyleEnum<Align> alignItems { get; set; } = StyleKeyword.Null;
        public StyleEnum<Align> alignSelf { get; set; } = StyleKeyword.Null;
        public StyleEnum<Justify> justifyContent { get; set; } = StyleKeyword.Null;
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; } = StyleKeyword.Null;
        public StyleEnum<TextAnchor> unityTextAlign { get; set; } = StyleKeyword.Null;
        public StyleEnum<WhiteSpace> whiteSpace { get; set; } = StyleKeyword.Null;
        public StyleLength left { get; set; } = StyleKeyword.Null;
        public StyleLength top { get; set; } = StyleKeyword.Null;
        public StyleLength right { get; set; } = StyleKeyword.Null;
        public StyleLength bottom { get; set; } = StyleKeyword.Null;
        public StyleLength width { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleLength minWidth { get; set; } = StyleKeyword.Null;
        public StyleLength minHeight { get; set; } = StyleKeyword.Null;
        public StyleLength maxWidth { get; set; } = StyleKeyword.Null;
        public StyleLength maxHeight { get; set; } = StyleKeyword.Null;
        public StyleLength marginLeft { get; set; } = StyleKeyword.Null;
        public StyleLength marginTop { get; set; } = StyleKeyword.Null;
        public StyleLength marginRight { get; set; } = StyleKeyword.Null;
        public StyleLength marginBottom { get; set; } = StyleKeyword.Null;
        public StyleLength paddingLeft { get; set; } = StyleKeyword.Null;
        public StyleLength paddingTop { get; set; } = StyleKeyword.Null;
        public StyleLength paddingRight { get; set; } = StyleKeyword.Null;
        public StyleLength paddingBottom { get; set; } = StyleKeyword.Null;
        public StyleLength fontSize { get; set; } = StyleKeyword.Null;
        public StyleLength letterSpacing { get; set; } = StyleKeyword.Null;
        public StyleLength flexBasis { get; set; } = StyleKeyword.Null;
        public StyleLength borderTopLeftRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderTopRightRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderBottomLeftRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderBottomRightRadius { get; set; } = StyleKeyword.Null;
        public StyleFloat borderLeftWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat borderTopWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat borderRightWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat borderBottomWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat flexGrow { get; set; } = StyleKeyword.Null;
        public StyleFloat flexShrink { get; set; } = StyleKeyword.Null;
        public StyleFloat opacity { get; set; } = StyleKeyword.Null;
        public StyleColor color { get; set; } = StyleKeyword.Null;
        public StyleColor backgroundColor { get; set; } = StyleKeyword.Null;
        public StyleColor unityBackgroundImageTintColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderLeftColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderTopColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderRightColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderBottomColor { get; set; } = StyleKeyword.Null;
        public StyleBackground backgroundImage { get; set; } = StyleKeyword.Null;
        public StyleTranslate translate { get; set; } = StyleKeyword.Null;
        public StyleScale scale { get; set; } = StyleKeyword.Null;
        public StyleRotate rotate { get; set; } = StyleKeyword.Null;
        public StyleTransformOrigin transformOrigin { get; set; } = StyleKeyword.Null;

        // Custom properties (--name: value) written in a UXML inline style.
        internal Dictionary<string, string> custom;

        /// <summary>Applies a UXML inline style: "name: value; ...", CSS names.</summary>
        internal void Apply(string css)
        {
            foreach (var declaration in css.Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon < 0) continue;
                string name = declaration.Substring(0, colon).Trim(), value = declaration.Substring(colon + 1).Trim();
                if (name.StartsWith("--")) { (custom ??= new Dictionary<string, string>())[name] = value; continue; }
                var parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (name)
                {
                    case "margin": case "padding": case "border-width": case "border-color":
                        string pre = name.Split('-')[0], post = name.Contains('-') ? "-" + name.Split('-')[1] : "";
                        string[] sides = { "top", "right", "bottom", "left" };
                        for (int i = 0; i < 4; i++)
                            Set(pre + "-" + sides[i] + post, parts[parts.Length == 1 ? 0 : parts.Length == 2 ? i % 2 : parts.Length == 3 && i == 3 ? 1 : i]);
                        break;
                    case "border-radius":
                        foreach (var corner in new[] { "top-left", "top-right", "bottom-left", "bottom-right" }) Set("border-" + corner + "-radius", value);
                        break;
                    case "flex":
                        // Only the grow and shrink parts of the shorthand are read here. A third
                        // part, which the USS flex shorthand uses for flex-basis, is ignored,
                        // whereas Unity sets flex-basis from it.
                        Set("flex-grow", parts[0]);
                        if (parts.Length > 1) Set("flex-shrink", parts[1]);
                        break;
                    case "-unity-font-style": Set("unity-font-style-and-weight", value); break;
                    case "-unity-text-align": Set("unity-text-align", value); break;
                    case "-unity-background-image-tint-color": Set("unity-background-image-tint-color", value); break;
                    default: Set(name, value); break;
                }
            }
        }

        // Copies the values set in another style over this one (an element's inline values over its rules').
        internal void Overlay(InlineStyle top)
        {
            foreach (var property in typeof(InlineStyle).GetProperties())
            {
                object value = property.GetValue(top);
                if (!Equals(value.GetType().GetField("keyword").GetValue(value), StyleKeyword.Null)) property.SetValue(this, value);
            }
            if (top.custom != null) foreach (var pair in top.custom) (custom ??= new Dictionary<string, string>())[pair.Key] = pair.Value;
        }

        void Set(string cssName, string value)
        {
            var property = typeof(InlineStyle).GetProperty(Camel(cssName));
            if (property == null) { Debug.LogWarning("UI stand-in: unknown inline style property " + cssName); return; }
            property.SetValue(this, Parse(property.PropertyType, value));
        }

        internal static string Camel(string kebab)
        {
            var parts = kebab.Trim('-').Split('-');
            for (int i = 1; i < parts.Length; i++) if (parts[i].Length > 0) parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1);
            return string.Concat(parts);
        }

        static float Number(string text) => float.Parse(text.Replace("px", "").Replace("%", "").Replace("deg", ""), CultureInfo.InvariantCulture);

        static Length ParseLength(string text) =>
            text.EndsWith("%") ? Length.Percent(Number(text)) : new Length(Number(text));

        internal static object Parse(Type type, string text)
        {
            text = text.Trim();
            if (type == typeof(StyleLength)) return text == "auto" ? new StyleLength(StyleKeyword.Auto) : new StyleLength(ParseLength(text));
            if (type == typeof(StyleFloat)) return new StyleFloat(Number(text));
            if (type == typeof(StyleInt)) return new StyleInt((int)Number(text));
            if (type == typeof(StyleColor)) return new StyleColor(ParseColor(text));
            if (type == typeof(StyleTranslate))
            {
                var p = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return new StyleTranslate(new Translate(ParseLength(p[0]), p.Length > 1 ? ParseLength(p[1]) : new Length(0f)));
            }
            if (type == typeof(StyleScale))
            {
                var p = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return new StyleScale(new Scale(new Vector2(Number(p[0]), p.Length > 1 ? Number(p[1]) : Number(p[0]))));
            }
            // Both resource() and url() are loaded by name through Resources here. Unity resolves
            // url() as an asset or relative path and only resource() through Resources.
            if (type == typeof(StyleBackground))   // resource("x") or url("x"): the stand-in's placeholder texture
                return text == "none" ? new StyleBackground(StyleKeyword.None)
                    : new StyleBackground(Resources.Load<Texture2D>(text.Substring(text.IndexOf('(') + 1).TrimEnd(')').Trim('"', '\'')));
            // The number is always taken as degrees, and only a "deg" suffix is stripped. Unity's
            // USS also accepts grad, rad and turn units, which make float.Parse throw a
            // FormatException here.
            if (type == typeof(StyleRotate)) return new StyleRotate(new Rotate(Angle.Degrees(Number(text))));
            if (type == typeof(StyleTransformOrigin))
            {
                var p = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return new StyleTransformOrigin(new TransformOrigin(ParseLength(p[0]), p.Length > 1 ? ParseLength(p[1]) : Length.Percent(50f)));
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(StyleEnum<>))
                return Activator.CreateInstance(type, ParseEnum(type.GetGenericArguments()[0], text));
            throw new NotSupportedException("UI stand-in: inline style value " + text + " for " + type.Name);
        }

        // CSS keyword to enum member: "flex-start" -> FlexStart, "bold-and-italic" -> BoldAndItalic, "middle-center" -> MiddleCenter.
        internal static object ParseEnum(Type type, string text)
        {
            string pascal = Camel(text);
            pascal = pascal.Length > 0 ? char.ToUpperInvariant(pascal[0]) + pascal.Substring(1) : pascal;
            return Enum.Parse(type, pascal, true);
        }

        internal static Color ParseColor(string text)
        {
            if (text.StartsWith("rgb"))
            {
                var p = text.Substring(text.IndexOf('(') + 1).TrimEnd(')').Split(',');
                float c(int i) => float.Parse(p[i].Trim(), CultureInfo.InvariantCulture);
                return new Color(c(0) / 255f, c(1) / 255f, c(2) / 255f, p.Length > 3 ? c(3) : 1f);
            }
            if (ColorUtility.TryParseHtmlString(text, out var colour)) return colour;
            throw new FormatException("UI stand-in: colour " + text);
        }
    }

    /// <summary>The style in effect: the inline values, the inherited ones and the last layout pass.</summary>
    public interface IResolvedStyle
    {
        /// <summary>
        /// Exposes far fewer resolved values than Unity's IResolvedStyle, which also covers
        /// alignment, border colours, transforms and more.
        /// </summary>
        float width { get; }
        float height { get; }
        float left { get; }
        float top { get; }
        DisplayStyle display { get; }
        Visibility visibility { get; }
        Position position { get; }
        FlexDirection flexDirection { get; }
        float marginLeft { get; }
        float marginTop { get; }
        float marginRight { get; }
        float marginBottom { get; }
        float paddingLeft { get; }
        float paddingTop { get; }
        float paddingRight { get; }
        float paddingBottom { get; }
        float borderLeftWidth { get; }
        float borderTopWidth { get; }
        float borderRightWidth { get; }
        float borderBottomWidth { get; }
        float fontSize { get; }
        float opacity { get; }
        float flexGrow { get; }
        Color color { get; }
        Color backgroundColor { get; }
    }

    internal sealed class ResolvedStyle : IResolvedStyle
    {
        readonly VisualElement e;
        public ResolvedStyle(VisualElement element) { e = element; }
        InlineStyle s => e.computed;
        float ParentWidth => e.hierarchyParent?.layout.width ?? 0f;
        float L(StyleLength v, float whole = 0f) => v.keyword == StyleKeyword.Undefined ? v.value.Of(whole) : 0f;
        static float F(StyleFloat v, float fallback = 0f) => v.keyword == StyleKeyword.Undefined ? v.value : fallback;
        public float width => e.layout.width;
        public float height => e.layout.height;
        public float left => e.layout.x;
        public float top => e.layout.y;
        public DisplayStyle display => s.display.keyword == StyleKeyword.Undefined ? s.display.value : DisplayStyle.Flex;
        public Visibility visibility
        {
            get
            {
                for (var x = e; x != null; x = x.hierarchyParent)
                    if (x.computed.visibility.keyword == StyleKeyword.Undefined) return x.computed.visibility.value;
                return Visibility.Visible;
            }
        }
        public Position position => s.position.keyword == StyleKeyword.Undefined ? s.position.value : Position.Relative;
        public FlexDirection flexDirection => s.flexDirection.keyword == StyleKeyword.Undefined ? s.flexDirection.value : FlexDirection.Column;
        public float marginLeft => L(s.marginLeft, ParentWidth);
        public float marginTop => L(s.marginTop, ParentWidth);
        public float marginRight => L(s.marginRight, ParentWidth);
        public float marginBottom => L(s.marginBottom, ParentWidth);
        public float paddingLeft => L(s.paddingLeft, ParentWidth);
        public float paddingTop => L(s.paddingTop, ParentWidth);
        public float paddingRight => L(s.paddingRight, ParentWidth);
        public float paddingBottom => L(s.paddingBottom, ParentWidth);
        public float borderLeftWidth => F(s.borderLeftWidth);
        public float borderTopWidth => F(s.borderTopWidth);
        public float borderRightWidth => F(s.borderRightWidth);
        public float borderBottomWidth => F(s.borderBottomWidth);
        public float opacity => F(s.opacity, 1f);
        public float flexGrow => F(s.flexGrow);
        public Color backgroundColor => s.backgroundColor.keyword == StyleKeyword.Undefined ? s.backgroundColor.value : Color.clear;
        // Inherited: the nearest inline value up the tree, else the defaults of Unity's runtime theme.
        public float fontSize
        {
            get
            {
                for (var x = e; x != null; x = x.hierarchyParent)
                    if (x.computed.fontSize.keyword == StyleKeyword.Undefined) return x.computed.fontSize.value.value;
                return 12f;
            }
        }
        public Color color
        {
            get
            {
                for (var x = e; x != null; x = x.hierarchyParent)
                    if (x.computed.color.keyword == StyleKeyword.Undefined) return x.computed.color.value;
                return Color.black;
            }
        }
    }
}
