// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): VisualTreeAsset read from a UXML file, and the
// [UxmlElement]/[UxmlAttribute] attributes. Elements are made by type name (the standard controls and any
// [UxmlElement] class of a loaded assembly); attributes set the property of the same name; `style` is inline CSS.
// Style sheets (<Style src>) are not read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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
                else if (x.Name.LocalName != "Style")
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
                if (child.Name.LocalName == "Style" || child.Name.LocalName == "AttributeOverrides") continue;
                var kid = Build(child, templates);
                if (kid != null) e.Add(kid);
            }
            return e;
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
}
