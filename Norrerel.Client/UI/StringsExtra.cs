/*
 * Formats numbers and builds small pieces of UI text and colour. Tr builds numbers by hand, with
 * dot-grouped thousands and a comma fraction. Short turns values of 1000 or more into thousands
 * with one decimal and a k suffix through Tr, and Count rounds before handing off to
 * Strings.Thousands. Js prints a double as plain invariant text and formats the numeric
 * placeholder values in these catalogs. The nested Strip and Galaxy classes return catalog text,
 * and Colour turns an HTML colour string into a Color.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Shared;
using Norrerel.Client.Core;
using Norrerel.Client.Audio;

namespace Norrerel.Client.UI
{
    public static class StringsExtra
    {
        // Number formatting
        public static string Count(double value) { return Strings.Thousands(Math.Round(value, MidpointRounding.AwayFromZero)); }
        /// <summary>
        /// Invariant culture makes ToString write '.' as the decimal point, and Tr splits on that
        /// character.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        // Fixed decimals, dot-grouped thousands, comma fraction trimmed of trailing zeros down to minFraction ("1.234,56")
        public static string Tr(double value, int maxFraction, int minFraction = 0)
        {
            // NaN and the infinities return fixed symbols before rounding, because the digit
            // splitting below needs a finite value.
            if (double.IsNaN(value)) return "NaN";
            if (double.IsInfinity(value)) return value > 0 ? "∞" : "-∞";
            // maxFraction must lie in 0 to 15, the range Math.Round accepts. Halves round away
            // from zero, so 0.5 with maxFraction 0 gives 1.
            double rounded = Math.Round(value, maxFraction, MidpointRounding.AwayFromZero);
            bool negative = rounded < 0;
            string plain = Math.Abs(rounded).ToString("F" + maxFraction, Inv);
            string whole = plain, fraction = "";
            int dot = plain.IndexOf('.');
            if (dot >= 0) { whole = plain.Substring(0, dot); fraction = plain.Substring(dot + 1); }
            while (fraction.Length > minFraction && fraction.EndsWith("0", StringComparison.Ordinal)) fraction = fraction.Substring(0, fraction.Length - 1);
            var digits = new StringBuilder(); // dots are literal, not a CultureInfo's group
            // A dot goes before each digit whose count of remaining digits is a multiple of three.
            // For "1234", k = 1 leaves 3 digits, giving "1.234", so Tr(1234.5, 2) returns
            // "1.234,5".
            for (int k = 0; k < whole.Length; k++) { if (k > 0 && (whole.Length - k) % 3 == 0) digits.Append('.'); digits.Append(whole[k]); }
            string text = fraction.Length > 0 ? digits + "," + fraction : digits.ToString();
            return (negative && text != "0") ? "-" + text : text;
        }
        public static string Short(double value)
        {
            // Values below 1000, including every negative value, return the plain rounded count.
            if (value < 1000d) return Count(value);
            // Rounds to tenths of a thousand: 12345 / 100 = 123.45, which rounds to 123, and / 10
            // gives 12.3, printed by Tr as "12,3k". 1950 becomes 2 and prints "2k".
            double k = Math.Round(value / 100d, MidpointRounding.AwayFromZero) / 10d;
            return Tr(k, 3, 0) + "k";
        }
        // Module signal strips
        public static class Strip
        {
            public static string Always { get { return Loc.T("extra.strip.always", "Sürekli açık"); } }
            public static string Window(string seconds, string cooldown) { return Loc.F("extra.strip.window", "{{seconds}} sn açık · {{cooldown}} sn bekleme", ("seconds", seconds), ("cooldown", cooldown)); }
            public static string Cooldown(string cooldown) { return Loc.F("extra.strip.cooldown", "{{cooldown}} sn bekleme", ("cooldown", cooldown)); }
            public static string Where(string arenas) { return Loc.F("extra.strip.where", "Nerede: {{arenas}}", ("arenas", arenas)); }
            public static string OpenLeft(string left) { return Loc.F("extra.strip.openLeft", "Açık — {{left}} kaldı", ("left", left)); }
            public static string CoolingLeft(string left) { return Loc.F("extra.strip.coolingLeft", "Bekleme — {{left}} kaldı", ("left", left)); }
            public static string Ready { get { return Loc.T("extra.strip.ready", "Hazır"); } }
            // Ready hint for a module, by its trigger
            public static string ReadyWhen(MainModuleDef def)
            {
                // A null def switches on null and falls to the default Ready text, so def is
                // dereferenced only inside matched cases.
                switch (def != null ? def.Trigger : null)
                {
                    case "combat": return Loc.T("extra.strip.readyWhen_combat", "Hazır — savaşa girince kendiliğinden açılır");
                    // A missing After reads as 0. The placeholder names def and Math are the slot
                    // names in the catalog text and must match it.
                    case "calm": return Loc.F("extra.strip.readyWhen_calm", "Hazır — {{def}} sn hasar almayınca açılır", ("def", Js(def.After.GetValueOrDefault())));
                    // After is taken as a fraction: 0.35 becomes 35 and reads as %35.
                    case "wounded": return Loc.F("extra.strip.readyWhen_wounded", "Hazır — gövde %{{Math}} altına inince açılır", ("Math", Js(Math.Round(def.After.GetValueOrDefault() * 100))));
                    case "kill": return Loc.T("extra.strip.readyWhen_kill", "Hazır — bir düşmanı yok edince açılır");
                    case "ally": return Loc.T("extra.strip.readyWhen_ally", "Hazır — bir dosta destek verince açılır");
                    case "pulse": return Loc.F("extra.strip.readyWhen_pulse", "Her {{def}} sn kendiliğinden çalışır", ("def", Js(def.After.GetValueOrDefault())));
                    default: return Ready;
                }
            }
            public static string Shots(string count) { return Loc.F("extra.strip.shots", "{{count}} atış", ("count", count)); }
            public static string Charges(string count) { return Loc.F("extra.strip.charges", "{{count}} yük", ("count", count)); }
            public static string WeaponPower(string multiple) { return Loc.F("extra.strip.weaponPower", "Atış gücü: ×{{multiple}}", ("multiple", multiple)); }
            public static string WhenShut(string terms) { return Loc.F("extra.strip.whenShut", "Süre bitince: {{terms}}", ("terms", terms)); }
            public static string BothArenas { get { return Loc.T("extra.strip.bothArenas", "PVP ve yaratıklar"); } }
            public static string PvpOnly { get { return Loc.T("extra.strip.pvpOnly", "Yalnızca PVP"); } }
            public static string NpcOnly { get { return Loc.T("extra.strip.npcOnly", "Yalnızca yaratıklar"); } }
            public static string NeedsCalm(string seconds) { return Loc.F("extra.strip.needsCalm", "Koşul: {{seconds}} saniye hasar almamış olmak", ("seconds", seconds)); }
            public static string WaitAfterEffect(string cooldown) { return Loc.F("extra.strip.waitAfterEffect", "Bekleme: etki bitince {{cooldown}} sn", ("cooldown", cooldown)); }
            public static string Wait(string cooldown) { return Loc.F("extra.strip.wait", "Bekleme: {{cooldown}} sn", ("cooldown", cooldown)); }
            public static string Key(string key) { return Loc.F("extra.strip.key", "Tuş: {{key}}", ("key", key)); }
            public static string BaneNote { get { return Loc.T("extra.strip.baneNote", "Rakibin sana uyguladığı etki."); } }
            public static string Seconds(string clock) { return clock + " sn"; } // literal, no catalog key
        }
        public static class Galaxy
        {
            public static string CloseTip { get { return Loc.T("extra.galaxy.closeTip", "Kapat (Esc)"); } }
            public static string Close { get { return Loc.T("extra.galaxy.close", "Kapat"); } }
        }
        // Whole doubles print without a fraction ("35"), others as invariant round-trip text
        public static string Js(double value)
        {
            if (double.IsNaN(value)) return "NaN";
            // Whole values below 1e15 in magnitude print through a long cast: 35.0 gives "35" and
            // -0.0 gives "0". Fractional or larger values use the round-trip "R" form, for example
            // 2.5 gives "2.5".
            if (value == Math.Floor(value) && Math.Abs(value) < 1e15) return ((long)value).ToString(Inv);
            return value.ToString("R", Inv);
        }
        // First letter upper-cased, the rest as it is
        public static string Capital(string word) { return string.IsNullOrEmpty(word) ? word : Strings.Upper(word.Substring(0, 1)) + word.Substring(1); }
        // HTML colour string, white when unparsable, alpha scaled
        public static Color Colour(string hex, float alpha = 1f)
        {
            // A null hex is parsed as the empty string, which fails, so the colour falls back to
            // white.
            Color col; bool ok = ColorUtility.TryParseHtmlString(hex ?? "", out col);
            if (!ok) col = Color.white;
            // alpha scales whatever alpha the string carried: "#ff000080" with alpha 0.5 gives
            // about 0.25.
            col.a *= alpha;
            return col;
        }
    }
}
