/*
 * Supplies the UI's display text for the material depot, perks, session journal, drill arena,
 * daily rewards and leaderboards, the player bazaar, and clan browsing, grouped as nested static
 * classes under Strings. Each entry pairs a dotted lookup key with Turkish text and hands both to
 * Loc.T, or to Loc.F together with named values for the {{name}} placeholders in that text.
 * Expression-bodied properties run their Loc call on every read. The static readonly tables go
 * through LocTables.Map only once, when their class is first initialized. Some members take values
 * already formatted as strings; others pass ints straight through or format numbers with
 * Thousands, Fixed or StringsExtra.Count.
 */
#nullable disable
using System;
using System.Collections.Generic;
using Norrerel.Client.Core;

namespace Norrerel.Client.UI
{
    public static partial class Strings
    {
        public static partial class Depot
        {
            public static partial class Materials
            {
                /// <summary>
                /// The held amount arrives already as a string, so any formatting it needs is done
                /// by the caller. The tuple name "held" must stay identical to the {{held}}
                /// placeholder whenever the template is edited.
                /// </summary>
                public static string Depot(string held)
                {
                    return Loc.F("depot.materials.depot", "Pilot deposu — {{held}} malzeme", ("held", held));
                }

                /// <summary>
                /// The ship hold and the pilot depot use separate keys so each empty panel can show
                /// its own message.
                /// </summary>
                public static string HoldEmpty => Loc.T("depot.materials.holdEmpty", "Gemi deposu boş.");
                public static string DepotEmpty => Loc.T("depot.materials.depotEmpty", "Pilot deposu boş.");

                public static string Stow => Loc.T("depot.materials.stow", "Depoya aktar");

                /// <summary>
                /// The long explanation stays one literal under a single key. The numbers inside
                /// it, such as 3000, a quarter, and maps 1 and 7, are only words here; no code in
                /// this class reads them.
                /// </summary>
                public static string Note => Loc.T("depot.materials.note",
                    "Malzemeler yalnızca öldürdüğün yaratığın kargosundan çıkar ve önce gemi deposuna girer (en fazla 3000). Kargonun malzemelerinin hepsi sığmıyorsa kargo alınmaz, yerde kalır. Gemi patlarsa gemi deposundaki her malzemenin dörtte biri kaybolur. Kendi ırkının üssünde (1. ve 7. harita) “Depoya aktar” ile pilot deposuna taşınır; pilot deposu sınırsızdır ve hiç kaybolmaz.");
            }

            /// <summary>
            /// Perk labels that take raw ints. Any plus sign and the percent sign are part of each
            /// template, so callers pass bare magnitudes.
            /// </summary>
            public static class Perks
            {
                /// <summary>
                /// Passes the int unformatted, unlike Drill.Sheet, which routes its numbers through
                /// Thousands.
                /// </summary>
                public static string Magnet(int units)
                {
                    return Loc.F("depot.perks.magnet", "+{{units}} ganimet mıknatısı", ("units", units));
                }

                /// <summary>
                /// The template puts % before the number, as Turkish writes percentages, so the
                /// caller passes the bare figure; for example, Payout(15) supplies 15, not "15%".
                /// </summary>
                public static string Payout(int percent)
                {
                    return Loc.F("depot.perks.payout", "+%{{percent}} kazanç", ("percent", percent));
                }

                /// <summary>
                /// FasterRockets and SlowerRockets use the same placeholder name under different
                /// keys, and neither template has a sign. The direction therefore comes from which
                /// method is called, not from the sign of the number.
                /// </summary>
                public static string FasterRockets(int percent)
                {
                    return Loc.F("depot.perks.fasterRockets", "%{{percent}} hızlı roket", ("percent", percent));
                }

                public static string SlowerRockets(int percent)
                {
                    return Loc.F("depot.perks.slowerRockets", "%{{percent}} yavaş roket", ("percent", percent));
                }
            }
        }

        /// <summary>
        /// Session journal labels. Launch includes the "(L)" key hint in its text, which is why it
        /// is separate from Title.
        /// </summary>
        public static class Journal
        {
            public static string Title => Loc.T("journal.title", "Günlük");
            public static string Launch => Loc.T("journal.launch", "Günlük (L)");
            public static string Empty => Loc.T("journal.empty", "Henüz kayıt yok");

            public static string Hint => Loc.T("journal.hint",
                "Bu oturumun son 50 olayı. Kaydedilmez; çıkışta silinir.");
        }

        /// <summary>
        /// Drill arena strings: fixed labels for the setup panel, formatters for the live
        /// measurement board (Sheet, Clock, StandingOf), and the start and clear notices.
        /// </summary>
        public static class Drill
        {
            public static string Title => Loc.T("drill.title", "Talim Sahası");
            public static string Launch => Loc.T("drill.launch", "Talim");
            public static string Close => Loc.T("drill.close", "Kapat");

            public static string ArenaOnly => Loc.T("drill.arenaOnly",
                "Talim düzeni yalnızca Talim Sahası’nda kurulur — üssün güneyindeki geçitten in.");

            public static string Hint => Loc.T("drill.hint",
                "Rakipleri ve onları uçuran pilotun seviyesini seç, başlat. Rakipler gerçek oyuncu gibi dövüşür: kalkan, roket, sınıf yetenekleri. Buradaki hiçbir şey ödeme yapmaz.");

            public static string Roster => Loc.T("drill.roster", "Rakip gemiler");

            /// <summary>
            /// Both counts go in as ints; for example, Total(4, 8) supplies 4 for count and 8 for
            /// max in "Toplam {{count}} / {{max}}".
            /// </summary>
            public static string Total(int count, int max)
            {
                return Loc.F("drill.total", "Toplam {{count}} / {{max}}",
                    ("count", count), ("max", max));
            }

            public static string Respawn => Loc.T("drill.respawn", "Düşenler geri gelsin");

            public static string RespawnNote => Loc.T("drill.respawnNote",
                "Kapalıyken tek dalga: saha temizlenince süre durur.");

            public static string Start => Loc.T("drill.start", "Başlat");
            public static string Restart => Loc.T("drill.restart", "Yeniden kur");
            public static string Clear => Loc.T("drill.clear", "Sahayı boşalt");
            public static string Empty => Loc.T("drill.empty", "Sahada kimse yok.");

            /// <summary>
            /// Labels for choosing the opponent pilot's level. LevelShort and Estimate format the
            /// numbers shown beside that choice.
            /// </summary>
            public static class Pilot
            {
                public static string Title => Loc.T("drill.pilot.title", "Rakip pilot");
                public static string Level => Loc.T("drill.pilot.level", "Pilot seviyesi");
                public static string Weapon => Loc.T("drill.pilot.weapon", "Lazer / roket modülü");
                public static string Kit => Loc.T("drill.pilot.kit", "Sınıf modülleri");
                public static string Mine => Loc.T("drill.pilot.mine", "Hepsi benim seviyem");

                public static string MineTip => Loc.T("drill.pilot.mineTip",
                    "Bütün rakiplerin seviyesini senin pilot seviyene eşitler.");

                /// <summary>
                /// Short form for tight spaces; for example, LevelShort(12) supplies 12 for "Sv
                /// {{level}}".
                /// </summary>
                public static string LevelShort(int level)
                {
                    return Loc.F("drill.pilot.levelShort", "Sv {{level}}", ("level", level));
                }

                public static string LevelTip => Loc.T("drill.pilot.levelTip",
                    "Rakip pilotun seviyesi. Silah ve sınıf modülleri bu seviyeye göre tahmin edilir.");

                /// <summary>
                /// Both estimates arrive as ints already worked out by the caller. This method only
                /// places them into the weapon and kit placeholders.
                /// </summary>
                public static string Estimate(int weapon, int kit)
                {
                    return Loc.F("drill.pilot.estimate", "lazer/roket {{weapon}} · sınıf {{kit}}",
                        ("weapon", weapon), ("kit", kit));
                }
            }

            /// <summary>
            /// Row captions only. None of them takes an argument, so each value is rendered
            /// separately next to its caption.
            /// </summary>
            public static class Board
            {
                public static string Title => Loc.T("drill.board.title", "Ölçüm");
                public static string Dealt => Loc.T("drill.board.dealt", "Verilen hasar");
                public static string Taken => Loc.T("drill.board.taken", "Alınan hasar");
                public static string Dps => Loc.T("drill.board.dps", "Saniyede verilen");
                public static string Incoming => Loc.T("drill.board.incoming", "Saniyede alınan");
                public static string Accuracy => Loc.T("drill.board.accuracy", "İsabet");
                public static string Kills => Loc.T("drill.board.kills", "İmha");
                public static string Deaths => Loc.T("drill.board.deaths", "Kayıp");
                public static string Elapsed => Loc.T("drill.board.elapsed", "Süre");
                public static string Standing => Loc.T("drill.board.standing", "Ayakta");
                public static string Idle => Loc.T("drill.board.idle", "Talim kurulmadı.");
            }

            /// <summary>
            /// Each double goes through Thousands before it reaches Loc.F, so the template receives
            /// strings. To change how a value is formatted, change that call, not the template.
            /// </summary>
            public static string Sheet(double hull, double shield, double damage)
            {
                return Loc.F("drill.sheet", "can {{hull}} · kalkan {{shield}} · atış {{damage}}",
                    ("hull", Thousands(hull)), ("shield", Thousands(shield)), ("damage", Thousands(damage)));
            }

            /// <summary>
            /// Turns a count of seconds into minutes and seconds, each padded to two digits by the
            /// "00" pattern. Minutes never roll over into hours, so in a long session the first
            /// field keeps growing.
            /// </summary>
            public static string Clock(double seconds)
            {
                // Floor drops the fraction instead of rounding, and Max clamps negative results to
                // zero. For example, 125.9 becomes 125, and -3.2 floors to -4, which is then
                // clamped to 0.
                var value = Math.Max(0L, (long)Math.Floor(seconds));
                // Integer division and remainder split the total: 125 gives 125 / 60 = 2 and 125 %
                // 60 = 5, shown as "02:05", while 3725 gives "62:05". The placeholder names arg0
                // and arg1 must match the tuple names.
                return Loc.F("drill.clock", "{{arg0}}:{{arg1}}", ("arg0", (value / 60L).ToString("00", Inv)), ("arg1", (value % 60L).ToString("00", Inv)));
            }

            /// <summary>
            /// Builds its text with string.Format directly instead of Loc, so this pattern has no
            /// key; for example, StandingOf(3, 8) returns "3 / 8".
            /// </summary>
            public static string StandingOf(int alive, int total)
            {
                return string.Format("{0} / {1}", alive, total);
            }

            /// <summary>
            /// The seconds go through Fixed with a second argument of 1 instead of through Clock.
            /// This notice therefore shows plain seconds rather than minutes and seconds.
            /// </summary>
            public static string Cleared(double seconds)
            {
                return Loc.F("drill.cleared", "Saha temizlendi — {{seconds}} sn",
                    ("seconds", Fixed(seconds, 1)));
            }

            /// <summary>
            /// The count goes in as a raw int, the same way Total receives its values.
            /// </summary>
            public static string Started(int count)
            {
                return Loc.F("drill.started", "Talim başladı: {{count}} rakip", ("count", count));
            }

            public static string Stopped => Loc.T("drill.stopped", "Saha boşaltıldı");
        }

        /// <summary>
        /// Strings for daily login rewards, daily and weekly tasks, titles, achievements and
        /// leaderboards. The board helpers switch on a kind string, and MissionPages is a lookup
        /// table built once.
        /// </summary>
        public static class Retention
        {
            public static string DailyTitle => Loc.T("retention.dailyTitle", "Günlük giriş ödülü");

            /// <summary>
            /// DailyReady and DailyTaken both take the streak day as an int and place it before the
            /// "." that Turkish uses for ordinals, so the caller passes 3, not "3rd".
            /// </summary>
            public static string DailyReady(int day)
            {
                return Loc.F("retention.dailyReady", "Bugünün ödülü hazır: {{day}}. gün. Her gün al, seri bozulmasın.", ("day", day));
            }

            public static string DailyTaken(int day)
            {
                return Loc.F("retention.dailyTaken", "Bugünün ödülünü aldın ({{day}}. gün). Yarın tekrar gel.", ("day", day));
            }

            /// <summary>
            /// Same day placeholder as the two messages above, in a short standalone form; for
            /// example, Day(5) supplies 5 for "{{day}}. gün".
            /// </summary>
            public static string Day(int day) => Loc.F("retention.day", "{{day}}. gün", ("day", day));
            public static string Claim => Loc.T("retention.claim", "Ödülü al");
            public static string ComeBack => Loc.T("retention.comeBack", "Yarın gel");
            public static string Taken => Loc.T("retention.taken", "Alındı");

            public static string DailyTasks => Loc.T("retention.dailyTasks", "Günlük görevler");
            public static string WeeklyTasks => Loc.T("retention.weeklyTasks", "Haftalık görevler");
            public static string DayResets => Loc.T("retention.dayResets", "Gece yarısı (TSİ) yenilenir.");
            public static string WeekResets => Loc.T("retention.weekResets", "Pazartesi gece yarısı (TSİ) yenilenir.");

            public static string DailyNote => Loc.T("retention.dailyNote",
                "Günlük ödül 7 günlük bir seridir; bir gün kaçırırsan 1. günden başlar. Görevler sayılırken yaratık, düşman pilot (bot değil), toplanan malzeme ve panodan bitirilen görevler sayılır.");

            public static string TitlesTitle => Loc.T("retention.titlesTitle", "Ünvanların");

            public static string NoTitles => Loc.T("retention.noTitles",
                "Henüz ünvanın yok; bazı başarılar ünvan verir.");

            public static string NoTitle => Loc.T("retention.noTitle", "Ünvan yok");
            public static string Wear => Loc.T("retention.wear", "Kullan");
            public static string Worn => Loc.T("retention.worn", "Kullanılıyor");

            public static string AchievementsTitle => Loc.T("retention.achievementsTitle", "Başarılar");

            public static string TitleReward(string title)
            {
                return Loc.F("retention.titleReward", "Ünvan: {{title}}", ("title", title));
            }

            public static string TitlesNote => Loc.T("retention.titlesNote",
                "Bir başarıya ulaşınca ödülünü buradan al; ünvan veren başarılar ünvanı açar. Kullandığın ünvan profilinde görünür.");

            /// <summary>
            /// Maps a leaderboard kind to its caption. Each case uses a distinct key, with the
            /// later ones suffixed _x, _x_2 and so on.
            /// </summary>
            public static string BoardName(string kind)
            {
                switch (kind)
                {
                    case "creatures": return Loc.T("retention.boardName", "Yaratık");
                    case "pvp": return Loc.T("retention.boardName_x", "PvP");
                    case "clans": return Loc.T("retention.boardName_x_2", "Birlik");
                    case "war": return Loc.T("retention.boardName_x_3", "Birlik Savaşı");
                    // Any kind other than the four listed, including null or an unexpected string,
                    // ends up here and gets the level-board caption.
                    default: return Loc.T("retention.boardName_x_4", "Seviye");
                }
            }

            /// <summary>
            /// Formats one leaderboard row's figures for the same kinds as BoardName, sending both
            /// numbers through StringsExtra.Count. Going by the templates, extra is a level for
            /// creatures and pvp and a member count for clans and war.
            /// </summary>
            public static string BoardValue(string kind, double value, double extra)
            {
                switch (kind)
                {
                    case "creatures":
                        return Loc.F("retention.boardValue", "{{value}} yaratık · Sv {{extra}}", ("value", StringsExtra.Count(value)), ("extra", StringsExtra.Count(extra)));
                    case "pvp":
                        return Loc.F("retention.boardValue_x", "{{value}} pilot · Sv {{extra}}", ("value", StringsExtra.Count(value)), ("extra", StringsExtra.Count(extra)));
                    case "clans":
                        return Loc.F("retention.boardValue_x_2", "Seviye {{value}} · {{extra}} üye", ("value", StringsExtra.Count(value)), ("extra", StringsExtra.Count(extra)));
                    case "war":
                        return Loc.F("retention.boardValue_x_3", "{{value}} puan bu hafta · {{extra}} üye", ("value", StringsExtra.Count(value)), ("extra", StringsExtra.Count(extra)));
                    // extra is not used in this branch, so on the level board only value reaches
                    // the text.
                    default:
                        return Loc.F("retention.boardValue_x_4", "Seviye {{value}}", ("value", StringsExtra.Count(value)));
                }
            }

            public static string Loading => Loc.T("retention.loading", "Yükleniyor…");

            public static string BoardEmpty => Loc.T("retention.boardEmpty", "Bu sıralamada henüz kimse yok.");

            public static string BoardNote => Loc.T("retention.boardNote", "İlk 50 gösterilir; sıralama dakikada bir yenilenir.");

            /// <summary>
            /// The place arrives as a string, so the caller decides how it is formatted. The
            /// template adds the ordinal dot after it.
            /// </summary>
            public static string YourPlace(string place)
            {
                return Loc.F("retention.yourPlace", "Sen bu sıralamada {{place}}. sıradasın.", ("place", place));
            }

            public static string DailyReminder => Loc.T("retention.dailyReminder", "Günlük ödülün hazır: Menü → Görevler → Günlük.");

            /// <summary>
            /// Built once during type initialization by passing a map of page ids to captions
            /// through LocTables.Map. Unlike the properties above, every later read returns that
            /// same instance and does not call Loc again.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, string> MissionPages = LocTables.Map("retention.missionPages", new Dictionary<string, string>
            {
                ["board"] = "Görev Panosu",
                ["daily"] = "Günlük"
            });
        }

        /// <summary>
        /// Strings for the player market: fixed labels, formatters, Refusal for mapping string
        /// codes to messages, and two lookup tables for page tabs and item kinds.
        /// </summary>
        public static class Bazaar
        {
            public static string Note => Loc.T("bazaar.note", "Pilotların pazarı: alım satım Kristal ile. Satıştan %5 komisyon kesilir; ilanlar 48 saat açık kalır.");
            public static string Empty => Loc.T("bazaar.empty", "Şu an satışta bir şey yok.");
            public static string PickOne => Loc.T("bazaar.pickOne", "Ayrıntısı için soldan bir ilan seç.");
            public static string PickToSell => Loc.T("bazaar.pickToSell", "Satmak için soldan bir eşya seç.");
            public static string NothingToSell => Loc.T("bazaar.nothingToSell", "Satılabilecek bir şeyin yok. Gemiye takılı ana modül parçaları satılamaz; önce çıkar.");
            public static string NoneOfMine => Loc.T("bazaar.noneOfMine", "Açık ilanın yok.");
            public static string Buy => Loc.T("bazaar.buy", "Satın al");
            public static string List => Loc.T("bazaar.list", "Pazara koy");
            public static string Withdraw => Loc.T("bazaar.withdraw", "Geri al");
            public static string NotEnough => Loc.T("bazaar.notEnough", "Yeterli Kristal yok.");
            public static string PriceLabel => Loc.T("bazaar.priceLabel", "Fiyat (Kristal)");
            public static string PriceHint => Loc.T("bazaar.priceHint", "Örn. 250");
            public static string Expired => Loc.T("bazaar.expired", "süresi doldu");

            /// <summary>
            /// Most of these formatters take strings rather than numbers, so digit grouping is the
            /// caller's job. Full is the only one that takes an int.
            /// </summary>
            public static string LevelGate(string level) => Loc.F("bazaar.levelGate", "Pazar {{level}}. seviyede açılır.", ("level", level));
            public static string Waiting(string count) => Loc.F("bazaar.waiting", "Pazardan sana gelen {{count}} teslimat var; birkaç saniye içinde hesabına geçer.", ("count", count));
            /// <summary>
            /// Plain concatenation with no key, so this label never goes through Loc; for example,
            /// Price("250") returns "250 Kristal".
            /// </summary>
            public static string Price(string crystal) => crystal + " Kristal";
            public static string YouGet(string crystal) => Loc.F("bazaar.youGet", "Satılırsa eline {{crystal}} Kristal geçer (komisyon düşüldü).", ("crystal", crystal));
            /// <summary>
            /// Percent and hours are both inserted as strings. The price range of 1 to 1.000.000 is
            /// fixed text in the template, not a parameter.
            /// </summary>
            public static string FeeNote(string percent, string hours) => Loc.F("bazaar.feeNote", "Fiyat 1 ile 1.000.000 Kristal arası olmalı. Satıştan %{{percent}} kesilir; ilan {{hours}} saat açık kalır.", ("percent", percent), ("hours", hours));
            /// <summary>
            /// max is passed as a raw int into the open-listing limit message.
            /// </summary>
            public static string Full(int max) => Loc.F("bazaar.full", "En fazla {{max}} açık ilanın olabilir. Birini geri al ya da satılmasını bekle.", ("max", max));
            public static string CountLabel(string have) => Loc.F("bazaar.countLabel", "Adet (elinde {{have}})", ("have", have));
            public static string SellerIs(string name) => Loc.F("bazaar.sellerIs", "Satıcı: {{name}}", ("name", name));
            public static string Level(string level) => Loc.F("bazaar.level", "Sv {{level}}", ("level", level));
            public static string Hours(string hours) => Loc.F("bazaar.hours", "{{hours}} sa kaldı", ("hours", hours));
            public static string Minutes(string minutes) => Loc.F("bazaar.minutes", "{{minutes}} dk kaldı", ("minutes", minutes));

            /// <summary>
            /// Turns a hyphenated code into a message by exact, case-sensitive string matching. Any
            /// other code, including null, gets the generic refusal at the bottom.
            /// </summary>
            public static string Refusal(string code)
            {
                switch (code)
                {
                    // The level and the listing limit appear in these two messages as fixed text,
                    // whereas LevelGate and Full take them as arguments.
                    case "level-too-low": return Loc.T("bazaar.refusal_level_too_low", "Pazar 10. seviyede açılır.");
                    case "market-full": return Loc.T("bazaar.refusal_market_full", "En fazla 10 açık ilanın olabilir.");
                    case "market-gone": return Loc.T("bazaar.refusal_market_gone", "Bu ilan artık yok (satıldı ya da süresi doldu).");
                    case "own-listing": return Loc.T("bazaar.refusal_own_listing", "Kendi ilanını satın alamazsın.");
                    case "not-enough-crystal": return Loc.T("bazaar.refusal_not_enough_crystal", "Yeterli Kristal yok.");
                    case "already-owned": return Loc.T("bazaar.refusal_already_owned", "Bu zaten sende var.");
                    case "piece-cap": return Loc.T("bazaar.refusal_piece_cap", "Bu parçadan en fazla 3 tane taşıyabilirsin.");
                    case "needs-design": return Loc.T("bazaar.refusal_needs_design", "Bu renk için önce kostümünün sende olması gerekir.");
                    case "fitted": return Loc.T("bazaar.refusal_fitted", "Takılı parça satılamaz; önce gemiden çıkar.");
                    case "not-owned": return Loc.T("bazaar.refusal_not_owned", "Bu eşya sende yok.");
                    case "bad-quantity": return Loc.T("bazaar.refusal_bad_quantity", "Fiyat ya da adet geçersiz.");
                    case "market-unavailable": return Loc.T("bazaar.refusal_market_unavailable", "Pazar şu an kullanılamıyor.");
                    // The key without a suffix is the catch-all. A new code needs its own case and
                    // key above this line.
                    default: return Loc.T("bazaar.refusal", "Pazar isteği reddedildi.");
                }
            }

            /// <summary>
            /// Tab captions keyed by page id, built once through LocTables.Map, the same way as
            /// MissionPages.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, string> Pages = LocTables.Map("bazaar.pages", new Dictionary<string, string>
            {
                ["buy"] = "Satın Al", ["sell"] = "Sat", ["mine"] = "İlanlarım",
            });
            /// <summary>
            /// Filter captions keyed by item kind. There is an "all" entry alongside the four
            /// kinds, and each is built once.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, string> Kinds = LocTables.Map("bazaar.kinds", new Dictionary<string, string>
            {
                ["all"] = "Hepsi", ["module"] = "Ek Modül", ["piece"] = "Ana Modül Parçası",
                ["material"] = "Malzeme", ["skin"] = "Görünüm",
            });
        }

        public static partial class Clan
        {
            /// <summary>
            /// Clan labels for searching, applying and creating. All of them are parameterless
            /// except CreateIntro and CreateFor, which take strings that are already formatted.
            /// </summary>
            public static string SearchHint => Loc.T("clan.searchHint", "Birlik adı ya da kısaltması");
            public static string Search => Loc.T("clan.search", "Ara");
            public static string NoClans => Loc.T("clan.noClans", "Birlik bulunamadı.");
            public static string PickOne => Loc.T("clan.pickOne", "Ayrıntısını görmek için soldan bir birlik seç.");
            public static string About => Loc.T("clan.about", "Birlik açıklaması");
            public static string NoDescription => Loc.T("clan.noDescription", "Açıklama yazılmamış.");
            public static string AppliedTag => Loc.T("clan.appliedTag", "Başvuruldu");
            public static string YourClan => Loc.T("clan.yourClan", "Bu senin birliğin.");
            public static string AlreadyMember => Loc.T("clan.alreadyMember", "Zaten bir birliktesin; başvurmak için önce birliğinden ayrılmalısın.");
            public static string Waiting => Loc.T("clan.waiting", "Başvurun liderin ya da yardımcıların onayını bekliyor.");
            public static string OtherRace => Loc.T("clan.otherRace", "Bu birlik başka bir ırkın; yalnızca kendi ırkının birliklerine katılabilirsin.");
            public static string Full => Loc.T("clan.full", "Bu birlik dolu.");
            public static string NoteHint => Loc.T("clan.noteHint", "Başvuru notun (isteğe bağlı)");
            public static string Apply => Loc.T("clan.apply", "Başvur");
            public static string Withdraw => Loc.T("clan.withdraw", "Başvuruyu geri çek");
            public static string Detail => Loc.T("clan.detail", "Detay");
            public static string MyApplications => Loc.T("clan.myApplications", "Başvurularım");
            public static string NoApplications => Loc.T("clan.noApplications", "Bekleyen başvurun yok.");
            public static string OpenClans => Loc.T("clan.openClans", "Başvurabileceğin birlikler");
            public static string NoOpenClans => Loc.T("clan.noOpenClans", "Irkından başvurulabilecek birlik yok. Sen kurabilirsin!");
            public static string ListNote => Loc.T("clan.listNote", "Bir birliğe tıklayınca açıklaması ve başvuru düğmesi sağda açılır.");
            public static string ApplyNote => Loc.T("clan.applyNote", "Aynı anda en fazla 5 birliğe başvurabilirsin; biri seni kabul edince diğer başvuruların düşer.");

            public static string NameLabel => Loc.T("clan.nameLabel", "Birlik adı");
            /// <summary>
            /// NameHint and TagHint state length limits only as text; nothing in this class checks
            /// input against them.
            /// </summary>
            public static string NameHint => Loc.T("clan.nameHint", "3–24 karakter");
            public static string TagLabel => Loc.T("clan.tagLabel", "Kısaltma");
            public static string TagHint => Loc.T("clan.tagHint", "2–4 harf ya da rakam");
            public static string DescriptionHint => Loc.T("clan.descriptionHint", "Birliğini anlat (en fazla 300 karakter)");

            /// <summary>
            /// Level and crystal come in as strings and fill two placeholders. The "[KISA] Ad" part
            /// is literal example text in the template, not a placeholder.
            /// </summary>
            public static string CreateIntro(string level, string crystal)
            {
                return Loc.F("clan.createIntro", "Birlik kurmak için en az {{level}}. seviye ve {{crystal}} Kristal gerekir. Birliğin kendi ırkının birliği olur; kısaltman gemilerin üstünde adının önünde görünür: [KISA] Ad.", ("level", level), ("crystal", crystal));
            }

            /// <summary>
            /// Uses the same crystal placeholder name as CreateIntro but has its own key, so the
            /// button text can differ from the intro.
            /// </summary>
            public static string CreateFor(string crystal) => Loc.F("clan.createFor", "Birliği kur · {{crystal}} Kristal", ("crystal", crystal));
        }
    }
}
