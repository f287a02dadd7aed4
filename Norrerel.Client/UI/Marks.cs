using System.Collections.Generic;
using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// One geometry for one thing. A glyph reads the same wherever it is drawn, so every site reaches
    /// here rather than keeping a copy. Stroked on a 24-unit box and drawn round, so a mark takes its
    /// ink from the cascade.
    /// </summary>
    public static class Marks
    {
        /// <summary>SVG path data for each mark, keyed by mark name.</summary>
        public static readonly IReadOnlyDictionary<string, string> Paths = new Dictionary<string, string>
        {
            ["reticle"] = "M12 3v5M12 16v5M3 12h5M16 12h5M12 9.5a2.5 2.5 0 1 0 0 5 2.5 2.5 0 0 0 0-5Z",
            ["plate"] = "M12 3 4.5 6v6c0 4.2 3.1 7.6 7.5 9 4.4-1.4 7.5-4.8 7.5-9V6Z M4.5 11h15",
            ["bolt"] = "M13.5 3 6 13.5h5L10.5 21 18 10.5h-5Z",
            ["shield-in"] = "M12 3 4.5 6v6c0 4.2 3.1 7.6 7.5 9 4.4-1.4 7.5-4.8 7.5-9V6Z M12 7v7M9 11l3 3 3-3",
            ["cross"] = "M12 5v14M5 12h14",
            ["surge"] = "M5 18V13M12 18V8M19 18V4",
            ["shade"] = "M12 3.5 5 20l7-4 7 4Z M12 3.5V16",
            ["flame"] = "M12 3c3 4 5.5 5.5 5.5 9a5.5 5.5 0 0 1-11 0c0-2 1-3.2 2-4.5.3 1.4 1 2 1.8 2C11.5 7.5 10.8 5.5 12 3Z",
            ["rend"] = "M9 3l3 6-4 2 5 4-2 6M15 4l-2 4",
            ["frost"] = "M12 3v18M4.2 7.5l15.6 9M19.8 7.5l-15.6 9",
            ["beam"] = "M4 20 16 8M11 8h6v6M5.5 5.5v5M3 8h5",
            ["ring"] = "M12 4.5a7.5 7.5 0 1 0 0 15 7.5 7.5 0 0 0 0-15Z M12 9a3 3 0 1 0 0 6 3 3 0 0 0 0-6Z",
            ["pulse"] = "M3 12h4l2.5-6 4 12 2.5-6h5",
            ["barrel"] = "M3 9h11v6H3Z M14 12h7 M17.5 9.5 21 12l-3.5 2.5",
            ["rocket"] = "M12 3c2.5 2.5 3.5 5.5 3.5 9L12 15l-3.5-3c0-3.5 1-6.5 3.5-9Z M8.5 13 6 18l3-1.2M15.5 13l2.5 5-3-1.2",
            ["shockwave"] = "M12 9a3 3 0 1 0 0 6 3 3 0 0 0 0-6Z M6.5 7.5a7 7 0 0 0 0 9M17.5 7.5a7 7 0 0 1 0 9M3.5 5a11 11 0 0 0 0 14M20.5 5a11 11 0 0 1 0 14",
            ["barrier"] = "M4 18a8 8 0 0 1 16 0Z M4 18h16",
            ["medbot"] = "M7 8h10v10H7Z M12 10.5v5M9.5 13h5 M9 8V5.5h6V8",
            ["veil"] = "M2.5 12s3.8-5.5 9.5-5.5S21.5 12 21.5 12s-3.8 5.5-9.5 5.5S2.5 12 2.5 12Z M4 20 20 4",
            ["nuke"] = "M12 10.5a1.5 1.5 0 1 0 0 3 1.5 1.5 0 0 0 0-3Z M12 9.5V3.5M11 14.5 6.2 18.5M13 14.5l4.8 4",
            ["snare"] = "M4 8h16M4 16h16M8 4v16M16 4v16",
            ["stasis"] = "M12 4.5a7.5 7.5 0 1 0 0 15 7.5 7.5 0 0 0 0-15Z M7 7l10 10",
            ["weaken"] = "M5 12h14M9 8l-4 4 4 4",
            ["mote"] = "M12 6a6 6 0 1 0 0 12 6 6 0 0 0 0-12Z",
            ["crystal"] = "M12 3 5 9l7 12 7-12Z M5 9h14 M9 3.8 12 9l3-5.2",
            ["mm:optic"] = "M12 6a6 6 0 1 0 0 12 6 6 0 0 0 0-12Z M12 2v3.5M12 18.5V22M2 12h3.5M18.5 12H22 M12 10.2a1.8 1.8 0 1 0 0 3.6 1.8 1.8 0 0 0 0-3.6Z M8.2 8.2l1.6 1.6",
            ["mm:plate-war"] = "M12 2.5 4 5.5v6.5c0 4.6 3.4 8.2 8 9.5 4.6-1.3 8-4.9 8-9.5V5.5Z M7 8.5h10M7 12.5h10M8.5 16.5h7",
            ["mm:surge"] = "M3.5 8h14v8h-14Z M17.5 10.5h2.5v3h-2.5 M11.5 9 8.5 12.5h3.5L10.5 15.5",
            ["mm:overload"] = "M3.5 7l4 5-4 5M9.5 7l4 5-4 5M15.5 7l4 5-4 5",
            ["mm:keen"] = "M12 4.5 19.5 12 12 19.5 4.5 12Z M12 9.5v5M9.5 12h5 M2.5 21.5l5-5M16.5 7.5l5-5M18 2.5h3.5V6",
            ["mm:shadow"] = "M12 3C7.3 3 4.5 6.8 4.5 12v8.5l2.5-2 2.5 2 2.5-2 2.5 2 2.5-2 2.5 2V12C19.5 6.8 16.7 3 12 3Z M8.5 11.5h2.5M13 11.5h2.5",
            ["mm:ember"] = "M12 3c3 4 5.5 5.5 5.5 9a5.5 5.5 0 0 1-11 0c0-2 1-3.2 2-4.5.3 1.4 1 2 1.8 2C11.5 7.5 10.8 5.5 12 3Z M12 13c1 1.1 1.6 2 1.6 2.9a1.6 1.6 0 0 1-3.2 0c0-.9.6-1.8 1.6-2.9Z",
            ["mm:openwound"] = "M4.5 18.5 12 4.5M9 20.5 16.5 6.5M13.5 20 19.5 9",
            ["mm:chill"] = "M12 3v18M4.2 7.5l15.6 9M19.8 7.5l-15.6 9 M9.8 4.6 12 6.6l2.2-2M9.8 19.4l2.2-2 2.2 2",
            ["mm:plate"] = "M12 2.5 20.5 7.5v9L12 21.5 3.5 16.5v-9Z M12 7.5l4.3 2.5v5L12 17.5 7.7 15v-5Z",
            ["mm:absorb"] = "M12 3 4.5 6v6c0 4.2 3.1 7.6 7.5 9 4.4-1.4 7.5-4.8 7.5-9V6Z M8.5 8.5 12 11l3.5-2.5M8.5 12.5 12 15l3.5-2.5",
            ["mm:nano"] = "M12 3a9 9 0 1 0 0 18 9 9 0 0 0 0-18Z M12 7.5v9M7.5 12h9 M5.6 5.6l1.4 1.4M17 17l1.4 1.4",
            ["mm:succour"] = "M3.5 20.5 14 10 M9 10h5v5 M18 3v6M15 6h6",
            ["mm:circle"] = "M12 4.5a7.5 7.5 0 1 0 0 15 7.5 7.5 0 0 0 0-15Z M12 2v2.5M12 19.5V22M2 12h2.5M19.5 12H22 M12 9.5v5M9.5 12h5",
            ["mm:heartbeat"] = "M12 20s-7.5-4.6-7.5-10A4.3 4.3 0 0 1 12 7.4 4.3 4.3 0 0 1 19.5 10C19.5 15.4 12 20 12 20Z M2.5 13h4l1.5-3 3 6 2-4h8.5",
            ["fold:stats"] = "M4 16a8 8 0 0 1 16 0 M12 16l4-5 M7 16h.01M17 16h.01",
            ["fold:wallet"] = "M12 4.5a3.5 3.5 0 1 0 0 7 3.5 3.5 0 0 0 0-7Z M5 20a7 7 0 0 1 14 0",
            ["fold:loadout"] = "M12 3c3 2.5 4 6 4 10l-4 3-4-3c0-4 1-7.5 4-10Z M8 13l-2.5 3.5L8 17 M16 13l2.5 3.5L16 17 M12 16v4.5",
        };

        /// <summary>The mark for each side module, keyed by its id.</summary>
        public static readonly IReadOnlyDictionary<string, string> Side = new Dictionary<string, string>
        {
            ["md-esd"] = "shockwave",
            ["md-ebr"] = "barrier",
            ["md-ntb"] = "medbot",
            ["md-giz"] = "veil",
            ["md-nbm"] = "nuke",
        };

        /// <summary>
        /// Effect marks keyed by effect id; <see cref="Kind"/> keys the same marks by effect kind
        /// for ids that have no entry here.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> Effect = new Dictionary<string, string>
        {
            ["ember"] = "flame",
            ["openwound"] = "rend",
            ["chill"] = "frost",
            ["heartmark"] = "pulse",
            ["snare"] = "snare",
            ["wellgrip"] = "snare",
            ["stasis"] = "stasis",
            ["emberfall"] = "flame",
            ["voidburn"] = "flame",
        };

        /// <summary>
        /// This table is consulted only when the effect id has no entry in Effect.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> Kind = new Dictionary<string, string>
        {
            ["slow"] = "snare",
            ["stun"] = "stasis",
            ["burn"] = "flame",
            ["weaken"] = "weaken",
            ["expose"] = "rend",
            ["breach"] = "pulse",
        };

        /// <summary>
        /// Resolves a module to its mark key: its own traced path when one exists under "mm:" plus the
        /// id without its "mm-" prefix, otherwise the catalogue's <see cref="MainModuleDef.Icon"/>.
        /// A key with no path falls through <see cref="PathFor"/> to the mote rather than to nothing.
        /// </summary>
        public static string ForMain(MainModuleDef def)
        {
            // A missing definition draws the mote rather than failing.
            if (def == null) return "mote";
            // The prefix check is ordinal, so culture never changes it. For example, "mm-plate"
            // becomes "mm:plate", and an id without the prefix, such as "optic", becomes
            // "mm:optic".
            var key = "mm:" + (def.Id.StartsWith("mm-", System.StringComparison.Ordinal) ? def.Id.Substring(3) : def.Id);
            // Icon is returned unchecked. A key with no path is only caught later, when PathFor
            // draws the mote.
            return Paths.ContainsKey(key) ? key : def.Icon;
        }

        /// <summary>
        /// Null or unknown keys draw the mote. The "mote" entry must stay in Paths, or this indexer
        /// throws.
        /// </summary>
        public static string PathFor(string key) =>
            key != null && Paths.TryGetValue(key, out var path) ? path : Paths["mote"];

        /// <summary>
        /// Each result names a key of Paths, as long as every value in Effect and Kind stays a key
        /// there.
        /// </summary>
        public static string ForEffect(string id, string kind)
        {
            // An id entry wins over the effect's kind, so "voidburn" draws the flame whatever kind
            // it carries.
            if (id != null && Effect.TryGetValue(id, out var m)) return m;
            // A null kind is read as "slow", which gives the snare. An unknown kind gives the
            // mote.
            return Kind.TryGetValue(kind ?? "slow", out var k) ? k : "mote";
        }
    }
}
