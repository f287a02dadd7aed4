/*
 * Walks the public static rule catalogues on Norrerel.Shared.Rules by reflection and builds a
 * dotted key for each qualifying string member, passing the key, the owning object, the member and
 * the current text to a visitor. Apply records the first text seen for each owner and member in
 * `turkish`, then writes back whatever Loc.T returns for that key and text. Collect returns each
 * key with its recorded text. LocTables wraps dictionaries in read-only views that run every value
 * through Loc.T when it is read, so the wrapped dictionary itself is never written.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Norrerel.Client.Core;

namespace Norrerel.Client.UI {
  /// <summary>
  /// The game's ruleset words, translated in place on the shared rule catalogues.
  /// The text each field first carried is remembered, so a later pass translates
  /// from the original and not from an earlier translation.
  /// </summary>
  public static class LocData {
    public static void Apply() {
      Walk((key, owner, member, current) => {
        var pair = (owner, member);
        string stored;
        // Only the first sighting is stored, so on later passes Loc.T gets the recorded text even
        // though the field now holds an earlier result.
        if (!turkish.TryGetValue(pair, out stored)) { stored = turkish[pair] = current; }
        var shown = Loc.T(key, stored);
        // Writes back only when the result differs, which avoids a reflective set for every
        // unchanged field.
        if (!ReferenceEquals(shown, current) && shown != current) { Set(owner, member, shown); }
      });
    }

    // Every key with the original text it was first found with.
    public static Dictionary<string, string> Collect() {
      var all = new Dictionary<string, string>();
      Walk((key, owner, member, current) => {
        var pair = (owner, member);
        // Keys that come out the same from different owners overwrite each other, and the last one
        // visited wins.
        all[key] = turkish.TryGetValue(pair, out var value) ? value : current;
      });
      return all;
    }

    /// <summary>
    /// Names are matched case-sensitively. Other string members, such as Id, are never visited.
    /// </summary>
    private static readonly HashSet<string> TextFields =
      new HashSet<string> { "Label", "Description", "Summary", "Title", "Short", "Text", "Note", "Blurb", "Hint", "Tagline", "Goal", "Name" };

    private static readonly string[] Catalogues = {
      "SideModules", "LaserAmmo", "MainModules", "Materials", "Quests", "DailyTaskPool", "WeeklyTaskPool",
      "Achievements", "Ranks", "Abilities", "Effects", "StarPortalDefs", "SkinShips", "Sectors", "Rocket"
    };

    // The original text of each field, keyed by the object that owns it and the member.
    private static readonly Dictionary<(object, MemberInfo), string> turkish = new Dictionary<(object, MemberInfo), string>(new RefPair());

    /// <summary>
    /// Owners are compared by identity, so two distinct objects that are equal by value keep
    /// separate entries. RuntimeHelpers.GetHashCode matches this because it ignores any overridden
    /// GetHashCode.
    /// </summary>
    private sealed class RefPair : IEqualityComparer<(object, MemberInfo)> {
      public bool Equals((object, MemberInfo) a, (object, MemberInfo) b) => ReferenceEquals(a.Item1, b.Item1) && a.Item2 == b.Item2;
      public int GetHashCode((object, MemberInfo) p) => RuntimeHelpers.GetHashCode(p.Item1) * 31 + p.Item2.GetHashCode();
    }

    private static void Walk(System.Action<string, object, MemberInfo, string> visit) {
      foreach (var name in Catalogues) {
        object root = null;
        // A static field is tried before a property. Indexed properties are skipped because
        // GetValue(null) has no index to pass.
        var field = typeof(Norrerel.Shared.Rules).GetField(name, BindingFlags.Public | BindingFlags.Static);
        if (field != null) root = field.GetValue(null);
        else {
          var prop = typeof(Norrerel.Shared.Rules).GetProperty(name, BindingFlags.Public | BindingFlags.Static);
          if (prop != null && prop.GetIndexParameters().Length == 0) root = prop.GetValue(null);
        }
        // A root named "SideModules" gives the prefix "data.sideModules".
        if (root != null) Visit("data." + Camel(name), root, visit, 0);
      }
    }

    private static void Visit(string prefix, object value, System.Action<string, object, MemberInfo, string> visit, int depth) {
      // Walk starts at depth 0 and each nested collection member adds one, so at most four
      // collection levels are entered. Strings are rejected because they are also IEnumerable.
      if (value == null || depth > 3 || value is string) return;
      // Only string keys are followed. Entries with other keys, or with null values, are dropped.
      if (value is IDictionary dict) {
        foreach (DictionaryEntry pair in dict)
          if (pair.Key is string id && pair.Value != null) Entry($"{prefix}.{Clean(id)}", pair.Value, visit, depth);
      } else if (value is IEnumerable list) {
        int n = 0;
        // n counts null items too, so index keys stay positional. For example, in [null,
        // itemWithoutId] the second item gets the key ".1".
        foreach (var item in list) { if (item != null) Entry($"{prefix}.{Clean(IdOf(item) ?? n.ToString())}", item, visit, depth); n++; }
      } else Entry(prefix, value, visit, depth);
    }

    private static void Entry(string prefix, object item, System.Action<string, object, MemberInfo, string> visit, int depth) {
      var type = item.GetType();
      // Scalar items have no members to visit, so a list of ints or enums adds no keys.
      if (type.IsPrimitive || type.IsEnum || item is string) return;

      foreach (var member in Members(type)) {
        var type2 = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
        // Every member is read, including non-string ones, before its declared type is checked.
        var value = Get(item, member);
        // A string member needs a listed name and a value containing a letter. Any other member
        // recurses only if both its declared type and its value are enumerable with class
        // elements.
        if (type2 == typeof(string)) {
          if (!TextFields.Contains(member.Name)) continue;
          if (!(value is string text) || !IsText(text)) continue;
          visit(prefix + "." + Camel(member.Name), item, member, text);
        } else if (value is IEnumerable && !(value is string) && typeof(IEnumerable).IsAssignableFrom(type2)
          && ElementIsClass(type2))
          Visit(prefix + "." + Camel(member.Name), value, visit, depth + 1);
      }
    }

    /// <summary>
    /// Init-only string fields and string properties without a setter are left out, so each string
    /// reaching the visitor has a member Set can target.
    /// </summary>
    private static IEnumerable<MemberInfo> Members(System.Type type) {
      foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
        if (!(field.IsInitOnly && field.FieldType == typeof(string))) yield return field;

      foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
        if (prop.GetIndexParameters().Length == 0 && prop.CanRead
          && (prop.PropertyType != typeof(string) || prop.CanWrite)) yield return prop;
      }
    }

    /// <summary>
    /// A generic type qualifies if any type argument is a non-string class. So
    /// Dictionary&lt;string, Foo&gt; passes through Foo, while List&lt;string&gt; and
    /// List&lt;int&gt; do not.
    /// </summary>
    private static bool ElementIsClass(System.Type kind) {
      if (kind.IsArray) { var e = kind.GetElementType(); return e != null && e.IsClass && e != typeof(string); }
      foreach (var a in kind.GetGenericArguments()) if (a.IsClass && a != typeof(string)) return true;
      return false;
    }

    /// <summary>
    /// The Id field is checked before the Id property. A missing or non-string Id returns null, and
    /// the caller then uses the item's index.
    /// </summary>
    private static string IdOf(object item) {
      var type = item.GetType();
      var field = type.GetField("Id", BindingFlags.Public | BindingFlags.Instance);
      if (field != null && field.FieldType == typeof(string)) return field.GetValue(item) as string;
      var prop = type.GetProperty("Id", BindingFlags.Public | BindingFlags.Instance);
      return prop != null && prop.PropertyType == typeof(string) ? prop.GetValue(item) as string : null;
    }

    private static object Get(object owner, MemberInfo member)
      => member is FieldInfo f ? f.GetValue(owner) : ((PropertyInfo)member).GetValue(owner, null);

    // A single field rejecting the write costs that one label and not the whole pass.
    private static void Set(object owner, MemberInfo member, string value) {
      try {
        if (member is FieldInfo f) f.SetValue(owner, value);
        else ((PropertyInfo)member).SetValue(owner, value, null);
      } catch { }
    }

    /// <summary>
    /// "  " and "12" return false, while "x1" returns true.
    /// </summary>
    private static bool IsText(string s) {
      if (string.IsNullOrWhiteSpace(s)) return false;
      foreach (var c in s) if (char.IsLetter(c)) return true;
      return false;
    }

    /// <summary>
    /// Dots in an id would add key levels, so "a.b" becomes "a_b".
    /// </summary>
    private static string Clean(string id) => id.Replace('.', '_');
    /// <summary>
    /// "SideModules" becomes "sideModules". Null or empty input is returned as is.
    /// </summary>
    private static string Camel(string s) => string.IsNullOrEmpty(s) ? s : char.ToLowerInvariant(s[0]) + s.Substring(1);
  }

  /// <summary>
  /// The Turkish ruleset table as a read-only view that looks the translation
  /// up when it is read, so the table is written once and nothing ever snapshots
  /// it into its own copy.
  /// </summary>
  public static class LocTables {
    /// <summary>
    /// The view holds the caller's dictionary, not a copy, so later changes to it show through.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Map(string key, Dictionary<string, string> turkish)
      => new TextTable(key, turkish);

    public static IReadOnlyDictionary<string, NamedText> Named(string key, Dictionary<string, NamedText> turkish)
      => new NamedTable(key, turkish);

    // Every view below has the same shape: one table keyed by entry id, and a
    // Shown() that translates a stored value at read time. Only how a value is
    // translated differs - a single string under its own key, a pair through
    // its label and summary keys - so that is all a subclass is left to say.
    private abstract class Table<T> : IReadOnlyDictionary<string, T> {
      protected readonly string Key;
      protected readonly Dictionary<string, T> Turkish;

      protected Table(string key, Dictionary<string, T> turkish) { Key = key; Turkish = turkish; }

      /// <summary>
      /// Called on every read, so translations are never cached in the view.
      /// </summary>
      protected abstract T Shown(string entry, T turkish);

      /// <summary>
      /// A missing entry throws from the inner dictionary, as Dictionary's indexer does.
      /// </summary>
      public T this[string entry] => Shown(entry, Turkish[entry]);
      /// <summary>
      /// Keys are returned untranslated, and only values pass through Shown.
      /// </summary>
      public IEnumerable<string> Keys => Turkish.Keys;
      public IEnumerable<T> Values {
        get { foreach (var kv in Turkish) yield return Shown(kv.Key, kv.Value); }
      }
      public int Count => Turkish.Count;
      public bool ContainsKey(string entry) => Turkish.ContainsKey(entry);

      public bool TryGetValue(string entry, out T value) {
        // The null check makes a null entry return false instead of throwing from
        // Dictionary.TryGetValue.
        if (entry != null && Turkish.TryGetValue(entry, out var raw)) { value = Shown(entry, raw); return true; }
        value = default(T);
        return false;
      }

      public IEnumerator<KeyValuePair<string, T>> GetEnumerator() {
        foreach (var kv in Turkish) yield return new KeyValuePair<string, T>(kv.Key, Shown(kv.Key, kv.Value));
      }
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    private sealed class TextTable : Table<string> {
      public TextTable(string key, Dictionary<string, string> turkish) : base(key, turkish) { }
      /// <summary>
      /// With Key "sectors" and entry "alpha", the lookup key is "sectors.alpha".
      /// </summary>
      protected override string Shown(string entry, string turkish) => Loc.T(Key + "." + entry, turkish);
    }

    private sealed class NamedTable : Table<NamedText> {
      public NamedTable(string key, Dictionary<string, NamedText> turkish) : base(key, turkish) { }

      protected override NamedText Shown(string entry, NamedText turkish) {
        // When Loc.IsSource holds, the stored pair is returned unchanged. Otherwise a new
        // NamedText is built from the ".label" and ".summary" keys.
        if (Loc.IsSource) return turkish;
        return new NamedText(Loc.T(Key + "." + entry + ".label", turkish.Label),
          Loc.T(Key + "." + entry + ".summary", turkish.Summary));
      }
    }
  }
}
