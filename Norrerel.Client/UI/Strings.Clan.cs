/*
 * Supplies the Turkish fallback wording for the clan, skin and star-portal screens. Each member
 * pairs a locale key with a default sentence and passes both to T for fixed labels, or to F for
 * templates whose {{name}} placeholders are filled from the named tuples that follow. Nearly every
 * member is an expression-bodied property or method, so the locale call runs again on each read
 * and nothing is cached here; Pages is the exception, built once when the type initialises. Clan
 * members take values the caller has already turned into strings, while most StarPortal members
 * take raw numbers and format them through Thousands, Fixed or StringsExtra.Js first. A few
 * members build their text by plain interpolation and have no key at all.
 */
using System.Collections.Generic;
using Norrerel.Client.Core;
using static Norrerel.Client.Core.Loc;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// Menu labels and small formatting helpers, resolved through the locale
    /// layer.
    /// </summary>
    public static partial class Strings
    {
        public static partial class Clan
        {
            /// <summary>
            /// Both levels arrive as finished strings and go into {{need}} and {{have}} by name, so
            /// a locale can put them in either order; NeedLevel("20", "12") fills need with "20"
            /// and have with "12".
            /// </summary>
            public static string NeedLevel(string need, string have) =>
                F("clan.needLevel", "Birlik kurmak için {{need}}. seviye olmalısın (şu an {{have}}).", ("need", need), ("have", have));

            /// <summary>
            /// The shortfall is passed in already formatted; nothing here subtracts balances.
            /// </summary>
            public static string NeedCrystal(string missing) =>
                F("clan.needCrystal", "{{missing}} Kristal eksik.", ("missing", missing));

            /// <summary>
            /// Being a property that calls T, it returns whatever the locale layer gives at the
            /// moment of each read rather than a value fixed at startup.
            /// </summary>
            public static string CreateNote => T("clan.createNote", "Ad ve kısaltma benzersiz olmalı; kurduğunda birliğin lideri olursun.");

            public static string Members => T("clan.members", "Üyeler");

            /// <summary>
            /// The count is placed inside the parentheses of the heading, so callers pass only the
            /// number as text.
            /// </summary>
            public static string Applications(string n) =>
                F("clan.applications", "Başvurular ({{n}})", ("n", n));

            public static string Accept => T("clan.accept", "Kabul et");

            public static string Reject => T("clan.reject", "Reddet");

            public static string Online => T("clan.online", "Çevrimiçi");

            public static string Offline => T("clan.offline", "Çevrimdışı");

            /// <summary>
            /// A short marker meant to follow the pilot's own name in the member list; it carries
            /// no name itself.
            /// </summary>
            public static string You => T("clan.you", "(sen)");

            public static string Promote => T("clan.promote", "Yardımcı yap");

            public static string Demote => T("clan.demote", "Üye yap");

            public static string Lead => T("clan.lead", "Liderliği devret");

            /// <summary>
            /// Lead, Kick, Leave and Disband each have a Confirm counterpart with its own key, so
            /// the first button and the confirming one can be worded apart in every locale.
            /// </summary>
            public static string ConfirmLead => T("clan.confirmLead", "Evet, devret");

            public static string Kick => T("clan.kick", "Çıkar");

            public static string ConfirmKick => T("clan.confirmKick", "Evet, çıkar");

            public static string Cancel => T("clan.cancel", "Vazgeç");

            public static string Edit => T("clan.edit", "Açıklamayı düzenle");

            public static string Save => T("clan.save", "Kaydet");

            public static string Leave => T("clan.leave", "Birlikten ayrıl");

            public static string ConfirmLeave => T("clan.confirmLeave", "Evet, ayrıl");

            public static string Disband => T("clan.disband", "Birliği dağıt");

            public static string ConfirmDisband => T("clan.confirmDisband", "Evet, dağıt");

            /// <summary>
            /// Explains the two ways out for a leader, matching the separate Lead and Disband
            /// actions above.
            /// </summary>
            public static string LeaderNote =>
                T("clan.leaderNote", "Lider olarak ayrılmak için önce liderliği bir üyeye devret ya da birliği dağıt.");

            public static string MineNote => T("clan.mineNote", "Çevrimiçi üyeler üstte; yanlarında bulundukları harita yazar.");

            /// <summary>
            /// Takes total and online counts as separate strings; neither is checked against the
            /// other here.
            /// </summary>
            public static string MemberCount(string members, string online) =>
                F("clan.memberCount", "{{members}} üye, {{online}} çevrimiçi", ("members", members), ("online", online));

            public static string Growth => T("clan.growth", "Birlik gelişimi");

            /// <summary>
            /// LevelLine shows progress as xp out of next; LevelMax below carries only the level,
            /// for a level with no further threshold to show.
            /// </summary>
            public static string LevelLine(string level, string xp, string next) =>
                F("clan.levelLine", "Seviye {{level}} · {{xp}} / {{next}} puan", ("level", level), ("xp", xp), ("next", next));

            public static string LevelMax(string level) =>
                F("clan.levelMax", "Seviye {{level}} (en üst)", ("level", level));

            public static string Room(string members, string capacity) =>
                F("clan.room", "Üye yeri: {{members}} / {{capacity}}", ("members", members), ("capacity", capacity));

            /// <summary>
            /// Two balances in one line, each already formatted by the caller, in the order stars
            /// then crystal.
            /// </summary>
            public static string Coffers(string stars, string crystal) =>
                F("clan.coffers", "Birlik kasası: {{stars}} Y.P. · {{crystal}} Kristal", ("stars", stars), ("crystal", crystal));

            public static string War(string score) =>
                F("clan.war", "Bu haftaki birlik savaşı puanı: {{score}}", ("score", score));

            /// <summary>
            /// The rates and the five-slots-per-level figure exist only inside this text; nothing
            /// in this class computes or checks them, so a change to the rules means editing the
            /// wording by hand.
            /// </summary>
            public static string GrowthNote =>
                T("clan.growthNote", "Birlik puanı üyelerin yaratık (1) ve düşman pilot (25) öldürmesiyle, bağışlarla (1000 Y.P. = 1, 1 Kristal = 1) artar. Her seviye 5 üye yeri açar. Başka birliğin pilotunu yok etmek haftalık savaş puanı kazandırır.");

            public static string Donate => T("clan.donate", "Bağış yap");

            public static string DonateStars(string amount) =>
                F("clan.donateStars", "{{amount}} Y.P.", ("amount", amount));

            /// <summary>
            /// Plain interpolation with no locale key, so this label reads the same in every
            /// language.
            /// </summary>
            public static string DonateCrystal(string amount) => $"{amount} Kristal";

            public static string LeaderIs(string name) =>
                F("clan.leaderIs", "Lider: {{name}}", ("name", name));

            public static string LevelShort(string level) =>
                F("clan.levelShort", "Sv {{level}}", ("level", level));

            /// <summary>
            /// Only the exact, case-sensitive values "leader" and "officer" get their own labels;
            /// any other string, including "Leader" or an empty one, falls to the plain member
            /// label.
            /// </summary>
            public static string RoleName(string role) => role switch
            {
                "leader" => T("clan.roleName", "Lider"),
                "officer" => T("clan.roleName_x", "Yardımcı"),
                _ => T("clan.roleName_x_2", "Üye"),
            };

            /// <summary>
            /// A club refusal made readable in the pilot's language. The
            /// server names reasons by code, and each code has its sentence.
            /// </summary>
            public static string Refusal(string? code) => code switch
            {
                "clan-member" => T("clan.refusal_clan_member", "Zaten bir birliktesin."),
                "clan-name-taken" => T("clan.refusal_clan_name_taken", "Bu birlik adı alınmış."),
                "clan-tag-taken" => T("clan.refusal_clan_tag_taken", "Bu kısaltma alınmış."),
                "clan-bad-name" => T("clan.refusal_clan_bad_name", "Birlik adı 3–24 karakter olmalı; harf, rakam, boşluk, - ' . kullanılabilir."),
                "clan-bad-tag" => T("clan.refusal_clan_bad_tag", "Kısaltma 2–4 harf ya da rakam olmalı."),
                "clan-wrong-race" => T("clan.refusal_clan_wrong_race", "Yalnızca kendi ırkının birliklerine katılabilirsin."),
                "clan-full" => T("clan.refusal_clan_full", "Birlik dolu."),
                "clan-applied" => T("clan.refusal_clan_applied", "Bu birliğe zaten başvurdun."),
                "clan-applications-full" => T("clan.refusal_clan_applications_full", "En fazla 5 birliğe aynı anda başvurabilirsin."),
                "clan-not-allowed" => T("clan.refusal_clan_not_allowed", "Bunun için yetkin yok."),
                "clan-leader-leaves" => T("clan.refusal_clan_leader_leaves", "Lider olarak ayrılmadan önce liderliği devretmelisin."),
                "clan-other" => T("clan.refusal_clan_other", "Bu pilot başka bir birliğe katılmış."),
                "clan-unavailable" => T("clan.refusal_clan_unavailable", "Birlikler şu an kullanılamıyor."),
                "level-too-low" => T("clan.refusal_level_too_low", "Birlik kurmak için en az 20. seviye olmalısın."),
                "not-enough-crystal" => T("clan.refusal_not_enough_crystal", "Yeterli Kristal yok."),
                _ => T("clan.refusal", "Birlik isteği yapılamadı."),
            };

            /// <summary>
            /// The clan screen's page titles: a club pilot's three corners
            /// (theirs, everyone's, and leading one's own) plus joining from
            /// the other side.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, string> Pages =
                LocTables.Map("clan.pages", new Dictionary<string, string>
                {
                    ["mine"] = "Birliğim",
                    ["list"] = "Birlik Listesi",
                    ["apply"] = "Birliğe Başvur",
                    ["create"] = "Yeni Birlik Oluştur",
                });
        }

        /// <summary>
        /// Labels for the appearance screen; unlike Clan and StarPortal this nested class is not
        /// partial, so all its members live here.
        /// </summary>
        public static class Skins
        {
            /// <summary>
            /// A long fixed explanation; the rules it states, such as one free colour per design,
            /// are text only and are not enforced here.
            /// </summary>
            public static string Note =>
                T("skins.note", "Burada uçtuğun geminin renkleri var; gemiyi Gemiler sekmesinden seçersin. Bir sınıfın iki gemisi aynı gövdedir, yalnızca görünüş değişir. Her tasarımın bir rengi hediyedir; diğer renkleri ve kostümleri Kristal ile alabilirsin. Giydiğin görünümü herkes görür.");

            public static string SameHull => T("skins.sameHull", "aynı gövde, farklı görünüş");

            public static string Designs => T("skins.designs", "Tasarım");

            public static string Colours => T("skins.colours", "Renk");

            public static string Soon => T("skins.soon", "Yakında");

            /// <summary>
            /// WornTag and Worn share the same default text but have distinct keys, so a locale can
            /// word the small tag and the status label differently.
            /// </summary>
            public static string WornTag => T("skins.wornTag", "Giyili");

            public static string Worn => T("skins.worn", "Giyili");

            public static string Wear => T("skins.wear", "Giy");

            /// <summary>
            /// StatusSoon, StatusWorn and StatusOwned are mutually exclusive status lines; the code
            /// that chooses among them is not in this class.
            /// </summary>
            public static string StatusSoon => T("skins.statusSoon", "Tasarımcımız bunun üzerinde çalışıyor.");

            public static string StatusWorn => T("skins.statusWorn", "Bu sınıfı uçarken bu görünümdesin.");

            public static string StatusOwned =>
                T("skins.statusOwned", "Senin. Giydiğinde bu sınıfı uçarken herkes seni böyle görür.");

            /// <summary>
            /// Interpolated without a key, like the other bare "Kristal" price labels here.
            /// </summary>
            public static string Price(string crystal) => $"{crystal} Kristal";

            public static string Buy(string crystal) =>
                F("skins.buy", "Satın al · {{crystal}} Kristal", ("crystal", crystal));

            /// <summary>
            /// StatusColour quotes a colour's own price; StatusCostume is for when the costume must
            /// be bought first, and its text says the colours come after.
            /// </summary>
            public static string StatusColour(string crystal) =>
                F("skins.statusColour", "Bu renk {{crystal}} Kristal.", ("crystal", crystal));

            public static string StatusCostume(string crystal) =>
                F("skins.statusCostume", "Önce kostümü al: {{crystal}} Kristal. Renkleri sonra.", ("crystal", crystal));

            /// <summary>
            /// Same wording pattern as Clan.NeedCrystal but under its own key, so the two screens
            /// can diverge in a locale.
            /// </summary>
            public static string Short(string crystal) =>
                F("skins.short", "{{crystal}} Kristal eksik.", ("crystal", crystal));

            /// <summary>
            /// Shows the pilot's current crystal balance, passed in as text.
            /// </summary>
            public static string Wallet(string crystal) =>
                F("skins.wallet", "Kristalin: {{crystal}}", ("crystal", crystal));
        }

        // ----- Star Portal ----------------------------------------------

        public static partial class StarPortal
        {
            /// <summary>
            /// Fixed description of how portals are collected, opened and entered; every rule it
            /// mentions lives in the wording only.
            /// </summary>
            public static string Note => T("starPortal.note", "Portal parçaları yalnızca Kristal harcayarak toplanır: her çevirme ya bir portalın parçasını ya da lazer cephanesi (L1, L2, L3) verir. Parçaları tamamlanan portalı saldırı altında değilken her haritadan açabilirsin; kapı ırkının 1. haritasında açılır (oradaysan geminin önünde) ve yalnızca orada girilir. Her portalın kendi kapısı vardır: üçünü birden açabilirsin, kapıların üstünde hangi portal olduğu yazar. Kapıları yalnızca sen görürsün.");

            public static string PortalsTitle => T("starPortal.portalsTitle", "Portallar");

            public static string TipsTitle => T("starPortal.tipsTitle", "Nasıl işler");

            /// <summary>
            /// Builds a fresh nine-entry array on each call, in display order, so a caller may
            /// alter it without affecting anyone else. Only the fifth entry uses lives and only the
            /// last uses level; Tips(10, 3) puts 3 into the lives sentence and 10 into the level
            /// one.
            /// </summary>
            public static string[] Tips(int level, int lives) => new[]
            {
                T("starPortal.tips", "Tek pilot: portala grup giremez, dalgalarla yalnız sen savaşırsın."),
                T("starPortal.tips_x", "Her portalın kendi kapısı var: Aster, Nyx ve Omega aynı anda açık durabilir; hangisinin halkasına girersen o başlar. Aynı anda tek portalda savaşırsın."),
                T("starPortal.tips_x_2", "Her dalgada tek tür yaratık ve o türün Rex'i gelir; her dalga bir öncekinden güçlüdür."),
                T("starPortal.tips_x_3", "Rex korunur: dalganın yaratıkları ölmeden Rex hasar almaz — önce sürüyü temizle."),
                F("starPortal.tips_x_4", "{{lives}} canın var: düşersen ya da \"Portaldan çık\" dersen bir can gider, 1. haritaya dönersin ve kapın kaldığın dalgayla orada bekler; son can da giderse portal başarısız olur ve parçalar gider.", ("lives", lives)),
                T("starPortal.tips_x_5", "\"Mola ver\" can götürmez: 1. haritaya dönersin, kapın kaldığın dalgayı ve canlarını hatırlar. Kapı süresiz bekler."),
                T("starPortal.tips_x_6", "Dalgalar arası mola 10 saniye; her 3 dalgada bir 15 saniye."),
                T("starPortal.tips_x_7", "Portalda yaratıklar Yıldız Parası ve bonus kutusu vermez; tecrübe ve malzeme yarı yarıya."),
                F("starPortal.tips_x_8", "Portal açmak ve girmek için en az {{level}}. seviye gerekir.", ("level", level)),
            };

            /// <summary>
            /// The multiplier goes through StringsExtra.Js before insertion, so its text form
            /// depends on that helper rather than on the current culture.
            /// </summary>
            public static string Difficulty(double factor) =>
                F("starPortal.difficulty", "Zorluk ×{{factor}}", ("factor", StringsExtra.Js(factor)));

            public static string Pieces => T("starPortal.pieces", "Parça");

            /// <summary>
            /// No locale key; both sides pass through Thousands and are joined by " / ", so the
            /// order is always have then need.
            /// </summary>
            public static string PieceCount(double have, double need) =>
                $"{Thousands(have)} / {Thousands(need)}";

            /// <summary>
            /// Both counts are doubles formatted by StringsExtra.Js, the same helper used for the
            /// difficulty factor.
            /// </summary>
            public static string Waves(double waves, double first) =>
                F("starPortal.waves", "{{waves}} dalga · ilk dalga {{first}} yaratık + Rex", ("waves", StringsExtra.Js(waves)), ("first", StringsExtra.Js(first)));

            public static string Reward(string l4, string l5) =>
                F("starPortal.reward", "Ödül: {{l4}} L4 + {{l5}} L5", ("l4", l4), ("l5", l5));

            /// <summary>
            /// Passes the int straight into F, unlike the clan members, which take strings.
            /// </summary>
            public static string MinLevel(int level) =>
                F("starPortal.minLevel", "Sv.{{level}}+", ("level", level));

            public static string Open => T("starPortal.open", "Aç");

            /// <summary>
            /// The remaining count is grouped by Thousands before insertion, as in PieceCount.
            /// </summary>
            public static string PiecesShort(double left) =>
                F("starPortal.piecesShort", "{{left}} parça eksik", ("left", Thousands(left)));

            public static string OpensAtHome(string map) =>
                F("starPortal.opensAtHome", "Kapı {{map}} haritasında açılır", ("map", map));

            public static string NeedsLevel(int level) =>
                F("starPortal.needsLevel", "{{level}}. seviyede açılır", ("level", level));

            /// <summary>
            /// Shown when opening is blocked because the ship is down, as opposed to a level or
            /// pieces shortfall.
            /// </summary>
            public static string NeedsAlive => T("starPortal.needsAlive", "Gemin onarılınca açılır");

            public static string StateOpen => T("starPortal.stateOpen", "Açık — kapıya git");

            /// <summary>
            /// ParkedLine and RunLine take the same three numbers through StringsExtra.Js; only the
            /// leading wording differs, one for a paused run and one for an active run.
            /// </summary>
            public static string ParkedLine(double wave, double waves, double lives) =>
                F("starPortal.parkedLine", "Kaldığın yer: dalga {{wave}} / {{waves}} · kalan can {{lives}}", ("wave", StringsExtra.Js(wave)), ("waves", StringsExtra.Js(waves)), ("lives", StringsExtra.Js(lives)));

            public static string StateRunning => T("starPortal.stateRunning", "Devam ediyor");

            /// <summary>
            /// Coordinates go through Fixed with 0 as the second argument, while the map name is
            /// inserted exactly as given.
            /// </summary>
            public static string GateWhere(string map, double x, double z) =>
                F("starPortal.gateWhere", "Kapı {{map}} haritasında · {{x}} : {{z}}", ("map", map), ("x", Fixed(x, 0)), ("z", Fixed(z, 0)));

            public static string RunLine(double wave, double waves, double lives) =>
                F("starPortal.runLine", "Dalga {{wave}} / {{waves}} · kalan can {{lives}}", ("wave", StringsExtra.Js(wave)), ("waves", StringsExtra.Js(waves)), ("lives", StringsExtra.Js(lives)));

            /// <summary>
            /// The summary lines are meant to follow this title; each begins with a bullet
            /// character, and SummaryNothing replaces them when a run earned nothing.
            /// </summary>
            public static string SummaryTitle(string label) =>
                F("starPortal.summaryTitle", "{{label}} — alınan ödüller:", ("label", label));

            public static string SummaryKills(string count) =>
                F("starPortal.summaryKills", "• Yok edilen yaratık: {{count}}", ("count", count));

            public static string SummaryXp(string xp) =>
                F("starPortal.summaryXp", "• Tecrübe: +{{xp}}", ("xp", xp));

            public static string SummaryMaterial(string label, string count) =>
                F("starPortal.summaryMaterial", "• {{label}} ×{{count}}", ("label", label), ("count", count));

            public static string SummaryPrize(string l4, string l5) =>
                F("starPortal.summaryPrize", "• Portal ödülü: +{{l4}} L4, +{{l5}} L5", ("l4", l4), ("l5", l5));

            public static string SummaryNothing => T("starPortal.summaryNothing", "• Bu girişte ödül alınmadı.");

            public static string HelperTitle => T("starPortal.helperTitle", "Yıldız Portalı Kiralık Yardımcı");

            public static string HelperName => T("starPortal.helperName", "Kiralık Yardımcı");

            /// <summary>
            /// Joins two separately keyed halves; the first half ends with a space so the sentences
            /// read on, and only the first half carries the share placeholder.
            /// </summary>
            public static string HelperBlurb(string share) =>
                F("starPortal.helperBlurb", "Portala girince yanında belirir ve seninle birlikte yaratık keser. Senin gemin, seviyen ve modüllerinle uçar; hasarı seninkinin %{{share}}'i kadardır. ", ("share", share)) + T("starPortal.helperBlurb_x", "Düşerse can gitmez, birkaç saniye sonra canı dolu olarak yanında doğar. Ödül, tecrübe ve malzeme hep senindir.");

            /// <summary>
            /// Chooses the coarsest unit that fits: days and hours, then hours and minutes, then
            /// minutes alone.
            /// </summary>
            public static string HelperLeft(System.TimeSpan left)
            {
                // Whole days come from truncating TotalDays, and the hours are the component
                // within that day; 2 days 5 hours 40 minutes gives 2 and 5, and the minutes are
                // dropped.
                if (left.TotalDays >= 1) return F("starPortal.helperLeft", "Kiralık — {{arg0}} gün {{arg1}} saat kaldı", ("arg0", (int)left.TotalDays), ("arg1", left.Hours));
                // Reached only between one hour and one day; 3 hours 20 minutes 50 seconds gives 3
                // and 20, and the seconds are dropped.
                if (left.TotalHours >= 1) return F("starPortal.helperLeft_x", "Kiralık — {{arg0}} saat {{arg1}} dakika kaldı", ("arg0", (int)left.TotalHours), ("arg1", left.Minutes));
                // Under an hour, minutes are rounded up, so 12 minutes 1 second shows 13. The
                // floor of 1 means 30 seconds, zero or a negative span all show 1 minute rather
                // than 0.
                return F("starPortal.helperLeft_x_2", "Kiralık — {{arg0}} dakika kaldı", ("arg0", System.Math.Max(1, (int)System.Math.Ceiling(left.TotalMinutes))));
            }

            public static string HelperNone => T("starPortal.helperNone", "Kiralık değil");

            public static string HelperExtends => T("starPortal.helperExtends", "Yeni kiralama kalan sürenin üstüne eklenir.");

            /// <summary>
            /// Matches the exact values 7, 14, 30 and 90; anything else, such as 60 or 7.5, falls
            /// to a generic day count formatted by StringsExtra.Js.
            /// </summary>
            public static string HelperPlan(double days) => days switch
            {
                7 => T("starPortal.helperPlan", "1 Hafta"),
                14 => T("starPortal.helperPlan_x", "2 Hafta"),
                30 => T("starPortal.helperPlan_x_2", "1 Ay"),
                90 => T("starPortal.helperPlan_x_3", "3 Ay"),
                _ => F("starPortal.helperPlan_x_4", "{{days}} gün", ("days", StringsExtra.Js(days))),
            };

            /// <summary>
            /// Interpolated with no key, like the other crystal price labels.
            /// </summary>
            public static string HelperPrice(string cost) => $"{cost} Kristal";

            /// <summary>
            /// Reuses HelperPlan, so the confirmation names a plan exactly as the plan list does.
            /// </summary>
            public static string HelperRented(double days) =>
                F("starPortal.helperRented", "Portal Yardımcısı kiralandı: {{arg0}}", ("arg0", HelperPlan(days)));

            public static string SpinTitle => T("starPortal.spinTitle", "Kristal çevir");

            /// <summary>
            /// The 30% and 70% split is literal text; the caller supplies only the cost and the
            /// prize list.
            /// </summary>
            public static string SpinNote(string cost, string prizes) =>
                F("starPortal.spinNote", "Her çevirme {{cost}} Kristal: %30 bir portal parçası, %70 lazer cephanesi ({{prizes}}). Tamamlanmış ya da açık portala parça düşmez.", ("cost", cost), ("prizes", prizes));

            public static string Spin(string cost) =>
                F("starPortal.spin", "Çevir ({{cost}} Kristal)", ("cost", cost));

            /// <summary>
            /// The embedded newline splits the label into a count line and a cost line.
            /// </summary>
            public static string SpinTimes(string times, string cost) =>
                F("starPortal.spinTimes", "×{{times}}\n{{cost}} Kristal", ("times", times), ("cost", cost));

            /// <summary>
            /// The parts are joined with " · " in the order given; an empty list leaves nothing
            /// after the colon.
            /// </summary>
            public static string Batch(int count, IReadOnlyList<string> parts) =>
                F("starPortal.batch", "{{count}} çevirme: {{arg1}}", ("count", count), ("arg1", string.Join(" · ", parts)));

            /// <summary>
            /// One entry for the parts list passed to Batch, naming a portal and its piece count.
            /// </summary>
            public static string BatchPieces(string label, int count) =>
                F("starPortal.batchPieces", "{{label}} ×{{count}} parça", ("label", label), ("count", count));

            public static string Balance(string count) => $"{count} Kristal";

            public static string BalanceLabel => T("starPortal.balanceLabel", "Kristalin");

            public static string ShortOfCrystal(string cost) =>
                F("starPortal.shortOfCrystal", "Çevirmek için {{cost}} Kristal gerekir", ("cost", cost));

            /// <summary>
            /// Shown when the pilot is below the spin level; ShortOfCrystal covers the separate
            /// case of too few crystals.
            /// </summary>
            public static string SpinLevel(int level) =>
                F("starPortal.spinLevel", "Çevirmek için en az {{level}}. seviye", ("level", level));

            public static string BuyCrystal => T("starPortal.buyCrystal", "Kristal al — Market");

            public static string LastTitle => T("starPortal.lastTitle", "Son çevirme");

            public static string LastNone => T("starPortal.lastNone", "Henüz çevirmedin.");

            public static string WonPiece(string label) =>
                F("starPortal.wonPiece", "{{label}} parçası!", ("label", label));

            /// <summary>
            /// The tier goes through StringsExtra.Js and the count through Thousands, so
            /// WonPrize(3, 1500) puts "L3 ×" before whatever Thousands makes of 1500.
            /// </summary>
            public static string WonPrize(double tier, double count) =>
                F("starPortal.wonPrize", "L{{tier}} ×{{count}}", ("tier", StringsExtra.Js(tier)), ("count", Thousands(count)));

            public static string LogTitle => T("starPortal.logTitle", "Son sonuçlar");

            /// <summary>
            /// One of the tips above quotes this label's default text inside its own sentence;
            /// changing one in a locale does not update the other.
            /// </summary>
            public static string Leave => T("starPortal.leave", "Portaldan çık");
        }
    }
}
