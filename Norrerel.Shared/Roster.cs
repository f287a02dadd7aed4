/*
 * Builds the table of enemy rows from fixed species stats and mesh looks, and adds rival rows made
 * from the player hulls. Creature combines one species, one wing's look and an optional variant
 * into a single row. BuildDefaultCreatures runs Creature over a fixed list of species, wing and
 * variant triples to make the default list. Rival turns each hull in Rules.Ships into an enemy
 * row. The static fields depend on each other in the order they appear, so reordering them can
 * break type initialisation. The static constructor hands RebuildRoster to Rules.OnHullsInstalled,
 * and RebuildRoster later replaces the rival lists and the combined roster.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrerel.Shared
{
    // <summary>
    // The shared creature roster: species stats, mesh looks, the creature rows built from them
    // per wing and variant, and the rival rows built from the player hulls.
    // </summary>
    internal static class CreatureCatalog
    {
        // <summary>
        // The base stats of each species.
        // </summary>
        public static readonly System.Collections.Generic.Dictionary<string, SpeciesConfig> SpeciesTable = new System.Collections.Generic.Dictionary<string, SpeciesConfig>()
        {["skorax"] = new SpeciesConfig() { Species = "skorax", Level = 1, Stance = "passive", MaxHealth = 3000, Damage = 220, FireInterval = 1.4, Movement = Movement(18, 15, 1.4), AggroRange = 180, Standoff = 48, Tenacity = 8, RespawnDelay = 12, Bounty = new Bounty() { Credits = 990, Xp = 495 } }, ["zoraks"] = new SpeciesConfig() { Species = "zoraks", Level = 2, Stance = "aggressive", MaxHealth = 7000, Damage = 300, FireInterval = 1, Movement = Movement(32, 28, 2.4), AggroRange = 180, Standoff = 56, Tenacity = 12, RespawnDelay = 15, Bounty = new Bounty() { Credits = 2880, Xp = 1440 } }, ["karnoks"] = new SpeciesConfig() { Species = "karnoks", Level = 3, Stance = "aggressive", MaxHealth = 21000, Damage = 600, FireInterval = 1.2, Movement = Movement(21, 16, 1.5), AggroRange = 180, Standoff = 88, Tenacity = 18, RespawnDelay = 24, Bounty = new Bounty() { Credits = 7260, Xp = 3630 } }, ["raxion"] = new SpeciesConfig() { Species = "raxion", Level = 3, Stance = "aggressive", MaxHealth = 31000, Damage = 560, FireInterval = 1, Movement = Movement(30, 26, 2.2), AggroRange = 180, Standoff = 66, Tenacity = 15, RespawnDelay = 18, Bounty = new Bounty() { Credits = 7500, Xp = 3750 } }, ["kryzox"] = new SpeciesConfig() { Species = "kryzox", Level = 3, Stance = "aggressive", MaxHealth = 15000, Damage = 480, FireInterval = 0.9, Movement = Movement(34, 30, 2.6), AggroRange = 180, Standoff = 52, Tenacity = 12, RespawnDelay = 15, Bounty = new Bounty() { Credits = 4400, Xp = 2200 } }, ["mextron"] = new SpeciesConfig() { Species = "mextron", Level = 5, Stance = "aggressive", MaxHealth = 250000, Damage = 1200, FireInterval = 1.2, BoltSpeed = 140, Movement = Movement(19, 14, 1.3), AggroRange = 180, Standoff = 96, Tenacity = 22, RespawnDelay = 50 }, ["volterix"] = new SpeciesConfig() { Species = "volterix", Level = 5, Stance = "aggressive", MaxHealth = 140000, Damage = 900, FireInterval = 0.9, BoltSpeed = 160, Movement = Movement(34, 30, 2.4), AggroRange = 180, Standoff = 80, Tenacity = 18, RespawnDelay = 35 }, ["volkrox"] = new SpeciesConfig() { Species = "volkrox", Level = 6, Stance = "aggressive", MaxHealth = 450000, Damage = 1700, FireInterval = 1.2, BoltSpeed = 150, Movement = Movement(24, 18, 1.2), AggroRange = 180, Standoff = 110, Tenacity = 24, RespawnDelay = 60 }, ["xenorith"] = new SpeciesConfig() { Species = "xenorith", Level = 7, Stance = "aggressive", MaxHealth = 800000, Damage = 2300, FireInterval = 1.3, BoltSpeed = 150, Movement = Movement(22, 16, 1.1), AggroRange = 180, Standoff = 120, Tenacity = 26, Aim = 0.5, RespawnDelay = 80 }, ["zektor"] = new SpeciesConfig() { Species = "zektor", Level = 6, Stance = "aggressive", MaxHealth = 4000000, Damage = 2500, FireInterval = 1, BoltSpeed = 150, Movement = Movement(12, 8, 0.6), AggroRange = 180, Standoff = 100, Tenacity = 60, Aim = 0.75, Rocket = new HostileRocket() { Damage = 8000, Interval = 6, Speed = 150, Range = 190 }, RespawnDelay = 1800, Boss = true }, ["gorgonax"] = new SpeciesConfig() { Species = "gorgonax", Level = 8, Stance = "aggressive", MaxHealth = 10000000, Damage = 5000, FireInterval = 1.2, BoltSpeed = 160, Movement = Movement(12, 8, 0.5), AggroRange = 180, Standoff = 130, Tenacity = 80, Aim = 0.8, Rocket = new HostileRocket() { Damage = 18000, Interval = 6, Speed = 160, Range = 200 }, RespawnDelay = 2700, Boss = true }, ["escort"] = new SpeciesConfig() { Species = "escort", Level = 6, Stance = "aggressive", MaxHealth = 120000, Damage = 265, FireInterval = 1.1, Movement = Movement(40, 36, 2.8), AggroRange = 180, Standoff = 40, Tenacity = 1.5, RespawnDelay = 1800, Bounty = new Bounty() { Credits = 300, Xp = 150 } }, ["noxaris"] = new SpeciesConfig() { Species = "noxaris", Level = 9, Stance = "aggressive", MaxHealth = 3600000, Damage = 9600, FireInterval = 1.2, BoltSpeed = 170, Movement = Movement(28, 22, 1.4), AggroRange = 180, Standoff = 140, Tenacity = 45, Aim = 0.75, Rocket = new HostileRocket() { Damage = 27000, Interval = 5, Speed = 170, Range = 195 }, RespawnDelay = 120 } };

        // <summary>
        // The look of each mesh: model path, model scale, hit radius and health bar height.
        // </summary>
        public static readonly System.Collections.Generic.Dictionary<string, AppearanceConfig> Mesh = new System.Collections.Generic.Dictionary<string, AppearanceConfig>()
        {["Sonda"] = new AppearanceConfig() { Model = "creatures/Sonda", ModelScale = 2.56, HitRadius = 7, BarHeight = 9.5 }, ["Skorax"] = new AppearanceConfig() { Model = "creatures/Skorax", ModelScale = 3.49, HitRadius = 7, BarHeight = 10 }, ["Mextron"] = new AppearanceConfig() { Model = "creatures/Mextron", ModelScale = 3.91, HitRadius = 13, BarHeight = 12.5 }, ["Kryzox"] = new AppearanceConfig() { Model = "creatures/Kryzox", ModelScale = 5.22, HitRadius = 7, BarHeight = 10 }, ["Volterix"] = new AppearanceConfig() { Model = "creatures/Volterix", ModelScale = 6.47, HitRadius = 9, BarHeight = 13 }, ["Zektor"] = new AppearanceConfig() { Model = "creatures/Zektor", ModelScale = 15.75, HitRadius = 44, BarHeight = 49.5 }, ["Kizil_Avci"] = new AppearanceConfig() { Model = "creatures/Kizil_Avci", ModelScale = 6.54, HitRadius = 10.5, BarHeight = 12.5 }, ["Volkrox"] = new AppearanceConfig() { Model = "creatures/Volkrox", ModelScale = 3.62, HitRadius = 10.5, BarHeight = 11.5 }, ["Xenorith"] = new AppearanceConfig() { Model = "creatures/Xenorith", ModelScale = 9.46, HitRadius = 19.5, BarHeight = 20.5 }, ["Gozcu_Sonda"] = new AppearanceConfig() { Model = "creatures/Gozcu_Sonda", ModelScale = 2.91, HitRadius = 10, BarHeight = 12 }, ["Ana_Sonda"] = new AppearanceConfig() { Model = "creatures/Ana_Sonda", ModelScale = 3.98, HitRadius = 15.5, BarHeight = 18.5 }, ["Zoraks"] = new AppearanceConfig() { Model = "creatures/Zoraks", ModelScale = 4.08, HitRadius = 6.5, BarHeight = 8.5 }, ["Raxion"] = new AppearanceConfig() { Model = "creatures/Raxion", ModelScale = 4.68, HitRadius = 9, BarHeight = 10.5 }, ["Karnoks"] = new AppearanceConfig() { Model = "creatures/Karnoks", ModelScale = 4.11, HitRadius = 8.5, BarHeight = 10 }, ["Agir_Matkap"] = new AppearanceConfig() { Model = "creatures/Agir_Matkap", ModelScale = 4.69, HitRadius = 8.5, BarHeight = 11.5 }, ["Nobetci"] = new AppearanceConfig() { Model = "creatures/Nobetci", ModelScale = 4.49, HitRadius = 8, BarHeight = 12.5 }, ["Kule_Nobetci"] = new AppearanceConfig() { Model = "creatures/Kule_Nobetci", ModelScale = 4.09, HitRadius = 10.5, BarHeight = 14.5 }, ["Kene"] = new AppearanceConfig() { Model = "creatures/Kene", ModelScale = 1.79, HitRadius = 4, BarHeight = 6 }, ["Kan_Kenesi"] = new AppearanceConfig() { Model = "creatures/Kan_Kenesi", ModelScale = 2.42, HitRadius = 6, BarHeight = 7.5 }, ["Ana_Kene"] = new AppearanceConfig() { Model = "creatures/Ana_Kene", ModelScale = 3.81, HitRadius = 11.5, BarHeight = 13 }, ["Suluk"] = new AppearanceConfig() { Model = "creatures/Suluk", ModelScale = 2.16, HitRadius = 6.5, BarHeight = 7.5 }, ["Kizil_Suluk"] = new AppearanceConfig() { Model = "creatures/Kizil_Suluk", ModelScale = 2.58, HitRadius = 8.5, BarHeight = 10 }, ["Kulucka"] = new AppearanceConfig() { Model = "creatures/Kulucka", ModelScale = 3, HitRadius = 8, BarHeight = 11.5 }, ["Ana_Kulucka"] = new AppearanceConfig() { Model = "creatures/Ana_Kulucka", ModelScale = 3.26, HitRadius = 10.5, BarHeight = 14 }, ["Virion"] = new AppearanceConfig() { Model = "creatures/Virion", ModelScale = 5.3, HitRadius = 10, BarHeight = 18 }, ["Virion_Prime"] = new AppearanceConfig() { Model = "creatures/Virion_Prime", ModelScale = 6.4, HitRadius = 13, BarHeight = 23 }, ["Vatoz"] = new AppearanceConfig() { Model = "creatures/Vatoz", ModelScale = 5.45, HitRadius = 15.5, BarHeight = 16.5 }, ["Kara_Vatoz"] = new AppearanceConfig() { Model = "creatures/Kara_Vatoz", ModelScale = 5.79, HitRadius = 20, BarHeight = 20.5 }, ["Solucan"] = new AppearanceConfig() { Model = "creatures/Solucan", ModelScale = 6.22, HitRadius = 24, BarHeight = 29 }, ["Kadim_Solucan"] = new AppearanceConfig() { Model = "creatures/Kadim_Solucan", ModelScale = 5.61, HitRadius = 33, BarHeight = 37 }, ["Korsan_Akbaba"] = new AppearanceConfig() { Model = "creatures/Korsan_Akbaba", ModelScale = 5.4, HitRadius = 17.5, BarHeight = 20.5, Livery = "own" }, ["Korsan_Kalyon"] = new AppearanceConfig() { Model = "creatures/Korsan_Kalyon", ModelScale = 5.32, HitRadius = 24, BarHeight = 25.5, Livery = "own" } };

        // <summary>
        // The look of each species per wing.
        // </summary>
        public static readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, AppearanceConfig>> Looks = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, AppearanceConfig>>()
        {["skorax"] = EveryRace(LookOf("Skorax")), ["zoraks"] = EveryRace(LookOf("Zoraks")), ["karnoks"] = EveryRace(LookOf("Karnoks")), ["raxion"] = EveryRace(LookOf("Raxion")), ["mextron"] = EveryRace(LookOf("Mextron"), LookOf("Mextron")), ["volkrox"] = EveryRace(LookOf("Volkrox", DeepBiteFactor), LookOf("Volkrox", DeepBiteFactor)), ["xenorith"] = EveryRace(LookOf("Xenorith"), LookOf("Xenorith")), ["zektor"] = EveryRace(LookOf("Zektor"), LookOf("Zektor")), ["gorgonax"] = new System.Collections.Generic.Dictionary<string, AppearanceConfig>() { ["z"] = LookOf("Kadim_Solucan", 1.6) }, ["noxaris"] = new System.Collections.Generic.Dictionary<string, AppearanceConfig>() { ["z"] = LookOf("Korsan_Kalyon", 1.1) }, ["escort"] = new System.Collections.Generic.Dictionary<string, AppearanceConfig>() { ["z"] = LookOf("Kizil_Avci") }, ["kryzox"] = EveryRace(LookOf("Kryzox")), ["volterix"] = EveryRace(LookOf("Volterix")) };
        /// <summary>
        /// Size scale per variant name, applied to model scale, hit radius and bar height in
        /// Creature. A variant name missing here makes Creature throw a KeyNotFoundException unless
        /// VariantSizeBySpecies covers that variant and species pair.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, double> VariantSize = new System.Collections.Generic.Dictionary<string, double>()
        {["arch"] = 1.25, ["rex"] = 1.4};
        /// <summary>
        /// Per-species override keyed by (variant, species), checked before VariantSize. A rex
        /// xenorith is scaled by 1.15 instead of the general rex 1.4.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<System.ValueTuple<string, string>, double> VariantSizeBySpecies = new System.Collections.Generic.Dictionary<System.ValueTuple<string, string>, double>()
        {[System.ValueTuple.Create<string, string>("rex", "xenorith")] = 1.15};
        /// <summary>
        /// Used twice: it enlarges the volkrox look in Looks, and it multiplies gun and rocket
        /// damage for the species in DeepBite.
        /// </summary>
        public const double DeepBiteFactor = 1.2;
        /// <summary>
        /// Species whose gun and rocket damage Creature multiplies by DeepBiteFactor. For example,
        /// a plain mextron gun does 1200 × 1.2 = 1440.
        /// </summary>
        public static readonly System.Collections.Generic.HashSet<string> DeepBite = new System.Collections.Generic.HashSet<string>() { "mextron", "volterix", "volkrox", "xenorith", "zektor", "gorgonax", "noxaris" };
        /// <summary>
        /// Static field initialisers run in text order, so this call depends on SpeciesTable, Mesh,
        /// Looks, VariantSize, VariantSizeBySpecies and DeepBite being set above it. Moving it
        /// higher would leave those fields null while it runs and make type initialisation fail.
        /// </summary>
        public static readonly System.Collections.Generic.List<EnemyConfig> DefaultCreatures = BuildDefaultCreatures();
        /// <summary>
        /// Extra multiplier that BuildDefaultCreatures applies, through Mightier, to the rex
        /// mextron, volkrox and xenorith rows of the z wing.
        /// </summary>
        public const double ZoneOneMight = 2;
        /// <summary>
        /// Not readonly, because RebuildRoster replaces it. At this point it reflects whatever
        /// Rules.Ships holds when the class first initialises.
        /// </summary>
        public static System.Collections.Generic.List<EnemyConfig> RivalHulls = Enumerable.ToList(Enumerable.Select(Rules.Ships, Rival));
        public static System.Collections.Generic.List<EnemyConfig> RivalDrill = OneEachModel(RivalHulls);
        /// <summary>
        /// Creature rows come first, then rival rows. Here it is built from DefaultCreatures, but
        /// RebuildRoster builds it from Creatures.
        /// </summary>
        public static System.Collections.Generic.List<EnemyConfig> EnemyRoster = DefaultCreatures.Concat(RivalHulls).ToList();
        /// <summary>
        /// Refers to the same list object as DefaultCreatures, so adding to one adds to the other.
        /// Assigning a new list here changes what RebuildRoster puts in EnemyRoster.
        /// </summary>
        public static System.Collections.Generic.List<EnemyConfig> Creatures = DefaultCreatures;
        /// <summary>
        /// Runs after all the field initialisers above, so the roster already exists when the
        /// callback is registered.
        /// </summary>
        static CreatureCatalog()
        {
            // Registers RebuildRoster with Rules, so the rival rows can be rebuilt from the hulls
            // installed later.
            Rules.OnHullsInstalled(RebuildRoster);
        }
        // <summary>
        // A movement profile; the brake is 1.4 times the acceleration.
        // </summary>
        public static MovementConfig Movement(double maxSpeed, double accel, double turnRate)
        {
            // For example, skorax has accel 15, so its brake is 21. The arrive radius is always 3.
            // The returned object is stored once per species and shared by every row of that
            // species.
            return new MovementConfig() { MaxSpeed = maxSpeed, Accel = accel, Brake = accel * 1.4, TurnRate = turnRate, ArriveRadius = 3 };
        }
        // <summary>
        // A creature gun; speed defaults to 130 and range to 100.
        // </summary>
        public static WeaponConfig Gun(double damage, double fireInterval, double? range = null, double? speed = null)
        {
            // Creature passes only a speed, so every creature row gets range 100. A bolt length of
            // 6 is fixed for all creature guns.
            return new WeaponConfig() { Damage = damage, FireInterval = fireInterval, Speed = speed ?? 130, Range = range ?? 100, BoltLength = 6 };
        }
        // <summary>
        // Rounds to two decimals the way JavaScript does.
        // </summary>
        public static double Round2(double value)
        {
            // Example: 10.879 becomes 1087.9, rounds to 1088, and divides back to 10.88.
            return JsNumbers.Round(value * 100) / 100;
        }
        // <summary>
        // One mesh's look with its scale, radius and bar height taken at a factor.
        // </summary>
        public static AppearanceConfig LookOf(string mesh, double factor = 1)
        {
            // An unknown mesh name throws a KeyNotFoundException. Because the Looks initialiser
            // calls this method, a bad name there makes the whole class fail to initialise.
            AppearanceConfig look = Mesh[mesh];
            // The model path is copied unchanged, and the three sizes are scaled and rounded. For
            // example, Kadim_Solucan at 1.6 gets scale 5.61 × 1.6 = 8.976, which rounds to 8.98.
            // An empty livery becomes null, so rows never carry an empty string.
            return new AppearanceConfig() { Model = look.Model, ModelScale = Round2(look.ModelScale * factor), HitRadius = Round2(look.HitRadius * factor), BarHeight = Round2(look.BarHeight * factor), Livery = !string.IsNullOrEmpty(look.Livery) ? look.Livery : null };
        }
        // <summary>
        // The same look for the a, v and e wings; <c>z</c> added when given.
        // </summary>
        private static System.Collections.Generic.Dictionary<string, AppearanceConfig> EveryRace(AppearanceConfig drawn, AppearanceConfig z = null)
        {
            // All three wings share one look object. That is harmless because Creature only reads
            // the look's values and never changes it.
            System.Collections.Generic.Dictionary<string, AppearanceConfig> map = new System.Collections.Generic.Dictionary<string, AppearanceConfig>() { ["a"] = drawn, ["v"] = drawn, ["e"] = drawn };
            // Without z, the species has no z look, and Creature then throws for that species on
            // the z wing.
            if (z != null) map["z"] = z;
            return map;
        }
        // <summary>
        // The respawn delay of a species for a variant: bosses wait 1.25x (arch) or 1.5x (other),
        // the rest 3x (arch) or 4x (other).
        // </summary>
        public static double RespawnOf(SpeciesConfig spec, string variant)
        {
            // A row with no variant, null or empty, keeps the species delay unchanged.
            if (string.IsNullOrEmpty(variant)) return spec.RespawnDelay;
            // Boss example: zektor waits 1800, so its arch row waits 2250 and its rex row waits
            // 2700.
            if (spec.Boss == true) return spec.RespawnDelay * (variant == "arch" ? 1.25 : 1.5);
            // Any variant other than arch counts as the 4x case. For example, skorax waits 12, so
            // arch gives 36 and rex would give 48.
            return spec.RespawnDelay * (variant == "arch" ? 3 : 4);
        }
        // <summary>
        // Builds one creature row from its species, its wing's look and an optional variant.
        // </summary>
        public static EnemyConfig Creature(string speciesId, string wing, string variant = null)
        {
            // An unknown species throws here, before the look lookup runs.
            SpeciesConfig spec = SpeciesTable[speciesId];
            AppearanceConfig look;
            // Throws when the species has no look for that wing. For example, kryzox or skorax on
            // wing z has none, because EveryRace got no z look for them.
            if (!Looks[speciesId].TryGetValue(wing, out look)) throw new Exception("no " + wing + " look for " + speciesId);
            bool variantRow = !string.IsNullOrEmpty(variant);
            // Health, gun damage, rocket damage and bounty all scale by this multiplier. Rows
            // without a variant use 1.
            double mult = variantRow ? Rules.VariantMultiplier[variant] : 1;
            bool deep = DeepBite.Contains(speciesId);
            double size;
            double sized;
            // Checks the species-specific size first, then the general variant size. A rex volkrox
            // starts from its look, which is already enlarged by 1.2 (3.62 × 1.2 = 4.34). It then
            // gets 4.34 × 1.4 = 6.076, which Round2 makes 6.08.
            size = !variantRow ? 1 : VariantSizeBySpecies.TryGetValue(new System.ValueTuple<string, string>(variant, speciesId), out sized) ? sized : VariantSize[variant];
            // Variant rows aim at least 0.6, and a species with no aim counts as 0.35 first. So an
            // arch skorax gets 0.6, while a rex gorgonax keeps 0.8. Rows without a variant keep
            // the species aim, which may be null.
            double? aim = variantRow ? Math.Max(spec.Aim ?? 0.35, 0.6) : spec.Aim;
            // Movement holds a reference to the species profile, not a copy. Changing one row's
            // movement changes every row of that species. The aggro range comes from Rules, not
            // from the species AggroRange.
            EnemyConfig row = new EnemyConfig() { Id = Rules.CreatureRowId(speciesId, wing, variant), Label = Rules.CreatureDisplayName(speciesId, variant), Level = spec.Level, Model = look.Model, ModelScale = Round2(look.ModelScale * size), ModelYaw = 0, Stance = spec.Stance, MaxHealth = spec.MaxHealth * mult, HitRadius = Round2(look.HitRadius * size), BarHeight = Round2(look.BarHeight * size), Movement = spec.Movement, AggroRange = Rules.CreatureAggroRange, Standoff = spec.Standoff };
            // Variant rows get 1.5x tenacity. For example, skorax 8 becomes 12.
            row.Tenacity = JsNumbers.Round(spec.Tenacity * (variantRow ? 1.5 : 1));
            // Gun damage stacks the DeepBite factor and the variant multiplier. A bolt speed of 0
            // passes null, so Gun falls back to 130.
            row.Weapon = Gun(spec.Damage * (deep ? DeepBiteFactor : 1) * mult, spec.FireInterval, speed: spec.BoltSpeed != 0 ? spec.BoltSpeed : null);
            row.Aim = aim;
            // A new rocket object is made for each row, so Mightier can change this row's rocket
            // damage without touching the species entry. Species without a rocket get null.
            row.Rocket = spec.Rocket == null ? null : new HostileRocket() { Damage = spec.Rocket.Damage * (deep ? DeepBiteFactor : 1) * mult, Interval = spec.Rocket.Interval, Speed = spec.Rocket.Speed, Range = spec.Rocket.Range };
            row.RespawnDelay = RespawnOf(spec, variant);
            // Species without a bounty, such as mextron or zektor, give rows with a null bounty.
            // The others scale credits and XP by the multiplier.
            row.Bounty = spec.Bounty == null ? null : new Bounty() { Credits = spec.Bounty.Credits * mult, Xp = spec.Bounty.Xp * mult };
            row.Livery = !string.IsNullOrEmpty(look.Livery) ? look.Livery : null;
            // Non-boss rows carry null rather than false.
            row.Boss = spec.Boss == true ? true : (bool?)null;
            row.Species = speciesId;
            row.Variant = variantRow ? variant : null;
            return row;
        }
        // <summary>
        // One wing's fifteen rows.
        // </summary>
        public static System.Collections.Generic.List<EnemyConfig> WingRows(string wing)
        {
            // The species each get a plain row and one variant row, except zektor, which gets only
            // its plain row: 7 × 2 + 1 = 15. Calling this for wing z throws on the first row,
            // because skorax has no z look.
            return new System.Collections.Generic.List<EnemyConfig>() { Creature("skorax", wing), Creature("skorax", wing, "arch"), Creature("zoraks", wing), Creature("zoraks", wing, "arch"), Creature("karnoks", wing), Creature("karnoks", wing, "arch"), Creature("raxion", wing), Creature("raxion", wing, "arch"), Creature("mextron", wing), Creature("mextron", wing, "rex"), Creature("volkrox", wing), Creature("volkrox", wing, "rex"), Creature("zektor", wing), Creature("xenorith", wing), Creature("xenorith", wing, "rex") };
        }
        // <summary>
        // The default creature roster: the a, v and e wings, then the z wing's rows and the
        // kryzox and volterix rows per wing.
        // </summary>
        public static System.Collections.Generic.List<EnemyConfig> BuildDefaultCreatures()
        {
            System.Collections.Generic.List<EnemyConfig> creatures = new System.Collections.Generic.List<EnemyConfig>();
            // Wings a, v and e add 15 rows each, so the list holds 45 rows at this point.
            creatures.AddRange(WingRows("a"));
            creatures.AddRange(WingRows("v"));
            creatures.AddRange(WingRows("e"));
            // Each of these three z rows is built normally and then multiplied by ZoneOneMight on
            // top of its rex multiplier.
            creatures.Add(Mightier(Creature("mextron", "z", "rex"), ZoneOneMight));
            creatures.Add(Mightier(Creature("volkrox", "z", "rex"), ZoneOneMight));
            creatures.Add(Mightier(Creature("xenorith", "z", "rex"), ZoneOneMight));
            creatures.Add(Creature("zektor", "z", "arch"));
            creatures.Add(Creature("gorgonax", "z"));
            creatures.Add(Creature("noxaris", "z"));
            creatures.Add(Creature("zektor", "z", "rex"));
            creatures.Add(Creature("gorgonax", "z", "arch"));
            creatures.Add(Creature("gorgonax", "z", "rex"));
            creatures.Add(Creature("escort", "z"));
            // Kryzox and volterix have looks for a, v and e only, so they are added per wing here
            // and not through WingRows. This adds 12 rows.
            foreach (string wingId in new string[] { "a", "v", "e" })
            {
                creatures.Add(Creature("kryzox", wingId));
                creatures.Add(Creature("kryzox", wingId, "arch"));
                creatures.Add(Creature("volterix", wingId));
                creatures.Add(Creature("volterix", wingId, "rex"));
            }
            // The final count is 45 + 10 + 12 + 2 = 69 rows. Lists built from this one keep the
            // same order.
            creatures.Add(Creature("escort", "z", "arch"));
            creatures.Add(Creature("escort", "z", "rex"));
            return creatures;
        }
        // <summary>
        // Multiplies a row's health, gun damage and rocket damage by a factor.
        // </summary>
        private static EnemyConfig Mightier(EnemyConfig row, double k)
        {
            // Changes the row in place and returns the same object. This is only safe because
            // Creature gives each row its own Weapon and Rocket objects.
            row.MaxHealth *= k;
            row.Weapon.Damage *= k;
            // None of the current callers' species has a rocket, so this branch is skipped for
            // them today.
            if (row.Rocket != null) row.Rocket.Damage *= k;
            return row;
        }
        // <summary>
        // A rival row built from a player hull.
        // </summary>
        public static EnemyConfig Rival(ShipConfig hull)
        {
            // Health is the hull's maximum hull plus maximum shield. Level, aggro range, standoff,
            // tenacity, respawn delay, hit radius and bar height are fixed rather than taken from
            // the hull. A new movement object is built from the hull's own values.
            return new EnemyConfig() { Id = "rival-" + hull.Id, Label = hull.Label, Level = 3, Model = hull.Model, ModelScale = hull.ModelScale, ModelYaw = hull.ModelYaw, Stance = "aggressive", MaxHealth = hull.Vitals.MaxHull + hull.Vitals.MaxShield, HitRadius = 9, BarHeight = 15, Movement = new MovementConfig() { MaxSpeed = hull.MaxSpeed, Accel = hull.Accel, Brake = hull.Brake, TurnRate = hull.TurnRate, ArriveRadius = hull.ArriveRadius }, AggroRange = 420, Standoff = 150, Tenacity = 30, Weapon = new WeaponConfig() { Damage = hull.Laser, FireInterval = hull.Weapon.FireInterval, Speed = hull.Weapon.Speed, Range = 100, BoltLength = hull.Weapon.BoltLength }, RespawnDelay = 8 };
        }
        // <summary>
        // The first row of each model.
        // </summary>
        public static System.Collections.Generic.List<EnemyConfig> OneEachModel(System.Collections.Generic.List<EnemyConfig> rivals)
        {
            System.Collections.Generic.HashSet<string> seen = new System.Collections.Generic.HashSet<string>();
            // HashSet.Add returns false for a model it has already seen, so only the first row of
            // each model passes, in input order. ToList runs the filter right away, so the
            // captured set is used only once.
            return Enumerable.ToList(Enumerable.Where(rivals, (EnemyConfig entry) => seen.Add(entry.Model)));
        }
        // <summary>
        // Rebuilds the rival rows and the full roster after the hulls are installed.
        // </summary>
        public static void RebuildRoster()
        {
            // Uses the current Rules.Ships, so the rival rows follow the installed hulls rather
            // than the ones present when the class first initialised.
            RivalHulls = Enumerable.ToList(Enumerable.Select(Rules.Ships, Rival));
            RivalDrill = OneEachModel(RivalHulls);
            // Joins Creatures, not DefaultCreatures, so a list assigned to Creatures is included.
            // The creature rows are reused as they are, not rebuilt.
            EnemyRoster = Creatures.Concat(RivalHulls).ToList();
        }
    }
}
