// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): VisualTreeAsset read from a UXML file, and the
// [UxmlElement]/[UxmlAttribute] attributes. Elements are made by type name (the standard controls and any
// [UxmlElement] class of a loaded assembly); attributes set the property of the same name; `style` is inline CSS.
// A <Style src> attaches a StyleSheet (USS rules, see below) to the element it stands in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class UxmlElementAttribute : Attribute
    {
        public readonly string name;
        public UxmlElementAttribute() { }
        public UxmlElementAttribute(string name) { this.name = name; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class UxmlAttributeAttribute : Attribute
    {
        public readonly string name;
        public UxmlAttributeAttribute() { }
        public UxmlAttributeAttribute(string name) { this.name = name; }
    }

    public class VisualTreeAsset : ScriptableObject
    {
        XElement uxml;
        string folder;

        /// <summary>Reads a UXML file (the stand-in's way to load the asset an inspector field would hold).</summary>
        public static VisualTreeAsset FromFile(string path)
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset.uxml = XDocument.Load(path).Root;
            asset.folder = Path.GetDirectoryName(Path.GetFullPath(path));
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer(name);
            CloneTree(container);
            return container;
        }

        public TemplateContainer CloneTree() => Instantiate();

        public void CloneTree(VisualElement target)
        {
            var templates = new Dictionary<string, VisualTreeAsset>();
            foreach (var x in uxml.Elements())
            {
                if (x.Name.LocalName == "Template")
                    templates[(string)x.Attribute("name")] = FromFile(Path.Combine(folder, ((string)x.Attribute("src")).Split('?')[0]));
                else if (x.Name.LocalName == "Style") AddSheet(target, x);
                else
                {
                    var e = Build(x, templates);
                    if (e != null) target.Add(e);
                }
            }
        }

        VisualElement Build(XElement x, Dictionary<string, VisualTreeAsset> templates)
        {
            string tag = x.Name.LocalName;
            VisualElement e;
            if (tag == "Instance") e = templates[(string)x.Attribute("template")].Instantiate();
            else
            {
                var type = TypeOf(x.Name.NamespaceName, tag);
                if (type == null) { Debug.LogError("UXML " + name + ": no element type " + tag); return null; }
                e = (VisualElement)Activator.CreateInstance(type);
            }
            foreach (var a in x.Attributes().OrderBy(a => a.Name.LocalName == "value"))   // value after its range
                if (!a.IsNamespaceDeclaration && a.Name.LocalName != "template") Apply(e, a.Name.LocalName, a.Value);
            foreach (var child in x.Elements())
            {
                if (child.Name.LocalName == "Style") AddSheet(e, child);
                if (child.Name.LocalName == "Style" || child.Name.LocalName == "AttributeOverrides") continue;
                var kid = Build(child, templates);
                if (kid != null) e.Add(kid);
            }
            return e;
        }

        // <Style src="X.uss" />: the sheet (path relative to this UXML file) applies to the element and all below it.
        void AddSheet(VisualElement e, XElement style)
        {
            (e.styleSheetList ??= new List<StyleSheet>()).Add(StyleSheet.FromFile(Path.Combine(folder, ((string)style.Attribute("src")).Split('?')[0])));
            e.RestyleTree();
        }

        static void Apply(VisualElement e, string attribute, string value)
        {
            switch (attribute)
            {
                case "class": foreach (var c in value.Split(' ', StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c); return;
                case "style": e.inline.Apply(value); return;
                case "enabled": e.SetEnabled(bool.Parse(value)); return;
                case "password": ((TextField)e).isPasswordField = bool.Parse(value); return;
                case "placeholder-text": ((TextField)e).textEdition.placeholder = value; return;
                case "hide-placeholder-on-focus": ((TextField)e).textEdition.hidePlaceholderOnFocus = bool.Parse(value); return;
            }
            string camel = InlineStyle.Camel(attribute);
            var members = e.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance);
            // Any writable public property or public field whose name matches the camel-cased
            // attribute, ignoring case, is set here, whereas Unity sets only the attributes an
            // element declares for UXML, such as [UxmlAttribute] members.
            var member = members.FirstOrDefault(m => m.GetCustomAttribute<UxmlAttributeAttribute>()?.name == attribute)
                ?? members.FirstOrDefault(m => (m is PropertyInfo p && p.CanWrite || m is FieldInfo) && string.Equals(m.Name, camel, StringComparison.OrdinalIgnoreCase));
            if (member is PropertyInfo property) property.SetValue(e, Convert(property.PropertyType, value));
            else if (member is FieldInfo field) field.SetValue(e, Convert(field.FieldType, value));
            else Debug.LogWarning("UXML: " + e.GetType().Name + " has no attribute " + attribute);
        }

        static object Convert(Type type, string value)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return InlineStyle.ParseEnum(type, value);
            if (type == typeof(Color)) return InlineStyle.ParseColor(value);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        // Element types by full name and by short name (or the name given in [UxmlElement]).
        static Dictionary<string, Type> types;

        static Type TypeOf(string ns, string tag)
        {
            string[] keys = string.IsNullOrEmpty(ns) || ns == "UnityEngine.UIElements" ? new[] { tag } : new[] { ns + "." + tag, tag };
            for (int pass = 0; pass < 2; pass++)
            {
                if (types == null || pass == 1) types = ElementTypes();
                foreach (var key in keys) if (types.TryGetValue(key, out var type)) return type;
            }
            return null;
        }

        static Dictionary<string, Type> ElementTypes()
        {
            var found = new Dictionary<string, Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = assembly.GetTypes(); } catch (ReflectionTypeLoadException x) { all = x.Types.Where(t => t != null).ToArray(); }
                foreach (var t in all)
                {
                    if (t.IsAbstract || !typeof(VisualElement).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null) continue;
                    var mark = t.GetCustomAttribute<UxmlElementAttribute>();
                    if (mark == null && t.Assembly != typeof(VisualElement).Assembly) continue;
                    found[t.FullName] = t;
                    found.TryAdd(mark?.name ?? t.Name, t);
                }
            }
            return found;
        }
    }

    /// <summary>A USS file: rules "selector { name: value; ... }" (declarations as in an inline style), in order,
    /// the selector a compound of a type name, #name and .class parts (no combinators); /* comments */ are skipped.</summary>
    public class StyleSheet : ScriptableObject
    {
        /// <summary>
        /// Rules are kept in file order only, and Merge lets a later matching rule overwrite an
        /// earlier one; Unity ranks matching rules by selector specificity first and uses file
        /// order only between equal ones.
        /// </summary>
        readonly List<(string type, string name, string[] classes, string declarations)> rules = new List<(string, string, string[], string)>();

        public static StyleSheet FromFile(string path)
        {
            var sheet = CreateInstance<StyleSheet>();
            sheet.name = Path.GetFileNameWithoutExtension(path);
            string text = Regex.Replace(File.ReadAllText(path), @"/\*.*?\*/", "", RegexOptions.Singleline);
            foreach (Match rule in Regex.Matches(text, @"([^{}]*)\{([^}]*)\}"))
            {
                // Only one compound selector per rule is accepted here; a comma-separated list, a
                // descendant or child combinator, the universal selector or a pseudo-class such as
                // :hover is logged and the rule dropped, though Unity's USS supports all of these.
                var selector = Regex.Match(rule.Groups[1].Value.Trim(), @"^([\w-]*)((?:[.#][\w-]+)*)$");
                if (!selector.Success) { Debug.LogWarning("USS " + sheet.name + ": selector not supported: " + rule.Groups[1].Value.Trim()); continue; }
                var parts = Regex.Matches(selector.Groups[2].Value, @"([.#])([\w-]+)");
                sheet.rules.Add((selector.Groups[1].Value, parts.FirstOrDefault(p => p.Groups[1].Value == "#")?.Groups[2].Value,
                    parts.Where(p => p.Groups[1].Value == ".").Select(p => p.Groups[2].Value).ToArray(), rule.Groups[2].Value));
            }
            return sheet;
        }

        // The declarations of the rules that match the element, in order.
        internal IEnumerable<string> Match(VisualElement e) =>
            rules.Where(r => (r.type.Length == 0 || r.type == e.GetType().Name) && (r.name == null || r.name == e.name) && r.classes.All(e.ClassListContains))
                .Select(r => r.declarations);
    }
}
