/*
 * Formats numbers and supplies UI text for the client. The numeric helpers round half away from
 * zero and print in invariant culture. Thousands then swaps the comma grouping for a point when
 * Loc.IsSource holds, and Upper applies the dotted and dotless i rules by hand. The nested classes
 * expose each string as a property or method that passes a dotted key and the Turkish text to
 * Loc.T or Loc.F, while the tables are dictionaries built through LocTables. Lookup walks a dotted
 * path through these nested types and fields by reflection, so a caller can reach a property or a
 * table entry by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Norrerel.Client.Core;

namespace Norrerel.Client.UI
{
    /// <summary>Shared display formatting and UI text. Keep every UI-facing string here so
    /// translating the game later means editing one language file, not hunting through scripts.
    ///
    /// Loc.IsSource selects the Turkish conventions (grouping point, dotted capital İ).</summary>
    public static partial class Strings
    {
        /// <summary>Fixed decimals, rounded half away from zero, in invariant format.</summary>
        public static string Fixed(this double value, int digits) =>
            Math.Round(value, digits, MidpointRounding.AwayFromZero).ToString("F" + digits, Inv);

        /// <summary>Integer with a grouping point between thousands (1.234 in Turkish).</summary>
        public static string Thousands(double value)
        {
            // Rounding comes before the cast, so 1234.5 becomes 1235 instead of being truncated to
            // 1234. The "#,0" pattern under invariant culture then gives "1,235", with no decimal
            // part.
            var text = ((long)Math.Round(value, MidpointRounding.AwayFromZero)).ToString("#,0", Inv);
            // The output has no decimals, so every comma is a grouping separator and replacing all
            // of them is enough: 1234567 gives "1,234,567", which becomes "1.234.567" in the
            // source locale.
            return Loc.IsSource ? text.Replace(',', '.') : text;
        }

        /// <summary>Whole-number display for HP, cargo and counters (never negative).</summary>
        public static string Count(this double value) => Thousands(Math.Max(0, Math.Round(value, MidpointRounding.AwayFromZero)));
        /// <summary>
        /// Rounds up, so a countdown at 2.1 seconds shows "3" and one at 0.2 shows "1" rather than
        /// "0" while time remains.
        /// </summary>
        static string Ceil(double seconds) => ((long)Math.Ceiling(seconds)).ToString(Inv);

        /// <summary>
        /// The null check comes first, so a null key returns the fallback without ever reaching
        /// TryGetValue. A key the table lacks also returns the fallback.
        /// </summary>
        static string Pick(IReadOnlyDictionary<string, string> table, string key, string fallback) =>
            key != null && table.TryGetValue(key, out var text) ? text : fallback;

        /// <summary>Uppercases like Turkish: i → İ (in the source locale), ı → I, then the rest
        /// invariantly.</summary>
        public static string Upper(string text)
        {
            // Null and empty input come back unchanged, so callers can pass optional labels
            // straight through.
            if (string.IsNullOrEmpty(text)) return text;
            // Works on a char array, one character at a time, instead of calling a culture-aware
            // ToUpper, so that the 'i' rule follows Loc.IsSource rather than the machine culture.
            var chars = text.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                var c = chars[i];
                // In the source locale "izin" becomes "İZİN". Otherwise 'i' goes through
                // ToUpperInvariant and becomes 'I'. Dotless 'ı' is mapped to 'I' explicitly in
                // both cases, and every other character is uppercased invariantly.
                chars[i] = Loc.IsSource && c == 'i' ? 'İ' : c == 'ı' ? 'I' : char.ToUpperInvariant(c);
            }
            // Each character maps to exactly one character, so the result always has the same
            // length as the input.
            return new string(chars);
        }

        /// <summary>An elite's in-world nameplate.</summary>
        public static string EliteName(string label) => Loc.F("eliteName", "Boss {{label}}", ("label", label));

        /// <summary>
        /// Puts the skull glyph in front of the label without going through Loc, so the label
        /// itself is left exactly as the caller gave it.
        /// </summary>
        public static string BossName(string label) => "☠ " + label;

        /// <summary>The presentation label for an ability id; the catalogue label when one exists
        /// and the presentation table does not know the id.</summary>
        public static string AbilityName(string id, string catalogueLabel = null) =>
            Abilities.TryGetValue(id, out var name)
                ? name
                : catalogueLabel ?? id;

        /// <summary>The in-world label for a spawned enemy — the catalogue's, upgraded for elites.</summary>
        public static string EnemyName(string label, bool elite = false, bool boss = false) =>
            boss ? BossName(label) : elite ? EliteName(label) : label;

        /// <summary>Resolves a dotted string path (`hud.fold.names.map`, `hud.miss`) against
        /// this class, or null when it has none.</summary>
        public static string Lookup(string path)
        {
            // A null or empty path resolves to null instead of throwing.
            if (string.IsNullOrEmpty(path)) return null;
            // "hud.fold.names.map" splits into the segments hud, fold, names and map. Each segment
            // names either a nested type or a member; only the last one or two may name a table
            // key or a NamedText part.
            var parts = path.Split('.');
            // The walk starts at Strings itself, so a path can open with a top-level table such as
            // "abilities.dash" or with a nested class such as "hud".
            var scope = typeof(Strings);
            for (var i = 0; i < parts.Length; i++)
            {
                var name = parts[i];
                // IgnoreCase lets lowercase path segments match PascalCase members, so "hud" finds
                // Hud and "miss" finds Miss. A field is tried before a property of the same name.
                var field = scope.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreCase);
                // Properties are only looked up when no field matched, so a field always wins over
                // a property.
                var property = field == null ? scope.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreCase) : null;
                // Indexed properties are excluded because GetValue(null) cannot supply index
                // arguments.
                if (field != null || (property != null && property.GetIndexParameters().Length == 0))
                {
                    // Every member reached here is static, so null is the target. Reading a
                    // property runs its getter, which for the Hud strings means a Loc.T call.
                    var value = field != null ? field.GetValue(null) : property.GetValue(null);
                    // On the last segment, only string values are returned. "abilities" alone
                    // finds a dictionary and therefore yields null.
                    if (i == parts.Length - 1) return value as string;
                    // A string map must sit exactly one segment before the end:
                    // "hud.fold.names.map" reaches Names and returns its "map" entry, or null when
                    // the key is absent. A NamedText table needs two more segments, as in
                    // "classes.tank.label" or "classes.tank.summary". Any third word other than
                    // label or summary yields null.
                    if (value is IReadOnlyDictionary<string, string> map && i == parts.Length - 2)
                        return map.TryGetValue(parts[i + 1], out var keyed) ? keyed : null;
                    // label or summary of one entry in a NamedText table.
                    if (value is IReadOnlyDictionary<string, NamedText> named && i == parts.Length - 3)
                        return named.TryGetValue(parts[i + 1], out var entry)
                            ? string.Equals(parts[i + 2], "label", StringComparison.OrdinalIgnoreCase) ? entry.Label
                                : string.Equals(parts[i + 2], "summary", StringComparison.OrdinalIgnoreCase) ? entry.Summary : null
                            : null;
                    // A member found with the wrong number of segments left ends the walk with
                    // null. For example, "hud.miss.extra" finds Miss one step too early.
                    return null;
                }
                // A segment that names no field or usable property is tried as a public nested
                // class, such as Hud, then Fold or Quest.
                var nested = scope.GetNestedType(name, BindingFlags.Public | BindingFlags.IgnoreCase);
                // Methods are neither fields, properties nor nested types. Paths to strings built
                // by methods, such as Quest.Panel or Restart, therefore stop here with null.
                if (nested == null) return null;
                scope = nested;
            }
            // Reached only when every segment named a nested type, as with "hud" alone, which has
            // no string value.
            return null;
        }

        /// <summary>
        /// Invariant culture keeps "." as the decimal point and "," for grouping whatever the
        /// machine's culture. Thousands depends on that before it swaps in the Turkish point.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Each HUD string is an expression-bodied getter, so every read calls Loc.T again instead
        /// of keeping a value. The second argument is the Turkish text that goes with the key.
        /// </summary>
        public static class Hud
        {
            public static string Fps => Loc.T("hud.fps", "FPS");
            public static string Speed => Loc.T("hud.speed", "Hız");
            public static string Position => Loc.T("hud.position", "Konum");
            public static string Kills => Loc.T("hud.kills", "Av");
            public static string Pilot => Loc.T("hud.pilot", "Pilot");
            public static string Rank => Loc.T("hud.rank", "Rütbe");
            public static string Crystal => Loc.T("hud.crystal", "Kristal");
            public static string HullLabel => Loc.T("hud.hullLabel", "Can");
            public static string ShieldLabel => Loc.T("hud.shieldLabel", "Kalkan");
            public static string Level => Loc.T("hud.level", "Seviye");
            public static string Stars => Loc.T("hud.stars", "Y.Para");
            public static string Xp => Loc.T("hud.xp", "XP");
            public static string Tier => Loc.T("hud.tier", "Kademe");
            public static string Rockets => Loc.T("hud.rockets", "Roket");
            public static string Damage => Loc.T("hud.damage", "Hasar");
            public static string Slots => Loc.T("hud.slots", "Yuva");
            public static string Guns => Loc.T("hud.guns", "Silah");
            public static string GunsOn => Loc.T("hud.gunsOn", "ATEŞ");
            public static string GunsOff => Loc.T("hud.gunsOff", "Beklemede");
            public static string FireIdle => Loc.T("hud.fireIdle", "ATEŞ ET");
            public static class Quest
            {
                /// <summary>
                /// The "/3" is part of the text itself. Only the count is substituted, through the
                /// double-braced {{count}} placeholder named by the tuple.
                /// </summary>
                public static string Panel(int count) => Loc.F("hud.quest.panel", "Görevler — {{count}}/3", ("count", count));
                /// <summary>
                /// Not localised: it always prints as "2 / 5", with spaces around the slash.
                /// </summary>
                public static string Count(int have, int need) => $"{have} / {need}";
                /// <summary>
                /// The stars and XP arrive as strings, so the caller chooses their number format.
                /// This method only places them in the text.
                /// </summary>
                public static string Done(string name, string stars, string xp) =>
                    Loc.F("hud.quest.done", "Görev tamamlandı: {{name}} — +{{stars}} yıldız, +{{xp}} XP", ("name", name), ("stars", stars), ("xp", xp));
            }
            public static class Hold
            {
                public static string Title => Loc.T("hud.hold.title", "Depo");
                /// <summary>
                /// Joins two preformatted strings, giving "12 / 40". The caller decides their
                /// format, for example through Count.
                /// </summary>
                public static string Count(string held, string capacity) => held + " / " + capacity;
                public static string Empty => Loc.T("hud.hold.empty", "Boş — malzemeler yaratık kargolarından çıkar");
                public static string Stow => Loc.T("hud.hold.stow", "Depoya aktar");
                /// <summary>
                /// Names map 1 and 7 inside the text itself, so they change only with the
                /// translation and not with any data.
                /// </summary>
                public static string StowHint => Loc.T("hud.hold.stowHint", "Yalnızca kendi ırkının üssünde (1. ve 7. harita) aktarılır");
            }
            public static class Group
            {
                public static string Title => Loc.T("hud.group.title", "Grup");
                public static string Leader => Loc.T("hud.group.leader", "★ lider");
                public static string You => Loc.T("hud.group.you", "sen");
                public static string Create => Loc.T("hud.group.create", "Grup oluştur");
                public static string Invite => Loc.T("hud.group.invite", "Gruba davet et");
                /// <summary>
                /// The inviter's name is substituted unchanged into {{name}}.
                /// </summary>
                public static string Invited(string name) => Loc.F("hud.group.invited", "Grup daveti: {{name}}", ("name", name));
                public static string Accept => Loc.T("hud.group.accept", "Katıl");
                public static string Decline => Loc.T("hud.group.decline", "Reddet");
                public static string Leave => Loc.T("hud.group.leave", "Gruptan ayrıl");
                public static string Kick => Loc.T("hud.group.kick", "Gruptan at");
                public static string Alone => Loc.T("hud.group.alone", "Grupta başka kimse yok");
                public static string Offline => Loc.T("hud.group.offline", "Oyundan çıktı · yeri 15 dk tutulur");
                public static string YouLead => Loc.T("hud.group.youLead", "★ lider sensin");
                public static string Hull => Loc.T("hud.group.hull", "Gövde");
                public static string Shield => Loc.T("hud.group.shield", "Kalkan");

                /// <summary>
                /// A null ship class is looked up as "" so that TryGetValue never gets a null key,
                /// and in that case the method returns "". An unknown class returns its raw id, and
                /// a known one, such as "tank", returns the Label of its Classes entry.
                /// </summary>
                public static string ClassName(string shipClass) =>
                    Classes.TryGetValue(shipClass ?? "", out var label) ? label.Label : shipClass ?? "";

                /// <summary>
                /// One-letter abbreviations keyed by the same class ids as Classes. The field is
                /// static readonly, so LocTables.Map builds it once when Group's static fields are
                /// initialised, not on every read.
                /// </summary>
                public static readonly IReadOnlyDictionary<string, string> ClassShort =
                    LocTables.Map("hud.group.classShort", new Dictionary<string, string>
                    {
                        { "warrior", "S" }, { "assassin", "A" }, { "tank", "T" }, { "mender", "D" }, { "mage", "E" },
                    });
            }
            public static class Fold
            {
                public static string Hide => Loc.T("hud.fold.hide", "Gizle");
                public static string Show(string name) => Loc.F("hud.fold.show", "{{name}} — göster", ("name", name));
                /// <summary>
                /// The keys are HUD panel ids, and Lookup reaches each entry as
                /// hud.fold.names.&lt;id&gt;.
                /// </summary>
                public static readonly IReadOnlyDictionary<string, string> Names = LocTables.Map("hud.fold.names",
                    new Dictionary<string, string>
                    {
                        { "stats", "Uçuş bilgisi" }, { "wallet", "Pilot bilgisi" }, { "loadout", "Donanım bilgisi" },
                        { "map", "Harita" }, { "quest", "Görevler" },
                    });
            }
            public static string Menu => Loc.T("hud.menu", "Hangar (B)");
            public static string MapSmaller => Loc.T("hud.mapSmaller", "Haritayı küçült");
            public static string MapBigger => Loc.T("hud.mapBigger", "Haritayı büyüt");
            public static string Warp => Loc.T("hud.warp", "Işınlan");
            public static string WarpTip => Loc.T("hud.warpTip", "Işınlan — istediğin haritaya anında git (yönetici)");
            public static string Hazard => Loc.T("hud.hazard", "Zehirli alana girdiniz! Geri dönmelisiniz.");
            /// <summary>
            /// The seconds value is an int, so any rounding of the remaining time happens before
            /// this call.
            /// </summary>
            public static string Restart(int seconds) => Loc.F("hud.restart", "Sunucu güncelleniyor — {{seconds}} saniye sonra giriş ekranına dönülecek", ("seconds", seconds));
            /// <summary>
            /// The seconds value is an int, so the caller rounds the remaining time before calling.
            /// </summary>
            public static string SignOutCount(int seconds) => Loc.F("hud.signOutCount", "Çıkış yapılıyor — {{seconds}} sn", ("seconds", seconds));
            public static string Miss => Loc.T("hud.miss", "MISS");
            public static string Repairing => Loc.T("hud.repairing", "Onarılıyor");
            public static string Protected => Loc.T("hud.protected", "Koruma altında");
            public static string DestroyedTitle => Loc.T("hud.destroyedTitle", "Geminiz yok edildi");
            public static string Supporting => Loc.T("hud.supporting", "Destek");
            /// <summary>
            /// The seconds arrive as a preformatted string, so this method does no rounding of its
            /// own.
            /// </summary>
            public static string RebuildingIn(string seconds) => Loc.F("hud.rebuildingIn", "Yeniden inşa: {{seconds}}", ("seconds", seconds));
            public static string SignOut => Loc.T("hud.signOut", "Çıkış yap");
            /// <summary>
            /// A null or empty level list chooses the separate "hud.sectorLine_x" key. Otherwise
            /// every level is joined with an en dash: tier 2 with levels [3, 5] fills arg1 with
            /// "3–5", and [3, 4, 5] fills it with "3–4–5".
            /// </summary>
            public static string SectorLine(int tier, IReadOnlyList<int> levels) =>
                levels is { Count: > 0 }
                    ? Loc.F("hud.sectorLine", "Sektör {{tier}} · sv {{arg1}} düşman", ("tier", tier), ("arg1", string.Join("–", levels)))
                    : Loc.F("hud.sectorLine_x", "Sektör {{tier}} · sakin", ("tier", tier));
        }

        /// <summary>
        /// Short lowercase labels for the stages shown while the client starts up and signs in.
        /// </summary>
        public static class Boot
        {
            public static string Initialising => Loc.T("boot.initialising", "başlatılıyor");
            public static string ChartingVoid => Loc.T("boot.chartingVoid", "boşluk haritalanıyor");
            public static string StockingContainers => Loc.T("boot.stockingContainers", "konteynerler hazırlanıyor");
            public static string SpinningDrive => Loc.T("boot.spinningDrive", "motor çalıştırılıyor");
            public static string ChartingSector => Loc.T("boot.chartingSector", "sektör haritalanıyor");
            public static string RaisingBase => Loc.T("boot.raisingBase", "üs kuruluyor");
            public static string OpeningGateways => Loc.T("boot.openingGateways", "geçitler açılıyor");
            public static string WakingLocals => Loc.T("boot.wakingLocals", "yerliler uyandırılıyor");
            public static string Ready => Loc.T("boot.ready", "hazır");
            public static string SigningIn => Loc.T("boot.signingIn", "giriş bekleniyor");
            public static string Entering => Loc.T("boot.entering", "uçuşa hazırlanıyor");
            /// <summary>
            /// The failure reason is inserted as given, without translation.
            /// </summary>
            public static string Failed(string reason) => Loc.F("boot.failed", "hata: {{reason}}", ("reason", reason));
        }

        public static class Target
        {
            /// <summary>
            /// Shown in place of a distance when the target is beyond reach.
            /// </summary>
            public static string OutOfRange => Loc.T("target.outOfRange", "menzil dışı");
            public static string EnemyPilot => Loc.T("target.enemyPilot", "düşman pilot");
            public static string Stance(string stance) => stance;
            /// <summary>
            /// Rounds away from zero to a whole number and appends the unit with no space, so 12.5
            /// gives "13br".
            /// </summary>
            public static string Distance(double units) => Fixed(units, 0) + "br";
            /// <summary>
            /// Exact numbers appear only when both values are known and max is positive. The
            /// remaining HP is rounded up and clamped at 0, so 0.3 left shows "1" rather than "0".
            /// Otherwise the share is shown as a percent with the sign in front: 0.456 gives "%46".
            /// With hp 1234.2 and max 5000 in the source locale, the result is "1.235 / 5.000".
            /// </summary>
            public static string Health(double? left, double? max, double share) =>
                left is { } hp && max is { } total && total > 0
                    ? $"{Thousands(Math.Max(0, Math.Ceiling(hp)))} / {Thousands(total)}"
                    : $"%{Fixed(Math.Max(0, share) * 100, 0)}";
            /// <summary>
            /// Null values count as 0, and the current shield is rounded up and clamped at 0. With
            /// left 99.1 and max 2000, it fills the {{Math}} placeholder with "100" and {{max}}
            /// with "2,000", or with "2.000" in the source locale.
            /// </summary>
            public static string Shield(double? left, double? max) =>
                Loc.F("target.shield", "kalkan {{Math}} / {{max}}", ("Math", Thousands(Math.Max(0, Math.Ceiling(left ?? 0)))), ("max", Thousands(max ?? 0)));
            /// <summary>
            /// Like Shield but without the maximum. A null value shows "0".
            /// </summary>
            public static string ShieldLeft(double? left) =>
                Loc.F("target.shieldLeft", "Kalkan {{left}}", ("left", Thousands(Math.Max(0, Math.Ceiling(left ?? 0)))));
            /// <summary>
            /// When left is null, the method falls back to the share as a percent, as in Health, so
            /// 0.25 gives "%25".
            /// </summary>
            public static string HealthLeft(double? left, double share) =>
                Loc.F("target.healthLeft", "Can {{left}}", ("left", left is { } hp ? Thousands(Math.Max(0, Math.Ceiling(hp))) : $"%{Fixed(Math.Max(0, share) * 100, 0)}"));
        }

        public static partial class Portal
        {
            /// <summary>
            /// The destination name is substituted into the prompt unchanged.
            /// </summary>
            public static string PressToJump(string destination) => Loc.F("portal.pressToJump", "{{destination}} için tıkla ya da J'ye bas", ("destination", destination));
            /// <summary>
            /// The seconds are shown with one decimal, rounded away from zero, so 2.25 gives "2.3".
            /// Because the number is formatted in invariant culture, it keeps a "." as its
            /// separator even in the Turkish text.
            /// </summary>
            public static string Focusing(string destination, double seconds) => Loc.F("portal.focusing", "{{destination}} — geçit odaklanıyor {{seconds}} sn", ("destination", destination), ("seconds", Fixed(seconds, 1)));
        }

        /// <summary>Race and class presentation text, keyed by the catalogue's key.</summary>
        public static readonly IReadOnlyDictionary<string, NamedText> Races = LocTables.Named("races",
            new Dictionary<string, NamedText>
            {
                { "aitarion", new NamedText("Aitarion", "Aitar'ın sürgünleri: metal gövde, ağır silah. Sağ Kuşak.") },
                { "varkon", new NamedText("Varkon", "Gliese'in halkı: kabuk, dokungaç, enerji. Sol Kuşak.") },
                { "elexis", new NamedText("Elexis", "Gizli halk: casusluk, sessiz saldırı. Kuzey Kuşak.") },
            });
        /// <summary>
        /// Keyed by the same class ids as Group.ClassShort. Group.ClassName reads its Label, and
        /// Lookup reaches each entry's label or summary as classes.&lt;id&gt;.label and
        /// classes.&lt;id&gt;.summary.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, NamedText> Classes = LocTables.Named("classes",
            new Dictionary<string, NamedText>
            {
                { "warrior", new NamedText("Savaşçı", "Dengeli ön saf. Vurur, tutar, yanındakini ayağa kaldırır.") },
                { "assassin", new NamedText("Suikastçi", "En hızlı ve en ince. Oyunun en sert vuran lazeri, hata payı yok.") },
                { "tank", new NamedText("Tank", "Ağır ve yavaş. En kalın gövde ve kalkan, en hızlı onarım, kaçana geçit yok.") },
                { "mender", new NamedText("Destek", "Filoyu ayakta tutar; düşmanın ilk vurması gereken gemidir.") },
                { "mage", new NamedText("Elementel", "En uzun menzil, alan kontrolü, ince gövde. Hasar mesafeden gelir.") },
            });
        /// <summary>
        /// Like the other static readonly tables, this is built once during Strings' static
        /// initialisation. Unlike the Hud properties, it is not rebuilt on each read.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> Loot = LocTables.Map("loot",
            new Dictionary<string, string>
            {
                { "cargo", "Kargo" }, { "bullion", "Külçe" }, { "repair", "Onarım kiti" },
                { "cell", "Kalkan hücresi" }, { "bonus", "Bonus kutusu" },
            });
        /// <summary>
        /// Keyed by stance id. Target.Stance returns its argument without consulting this table.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> Stances = LocTables.Map("stances",
            new Dictionary<string, string>
            {
                { "passive", "pasif" }, { "aggressive", "saldırgan" },
            });

        /// <summary>
        /// AbilityName reads this table first. An id it lacks falls back to the catalogue label,
        /// and then to the id itself.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> Abilities = LocTables.Map("abilities",
            new Dictionary<string, string>
            {
                { "brace", "Kalkan Kur" }, { "tangle", "Ağ At" }, { "lockdown", "Kilitle" },
                { "scatterfire", "Saçma Ateş" }, { "knit", "Onar" }, { "rally", "Toparlan" },
                { "cloak", "Gizlen" }, { "canopy", "Onarım Kubbesi" }, { "triage", "Acil Müdahale" }, { "gravitywell", "Yerçekimi Kuyusu" },
                { "tempest", "Enerji Fırtınası" }, { "dash", "Kaçış" }, { "slip", "Sıçra" },
                { "gate", "Sıçrama Geçidi" },
                { "purfocus", "Pür Dikkat" },
                { "bravado", "Gövde Gösterisi" },
                { "dominion", "Üstünlük Savaşı" },
                { "deepcut", "Derin Kesik" },
                { "sneakdark", "Sinsi Karanlık" }, { "hunter", "Avcı" },
                { "shadowcloak", "Gölge Pelerini" }, { "shadowstep", "Gölge Adımı" },
                { "execute", "İnfaz" }, { "multiember", "Çoklu Hedef" },
                { "deathgrip", "Ölüm Hapsi" },
                { "elementpower", "Element Gücü" }, { "provoke", "Kışkırtıcı" }, { "quake", "Sarsıntı Dalgası" },
                { "bastion", "Aşılmaz Kalkan" }, { "hulltransfer", "Can Nakli" },
                { "shieldtransfer", "Kalkan Nakli" }, { "lifering", "Can Çemberi" },
            });
        /// <summary>
        /// Keyed by effect id, and display texts repeat across keys: "ember" and "emberfall" both
        /// read "Köz", for instance. A text therefore does not identify a single effect.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> Effects = LocTables.Map("effects",
            new Dictionary<string, string>
            {
                { "snare", "Ağ" }, { "stasis", "Durgunluk" }, { "emberfall", "Köz" },
                { "bulwark", "Siper" }, { "suture", "Dikiş" }, { "capacitor", "Kondansatör" },
                { "veil", "Gizli" }, { "canopy", "Kubbe" }, { "triage", "Acil Onarım" },
                { "wellgrip", "Kuyu" }, { "voidburn", "Hiçlik Ateşi" }, { "overdrive", "Aşırı İtiş" },
                { "kindle", "Alev" }, { "frost", "Buz" }, { "corrode", "Asit" }, { "jam", "Karıştırma" },
                { "ember", "Köz" }, { "openwound", "Açık Yara" }, { "chill", "Donukluk" },
                { "heartmark", "Kalp İzi" }, { "heartbeat", "Kalp Atışı" },
                { "nanoweave", "Nano Tamir" }, { "wardcircle", "Dost Çemberi" },
                { "succour", "Takviye" }, { "shadow", "Gölge" },
                { "focus", "Pür Dikkat" }, { "focusdrag", "Odak Yükü" },
                { "bravado", "Gövde Gösterisi" }, { "bravadodrag", "Gösteri Yükü" },
                { "dominion", "Üstünlük" }, { "dominiondull", "Körelmiş Lazer" },
                { "dominiongrip", "Ezilme" },
                { "keenedge", "Derin Kesik" }, { "blindness", "Kör" },
                { "nightstep", "Sinsi Adım" }, { "huntmark", "Ağır Yara" },
                { "huntexposed", "Avcı Açığı" },
                { "shadowhaste", "Gölge Hızı" }, { "shadowstride", "Gölge Atılımı" },
                { "executeedge", "İnfaz" },
                { "deathgrip", "Ölüm Hapsi" },
                { "elementpower", "Element Gücü" },
                { "provoke", "Kışkırtılmış" }, { "provokeguard", "Kışkırtıcı Zırhı" },
                { "provokeroot", "Demirli" },
                { "quake", "Sarsıntı" }, { "quakestrain", "Sarsıntı Yükü" },
                { "bastionhaste", "Kalkan Hızı" }, { "transferdrag", "Nakil Yorgunluğu" },
                { "ringguard", "Çember Koruması" }, { "ringstrain", "Çember Yorgunluğu" },
            });

        /// <summary>What hovering an ability button reads.</summary>
        public static readonly IReadOnlyDictionary<string, string> AbilityTips = LocTables.Map("abilityTips",
            new Dictionary<string, string>
            {
                { "purfocus", "10 sn %10 lazer, %5 yavaşlama. Bekleme 1 dk." },
                { "bravado", "10 sn can ve kalkana gelen hasar %20 az, %10 yavaşlama. Bekleme 1 dk." },
                { "dominion", "10 sn %30 can çalma; her vuruş rakibi %10 yavaşlatır; lazer %10 düşer. Bekleme 3 dk." },
                { "deepcut", "Kilitli hedefe sonraki 3 atış %20 fazla vurur (10 sn içinde). Bekleme 1 dk." },
                { "sneakdark", "Hedef 2,5 sn kör olur (atışları ıskalar); sen 3 sn %20 hızlanırsın. Bekleme 1,5 dk." },
                { "hunter", "Hedefe ağır yara: 10 sn ona %20 fazla vurursun, sen de %20 fazla hasar alırsın. Bekleme 3 dk." },
                { "shadowcloak", "6 sn görünmez olursun: yaratıklar takibi bırakır, oyuncular seni göremez; %10 hızlanırsın. Gizliyken ilk atışın 2,5 kat vurur. Bekleme 30 sn." },
                { "shadowstep", "Kilitli hedefin arkasına ışınlanırsın (lazer menzili içinde), 3 sn %25 hızlanırsın. Görünmezliği bozmaz. Bekleme 20 sn." },
                { "execute", "8 sn canı %30'un altındaki hedefe 2 kat vurursun; bu sürede öldürürsen bekleme yarıya iner. Bekleme 1,5 dk." },
                { "multiember", "Közsüz hedefi tutuşturur; közlü hedefin közünü 3 sn uzatır, yakındaki 2 düşmana köz sıçratır. Bekleme 30 sn." },
                { "deathgrip", "Hedefi 1,5 sn dondurur. Bekleme 1,5 dk." },
                { "elementpower", "10 sn her lazer köz yakar; közlüye %20 fazla vurur, vuruşun %35i can olur. Bekleme 1,5 dk." },
                { "provoke", "Lazer menzilindeki düşmanlar 3 sn sana kilitlenir; 3 sn %50 az hasar alırsın ama hareket edemezsin. Bekleme 1,5 dk." },
                { "quake", "Yakındaki düşmanlar 1 sn %50 yavaşlar; sen 1 sn %10 fazla hasar alırsın. Bekleme 1,5 dk." },
                { "bastion", "Yakındaki 5 dosta kalkanlarının %20si; kendi kalkanın %20 düşer, 10 sn %10 hızlanırsın. Bekleme 3 dk." },
                { "hulltransfer", "Seçili dosta canının %20sini aktarır; 3 sn %10 yavaşlarsın. Bekleme 1 dk." },
                { "shieldtransfer", "Seçili dosta kalkanının %30unu aktarır; 3 sn %10 yavaşlarsın. Bekleme 1 dk." },
                { "lifering", "10 sn lazer menzilinde çember: dostlara saniyede %5 can, rakip pilotlardan saniyede %10 can. Hareket edersen bozulur. Bekleme 1,5 dk." },
            });

        /// <summary>Main-module display names, keyed by the catalogue's shortName.</summary>
        public static readonly IReadOnlyDictionary<string, string> MainModules = LocTables.Map("mainModules",
            new Dictionary<string, string>
            {
                { "mm-optic", "Optik Odak" }, { "mm-plate-war", "Ağır Titanyum Kaplama" },
                { "mm-surge", "Şarj Yükü" }, { "mm-plate", "Titanyum Kaplama" },
                { "mm-absorb", "Kalkan Emilimi" }, { "mm-nano", "Nano Tamir" },
                { "mm-overload", "Aşırı Yükleme" }, { "mm-keen", "Keskin Odak" },
                { "mm-shadow", "Gölge" }, { "mm-ember", "Közleştir" }, { "mm-openwound", "Açık Yara" },
                { "mm-chill", "Donuk İhtimaller" }, { "mm-succour", "Takviye Saldırı" },
                { "mm-circle", "Dost Çemberi" }, { "mm-heartbeat", "Kalp Atışı" },
                { "mm-laser", "Lazer Modülü" }, { "mm-rocket", "Roket Modülü" },
            });

        /// <summary>What one power modifier reads like: wording per modifier key.</summary>
        public static readonly IReadOnlyDictionary<string, string> MainPowers = LocTables.Map("mainPowers",
            new Dictionary<string, string>
            {
                { "laser", "lazer" }, { "crit", "kritik" }, { "laserIdle", "süre bitince lazer" },
                { "critIdle", "süre bitince kritik" }, { "shield", "kalkan" }, { "hull", "can" },
                { "regen", "dolum hızı" }, { "pvp", "PVP yansıtma" }, { "npc", "yaratık yansıtma" },
                { "heal", "onarım" }, { "healNpc", "yaratıkta onarım" }, { "pierce", "doğrudan cana" },
                { "chance", "ihtimal" }, { "share", "saniyede (azami candan)" },
                { "slow", "yavaşlatma" }, { "own", "kendi hasarı" }, { "others", "diğer oyuncular" },
                { "cost", "kendi canından" }, { "breach", "kalkan delme" },
            });
    }
}
