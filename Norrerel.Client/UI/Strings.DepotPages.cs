/*
 * Supplies the display text for the depot screens: module merging and crafting, quests, language,
 * sound, ship look, pilot record and defection, module grid, hull tier, group and material hold.
 * Nearly every member calls Loc.T with a dotted key and a Turkish wording, or Loc.F with a
 * template whose {{name}} placeholders are filled from name/value pairs. Expression-bodied members
 * run their Loc call again on each read, so nothing is cached here. Callers format most numbers
 * themselves and pass them in as strings. Tier.Of and the under-an-hour branch of Pilot.Duration
 * build their text directly instead.
 */
using System;
using System.Collections.Generic;
using Norrerel.Client.Core;

namespace Norrerel.Client.UI
{
    public static partial class Strings
    {
        public static partial class Depot
        {
            // -------------------------------------------------------------- //
            // Parts
            // -------------------------------------------------------------- //
            public static partial class Pieces
            {
                /// <summary>
                /// Blocks fitting or removing a part unless the pilot is in a sanctuary; like the
                /// rest of Pieces, it is read again each time it is shown.
                /// </summary>
                public static string NeedsSanctuary => Loc.T("depot.pieces.needsSanctuary", "Takıp çıkarmak için sığınakta ol");

                /// <summary>
                /// Merge rules in prose: modules gain no experience, material comes from the ship
                /// hold before the pilot hold, and levels 1–4 cost star money while 5 and up cost
                /// crystal. These thresholds are written into the text, so it has to be edited by
                /// hand if the rule changes.
                /// </summary>
                public static string MergeNote => Loc.T("depot.pieces.mergeNote", "Modüller deneyim almaz; sonraki seviyenin malzemesi tamam olan her modülü dilediğin sırayla yükseltebilirsin. Malzeme önce gemi deposundan, yetmezse pilot deposundan düşülür. Seviye 1–4 ayrıca Yıldız Parası, seviye 5 ve sonrası Kristal ister.");

                /// <summary>
                /// Heading over the modules whose next-level material is complete.
                /// </summary>
                public static string ReadyTitle => Loc.T("depot.pieces.readyTitle", "Yükseltilebilir");

                /// <summary>
                /// Empty-state text for that list, pointing the player to creature kills as the
                /// source of material.
                /// </summary>
                public static string ReadyNone => Loc.T("depot.pieces.readyNone", "Malzemesi tamamlanan modül yok. Yaratık kestikçe malzeme toplanır.");

                /// <summary>
                /// Heading over the modules still short of material.
                /// </summary>
                public static string GrowingTitle => Loc.T("depot.pieces.growingTitle", "Malzeme bekleyen modüller");

                /// <summary>
                /// Heading for making another copy, which uses level 1 material.
                /// </summary>
                public static string CraftTitle => Loc.T("depot.pieces.craftTitle", "Yeni kopya üret — seviye 1 malzemesiyle");

                /// <summary>
                /// Shown when every module of the active ship already has three copies; the three
                /// is fixed in the text, not passed in.
                /// </summary>
                public static string CraftNone => Loc.T("depot.pieces.craftNone", "Aktif geminin her modülünden 3 adet var.");

                /// <summary>
                /// Both levels go in as ints and formatting is left to Loc.F; LevelUp(4, 5) fills
                /// {{from}} and {{to}} to give "Sv.4 → Sv.5".
                /// </summary>
                public static string LevelUp(int from, int to) =>
                    Loc.F("depot.pieces.levelUp", "Sv.{{from}} → Sv.{{to}}", ("from", from), ("to", to));

                /// <summary>
                /// Button label for merging.
                /// </summary>
                public static string Merge => Loc.T("depot.pieces.merge", "Birleştir");

                public static string Craft => Loc.T("depot.pieces.craft", "Üret");

                /// <summary>
                /// Short marker for a cost the player cannot cover.
                /// </summary>
                public static string Short => Loc.T("depot.pieces.short", "Yetersiz");

                /// <summary>
                /// Name of the currency charged for levels 1–4, matching MergeNote.
                /// </summary>
                public static string FeeStars => Loc.T("depot.pieces.feeStars", "Yıldız Parası");

                /// <summary>
                /// Name of the currency charged from level 5, matching MergeNote.
                /// </summary>
                public static string FeeCrystal => Loc.T("depot.pieces.feeCrystal", "Kristal");

                /// <summary>
                /// Label in front of the next level's cost.
                /// </summary>
                public static string NextCost => Loc.T("depot.pieces.nextCost", "Sonraki seviye");

                public static string ShopTitle => Loc.T("depot.pieces.shopTitle", "Ana modüller");

                /// <summary>
                /// Only the upper bound is a parameter: ShopNote(8) reads "Seviye 1–8 arası…",
                /// while the sentence saying 9 and 10 come only from merging stays fixed.
                /// </summary>
                public static string ShopNote(int max) =>
                    Loc.F("depot.pieces.shopNote", "Seviye 1–{{max}} arası modül satın alınabilir; 9 ve 10 yalnızca birleştirmeyle.", ("max", max));

                /// <summary>
                /// Level picker chip; LevelPick(3) gives "Sv.3".
                /// </summary>
                public static string LevelPick(int level) =>
                    Loc.F("depot.pieces.levelPick", "Sv.{{level}}", ("level", level));

                // result popups
                public static string CapReached => Loc.T("depot.pieces.capReached", "Bu modülden zaten 3 adet var.");

                /// <summary>
                /// Result popup when a module is not yet ready to level up.
                /// </summary>
                public static string NotReady => Loc.T("depot.pieces.notReady", "Modül henüz yükseltilemiyor.");

                /// <summary>
                /// Result popup when the module is already at its top level.
                /// </summary>
                public static string MaxLevel => Loc.T("depot.pieces.maxLevel", "Modül zaten azami seviyede.");

                /// <summary>
                /// Result popup when there is not enough material.
                /// </summary>
                public static string NoMaterials => Loc.T("depot.pieces.noMaterials", "Malzeme yetersiz.");

                /// <summary>
                /// Result popup when the ship's three slots are taken; as with CapReached, the
                /// three is part of the text.
                /// </summary>
                public static string SlotsFull => Loc.T("depot.pieces.slotsFull", "Gemideki 3 yuva da dolu.");
            }

            /// <summary>
            /// Quest board text. Note and TakenTitle take the quest limit as a parameter, while
            /// NoRoom and Full carry a fixed 3 in their wording.
            /// </summary>
            public static class Quests
            {
                /// <summary>
                /// Joins two lookups with +. The first template ends in a space so the two
                /// sentences stay apart when joined. A translation of depot.quests.note should keep
                /// that trailing space. The second part states that kills and mined ore are
                /// credited to the topmost quest first.
                /// </summary>
                public static string Note(int max) =>
                    Loc.F("depot.quests.note", "Seviyene uygun görevler aşağıda. Görevi al dediğin andan itibaren sayılır; aynı anda en fazla {{max}} görev alabilirsin. ", ("max", max)) +
                    Loc.T("depot.quests.note_x", "Görev bitince ödül hemen hesabına geçer. Kesilen yaratık ve toplanan maden önce en üstteki göreve yazılır; sırayı ▲ ▼ ile değiştirebilirsin.");

                /// <summary>
                /// TakenTitle(2, 3) fills count and max to give "Aldığın görevler — 2/3".
                /// </summary>
                public static string TakenTitle(int count, int max) =>
                    Loc.F("depot.quests.takenTitle", "Aldığın görevler — {{count}}/{{max}}", ("count", count), ("max", max));

                /// <summary>
                /// Empty-state text for the taken list.
                /// </summary>
                public static string TakenNone => Loc.T("depot.quests.takenNone", "Henüz görev almadın. Aşağıdaki listeden bir görev seç.");

                public static string OfferedTitle => Loc.T("depot.quests.offeredTitle", "Seviyene uygun görevler");

                /// <summary>
                /// Empty-state text when no new quest fits the pilot's level.
                /// </summary>
                public static string OfferedNone => Loc.T("depot.quests.offeredNone", "Şu an seviyene uygun yeni görev yok.");

                /// <summary>
                /// Heading for finished quests with their count; DoneTitle(7) gives "Tamamlanan
                /// görevler — 7".
                /// </summary>
                public static string DoneTitle(int count) =>
                    Loc.F("depot.quests.doneTitle", "Tamamlanan görevler — {{count}}", ("count", count));

                /// <summary>
                /// Minimum-level badge; MinLevel(12) gives "Sv.12+".
                /// </summary>
                public static string MinLevel(int level) =>
                    Loc.F("depot.quests.minLevel", "Sv.{{level}}+", ("level", level));

                /// <summary>
                /// Stars and XP arrive as strings, so digit grouping is chosen by the caller;
                /// ("1.500", "200") gives "1.500 yıldız · 200 XP".
                /// </summary>
                public static string Reward(string stars, string xp) =>
                    Loc.F("depot.quests.reward", "{{stars}} yıldız · {{xp}} XP", ("stars", stars), ("xp", xp));

                public static string Take => Loc.T("depot.quests.take", "Görevi al");

                /// <summary>
                /// Disabled take-button label whose "(3/3)" is fixed text.
                /// </summary>
                public static string NoRoom => Loc.T("depot.quests.noRoom", "Yer yok (3/3)");

                public static string Drop => Loc.T("depot.quests.drop", "Bırak");

                /// <summary>
                /// Reorders a taken quest; order matters because credit goes to the topmost quest.
                /// </summary>
                public static string MoveUp => Loc.T("depot.quests.moveUp", "Yukarı al");

                /// <summary>
                /// Counterpart of MoveUp for moving a quest further down the list.
                /// </summary>
                public static string MoveDown => Loc.T("depot.quests.moveDown", "Aşağı al");

                public static string Done => Loc.T("depot.quests.done", "Tamamlandı");

                /// <summary>
                /// Refusal when the limit is reached; it names three directly.
                /// </summary>
                public static string Full => Loc.T("depot.quests.full", "En fazla 3 görev alabilirsin; önce birini bitir ya da bırak.");

                /// <summary>
                /// Refusal for taking a quest twice.
                /// </summary>
                public static string AlreadyTaken => Loc.T("depot.quests.alreadyTaken", "Bu görevi zaten aldın.");

                /// <summary>
                /// Refusal for retaking a finished quest.
                /// </summary>
                public static string AlreadyDone => Loc.T("depot.quests.alreadyDone", "Bu görevi zaten tamamladın.");

                /// <summary>
                /// Refusal when the pilot's level is under the quest's minimum.
                /// </summary>
                public static string LevelTooLow => Loc.T("depot.quests.levelTooLow", "Seviyen bu görev için yetmiyor.");
            }

            /// <summary>
            /// Oyun dili ayarları
            /// </summary>
            public static class Language
            {
                public static string Title => Loc.T("depot.language.title", "Oyun dili");

                /// <summary>
                /// Explains that the chosen language is stored on this device.
                /// </summary>
                public static string Note => Loc.T("depot.language.note", "Menüler, görevler ve bildirimler seçtiğin dilde gösterilir. Seçim bu cihazda saklanır.");
            }

            /// <summary>
            /// Ses ayarları — ana ses, motor sesi ve lazer sesi.
            /// </summary>
            public static class Sound
            {
                /// <summary>
                /// Label for the master volume control.
                /// </summary>
                public static string Volume => Loc.T("depot.sound.volume", "Ses seviyesi");

                /// <summary>
                /// Explains that the master volume covers engine, weapon and interface sounds
                /// together.
                /// </summary>
                public static string VolumeNote => Loc.T("depot.sound.volumeNote", "Motor, silah ve arayüz seslerinin tamamı.");

                public static string Mute => Loc.T("depot.sound.mute", "Sessize al");

                public static string Unmute => Loc.T("depot.sound.unmute", "Sesi aç");

                /// <summary>
                /// Label for the engine sound channel.
                /// </summary>
                public static string Engines => Loc.T("depot.sound.engines", "Motor sesi");

                /// <summary>
                /// Label for the laser sound channel.
                /// </summary>
                public static string Weapons => Loc.T("depot.sound.weapons", "Lazer sesi");

                /// <summary>
                /// Preview controls: Listen and Stop for engine sounds, Fire for lasers.
                /// </summary>
                public static string Listen => Loc.T("depot.sound.listen", "Dinle");

                public static string Stop => Loc.T("depot.sound.stop", "Durdur");

                public static string Fire => Loc.T("depot.sound.fire", "Ateşle");

                /// <summary>
                /// Choose and Chosen label the button on each sound option, before and after it is
                /// picked.
                /// </summary>
                public static string Choose => Loc.T("depot.sound.choose", "Seç");

                public static string Chosen => Loc.T("depot.sound.chosen", "Seçili");

                /// <summary>
                /// Sampled and Synth are lower-case tags telling whether a sound option is a
                /// recording or synthesized.
                /// </summary>
                public static string Sampled => Loc.T("depot.sound.sampled", "kayıt");

                public static string Synth => Loc.T("depot.sound.synth", "sentez");

                /// <summary>
                /// States that choices persist in this browser and that the G key toggles sound.
                /// </summary>
                public static string Hint => Loc.T("depot.sound.hint", "Seçimler bu tarayıcıda kalıcıdır; bir sonraki uçuşta da geçerlidir. G tuşu sesi kapatıp açar.");
            }

            // -------------------------------------------------------------- //
            // Ship look
            // -------------------------------------------------------------- //
            public static class Look
            {
                /// <summary>
                /// Heading over the ship look cards.
                /// </summary>
                public static string Heading => Loc.T("depot.look.heading", "Gemi görünümü");

                // The default ship's own card
                public static string Normal => Loc.T("depot.look.normal", "Normal gemi");

                /// <summary>
                /// Note on the default card: the ship keeps its own 3D model.
                /// </summary>
                public static string NormalNote => Loc.T("depot.look.normalNote", "Geminin kendi 3B modeli.");

                /// <summary>The buyable looks, keyed by look id.</summary>
                public static IReadOnlyDictionary<string, (string Name, string Note)> Looks =>
                    new Dictionary<string, (string, string)>
                    {
                        // Only entry, keyed by look id. Its text keys depot.look.looks and
                        // depot.look.looks_x do not come from the id, so another look needs its
                        // own pair of keys. Because Looks is a property, a new dictionary is built
                        // on every read with two Loc.T calls per entry. A caller that loops over
                        // it should read it once into a local.
                        ["pixel-bat"] = (
                            Loc.T("depot.look.looks", "Piksel Yarasa"),
                            Loc.T("depot.look.looks_x", "2B piksel çizim; alevi ve dumanı da piksel. Gemi gücü değişmez, yalnızca görüntü.")),
                    };

                /// <summary>
                /// Tells the pilot that the change shows at once for them, while others see it
                /// after they next log in.
                /// </summary>
                public static string Hint => Loc.T("depot.look.hint", "Senin gemin hemen değişir; diğer pilotlar seni bir sonraki girişinde yeni görünümle görür.");
            }


            // -------------------------------------------------------------- //
            // Pilot — identity, and the record kills write
            // -------------------------------------------------------------- //
            public static class Pilot
            {
                /// <summary>
                /// Heading for the pilot identity block.
                /// </summary>
                public static string Identity => Loc.T("depot.pilot.identity", "Pilot künyesi");

                /// <summary>
                /// Label for the pilot's call sign.
                /// </summary>
                public static string Callsign => Loc.T("depot.pilot.callsign", "Çağrı adı");

                // The ladder: character level first, with its progress up to
                // the next one; then the fitted ship's own tier.
                public static string Rank => Loc.T("depot.pilot.rank", "Seviye");

                /// <summary>
                /// Progress inside the current level as pre-formatted strings; ("1.240", "5.000")
                /// gives "1.240 / 5.000 XP".
                /// </summary>
                public static string XpInto(string into, string span) =>
                    Loc.F("depot.pilot.xpInto", "{{into}} / {{span}} XP", ("into", into), ("span", span));   // into / span

                /// <summary>
                /// Text for a pilot at the level cap.
                /// </summary>
                public static string XpCapped => Loc.T("depot.pilot.xpCapped", "Azami seviye");

                /// <summary>
                /// Labels for the identity block: kills and the star-money purse.
                /// </summary>
                public static string Kills => Loc.T("depot.pilot.kills", "Av");

                public static string Purse => Loc.T("depot.pilot.purse", "Yıldız Parası");

                /// <summary>
                /// Labels for standing, the ship in use and the current sector.
                /// </summary>
                public static string Standing => Loc.T("depot.pilot.standing", "Durum");

                public static string Flying => Loc.T("depot.pilot.flying", "Kullanılan gemi");

                public static string Sector => Loc.T("depot.pilot.sector", "Sektör");

                /// <summary>
                /// Labels for combat strength and damage per shot.
                /// </summary>
                public static string Combat => Loc.T("depot.pilot.combat", "Muharebe gücü");

                public static string ShotDamage => Loc.T("depot.pilot.shotDamage", "Atış başına hasar");

                /// <summary>
                /// Labels for the tier and rank rows.
                /// </summary>
                public static string ShipTier => Loc.T("depot.pilot.shipTier", "Gemi kademesi");

                public static string TierPoints => Loc.T("depot.pilot.tierPoints", "Kademe puanı");

                public static string PilotRank => Loc.T("depot.pilot.pilotRank", "Pilot kademesi");

                /// <summary>
                /// The template has two placeholders, {{percent}} and {{percent2}}, so the same
                /// string is passed under both names. "5" gives "+%5 hasar · −%5 alınan". The
                /// percent sign comes before the number in Turkish.
                /// </summary>
                public static string PilotBonus(string percent) =>
                    Loc.F("depot.pilot.pilotBonus", "+%{{percent}} hasar · −%{{percent2}} alınan", ("percent", percent), ("percent2", percent));

                /// <summary>
                /// Label placed beside the text that Duration builds.
                /// </summary>
                public static string FlightTime => Loc.T("depot.pilot.flightTime", "Uçuş süresi");

                /// <summary>
                /// Turns seconds into hours and minutes and drops any leftover seconds.
                /// </summary>
                public static string Duration(double seconds)
                {
                    // Floor drops the fraction and Max clamps negatives to zero, so -5 gives 0.
                    long whole = Math.Max(0L, (long)Math.Floor(seconds));
                    // Whole hours; 3725 gives 1.
                    long hours = whole / 3600L;
                    // Minutes left within the hour; 3725 % 3600 = 125, and 125 / 60 = 2.
                    long minutes = (whole % 3600L) / 60L;
                    // With at least one hour the localized "1 sa 2 dk" form is used. Under an
                    // hour, 59.9 seconds gives "0 dk", built by interpolation rather than through
                    // Loc.
                    return hours > 0 ? Loc.F("depot.pilot.duration", "{{hours}} sa {{minutes}} dk", ("hours", hours), ("minutes", minutes)) : $"{minutes} dk";
                }

                /// <summary>
                /// Ladder line for the character level; LadderLevel(14) gives "Seviye 14".
                /// </summary>
                public static string LadderLevel(int level) =>
                    Loc.F("depot.pilot.ladderLevel", "Seviye {{level}}", ("level", level));

                /// <summary>
                /// Ship tier against its ceiling; LadderShip(4, 10) gives "Gemi kademesi 4 / 10".
                /// </summary>
                public static string LadderShip(int tier, int max) =>
                    Loc.F("depot.pilot.ladderShip", "Gemi kademesi {{tier}} / {{max}}", ("tier", tier), ("max", max));

                /// <summary>
                /// Rank line with an already-resolved rank label.
                /// </summary>
                public static string LadderPilot(string label) =>
                    Loc.F("depot.pilot.ladderPilot", "Rütbe: {{label}}", ("label", label));

                /// <summary>
                /// Rank points as a pre-formatted number.
                /// </summary>
                public static string RankPoints(string points) =>
                    Loc.F("depot.pilot.rankPoints", "{{points}} rütbe puanı", ("points", points));

                /// <summary>
                /// Distance to the next rank: its label and the points still missing.
                /// </summary>
                public static string NextRank(string label, string left) =>
                    Loc.F("depot.pilot.nextRank", "{{label}} rütbesine {{left}} puan", ("label", label), ("left", left));

                /// <summary>
                /// XP still missing for the next level.
                /// </summary>
                public static string NextXp(string missing) =>
                    Loc.F("depot.pilot.nextXp", "sonraki seviyeye {{missing}} XP", ("missing", missing));

                /// <summary>
                /// Tier points collected so far.
                /// </summary>
                public static string PointsBanked(string points) =>
                    Loc.F("depot.pilot.pointsBanked", "{{points}} kademe puanı birikti", ("points", points));

                /// <summary>
                /// Points the player to the Ships tab once a tier upgrade can be bought.
                /// </summary>
                public static string TierReady => Loc.T("depot.pilot.tierReady", "yükseltmeye hazır — Gemiler sekmesi");

                /// <summary>
                /// Points still missing for the next tier.
                /// </summary>
                public static string NextPoints(string missing) =>
                    Loc.F("depot.pilot.nextPoints", "sonraki kademeye {{missing}} puan", ("missing", missing));

                /// <summary>
                /// Wraps the output of Duration; "3 sa 5 dk" gives "3 sa 5 dk uçuş".
                /// </summary>
                public static string Flown(string duration) =>
                    Loc.F("depot.pilot.flown", "{{duration}} uçuş", ("duration", duration));

                // -------------------------------------------------------------- //
                // Defection — the account changes sides, keeping everything
                // -------------------------------------------------------------- //
                public static string Defect => Loc.T("depot.pilot.defect", "Taraf Değiştir");

                /// <summary>
                /// Button text naming the target side.
                /// </summary>
                public static string DefectTo(string race) =>
                    Loc.F("depot.pilot.defectTo", "{{race}} tarafına geç", ("race", race));                 // race

                /// <summary>
                /// Two lookups joined with +, with a trailing space on the first for the same
                /// reason as Quests.Note. Ships are swapped for their counterparts on the new side,
                /// while money, level and record carry over.
                /// </summary>
                public static string DefectNote(string race, string home) =>
                    Loc.F("depot.pilot.defectNote", "Gemilerin {{race}} karşılıklarıyla değişir; paran, seviyen ve sicilin aynı kalır. ", ("race", race)) + // race
                    Loc.F("depot.pilot.defectNote_x", "{{home}} haritasına ışınlanırsın.", ("home", home));                // home sector name

                /// <summary>
                /// Prompt for choosing the side to move to.
                /// </summary>
                public static string DefectPick => Loc.T("depot.pilot.defectPick", "Hangi tarafa geçeceğini seç. Seviyen, paran ve sicilin seninle gelir.");

                /// <summary>
                /// Confirm and cancel labels for the defection dialog.
                /// </summary>
                public static string DefectYes => Loc.T("depot.pilot.defectYes", "Evet, geçiyorum");

                public static string DefectNo => Loc.T("depot.pilot.defectNo", "Hayır");

                /// <summary>
                /// Refusal when the pilot is not under gate protection.
                /// </summary>
                public static string DefectNeedsSanctuary => Loc.T("depot.pilot.defectNeedsSanctuary", "Taraf değiştirmek için geçit koruması altında olmalısın.");

                /// <summary>
                /// Confirmation naming the new side.
                /// </summary>
                public static string DefectDone(string race) =>
                    Loc.F("depot.pilot.defectDone", "Artık {{race}} tarafındasın", ("race", race));                 // race

                // -------------------------------------------------------------- //
                // Record — the account's totals
                // -------------------------------------------------------------- //
                public static string RecordTitle => Loc.T("depot.pilot.recordTitle", "Sicil");

                /// <summary>
                /// Counters in the record block: creature kills, pilot kills and deaths.
                /// </summary>
                public static string CreatureKills => Loc.T("depot.pilot.creatureKills", "Yaratık avı");

                public static string PilotKills => Loc.T("depot.pilot.pilotKills", "Pilot avı");

                public static string Deaths => Loc.T("depot.pilot.deaths", "Ölüm");

                /// <summary>
                /// Headings for the named lists in the record.
                /// </summary>
                public static string TopCreatures => Loc.T("depot.pilot.topCreatures", "En çok kestiklerin");

                public static string PilotsBeaten => Loc.T("depot.pilot.pilotsBeaten", "Kestiğin pilotlar");

                public static string KilledBy => Loc.T("depot.pilot.killedBy", "Seni öldürenler");

                /// <summary>
                /// Label for death entries with no known killer.
                /// </summary>
                public static string DeathsOther => Loc.T("depot.pilot.deathsOther", "Bilinmeyen");

                // What an empty list of names reads as.
                public static string RecordNone => Loc.T("depot.pilot.recordNone", "—");

                /// <summary>
                /// Labels for the loadout block: rockets carried, the shield pool and the hull.
                /// </summary>
                public static string Loaded => Loc.T("depot.pilot.loaded", "Eldeki roket");

                public static string ShieldPool => Loc.T("depot.pilot.shieldPool", "Kalkan havuzu");

                public static string HullPool => Loc.T("depot.pilot.hullPool", "Gövde");

                /// <summary>
                /// Slot fill count; Fit(2, 3) gives "2 / 3 dolu".
                /// </summary>
                public static string Fit(int filled, int total) =>
                    Loc.F("depot.pilot.fit", "{{filled}} / {{total}} dolu", ("filled", filled), ("total", total));

                /// <summary>
                /// Takes a pre-formatted count; "40" gives "40 atım".
                /// </summary>
                public static string Rounds(string count) =>
                    Loc.F("depot.pilot.rounds", "{{count}} atım", ("count", count));                // count, formatted
            }

            // -------------------------------------------------------------- //
            // The module grid
            // -------------------------------------------------------------- //
            public static class Grid
            {
                /// <summary>
                /// MainRack(3, 5) gives "Ana modüller — gemiye ait (3/5)".
                /// </summary>
                public static string MainRack(int filled, int total) =>
                    Loc.F("depot.grid.mainRack", "Ana modüller — gemiye ait ({{filled}}/{{total}})", ("filled", filled), ("total", total));

                /// <summary>
                /// Rules for built-in modules: fixed to the ship, always active, the class modules
                /// at full power from the start, and only laser and rocket growing with the damage
                /// they deal.
                /// </summary>
                public static string MainNote => Loc.T("depot.grid.mainNote", "Bunlar gemiyle birlikte gelir: satın alınmaz, sökülmez, değiştirilemez ve hepsi kendiliğinden çalışır. Sınıfın üç modülü seviye almaz, ilk günden tam güçte çalışır; yalnızca lazer ile roket kendi vurdukları hasarla büyür. Bu ikisinin kutusu ana harita şeridinde yoktur — sürekli açıktır, beklemesi yoktur; güçleri burada ve sol üstteki panelde yazar.");

                /// <summary>
                /// Badge for modules that are always on.
                /// </summary>
                public static string MainAlways => Loc.T("depot.grid.mainAlways", "Sürekli açık");

                /// <summary>
                /// Builds the active and cooldown text for a main module.
                /// </summary>
                public static string MainWindow(int seconds, int cooldown)
                {
                    // A zero or negative duration drops the active part and uses the _x key; (0,
                    // 30) gives "30 sn bekleme".
                    if (seconds <= 0) return Loc.F("depot.grid.mainWindow_x", "{{cooldown}} sn bekleme", ("cooldown", cooldown));
                    // Otherwise both parts are shown; (8, 30) gives "8 sn açık · 30 sn bekleme".
                    return Loc.F("depot.grid.mainWindow", "{{seconds}} sn açık · {{cooldown}} sn bekleme", ("seconds", seconds), ("cooldown", cooldown));
                }

                /// <summary>
                /// Tells where a module works; the place name arrives already resolved.
                /// </summary>
                public static string MainArena(string where) =>
                    Loc.F("depot.grid.mainArena", "Nerede: {{where}}", ("where", where));

                /// <summary>
                /// Its key is depot.levelMark, not under depot.grid like the others in this class;
                /// LevelMark(7) gives "sv7".
                /// </summary>
                public static string LevelMark(int level) =>
                    Loc.F("depot.levelMark", "sv{{level}}", ("level", level));
            }

            // -------------------------------------------------------------- //
            // The hull tier
            // -------------------------------------------------------------- //
            public static class Tier
            {
                /// <summary>
                /// Full name of the hull tier.
                /// </summary>
                public static string Label => Loc.T("depot.tier.label", "Gemi kademesi");

                // Where the eyebrow line is too short for the full noun
                public static string Short => Loc.T("depot.tier.short", "Kademe");

                /// <summary>
                /// Label for the bonus a tier gives.
                /// </summary>
                public static string Bonus => Loc.T("depot.tier.bonus", "Kademe bonusu");

                /// <summary>
                /// Plain interpolation without Loc; Of(3, 10) gives "3 / 10".
                /// </summary>
                public static string Of(int tier, int max) => $"{tier} / {max}";

                /// <summary>
                /// Shown in place of the next cost once the top tier is reached.
                /// </summary>
                public static string Maxed => Loc.T("depot.tier.maxed", "Azami kademe");

                public static string Points => Loc.T("depot.tier.points", "Kademe puanı");

                /// <summary>
                /// Cost of the next tier as a pre-formatted string.
                /// </summary>
                public static string NextCost(string cost) =>
                    Loc.F("depot.tier.nextCost", "Sonraki kademe: {{cost}} puan", ("cost", cost));

                /// <summary>
                /// Points still missing before an upgrade is possible.
                /// </summary>
                public static string ShortBy(string missing) =>
                    Loc.F("depot.tier.shortBy", "{{missing}} puan eksik", ("missing", missing));

                public static string Upgrade => Loc.T("depot.tier.upgrade", "Kademe yükselt");

                /// <summary>
                /// Tier damage bonus; "12" gives "+%12 hasar".
                /// </summary>
                public static string DamageBonus(string percent) =>
                    Loc.F("depot.tier.damageBonus", "+%{{percent}} hasar", ("percent", percent));

                /// <summary>
                /// States that tier points come only from creature kills.
                /// </summary>
                public static string EarnedBy => Loc.T("depot.tier.earnedBy", "Puan yalnızca yaratık keserek kazanılır.");
            }

            // -------------------------------------------------------------- //
            // The pilot's group
            // -------------------------------------------------------------- //
            public static class Group
            {
                /// <summary>
                /// Group rules: up to five pilots of any race, the leader invites, and kill money
                /// and XP are split among nearby members by level. The Z-2 gate opens only to
                /// groups of at least three.
                /// </summary>
                public static string Note => Loc.T("depot.group.note", "Derin haritaların yaratıkları tek gemiye göre değil. Hangi ırktan olursa olsun en fazla beş pilot bir grup kurar: lider davet eder, üyeler birbirini haritada görür, birinin kestiği yaratığın parası ve deneyimi yakındaki üyeler arasında seviyelerine göre paylaştırılır. Tank öne çıkıp ateşi çeker, Savaşçı arkadan vurur, Destek kanadı ayakta tutar. Z-2 geçidi en az üç kişilik gruba açılır.");

                /// <summary>
                /// Empty state; whoever sends the first invitation becomes leader.
                /// </summary>
                public static string None => Loc.T("depot.group.none", "Bir grupta değilsin. Aşağıdan çevrimiçi bir pilotu davet et; ilk daveti gönderen grubun lideri olur.");

                /// <summary>
                /// Member count against the group limit; Members(2, 5) gives "Grup · 2 / 5".
                /// </summary>
                public static string Members(int count, int max) =>
                    Loc.F("depot.group.members", "Grup · {{count}} / {{max}}", ("count", count), ("max", max));

                /// <summary>
                /// Leader and You are lower-case tags on member rows.
                /// </summary>
                public static string Leader => Loc.T("depot.group.leader", "lider");

                public static string You => Loc.T("depot.group.you", "sen");

                /// <summary>
                /// Marks a member who is on another map, named by sector.
                /// </summary>
                public static string Elsewhere(string sector) =>
                    Loc.F("depot.group.elsewhere", "{{sector}} haritasında", ("sector", sector));

                /// <summary>
                /// Controls for sending an invitation, by picking a pilot or by typing a name.
                /// </summary>
                public static string Invite => Loc.T("depot.group.invite", "Davet et");

                public static string InviteByName => Loc.T("depot.group.inviteByName", "İsimle davet et");

                public static string NamePlaceholder => Loc.T("depot.group.namePlaceholder", "pilot adı");

                /// <summary>
                /// Answers to a pending invitation.
                /// </summary>
                public static string Accept => Loc.T("depot.group.accept", "Kabul et");

                public static string Decline => Loc.T("depot.group.decline", "Reddet");

                /// <summary>
                /// Leaving applies to any member; Kick and Disband are leader actions.
                /// </summary>
                public static string Leave => Loc.T("depot.group.leave", "Gruptan ayrıl");

                public static string Kick => Loc.T("depot.group.kick", "Çıkar");

                public static string Disband => Loc.T("depot.group.disband", "Grubu dağıt");

                /// <summary>
                /// Heading for the list of online pilots of the player's own race.
                /// </summary>
                public static string Online => Loc.T("depot.group.online", "Çevrimiçi pilotlar (kendi ırkın)");

                /// <summary>
                /// Empty state for that list.
                /// </summary>
                public static string NobodyOnline => Loc.T("depot.group.nobodyOnline", "Şu an ırkından başka pilot çevrimiçi değil.");

                // An outstanding invitation, named
                public static string Pending(string from) =>
                    Loc.F("depot.group.pending", "{{from}} seni gruba davet etti.", ("from", from));

                /// <summary>
                /// Tag on online pilots who are already in a group.
                /// </summary>
                public static string InGroup => Loc.T("depot.group.inGroup", "grupta");
            }

            // -------------------------------------------------------------- //
            // The ship's material hold
            // -------------------------------------------------------------- //
            public static partial class Materials
            {
                /// <summary>
                /// Hold fill as pre-formatted strings; ("120", "400") gives "Gemi deposu — 120 /
                /// 400".
                /// </summary>
                public static string Hold(string held, string capacity) =>
                    Loc.F("depot.materials.hold", "Gemi deposu — {{held}} / {{capacity}}", ("held", held), ("capacity", capacity));
            }
        }
    }
}
