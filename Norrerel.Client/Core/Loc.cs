using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Norrerel.Client.Core
{
    /// <summary>
    /// Key + Turkish fallback: T("menu.play", "Oyna") every visible string in
    /// the client goes through this, so nothing ever shows an empty label.
    /// Turkish text the server builds is matched against its template in the
    /// locale table and re-filled in the target language.
    /// The language comes from the command line first, then the page, then
    /// the saved choice.
    /// </summary>
    public static class Loc
    {
        /// <summary>The source language: its text is inline in every call.</summary>
        public const string Source = "tr";
        /// <summary>
        /// Saved choices are stored under this key; renaming it drops every saved language.
        /// </summary>
        public const string PrefKey = "vs.lang";

        public static string Language { get; private set; } = Source;
        public static bool IsSource => Language == Source;

        /// <summary>Every language shipped, the Turkish fallback first: the
        /// shown NAME is in the language itself. Adding a language is one json
        /// under Resources/Locales and one line here.</summary>
        public static readonly IReadOnlyList<(string Code, string Name)> Languages =
        new[]
        {
            ("tr", "Türkçe"),
            ("en", "English"),
        };

        static readonly Dictionary<string, string> table = new Dictionary<string, string>();
        static bool loaded;

        static void EnsureLoaded()
        {
            if (loaded) return;
            // Set first, so the lookup below runs once per process; Set switches the language
            // after that.
            loaded = true;
            // -lang wins (automation, QA); then the page language.
            string lang = null;
            var args = Environment.GetCommandLineArgs();
            // The bound skips a trailing -lang with no value; if -lang appears twice, the later
            // one wins.
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "-lang") lang = args[i + 1];
            if (string.IsNullOrEmpty(lang))
            {
                // The page language beats a stale preference.
                try { lang = PageLanguage.Read(); }
                catch { }
            }
            if (string.IsNullOrEmpty(lang))
            {
                // A PlayerPrefs exception falls back to Turkish instead of escaping from the first
                // T call.
                try { lang = PlayerPrefs.GetString(PrefKey, Source); }
                catch { lang = Source; }
            }
            // An unknown code, such as a stale preference, falls back to the source language.
            Load(Known(lang) ? lang : Source);
        }

        static bool Known(string id)
        {
            foreach (var l in Languages) if (l.Code == id) return true;
            return false;
        }

        public static event Action Changed;

        /// <summary>Switch at runtime: refills the table, saves the choice and
        /// broadcasts.</summary>
        public static void Set(string id)
        {
            EnsureLoaded();
            // An unknown or current id does nothing: no reload, no save and no Changed event.
            if (!Known(id) || id == Language) return;
            Load(id);
            // Failures to persist are swallowed; the language still switches for this session.
            try { PlayerPrefs.SetString(PrefKey, id); PlayerPrefs.Save(); } catch { }
            // Keep the page in the same language.
            try { PageLanguage.Write(id); }
            catch { }
            Changed?.Invoke();
        }

        static void Load(string id)
        {
            table.Clear();
            // Cached patterns belong to the old table; the next Server call rebuilds them.
            serverPatterns = null;          // rebuilt from the new table on demand
            Language = id;
            // The table stays empty, and T, Has and Server all short-circuit on IsSource.
            if (id == Source) return;       // the Turkish is inline: nothing to load
            var asset = Resources.Load<TextAsset>("Locales/" + id);
            // Language is already id here, so with an empty table every T call returns its Turkish
            // fallback.
            if (asset == null) { Debug.LogWarning($"[loc] no Resources/Locales/{id}.json — showing the Turkish"); return; }
            try
            {
                using var doc = JsonDocument.Parse(asset.text);
                // If parsing throws partway, the keys flattened so far stay in the table.
                Flatten(doc.RootElement, "");
            }
            catch (Exception e) { Debug.LogWarning($"[loc] {id}.json unreadable: {e.Message}"); }
            Debug.Log($"[loc] {id}: {table.Count} texts");
        }

        /// <summary>Nested json flattens to dotted keys:
        /// {"menu":{"play":"Play"}} → "menu.play".</summary>
        static void Flatten(JsonElement node, string prefix)
        {
            foreach (var p in node.EnumerateObject())
            {
                var key = prefix.Length == 0 ? p.Name : prefix + "." + p.Name;
                // Numbers, booleans, arrays and nulls are skipped; a repeated dotted key keeps the
                // later value.
                if (p.Value.ValueKind == JsonValueKind.Object) Flatten(p.Value, key);
                else if (p.Value.ValueKind == JsonValueKind.String) table[key] = p.Value.GetString();
            }
        }

        /// <summary>
        /// Turkish-correct uppercase/lowercase while Turkish is shown, which
        /// maps "i" → "İ" instead of "I"; invariant otherwise.
        /// </summary>
        public static CultureInfo Culture =>
            IsSource ? Turkish : CultureInfo.InvariantCulture;

        static readonly CultureInfo Turkish = CultureInfo.GetCultureInfo("tr-TR");

        /// <summary>The string for `key`, in the current language.</summary>
        public static string T(string key, string turkish)
        {
            EnsureLoaded();
            if (IsSource) return turkish;
            // An empty translation counts as missing and shows the Turkish.
            return table.TryGetValue(key, out var s) && !string.IsNullOrEmpty(s)
                ? s : turkish;
        }

        /// <summary>
        /// Always false while Turkish is shown, because no table is loaded then.
        /// </summary>
        public static bool Has(string key) { EnsureLoaded(); return !IsSource && table.ContainsKey(key); }

        // ---------------------------------------------------------------
        // The server's Turkish follows the selected language: a text found
        // whole under "server.<text>" translates whole; otherwise it is
        // matched against the "server." keys holding {{name}} placeholders,
        // and the captured arguments fill the translated template.
        // ---------------------------------------------------------------
        static List<(Regex RX, string Template)> serverPatterns;

        public static string Server(string turkish)
        {
            EnsureLoaded();
            if (IsSource || string.IsNullOrEmpty(turkish)) return turkish;
            // An exact key, "server." plus the whole text, wins before any pattern is tried.
            if (table.TryGetValue("server." + turkish, out var whole)) return whole;
            if (serverPatterns == null) BuildServerPatterns();
            // The first pattern that matches wins.
            foreach (var (rx, template) in serverPatterns)
            {
                var m = rx.Match(turkish);
                if (!m.Success) continue;
                var args = new List<(string, object)>();
                foreach (var cap in rx.GetGroupNames())
                    if (!char.IsDigit(cap[0])) args.Add((cap, m.Groups[cap].Value));
                return FillTemplate(template, args.ToArray());
            }
            return turkish;   // unmatched text: shown as sent
        }

        static void BuildServerPatterns()
        {
            serverPatterns = new List<(Regex, string)>();
            foreach (var kv in table)
            {
                if (!kv.Key.StartsWith("server.", StringComparison.Ordinal)) continue;
                if (kv.Key.IndexOf("{{", StringComparison.Ordinal) < 0) continue;
                // "+?": the shortest argument that lets the rest of the frame match.
                string rxs = Regex.Replace(
                    Regex.Escape(kv.Key.Substring("server.".Length)), @"\\\{\\\{(\w+)}}", "(?<$1>.+?)");
                // Anchored at both ends, so the whole server text must fit the frame.
                serverPatterns.Add((new Regex("^" + rxs + "$"), kv.Value));
            }
        }

        /// <summary>The string for `key`, with {{name}} placeholders filled.</summary>
        public static string F(string key, string turkish,
                               params (string, object)[] args)
            => FillTemplate(T(key, turkish), args);

        static string FillTemplate(string template, (string, object)[] args)
        {
            // With no arguments or no "{{", the template is returned unchanged.
            if (args == null || args.Length == 0 || template.IndexOf("{{", StringComparison.Ordinal) < 0)
                return template;
            var sb = new StringBuilder(template.Length + 16);
            int i = 0;
            while (i < template.Length)
            {
                int open = template.IndexOf("{{", i, StringComparison.Ordinal);
                if (open < 0) { sb.Append(template, i, template.Length - i); break; }
                int close = template.IndexOf("}}", open + 2, StringComparison.Ordinal);
                // An unterminated "{{" and everything after it are copied literally.
                if (close < 0) { sb.Append(template, i, template.Length - i); break; }
                sb.Append(template, i, open - i);
                // Trimmed, so "{{ n }}" is filled by an argument named "n".
                var name = template.Substring(open + 2, close - open - 2).Trim();
                bool filled = false;
                foreach (var (an, av) in args)
                    if (an == name) { sb.Append(Convert.ToString(av, CultureInfo.InvariantCulture)); filled = true; break; }
                // An argument with no match leaves the placeholder in the text, written with the
                // trimmed name.
                if (!filled) sb.Append("{{").Append(name).Append("}}");
                i = close + 2;
            }
            return sb.ToString();
        }
    }
}
