// The player hulls: one per race and class, the races and classes they come
// in, and what each class costs at the hangar.
//
// The races fly the same numbers; the classes differ in hull, gun and speed.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrerel.Shared
{
    /// <summary>The hull catalogue and the installed hull lists.</summary>
    internal static class HullCatalog
    {
        /// <summary>Pilot races, in pilot-selection order.</summary>
        public static readonly List<string> Races = new() { "aitarion", "varkon", "elexis" };

        public static readonly Dictionary<string, string> RaceLabel = new()
        {
            ["aitarion"] = "Aitarion", ["varkon"] = "Varkon", ["elexis"] = "Elexis",
        };

        /// <summary>Retired race tokens and the race each became; none are known.</summary>
        public static readonly Dictionary<string, string> LegacyRaces = new();

        /// <summary>Hull classes, in town-screen row order.</summary>
        public static readonly List<string> ShipClasses = new() { "warrior", "assassin", "mage", "tank", "mender" };

        /// <summary>
        /// Hull indexes this directly, so every ShipClasses entry needs a key here. A missing one
        /// would throw during type initialisation. The same holds for HullMarket.
        /// </summary>
        public static readonly Dictionary<string, string> ClassLabel = new()
        {
            ["warrior"] = "Savaşçı", ["assassin"] = "Suikastçı", ["mage"] = "Elementel",
            ["tank"] = "Tank", ["mender"] = "Destek",
        };

        public static readonly Dictionary<string, string> ClassSummary = new()
        {
            ["warrior"] = "Dengeli ön saf. Vurur, tutar, yanındakini ayağa kaldırır.",
            ["assassin"] = "En hızlı ve en ince. Oyunun en sert vuran lazeri, hata payı yok.",
            ["mage"] = "En uzun menzil, alan kontrolü, ince gövde. Hasar mesafeden gelir.",
            ["tank"] = "Ağır ve yavaş. En kalın gövde ve kalkan, en hızlı onarım, kaçana geçit yok.",
            ["mender"] = "Filoyu ayakta tutar; düşmanın ilk vurması gereken gemidir.",
        };

        /// <summary>The level and price of each class's hull; the warrior is the starter.</summary>
        public static readonly Dictionary<string, HullMarketEntry> HullMarket = new()
        {
            ["warrior"] = new HullMarketEntry { MinLevel = 1, Price = 0 },
            ["assassin"] = new HullMarketEntry { MinLevel = 5, Price = 250000 },
            ["tank"] = new HullMarketEntry { MinLevel = 5, Price = 250000 },
            ["mage"] = new HullMarketEntry { MinLevel = 8, Price = 400000 },
            ["mender"] = new HullMarketEntry { MinLevel = 8, Price = 400000 },
        };

        /// <summary>One hull per race and class, races outer.</summary>
        public static readonly List<ShipConfig> DefaultHulls = Races
            .SelectMany(race => ShipClasses.Select(shipClass => Hull(race, shipClass))).ToList();

        /// <summary>
        /// Static fields initialise in declaration order. These need DefaultHulls above them, and
        /// DefaultHulls needs Races, ShipClasses, ClassLabel and HullMarket earlier still. Ships
        /// starts as the very same list. The race lists are filtered once here and nothing here
        /// refreshes them.
        /// </summary>
        public static List<ShipConfig> Ships = DefaultHulls;
        public static List<ShipConfig> Aitarion = DefaultHulls.Where(hull => hull.Race == "aitarion").ToList();
        public static List<ShipConfig> Varkon = DefaultHulls.Where(hull => hull.Race == "varkon").ToList();
        public static List<ShipConfig> Elexis = DefaultHulls.Where(hull => hull.Race == "elexis").ToList();

        /// <summary>Rebuild steps run, in order, each time hulls are installed.</summary>
        public static readonly List<Action> HullListeners = new();

        /// <summary>Hull ids of the fixed-race era and the race and class each became; none are known.</summary>
        public static readonly Dictionary<string, PilotChoice> LegacyHulls = new();

        /// <summary>
        /// A class's hull for a race: max hull, max shield, laser, top speed, turn rate, fire
        /// interval and gun range by class; loot magnet, payout and rocket cadence as its perks.
        /// </summary>
        private static ShipConfig Hull(string race, string shipClass)
        {
            // Tuple order: hull, shield, laser, speed, turn, interval, range, magnet, payout,
            // cadence. Any class not listed gets the warrior row.
            var (hull, shield, laser, speed, turn, interval, range, magnet, payout, cadence) = shipClass switch
            {
                "assassin" => (11000d, 9000d, 380d, 72d, 2.8, 0.9, 210d, 0d, 1d, 0.8),
                "mage" => (10000d, 10000d, 320d, 60d, 2.2, 1.1, 260d, 0d, 1.1, 1d),
                "tank" => (24000d, 18000d, 240d, 48d, 1.8, 1.1, 200d, 0d, 1d, 1.2),
                "mender" => (13000d, 13000d, 220d, 62d, 2.4, 1d, 220d, 40d, 1d, 1d),
                _ => (16000d, 12000d, 300d, 60d, 2.4, 1d, 210d, 0d, 1d, 1d),
            };
            // Id is race-class, e.g. "varkon-tank"; the model is shared across races. Accel is
            // 0.75 and brake 1.05 of speed, so 60 gives 45 and 63. Shields refill in 30 s and hull
            // in 60 s: the tank gets 600 and 400 per second.
            return new ShipConfig
            {
                Id = race + "-" + shipClass, Label = ClassLabel[shipClass], Race = race, ShipClass = shipClass,
                MinLevel = HullMarket[shipClass].MinLevel, Price = HullMarket[shipClass].Price,
                Model = "ships/" + shipClass, ModelScale = 2.5, ModelYaw = 0,
                Laser = laser, LootMagnet = magnet, PayoutBonus = payout, RocketCadence = cadence,
                MaxSpeed = speed, Accel = speed * 0.75, Brake = speed * 1.05, TurnRate = turn, ArriveRadius = 3,
                Engines = new List<EnginePort>
                {
                    new() { X = -0.15, Y = 0, Z = -0.45, Scale = 1.2 },
                    new() { X = 0.15, Y = 0, Z = -0.45, Scale = 1.2 },
                },
                Weapon = new HullWeapon
                {
                    FireInterval = interval, Speed = 220, Range = range, BoltLength = 8,
                    Muzzles = new List<HullPoint>
                    {
                        new() { X = -0.2, Y = 0, Z = 0.3 },
                        new() { X = 0.2, Y = 0, Z = 0.3 },
                    },
                },
                Vitals = new VitalsConfig
                {
                    MaxHull = hull, MaxShield = shield, ShieldRegen = shield / 30, ShieldDelay = 5,
                    HullRepair = hull / 60,
                },
            };
        }
    }
}
