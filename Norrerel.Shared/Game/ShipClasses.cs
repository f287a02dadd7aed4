// The main-slot modules of the five ship classes, plus the laser and rocket
// modules that fit every ship, and the rules for opening and closing their
// windows.
//
// Edit these numbers freely: they are the shape of the series, not the rules
// of physics.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrerel.Shared
{
    /// <summary>The main-slot module catalogue and its window rules.</summary>
    internal static class ModuleCatalog
    {
        /// <summary>The arenas a ship can fly in: NPC hunting and PVP.</summary>
        public static readonly List<string> Arenas = new() { "npc", "pvp" };

        /// <summary>1.1^29: the laser's level-10 mark on the shot ladder.</summary>
        public static readonly double LaserTop = Math.Pow(1.1, 29);

        /// <summary>
        /// Every other field in this class is built from this list: fifteen class modules, three
        /// per ship class at slots 0, 1 and 2, plus mm-laser (slot 3) and mm-rocket (slot 4), which
        /// set no ShipClass. LaserTop must stay declared above this list, because static
        /// initializers run in textual order and mm-laser reads it; declared below, it would still
        /// be 0 here. ById, Universal and ByClass follow the list for the same reason.
        /// </summary>
        public static readonly List<MainModuleDef> MainModules = new()
        {
            new MainModuleDef
            {
                // Trigger decides when a window can open. For "combat", ClocksOf gives one clock
                // per arena ("npc" gives 0 and "pvp" gives 1, so [0, 1] here), and Ready checks
                // pulse.Engaged at that index. "calm" needs pulse.Calm of at least After (6 for
                // mm-surge) and NeedsRepair. "wounded" needs Hull above 0 and below After (0.25
                // for mm-nano). Every other trigger, "always" included, makes Ready return false,
                // and non-combat modules get the single clock 0.
                Id = "mm-optic", Label = "Optik Odak", ShipClass = "warrior", Slot = 0,
                Blurb = "Savaşa girer girmez 30 saniye %10 lazer ve %20 kritik; sonrasında yarısı kalıcı kalır.",
                Icon = "reticle", Trigger = "combat", Seconds = 30, Cooldown = 180, Arenas = new() { "npc", "pvp" },
                Power = new()
                {
                    ["laser"] = 0.10, ["crit"] = 0.20, ["laserIdle"] = 0.05, ["critIdle"] = 0.10,
                },
                Mastery = new() { "laser", "crit", "laserIdle", "critIdle" },
            },
            new MainModuleDef
            {
                Id = "mm-plate-war", Label = "Ağır Titanyum Kaplama", ShipClass = "warrior",
                Slot = 1, Blurb = "Sürekli açık: %20 kalkan, %15 can.", Icon = "plate",
                Trigger = "always", Seconds = 0, Cooldown = 0, Arenas = new() { "npc", "pvp" },
                Power = new() { ["shield"] = 0.20, ["hull"] = 0.15 }, Mastery = new() { "shield", "hull" },
            },
            new MainModuleDef
            {
                Id = "mm-surge", Label = "Şarj Yükü", ShipClass = "warrior", Slot = 2,
                Blurb = "6 saniye hasar almazsan kalkan ve can dolumu %20 hızlanır. Üç hak, sonra 5 dakika.",
                Icon = "bolt", Trigger = "calm", Seconds = 0, Cooldown = 300, After = 6,
                Arenas = new() { "npc", "pvp" }, Charges = 3,
                Power = new() { ["regen"] = 0.20 }, Mastery = new() { "regen" },
            },
            new MainModuleDef
            {
                Id = "mm-plate", Label = "Titanyum Kaplama", ShipClass = "tank", Slot = 0,
                Blurb = "Sürekli açık: %20 kalkan, %10 can.", Icon = "plate", Trigger = "always",
                Seconds = 0, Cooldown = 0, Arenas = new() { "npc", "pvp" },
                Power = new() { ["shield"] = 0.20, ["hull"] = 0.10 }, Mastery = new() { "shield", "hull" },
            },
            new MainModuleDef
            {
                Id = "mm-absorb", Label = "Kalkan Emilimi", ShipClass = "tank", Slot = 1,
                Blurb = "30 saniye boyunca cana gelecek hasarın bir kısmı kalkana yönlenir (PVP %20, NPC %25).",
                Icon = "shield-in", Trigger = "combat", Seconds = 30, Cooldown = 180,
                Arenas = new() { "npc", "pvp" }, Power = new() { ["pvp"] = 0.20, ["npc"] = 0.25 },
                Mastery = new() { "pvp", "npc" },
            },
            new MainModuleDef
            {
                Id = "mm-nano", Label = "Nano Tamir", ShipClass = "tank", Slot = 2,
                Blurb = "Can %25’in altına inince 5 saniyede %60’a (yaratıklarda %40’a) çeker.",
                Icon = "cross", Trigger = "wounded", Seconds = 5, Cooldown = 300, After = 0.25,
                Arenas = new() { "npc", "pvp" }, Power = new() { ["heal"] = 0.35, ["healNpc"] = 0.15 },
                Mastery = new() { "heal", "healNpc" },
                Ladder = new() { ["heal"] = new[] { .04, .08, .12, .16, .20, .24, .27, .30, .33, .35 } },
            },
            new MainModuleDef
            {
                Id = "mm-overload", Label = "Aşırı Yükleme", ShipClass = "assassin", Slot = 0,
                Blurb = "İlk 3 atış %25 lazer ve %20 kritik. Yalnızca PVP. 2 dakika bekleme.",
                Icon = "surge", Trigger = "combat", Seconds = 0, Cooldown = 120, Arenas = new() { "pvp" },
                Shots = 3, Power = new() { ["laser"] = 0.25, ["crit"] = 0.20 },
                Mastery = new() { "laser", "crit" },
            },
            new MainModuleDef
            {
                Id = "mm-keen", Label = "Keskin Odak", ShipClass = "assassin", Slot = 1,
                Blurb = "30 saniye %10 lazer, %20 kritik ve her atışın %10’u doğrudan cana.",
                Icon = "reticle", Trigger = "combat", Seconds = 30, Cooldown = 120,
                Arenas = new() { "npc", "pvp" },
                Power = new() { ["laser"] = 0.10, ["crit"] = 0.20, ["pierce"] = 0.10 },
                Mastery = new() { "laser", "crit", "pierce" },
            },
            new MainModuleDef
            {
                Id = "mm-shadow", Label = "Gölge", ShipClass = "assassin", Slot = 2,
                Blurb = "Rakip pilot öldürünce 10 saniye görünmez ve hedeflenemez; ateş edince biter. Aşırı Yükleme’yi sıfırlar.",
                Icon = "shade", Trigger = "kill", Seconds = 10, Cooldown = 0, Arenas = new() { "pvp" },
                Power = new(), Mastery = new(), Ladder = new()
                {
                    ["seconds"] = new[] { 1.0, 2, 3, 4, 5, 6, 7, 8, 9, 10 },
                },
            },
            new MainModuleDef
            {
                Id = "mm-ember", Label = "Közleştir", ShipClass = "mage", Slot = 0,
                Blurb = "Her atışta %15 ihtimalle köz: 5 saniye boyunca kalkanı hiçe sayıp cana vurur.",
                Icon = "flame", Trigger = "always", Seconds = 0, Cooldown = 0,
                Arenas = new() { "npc", "pvp" }, Power = new() { ["chance"] = 0.15, ["share"] = 0.01 },
                Mastery = new() { "chance" },
            },
            new MainModuleDef
            {
                Id = "mm-openwound", Label = "Açık Yara", ShipClass = "mage", Slot = 1,
                Blurb = "Köz etkisindeki hedefe kendisi %15, diğer tüm oyuncular %5 fazla hasar verir.",
                Icon = "rend", Trigger = "always", Seconds = 0, Cooldown = 0,
                Arenas = new() { "npc", "pvp" }, Power = new() { ["own"] = 0.15, ["others"] = 0.05 },
                Mastery = new() { "own", "others" },
            },
            new MainModuleDef
            {
                Id = "mm-chill", Label = "Donuk İhtimaller", ShipClass = "mage", Slot = 2,
                Blurb = "Rakip pilota %10 ihtimalle 3 saniyelik %20 yavaşlatma. Yalnızca PVP, 30 saniyede bir.",
                Icon = "frost", Trigger = "always", Seconds = 0, Cooldown = 30, Arenas = new() { "pvp" },
                Power = new() { ["chance"] = 0.10, ["slow"] = 0.20 }, Mastery = new() { "chance", "slow" },
            },
            new MainModuleDef
            {
                Id = "mm-succour", Label = "Takviye Saldırı", ShipClass = "mender", Slot = 0,
                Blurb = "Dosta yapılan her atış ona can ve kalkan verir, sana canından ödetir. 10 saniye, 1 dakika bekleme.",
                Icon = "beam", Trigger = "ally", Seconds = 10, Cooldown = 60, Arenas = new() { "npc", "pvp" },
                Power = new() { ["heal"] = 0.05, ["cost"] = 0.02 }, Mastery = new() { "heal" },
            },
            new MainModuleDef
            {
                Id = "mm-circle", Label = "Dost Çemberi", ShipClass = "mender", Slot = 1,
                Blurb = "6 saniye hasar almayan yakındaki 5 dosta iki kat can ve kalkan dolumu.",
                Icon = "ring", Trigger = "always", Seconds = 0, Cooldown = 0, Arenas = new() { "npc", "pvp" },
                Power = new() { ["regen"] = 1 }, Mastery = new() { "regen" },
            },
            new MainModuleDef
            {
                Id = "mm-heartbeat", Label = "Kalp Atışı", ShipClass = "mender", Slot = 2,
                Blurb = "15 saniyede bir dalga: 5 dosta %10 can, isabet eden 5 rakibe 5 saniyelik %10 kalkan delme.",
                Icon = "pulse", Trigger = "pulse", Seconds = 5, Cooldown = 0, After = 15,
                Arenas = new() { "npc", "pvp" }, Power = new() { ["heal"] = 0.10, ["breach"] = 0.10 },
                Mastery = new() { "heal", "breach" },
            },
            new MainModuleDef
            {
                Id = "mm-laser", Label = "Lazer Modülü", Slot = 3,
                Blurb = "Geminin topu. Vurduğu hasarla seviye kazanır ve her seviye atışı sertleştirir. Sınıf farkı yok: her gemide aynısı var.",
                Icon = "barrel", Trigger = "always", Seconds = 0, Cooldown = 0,
                Arenas = new() { "npc", "pvp" }, Power = new(), Mastery = new(),
                Weapon = new MainModuleWeapon { AtLevel1 = 1, AtLevel10 = LaserTop, AtLevel20 = LaserTop * 2 },
            },
            new MainModuleDef
            {
                Id = "mm-rocket", Label = "Roket Modülü", Slot = 4,
                Blurb = "Roket rampası. 1. seviyede 1.000, 10. seviyede 2.740, 20. seviyede 7.500 vurur; kendi attığı hasarla büyür. Cephane depodan alınır ya da kasalardan düşer.",
                Icon = "rocket", Trigger = "always", Seconds = 0, Cooldown = 0,
                Arenas = new() { "npc", "pvp" }, Power = new(), Mastery = new(),
                Weapon = new MainModuleWeapon { AtLevel1 = 1, AtLevel10 = 2.74, AtLevel20 = 7.5 },
            },
        };

        /// <summary>
        /// Maps module id to definition, filled in catalogue order, so a repeated id would keep the
        /// later entry. It uses the default string comparer, which is case-sensitive.
        /// </summary>
        public static readonly Dictionary<string, MainModuleDef> ById = BuildById();

        /// <summary>Fits every ship.</summary>
        public static readonly List<MainModuleDef> Universal = SortedBySlot(
            MainModules.Where(def => def.ShipClass is null));

        /// <summary>ship class → its three slots in order.</summary>
        public static readonly Dictionary<string, List<MainModuleDef>> ByClass = BuildByClass();

        /// <summary>An empty list of main views.</summary>
        public static readonly List<MainView> NoMain = new();

        private static Dictionary<string, MainModuleDef> BuildById()
        {
            var result = new Dictionary<string, MainModuleDef>();
            foreach (var def in MainModules)
                result[def.Id] = def;
            return result;
        }

        /// <summary>
        /// Groups the catalogue by ShipClass. The first module seen for a class builds that class's
        /// whole list, ContainsKey skips later modules of the same class, and modules with no class
        /// are left to Universal. With this catalogue that gives five keys (warrior, tank,
        /// assassin, mage, mender), each holding its three modules in slot order 0, 1, 2.
        /// </summary>
        private static Dictionary<string, List<MainModuleDef>> BuildByClass()
        {
            var result = new Dictionary<string, List<MainModuleDef>>();
            foreach (var def in MainModules)
            {
                var ship = def.ShipClass;
                if (ship is null || result.ContainsKey(ship)) continue;
                // def.ShipClass here equals ship. The filter scans the full catalogue again, so
                // the list starts in catalogue order before SortedBySlot orders it.
                result[ship] = SortedBySlot(MainModules.Where(other => other.ShipClass == def.ShipClass));
            }
            return result;
        }

        /// <summary>
        /// Copies the sequence into a new list and orders it by ascending Slot: a.Slot - b.Slot is
        /// negative when a has the lower slot. Universal therefore lists mm-laser (slot 3) before
        /// mm-rocket (slot 4).
        /// </summary>
        private static List<MainModuleDef> SortedBySlot(IEnumerable<MainModuleDef> defs)
        {
            // ToList runs the lazy Where query into a list of its own, so the sort leaves
            // MainModules untouched.
            var result = defs.ToList();
            JsNumbers.SortStable(result, (a, b) => a.Slot - b.Slot);
            return result;
        }

        /// <summary>The arena clocks a module's window runs on: one per arena for combat triggers, else only the first.</summary>
        public static List<double> ClocksOf(MainModuleDef def)
            => def.Trigger == "combat"
                ? def.Arenas.Select(arena => arena == "pvp" ? 1d : 0d).ToList()
                : new List<double> { 0 };

        /// <summary>Trigger start test: does this module have something to react to?</summary>
        public static bool Ready(MainModuleDef def, double arena, MainPulse pulse) => def.Trigger switch
        {
            "combat" => (int)arena >= 0 && (int)arena < pulse.Engaged.Count && pulse.Engaged[(int)arena],
            "calm" => pulse.Calm >= (def.After ?? 0) && pulse.NeedsRepair,
            "wounded" => pulse.Hull > 0 && pulse.Hull < (def.After ?? 0),
            _ => false,
        };

        /// <summary>Starts a window; shot-counted or timeless modules stay open until closed.</summary>
        public static void Open(MainSet set, MainSlot slot, double index, double arena)
        {
            var def = slot.Def;
            // Sets the window length on this arena's clock. Modules that count shots, or have
            // Seconds of 0 or less, get positive infinity and stay open until CloseWindow:
            // mm-overload (Shots 3) and mm-plate (Seconds 0) both do. Timed modules take
            // Rules.MainSeconds for the slot's level, for example mm-optic with its 30 base
            // seconds. The arena double is truncated to int for the index.
            slot.Open[(int)arena] = def.Shots is not null || def.Seconds <= 0
                ? double.PositiveInfinity : Rules.MainSeconds(def, slot.Level);
            // Re-arms the shot counter on every open: 3 for mm-overload, 0 for modules without
            // Shots.
            slot.Shots = def.Shots ?? 0;
            // Records the module's index and arena as a pair on the set, one entry per open.
            set.Opened.Add(new[] { index, arena });
        }

        /// <summary>A window ends: once every charge is spent the cooldown starts.</summary>
        public static void CloseWindow(MainSlot slot, double arena)
        {
            var def = slot.Def;
            // The truncated arena picks the entry in Open, Spent and Cooling, so each of those
            // arrays must have an entry at that index or the access throws.
            var i = (int)arena;
            slot.Open[i] = 0;
            slot.Shots = 0;
            // Modules without Charges count as one charge, so each close of their window reaches
            // the cooldown branch.
            var charges = def.Charges ?? 1;
            slot.Spent[i] += 1;
            // Worked example for mm-surge (Charges 3, Cooldown 300): the first two closes leave
            // Spent at 1 and 2 and return here. The third close reaches 3, resets Spent to 0 and
            // sets Cooling to 300.
            if (slot.Spent[i] < charges) return;
            slot.Spent[i] = 0;
            // For modules with Cooldown 0, such as mm-shadow, Cooling is set to 0.
            slot.Cooling[i] = def.Cooldown;
        }

        /// <summary>JS Math.round(value * 10) / 10 — used for the mastery tally.</summary>
        public static double Round1(double value) => JsNumbers.Round(value * 10) / 10;
    }
}
