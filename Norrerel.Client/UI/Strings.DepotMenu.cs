/*
 * Holds the player-facing text for the depot as static members of nested classes under
 * Strings.Depot. Fixed labels are expression-bodied properties that call Loc.T with a key and a
 * fallback on every read. Labels with values are methods that pass named tuples to Loc.F, and each
 * tuple name matches a {{...}} placeholder in the fallback. Label tables are readonly static
 * fields, so LocTables.Map runs once per table when its class is initialised rather than on each
 * read. Market and help numbers are turned into text here through Fixed and StringsExtra.Js, and a
 * few members join text directly without any lookup key.
 */
#nullable disable

using System;
using System.Collections.Generic;
using Norrerel.Client.Core;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// Player-facing labels for the depot: its tabs, the menu, settings, market, help page and module racks.
    /// Each entry is looked up by key, with the Turkish text as the fallback.
    ///
    /// Names:
    /// - Depot.*   the dialog itself, its tabs, status lines and module rows
    /// - Depot.Menu.* the menu: level bar, rail and rank pages
    /// - Depot.Atlas.* the Help page (mob table, module source table)
    ///
    /// Numbers mostly arrive already formatted by the caller; strings only contain them.
    /// </summary>
    public static partial class Strings
    {
        public static partial class Depot
        {
            /// <summary>
            /// Every property in this class runs its Loc.T lookup again on each read, so callers
            /// that cache the returned string keep whatever text was current at that moment.
            /// </summary>
            public static string Toughness => Loc.T("depot.toughness", "Dayanıklılık");
            /// <summary>
            /// The fallback is only a short prefix and the level, which suits a compact tag rather
            /// than a sentence.
            /// </summary>
            public static string UnlockLevel(int level) => Loc.F("depot.unlockLevel", "sv {{level}}", ("level", level));
            public static string StatusInService => Loc.T("depot.statusInService", "Şu an kullanımda.");
            public static string StatusReady => Loc.T("depot.statusReady", "Hangarında. Uçmaya hazır.");
            public static string StatusNeedSanctuary => Loc.T("depot.statusNeedSanctuary", "Hangarında — değiştirmek için portal sığınağına gir.");
            /// <summary>
            /// Both levels are plain ints, so need 12 and current 9 give the sentence with 12 and
            /// then 9, in that order.
            /// </summary>
            public static string StatusLocked(int need, int current) => Loc.F("depot.statusLocked", "Kilitli. Almak için seviye {{need}} gerekiyor — sen seviye {{current}}'sin.", ("need", need), ("current", current));
            public static string StatusShort(string price, string @short) => Loc.F("depot.statusShort", "{{price}} ★ — {{arg1}} ★ eksiğin var.", ("price", price), ("arg1", @short));
            public static string StatusAvailable(string price) => Loc.F("depot.statusAvailable", "Şimdi alınabilir: {{price}} ★.", ("price", price));
            public static string ShipsNote => Loc.T("depot.shipsNote", "Irkının altı gemisi de satılık. Aldığın gemi hangarına gelir; hangi gemiyle uçacağını atlama portalının yeşil sığınağında seçersin. Uçtuğun geminin sınıfı senin sınıfındır: yetenekler, ana modüller ve değerler gemiyle gelir.");
            public static string OwnedTag => Loc.T("depot.ownedTag", "hangarda");
            public static string FlyingTag => Loc.T("depot.flyingTag", "kullanımda");

            /// <summary>
            /// This label is built by concatenation with no Loc key, so the formatted value is
            /// always followed by the same fixed suffix whatever the language.
            /// </summary>
            public static string ModuleDamage(string value) => value + " hasar";
            public static string HeldCount(string count) => Loc.F("depot.heldCount", "Elde {{count}}", ("count", count));
            public static string PerBatch(string price, int count) => Loc.F("depot.perBatch", "{{price}} ★ / {{count}} adet", ("price", price), ("count", count));
            public static string ModuleOwned => Loc.T("depot.moduleOwned", "Sende var");
            public static string MinLevel(int level) => Loc.F("depot.minLevel", "seviye {{level}}+", ("level", level));
            /// <summary>
            /// The base sentence always appears, and the payout clause is a second lookup added
            /// only when payout is above zero. With ship "A", damage "120", shield "300" and payout
            /// 0 the result ends after "kalkan"; with payout 15 it gains ", düşen para +%15".
            /// </summary>
            public static string HangarSummary(string ship, string damage, string shield, int payout) =>
                     Loc.F("depot.hangarSummary", "{{ship}} — atış başına {{damage}}, {{shield}} kalkan", ("ship", ship), ("damage", damage), ("shield", shield))
                     + (payout > 0 ? Loc.F("depot.hangarSummary_x", ", düşen para +%{{payout}}", ("payout", payout)) : string.Empty);

            // ------------------------------------------------------------------------
            // The dialog itself
            // ------------------------------------------------------------------------

            public static readonly IReadOnlyDictionary<string, string> Tabs = LocTables.Map("depot.tabs", new Dictionary<string, string>
            {
                ["pilot"] = "Pilot",
                ["ships"] = "Gemiler",
                ["modules"] = "Modüller",
                ["market"] = "Market",
                ["hangar"] = "Hangar",
                ["journal"] = "Günlük",
                ["sound"] = "Ses",
                ["settings"] = "Ayarlar",
            });

            /// <summary>
            /// The menu: level bar, rail and rank.
            /// </summary>
            public static class Menu
            {
                /// <summary>
                /// Soon and SoonNote are the heading and explanation used for sections that have a
                /// place in the menu but no content yet.
                /// </summary>
                public static string Soon => Loc.T("depot.menu.soon", "Yakında");
                public static string SoonNote => Loc.T("depot.menu.soonNote", "Bu bölüm henüz hazır değil; yeri ayrıldı, ileride dolacak.");

                public static string Level => Loc.T("depot.menu.level", "Seviye");
                /// <summary>
                /// The three amounts arrive already formatted as strings, for example into "340",
                /// span "1.000", left "660", and are placed into the help text unchanged.
                /// </summary>
                public static string LevelHelp(string into, string span, string left) => Loc.F("depot.menu.levelHelp", "Tecrübe puanı: {{into}} / {{span}}. Sonraki seviyeye {{left}} kaldı. Yaratık öldürdükçe kazanılır; Q 5., W 10., E 15. seviyede açılır.", ("into", into), ("span", span), ("left", left));
                /// <summary>
                /// Shown instead of LevelHelp when there is no next level to count toward.
                /// </summary>
                public static string LevelCapped => Loc.T("depot.menu.levelCapped", "Son seviyedesin.");
                /// <summary>
                /// Returns the given label unchanged, with no lookup, so the rank name is only as
                /// localised as the caller made it.
                /// </summary>
                public static string Rank(string label) => label;
                public static string NoClan => Loc.T("depot.menu.noClan", "Klan yok");
                public static string NoTitle => Loc.T("depot.menu.noTitle", "Ünvan yok");
                public static string Xp => Loc.T("depot.menu.xp", "Tecrübe Puanı");
                public static string Honour => Loc.T("depot.menu.honour", "Şan Puanı");
                public static string Stars => Loc.T("depot.menu.stars", "Yıldız Kredisi");
                public static string Crystal => Loc.T("depot.menu.crystal", "Kristal");
                public static string NotYet => Loc.T("depot.menu.notYet", "henüz yok");
                public static string Materials => Loc.T("depot.menu.materials", "Materyaller");
                /// <summary>
                /// The count is a preformatted string shown with a leading plus sign, as an extra
                /// amount carried on the ship.
                /// </summary>
                public static string OnShip(string count) => Loc.F("depot.menu.onShip", "+{{count}} gemide", ("count", count));
                public static string Log => Loc.T("depot.menu.log", "Veri Günlüğü");
                public static string ShipHold => Loc.T("depot.menu.shipHold", "Gemi deposu");

                /// <summary>
                /// Keys name the rail entries and values are their fallback captions; like the
                /// other tables, this map is built once in the static initialiser of Menu.
                /// </summary>
                public static readonly IReadOnlyDictionary<string, string> Rail = LocTables.Map("depot.menu.rail", new Dictionary<string, string>
                {
                    ["profile"] = "Profil",
                    ["hangar"] = "Hangar",
                    ["market"] = "Market",
                    ["missions"] = "Görevler",
                    ["portal"] = "Yıldız Portalı",
                    ["merge"] = "Birleştirme",
                    ["trade"] = "Pazar",
                    ["vip"] = "VIP",
                    ["achievements"] = "Birlik",
                    ["settings"] = "Ayarlar",
                });

                /// <summary>
                /// Sub-page captions for the profile section of the rail, keyed by page id.
                /// </summary>
                public static readonly IReadOnlyDictionary<string, string> Profile = LocTables.Map("depot.menu.profile", new Dictionary<string, string>
                {
                    ["home"] = "Anasayfa",
                    ["rank"] = "Rütbe Puanım",
                    ["ranking"] = "Sıralama",
                    ["titles"] = "Ünvanlar",
                    ["detail"] = "Detay",
                });

                /// <summary>
                /// Sub-page captions for the hangar section; "kit" covers both the class modules
                /// and the hold.
                /// </summary>
                public static readonly IReadOnlyDictionary<string, string> Hangar = LocTables.Map("depot.menu.hangar", new Dictionary<string, string>
                {
                    ["ships"] = "Gemiler",
                    ["skins"] = "Görünüm",
                    ["kit"] = "Ana modüller ve ambar",
                });

                /// <summary>
                /// Sub-page captions for the settings section; the "language" caption carries both
                /// the Turkish and English word in one fallback.
                /// </summary>
                public static readonly IReadOnlyDictionary<string, string> Settings = LocTables.Map("depot.menu.settings", new Dictionary<string, string>
                {
                    ["keys"] = "Kısayollar",
                    ["sound"] = "Ses",
                    ["look"] = "Görünüm",
                    ["language"] = "Dil / Language",
                });

                /// <summary>
                /// The title ladder and where ranking points come from.
                /// </summary>
                public static class RankPage
                {
                    /// <summary>
                    /// The points value is preformatted by the caller and placed into the sentence
                    /// as given.
                    /// </summary>
                    public static string Points(string points) => Loc.F("depot.menu.rankPage.points", "{{points}} rütbe puanı", ("points", points));
                    /// <summary>
                    /// Takes the next rank's label and the remaining points, both already formatted
                    /// as text.
                    /// </summary>
                    public static string Next(string label, string left) => Loc.F("depot.menu.rankPage.next", "{{label}} rütbesine {{left}} puan kaldı", ("label", label), ("left", left));
                    /// <summary>
                    /// The alternative to Next once the highest rank is reached.
                    /// </summary>
                    public static string Top => Loc.T("depot.menu.rankPage.top", "En yüksek rütbedesin.");
                    /// <summary>
                    /// The same percent string is passed twice, under "percent" and "percent2", so
                    /// both halves always show one number: percent "3" gives +%3 damage and −%3
                    /// damage taken.
                    /// </summary>
                    public static string Power(string percent) => Loc.F("depot.menu.rankPage.power", "Rütbe gücü: +%{{percent}} hasar, −%{{percent2}} alınan hasar", ("percent", percent), ("percent2", percent));
                    public static string Sources => Loc.T("depot.menu.rankPage.sources", "Puan nereden geliyor");
                    /// <summary>
                    /// The per-level figure 500 is a literal passed as arg1; it is display text
                    /// only and is not read from any rate table here.
                    /// </summary>
                    public static string Level(int level) => Loc.F("depot.menu.rankPage.level", "Seviye {{level}} (seviye başına {{arg1}})", ("level", level), ("arg1", 500));
                    public static string Creatures(string count) => Loc.F("depot.menu.rankPage.creatures", "{{count}} yaratık (her biri {{arg1}})", ("count", count), ("arg1", 1));
                    public static string Ships(string count) => Loc.F("depot.menu.rankPage.ships", "{{count}} korsan gemisi (her biri {{arg1}})", ("count", count), ("arg1", 5));
                    /// <summary>
                    /// Each Sources line passes its own fixed per-item figure as arg1: 1 per
                    /// creature, 5 per pirate ship and 25 per enemy pilot.
                    /// </summary>
                    public static string Pilots(string count) => Loc.F("depot.menu.rankPage.pilots", "{{count}} düşman pilot (her biri {{arg1}})", ("count", count), ("arg1", 25));
                    /// <summary>
                    /// Missions is a property but still goes through Loc.F, because its fixed
                    /// figure 200 fills the arg0 placeholder.
                    /// </summary>
                    public static string Missions => Loc.F("depot.menu.rankPage.missions", "Görevler (her biri {{arg0}}) — yakında", ("arg0", 200));
                    public static string Ladder => Loc.T("depot.menu.rankPage.ladder", "Rütbeler");
                    /// <summary>
                    /// Built by concatenation with no lookup key, so only the number changes
                    /// between rows of the rank ladder.
                    /// </summary>
                    public static string Need(string points) => points + " puan";
                    public static string You => Loc.T("depot.menu.rankPage.you", "sen");
                }
            }

            // ------------------------------------------------------------------------
            // The Settings tab
            // ------------------------------------------------------------------------

            /// <summary>
            /// Settings tab: the shortcut list and its footnote.
            /// </summary>
            public static class Settings
            {
                /// <summary>
                /// Heading for the list that Keys produces.
                /// </summary>
                public static string Shortcuts => Loc.T("depot.settings.shortcuts", "Kısayollar");
                /// <summary>
                /// An expression-bodied property, so every read builds a new array of nineteen rows
                /// and repeats each Loc.T call. Each KeyRow takes an array of key caps and a
                /// description; caps that are words, such as Space, Tab, Esc and Shift, are looked
                /// up, while single letters and digits are literal. Rows with several caps, such as
                /// Q W E or the digits 1 to 4, describe one action per key, while the Shift and K
                /// row is a combination.
                /// </summary>
                public static IReadOnlyList<KeyRow> Keys => new[]
                {
                    new KeyRow(new[] { Loc.T("depot.settings.keys", "Sol tık") }, Loc.T("depot.settings.keys_x", "Oraya uç · düşmana tıkla: hedefle · dost gemiye tıkla: seç")),
                    new KeyRow(new[] { Loc.T("depot.settings.keys_x_2", "Harita tıkı") }, Loc.T("depot.settings.keys_x_3", "Haritada tıkladığın yere rota çiz")),
                    new KeyRow(new[] { Loc.T("depot.settings.keys_x_4", "Space") }, Loc.T("depot.settings.keys_x_5", "Ateşi aç / kapat (ateş çemberindeki ATEŞ ET ile aynı)")),
                    new KeyRow(new[] { Loc.T("depot.settings.keys_x_6", "Tab") }, Loc.T("depot.settings.keys_x_7", "En yakın düşmanı hedefle")),
                    new KeyRow(new[] { "Q", "W", "E" }, Loc.T("depot.settings.keys_x_8", "Sınıf yetenekleri (çemberdeki yuvarlak düğmeler)")),
                    new KeyRow(new[] { "1", "2", "3", "4" }, Loc.T("depot.settings.keys_x_9", "Lazer cephanesi: L1, L2, L3, L4")),
                    new KeyRow(new[] { "5" }, Loc.T("depot.settings.keys_x_10", "L5 salvo: bir kez ateşler, sonra seçili lazere döner (en az 4 saniye arayla)")),
                    new KeyRow(new[] { "6", "7", "8", "9", "0" }, Loc.T("depot.settings.keys_x_11", "Ek modüller: EBR, ESD, GİZ, NTB, NBM")),
                    new KeyRow(new[] { "X" }, Loc.T("depot.settings.keys_x_12", "Tam dur")),
                    new KeyRow(new[] { "J" }, Loc.T("depot.settings.keys_x_13", "Geçitteyken atla · Yıldız Portalı kapındayken gir")),
                    new KeyRow(new[] { Loc.T("depot.settings.keys_x_14", "Esc") }, Loc.T("depot.settings.keys_x_15", "Açık pencereyi kapat · yoksa hedefi bırak")),
                    new KeyRow(new[] { "B" }, Loc.T("depot.settings.keys_x_16", "Depo / hangar (sağ üstteki ☰)")),
                    new KeyRow(new[] { "L" }, Loc.T("depot.settings.keys_x_17", "Profil · Veri Günlüğü")),
                    new KeyRow(new[] { "M" }, Loc.T("depot.settings.keys_x_18", "Galaksi haritası")),
                    new KeyRow(new[] { "K" }, Loc.T("depot.settings.keys_x_19", "Küçük haritayı gizle / göster")),
                    new KeyRow(new[] { Loc.T("depot.settings.keys_x_20", "Shift"), "K" }, Loc.T("depot.settings.keys_x_21", "Küçük haritanın boyu (haritadaki − + ile aynı)")),
                    new KeyRow(new[] { "T" }, Loc.T("depot.settings.keys_x_22", "Talim Sahası paneli (yalnız talim haritasında)")),
                    new KeyRow(new[] { "F" }, Loc.T("depot.settings.keys_x_23", "Bütün arayüzü gizle / göster")),
                    new KeyRow(new[] { "G" }, Loc.T("depot.settings.keys_x_24", "Sesi kapat / aç")),
                };
                /// <summary>
                /// Footnote under the shortcut list, stating that the bindings cannot be changed
                /// yet.
                /// </summary>
                public static string Note => Loc.T("depot.settings.note", "Kısayollar şimdilik değiştirilemiyor; ayarlar bölümü ileride genişleyecek.");
            }

            // ------------------------------------------------------------------------
            // Market, both sets of supplies
            // ------------------------------------------------------------------------

            public static class Market
            {
                /// <summary>
                /// Introductory line for the market tab.
                /// </summary>
                public static string Note => Loc.T("depot.market.note", "Evin sattığı her şey burada. Oyuncu pazarı sırada.");
                public static string Ammo => Loc.T("depot.market.ammo", "Cephane");
                /// <summary>
                /// Section heading for laser ammunition; the key numbers are part of the fallback
                /// text, not parameters.
                /// </summary>
                public static string Lasers => Loc.T("depot.market.lasers", "Lazer cephanesi — tuş 1–4 seçer, 5 bir L5 salvosu atar; her atış lazer seviyesi kadar mermi");
                /// <summary>
                /// The multiplier is a damage factor, scaled by 100 and passed to Fixed with 0 as
                /// its second argument, so 1.5 becomes 150 before it reaches the percent
                /// placeholder; held and price arrive preformatted.
                /// </summary>
                public static string LaserLine(double multiplier, string held, string price) => Loc.F("depot.market.laserLine", "Hasar %{{multiplier}} · Elde {{held}} · {{price}} ★ / adet", ("multiplier", Fixed(multiplier * 100d, 0)), ("held", held), ("price", price));
                /// <summary>
                /// Uses the same scaling as LaserLine, but replaces the price with a note that this
                /// ammo comes only from special missions.
                /// </summary>
                public static string LaserNotSold(double multiplier, string held) => Loc.F("depot.market.laserNotSold", "Hasar %{{multiplier}} · Elde {{held}} · Satılmaz: özel görevlerden kazanılır", ("multiplier", Fixed(multiplier * 100d, 0)), ("held", held));
                public static string LaserMissions => Loc.T("depot.market.laserMissions", "Özel görev");
                public static string Gear => Loc.T("depot.market.gear", "Ek modüller — tuş 0, 6–9");
                public static string Held => Loc.T("depot.market.held", "Elde");
                public static string NotSold => Loc.T("depot.market.notSold", "Satılmaz");
                public static string FromMissions => Loc.T("depot.market.fromMissions", "Özel görevlerden kazanılır");
                /// <summary>
                /// LaserDamage and LaserDrain use the same ×100 scaling as LaserLine; the drain
                /// form describes ammo that pulls shield and deals no damage.
                /// </summary>
                public static string LaserDamage(double multiplier) => Loc.F("depot.market.laserDamage", "Hasar %{{multiplier}}", ("multiplier", Fixed(multiplier * 100d, 0)));
                public static string LaserDrain(double multiplier) => Loc.F("depot.market.laserDrain", "Kalkan çeker %{{multiplier}} · hasar vermez", ("multiplier", Fixed(multiplier * 100d, 0)));
                public static string Each(string price) => Loc.F("depot.market.each", "{{price}} ★ / adet", ("price", price));
                /// <summary>
                /// The key is a string, so a digit or a letter can be shown after the same prefix.
                /// </summary>
                public static string Key(string key) => Loc.F("depot.market.key", "Tuş {{key}}", ("key", key));

                public static string Crystal => Loc.T("depot.market.crystal", "Kristal");
                public static string CrystalEffect => Loc.T("depot.market.crystalEffect", "Yıldız Portalı çevirmeleri için");
                /// <summary>
                /// The cost is preformatted text shown as the crystal price of one portal spin.
                /// </summary>
                public static string CrystalSpin(string cost) => Loc.F("depot.market.crystalSpin", "Bir çevirme {{cost}} Kristal", ("cost", cost));
            }

            // ------------------------------------------------------------------------
            // The Help page: mob table, module source table
            // ------------------------------------------------------------------------

            public static class Atlas
            {
                /// <summary>
                /// Title of the help page; the notes below it describe tables read from game data.
                /// </summary>
                public static string Title => Loc.T("depot.atlas.title", "Yardım — haritalar ve malzemeler");
                public static string Note => Loc.T("depot.atlas.note", "Bu sayfa oyunun kendi tablolarından okunur; oranlar değişirse burası da değişir.");
                public static string MapsTitle => Loc.T("depot.atlas.mapsTitle", "Haritalar, yaratıklar ve düşen malzemeler");
                /// <summary>
                /// Holds only fixed prose; the Arch and Rex strength factors are part of the text,
                /// not parameters.
                /// </summary>
                public static string MapsNote => Loc.T("depot.atlas.mapsNote", "Her yaratık en az 1 malzeme düşürür; bir kasa tek çeşit malzeme taşır. Arch 2 kat, Rex 3 kat güçlüdür.");
                /// <summary>
                /// Only a positive number adds the numbered prefix; 0 or a negative value returns
                /// the label alone, for maps without a number.
                /// </summary>
                public static string MapName(string label, int number) => number > 0 ? Loc.F("depot.atlas.mapName", "Harita {{number}} · {{label}}", ("number", number), ("label", label)) : label;
                public static string Pvp => Loc.T("depot.atlas.pvp", "PvP koridoru — yaratık yok, malzeme düşmez");
                public static string Creatures => Loc.T("depot.atlas.creatures", "Yaratıklar");
                public static string Drops => Loc.T("depot.atlas.drops", "Düşen malzemeler");
                public static string None => Loc.T("depot.atlas.none", "Yok");
                // Not a translatable sentence: a number and a symbol.
                public static string Count(double n) => "×" + StringsExtra.Js(n);
                /// <summary>
                /// Chance is a fraction scaled to a whole percent with Math.Round, which rounds
                /// halves to even: chance 0.125 gives 12.5 and then 12. Exact equality of min and
                /// max picks the single-count form, so (0.35, 2, 2) shows one amount of 2, while
                /// (0.35, 1, 3) shows the range 1–3. The percent placeholder is named Math in both
                /// templates.
                /// </summary>
                public static string Chance(double chance, double min, double max) =>
                    min == max
                        ? Loc.F("depot.atlas.chance", "%{{Math}} · {{min}} adet", ("Math", StringsExtra.Js(Math.Round(chance * 100d))), ("min", StringsExtra.Js(min)))
                        : Loc.F("depot.atlas.chance_x", "%{{Math}} · {{min}}–{{max}} adet", ("Math", StringsExtra.Js(Math.Round(chance * 100d))), ("min", StringsExtra.Js(min)), ("max", StringsExtra.Js(max)));
                /// <summary>
                /// The number of escorts is passed as an int and placed into the sentence as is.
                /// </summary>
                public static string Escorts(int n) => Loc.F("depot.atlas.escorts", "Zektor ilk vurulduğunda {{n}} Kızıl Avcı çıkarır", ("n", n));
                public static string Boss => Loc.T("depot.atlas.boss", "BOSS");
                public static string MaterialsTitle => Loc.T("depot.atlas.materialsTitle", "Hangi malzeme nereden düşer");
                public static string ZektorTitle => Loc.T("depot.atlas.zektorTitle", "Zektor ganimeti");
                /// <summary>
                /// Explains that this boss's loot is split among the damage dealers and nearby
                /// group members and goes straight to the ship hold.
                /// </summary>
                public static string ZektorNote => Loc.T("depot.atlas.zektorNote", "Zektor kasa bırakmaz: yığın, ona hasar veren herkese ve yakındaki grup arkadaşlarına eşit bölünür, doğrudan gemi deposuna gelir; gemi deposu doluysa kalanı pilot deposuna gider.");
                /// <summary>
                /// Joins the two ends with an en dash and no lookup; unlike Chance it does not
                /// collapse equal ends, so both always appear.
                /// </summary>
                public static string Range(double min, double max) => StringsExtra.Js(min) + "–" + StringsExtra.Js(max);
                public static string RulesTitle => Loc.T("depot.atlas.rulesTitle", "Bilmen gerekenler");
                /// <summary>
                /// A new array of four tips is built on every read, each through its own Loc.T
                /// call, in the order they are listed.
                /// </summary>
                public static string[] Tips => new[]
                    {
                 Loc.T("depot.atlas.tips", "Malzeme gemi deposuna (en fazla 3.000 birim) toplanır; kendi ırkının üssünde Depoya aktar ile pilot deposuna geçer."),
                 Loc.T("depot.atlas.tips_x", "Gemin düşerse gemi deposundaki her malzemenin dörtte biri kaybolur; pilot deposu hiç etkilenmez."),
                 Loc.T("depot.atlas.tips_x_2", "Ana modül birleştirmede malzeme önce gemi deposundan, yetmezse pilot deposundan düşülür."),
                 Loc.T("depot.atlas.tips_x_3", "Modüller deneyim almaz; bir modülün sonraki seviyesinin malzemesi tamamlanınca Birleştirme'de dilediğin modülü yükseltirsin."),
                    };

                /// <summary>
                /// Maps creature ids to a size word; the keys are ids, and the "escort" entry
                /// covers the escorts that Escorts mentions.
                /// </summary>
                public static readonly IReadOnlyDictionary<string, string> Sizes = LocTables.Map("depot.atlas.sizes", new Dictionary<string, string>
                {
                    ["skorax"] = "küçük",
                    ["zoraks"] = "küçük",
                    ["kryzox"] = "küçük",
                    ["volterix"] = "küçük",
                    ["xenorith"] = "küçük",
                    ["karnoks"] = "orta",
                    ["raxion"] = "orta",
                    ["mextron"] = "orta",
                    ["volkrox"] = "orta",
                    ["zektor"] = "büyük",
                    ["gorgonax"] = "büyük",
                    ["noxaris"] = "büyük",
                    ["escort"] = "küçük",
                });
                /// <summary>
                /// The empty-string key sits beside "arch" and "rex" and labels the plain form with
                /// its map; a lookup must use exactly these three keys.
                /// </summary>
                public static readonly IReadOnlyDictionary<string, string> ZektorForms = LocTables.Map("depot.atlas.zektorForms", new Dictionary<string, string>
                {
                    [""] = "Zektor · Harita 6",
                    ["arch"] = "Arch Zektor · Z-1",
                    ["rex"] = "Rex Zektor · Z-2",
                });
            }


            /// <summary>
            /// The module lists under the hangar.
            /// </summary>
            public static partial class Pieces
            {
                /// <summary>
                /// Heading for the weapon module list, shown for every ship.
                /// </summary>
                public static string Weapons => Loc.T("depot.pieces.weapons", "Silah modülleri — her gemide, vurdukları hasarla büyür");
                /// <summary>
                /// The ship class name is passed in already localised and shown after the heading.
                /// </summary>
                public static string ClassRack(string shipClass) => Loc.F("depot.pieces.classRack", "Ana modüller — {{shipClass}}", ("shipClass", shipClass));
                /// <summary>
                /// fitted and slots are shown as a pair, for example 2 and 3 give 2/3 after the
                /// class name.
                /// </summary>
                public static string SlotsRack(string shipClass, int fitted, int slots) => Loc.F("depot.pieces.slotsRack", "Gemi — aktif modül yuvaları ({{shipClass}}) {{fitted}}/{{slots}}", ("shipClass", shipClass), ("fitted", fitted), ("slots", slots));
                /// <summary>
                /// The count is the number of modules currently stored, passed as an int.
                /// </summary>
                public static string DepotRack(int count) => Loc.F("depot.pieces.depotRack", "Modül deposu — {{count}} modül", ("count", count));
                /// <summary>
                /// Shown in place of the depot list when it holds no modules.
                /// </summary>
                public static string DepotEmpty => Loc.T("depot.pieces.depotEmpty", "Depoda modül yok. Çıkardığın, ürettiğin ve satın aldığın modüller buraya gelir.");
                public static string SlotName(int slot) => Loc.F("depot.pieces.slotName", "Yuva {{slot}}", ("slot", slot));
                /// <summary>
                /// The slot number says which slot a swap fills, matching the numbering of
                /// SlotName.
                /// </summary>
                public static string Swap(int slot) => Loc.F("depot.pieces.swap", "Değiştir (Yuva {{slot}})", ("slot", slot));
                /// <summary>
                /// Holds the fitting rules only as prose: three active slots, one of each module,
                /// at most three held, and changes made only in the sanctuary.
                /// </summary>
                public static string HangarNote => Loc.T("depot.pieces.hangarNote", "Gemide 3 aktif yuva var; her modülden yalnızca 1 tanesi takılır. Çıkardığın modül depoya iner, depodan Tak dediğinde boş yuvaya yerleşir; aynı modül zaten takılıysa onun yerine geçer. Her modülden en fazla 3 adet tutabilirsin. Modüller deneyim almaz: sonraki seviyenin malzemesi tamamlanınca Birleştirme'de dilediğin modülü (takılı ya da depoda) bir üst seviyeye çıkarırsın. Takıp çıkarmak için sığınakta olmalısın.");
                /// <summary>
                /// Uses string.Format with no lookup key, so count 2 and cap 3 yield 2/3 in every
                /// language.
                /// </summary>
                public static string Owned(int count, int cap) => string.Format("{0}/{1}", count, cap);
                public static string Empty => Loc.T("depot.pieces.empty", "Boş yuva");
                public static string EmptyHint => Loc.T("depot.pieces.emptyHint", "Depodan bir modül tak");
                public static string Fitted => Loc.T("depot.pieces.fitted", "Takılı");
                public static string Stored => Loc.T("depot.pieces.stored", "Depoda");
                /// <summary>
                /// Ready, Waiting and Maxed are the three upgrade states a module row can show.
                /// </summary>
                public static string Ready => Loc.T("depot.pieces.ready", "Malzeme tamam — yükseltilebilir");
                public static string Waiting => Loc.T("depot.pieces.waiting", "Sonraki seviye için malzeme eksik");
                public static string Maxed => Loc.T("depot.pieces.maxed", "Azami seviye");
                /// <summary>
                /// Action captions for the fit and remove buttons.
                /// </summary>
                public static string Fit => Loc.T("depot.pieces.fit", "Tak");
                public static string Unfit => Loc.T("depot.pieces.unfit", "Çıkar");
            }
        }
    }
}
