/*
 * Holds the game's fixed data as public static fields of the partial Rules class: abilities and
 * their effects, ship skins, ammunition, loot, materials and where they drop, quests, tasks,
 * achievements, ranks and the sector map with its portals. Several fields are computed from
 * earlier ones (LootKinds, MaterialIds, MaxCreatureTier, MaxPilotRank, PowerPerRank,
 * ChartedSectors, HomeSector). C# runs one file's static initializers in textual order, so each
 * must stay below the table it reads, or it sees null and the type initializer throws. Tables
 * point at each other by string id, so renaming an id means updating every table that names it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Norrerel.Shared;public static partial class Rules
{
    /// <summary>
    /// The four target kinds an ability can have; every Target value in Abilities below is one of
    /// these four strings. A check such as AbilityTargets.Contains(x) uses ordinal string equality,
    /// so a value differing only in case, like "Self", would not match.
    /// </summary>
    public static List<string> AbilityTargets = new List<string>
    {
        "self",
        "enemy",
        "ally",
        "area"
    };

    /// <summary>
    /// Three levels in ascending order. They are stored as double like most numbers in these
    /// tables, so comparing them with an integer level widens the integer without loss. For
    /// example, a level of 12 is at or above two entries (5 and 10) and below the third (15).
    /// </summary>
    public static List<double> AbilityUnlockLevels = new List<double>
    {
        5,
        10,
        15
    };

    /// <summary>
    /// One definition per ability, 32 in all, read by Id. The table keeps these rules, checked
    /// entry by entry: every "area" ability has Range 0 and a positive Radius; every "enemy" and
    /// "ally" ability has a positive Range; every "self" ability has Range 0. Every Effect,
    /// SelfEffect and Costs name matches an Id in Effects, and the named constants such as
    /// DominionEffect are used as Ids there too. A new ability that applies a new effect needs a
    /// matching Effects entry. Properties left out of an initializer keep AbilityDef's defaults.
    /// </summary>
    public static List<AbilityDef> Abilities = new List<AbilityDef>
    {
          new() { Id = "brace", Label = "Brace", Target = "self", Cooldown = 18, Cast = 0, Range = 0, Radius = 0, SelfEffect = "bulwark" },
          new() { Id = "tangle", Label = "Tangle", Target = "enemy", Cooldown = 12, Cast = 0, Range = 320, Radius = 0, Effect = "snare" },
          new() { Id = "lockdown", Label = "Lockdown", Target = "enemy", Cooldown = 24, Cast = 0.6, Range = 260, Radius = 0, Effect = "stasis" },
          new() { Id = "scatterfire", Label = "Scatterfire", Target = "enemy", Cooldown = 20, Cast = 0, Range = 300, Radius = 110, Effect = "emberfall", Damage = 900 },
          new() { Id = "knit", Label = "Knit", Target = "ally", Cooldown = 14, Cast = 1.2, Range = 280, Radius = 0, Effect = "suture" },
          new() { Id = "rally", Label = "Rally", Target = "area", Cooldown = 26, Cast = 0, Range = 0, Radius = 200, Effect = "capacitor" },
          new() { Id = "cloak", Label = "Cloak", Target = "self", Cooldown = 26, Cast = 0, Range = 0, Radius = 0, SelfEffect = "veil" },
          new() { Id = "canopy", Label = "Canopy", Target = "area", Cooldown = 42, Cast = 0, Range = 0, Radius = 220, Effect = "canopy" },
          new() { Id = "triage", Label = "Triage", Target = "ally", Cooldown = 90, Cast = 0.8, Range = 260, Radius = 0, Effect = "triage" },
          new() { Id = "gravitywell", Label = "Gravity Well", Target = "enemy", Cooldown = 30, Cast = 0.5, Range = 300, Radius = 170, Effect = "wellgrip" },
          new() { Id = "tempest", Label = "Tempest", Target = "area", Cooldown = 74, Cast = 1.1, Range = 0, Radius = 240, Effect = "voidburn" },
          new() { Id = "dash", Label = "Dash", Target = "self", Cooldown = 20, Cast = 0, Range = 0, Radius = 0, Blink = 280, SelfEffect = "overdrive" },
          new() { Id = "slip", Label = "Slip", Target = "self", Cooldown = 24, Cast = 0, Range = 0, Radius = 0, Blink = 200 },
          new() { Id = "gate", Label = "Gate", Target = "self", Cooldown = 28, Cast = 0.6, Range = 0, Radius = 160, Blink = 260 },
          new() { Id = "purfocus", Label = "Pür Dikkat", Target = "self", Cooldown = 60, Cast = 0, Range = 0, Radius = 0, Effect = "focus", Costs = new List<string> { "focusdrag" } },
          new() { Id = "bravado", Label = "Gövde Gösterisi", Target = "self", Cooldown = 60, Cast = 0, Range = 0, Radius = 0, Effect = "bravado", Costs = new List<string> { "bravadodrag" } },
          new() { Id = "dominion", Label = "Üstünlük Savaşı", Target = "self", Cooldown = 180, Cast = 0, Range = 0, Radius = 0, Effect = DominionEffect, Costs = new List<string> { "dominiondull" } },
          new() { Id = "deepcut", Label = "Derin Kesik", Target = "self", Cooldown = 60, Cast = 0, Range = 0, Radius = 0, Effect = KeenEdgeEffect, Charges = 3 },
          new() { Id = "sneakdark", Label = "Sinsi Karanlık", Target = "enemy", Cooldown = 90, Cast = 0, Range = 120, Radius = 0, Effect = "blindness", SelfEffect = "nightstep" },
          new() { Id = "hunter", Label = "Avcı", Target = "enemy", Cooldown = 180, Cast = 0, Range = 120, Radius = 0, Effect = HuntMarkEffect, Costs = new List<string> { "huntexposed" } },
          new() { Id = "shadowcloak", Label = "Gölge Pelerini", Target = "self", Cooldown = 30, Cast = 0, Range = 0, Radius = 0, Effect = "shadowhaste", SelfEffect = "veil" },
          new() { Id = "shadowstep", Label = "Gölge Adımı", Target = "enemy", Pilots = true, Cooldown = 20, Cast = 0, Range = 120, Radius = 0, Special = "shadowstep", SelfEffect = "shadowstride" },
          new() { Id = "execute", Label = "İnfaz", Target = "self", Cooldown = 90, Cast = 0, Range = 0, Radius = 0, Effect = ExecuteEffect },
          new() { Id = "multiember", Label = "Çoklu Hedef", Target = "enemy", Cooldown = 30, Cast = 0, Range = 120, Radius = 120, Special = "spreadember", Pilots = true },
          new() { Id = "deathgrip", Label = "Ölüm Hapsi", Target = "enemy", Cooldown = 90, Cast = 0, Range = 120, Radius = 0, Effect = "deathgrip", Pilots = true },
          new() { Id = "elementpower", Label = "Element Gücü", Target = "self", Cooldown = 90, Cast = 0, Range = 0, Radius = 0, Effect = ElementPowerEffect },
          new() { Id = "provoke", Label = "Kışkırtıcı", Target = "area", Cooldown = 90, Cast = 0, Range = 0, Radius = 120, Effect = "provoke", SelfEffect = "provokeguard", Costs = new List<string> { "provokeroot" } },
          new() { Id = "quake", Label = "Sarsıntı Dalgası", Target = "area", Cooldown = 90, Cast = 0, Range = 0, Radius = 120, Effect = "quake", Costs = new List<string> { "quakestrain" } },
          new() { Id = "bastion", Label = "Aşılmaz Kalkan", Target = "area", Cooldown = 180, Cast = 0, Range = 0, Radius = 120, SelfEffect = "bastionhaste", Special = "bastion" },
          new() { Id = "hulltransfer", Label = "Can Nakli", Target = "ally", Cooldown = 60, Cast = 0, Range = 120, Radius = 0, OthersOnly = true, Special = "givehull", Costs = new List<string> { "transferdrag" } },
          new() { Id = "shieldtransfer", Label = "Kalkan Nakli", Target = "ally", Cooldown = 60, Cast = 0, Range = 120, Radius = 0, OthersOnly = true, Special = "giveshield", Costs = new List<string> { "transferdrag" } },
          new() { Id = "lifering", Label = "Can Çemberi", Target = "area", Cooldown = 90, Cast = 0, Range = 0, Radius = 120, SelfEffect = RingGuardEffect, Special = "lifering" }
    };

    /// <summary>
    /// The same fourteen ids, in the same order, as the first fourteen entries of Abilities, from
    /// "brace" through "gate". None of those fourteen sets Costs, Charges, Pilots, OthersOnly or
    /// Special, which the later abilities use. Each string here must equal an Abilities Id exactly,
    /// because the only link between the two tables is the id text.
    /// </summary>
    public static List<string> BenchAbilities = new List<string>
    {
        "brace",
        "tangle",
        "lockdown",
        "scatterfire",
        "knit",
        "rally",
        "cloak",
        "canopy",
        "triage",
        "gravitywell",
        "tempest",
        "dash",
        "slip",
        "gate"
    };

    /// <summary>
    /// A name must start with a Unicode letter or digit and end with a letter, digit or dot. In
    /// between it may hold letters, digits, spaces, apostrophes, hyphens and dots. Both ends are
    /// required character classes, so the shortest match is two characters. For example, "Red
    /// Wolves" and "Co." match, while "A", " Red" and "Red-" do not. \p{N} accepts any Unicode
    /// number, not only ASCII digits, and the pattern sets no upper length.
    /// </summary>
    public static Regex ClanNameShape = new Regex("^[\\p{L}\\p{N}][\\p{L}\\p{N} '\\-\\.]*[\\p{L}\\p{N}\\.]$");

    /// <summary>
    /// A tag is one or more Unicode letters or digits with nothing else. "AB1" matches; "A-B", "A
    /// B" and the empty string do not, because + needs at least one character and no spaces or
    /// punctuation are allowed.
    /// </summary>
    public static Regex ClanTagShape = new Regex("^[\\p{L}\\p{N}]+$");

    /// <summary>
    /// A square area whose two half-extents both equal SectorHalfSize. Full width and depth are
    /// therefore twice that value on each axis.
    /// </summary>
    public static SectorBounds DefaultBounds = new SectorBounds
    {
        HalfX = SectorHalfSize,
        HalfZ = SectorHalfSize
    };

    /// <summary>
    /// Skin entries come in pairs per ship class, warrior, assassin, tank, mender and mage, in that
    /// order. Each pair is a first entry built by Own and a second entry. The three "-2" entries
    /// written inline give a model path, a scale, engine ports and muzzle points, plus exactly one
    /// design whose Id is SkinBaseDesign. Palette ids within a design run p1, p2 and so on. The
    /// mender and mage second entries come from Coming instead. Ids such as "warrior-2" pair with
    /// ShipClass "warrior", the same class names used as keys in ClassAccents.
    /// </summary>
    public static List<SkinShip> SkinShips = new List<SkinShip>
    {
          Own("warrior", "Savaşçı I", new List<SkinPalette>
          {
              Colour("p1", "Mavi", "#2f6fd0"),
              Colour("p2", "Gri", "#8a9099"),
              Colour("p3", "Yeşil", "#3f8f4a"),
              Colour("p4", "Kırmızı", "#b8332e"),
              Colour("p5", "Sarı", "#d9b62b")
          }),
          new() { Id = "warrior-2", ShipClass = "warrior", Label = "Savaşçı II", Ready = true, Model = "ships/Gx9Warrior", ModelScale = 2.25, Engines = new List<EnginePort>
          {
              new() { X = -0.175, Y = 0.05, Z = -0.47, Scale = 1.2 },
              new() { X = 0.175, Y = 0.05, Z = -0.47, Scale = 1.2 }
          }, Muzzles = new List<HullPoint>
          {
              new() { X = -0.215, Y = 0.25, Z = -0.11 },
              new() { X = 0.215, Y = 0.25, Z = -0.11 }
          }, Designs = new List<SkinDesign> { new() { Id = SkinBaseDesign, Label = "Standart", Ready = true, Palettes = new List<SkinPalette>
              {
                  Colour("p1", "İmparatorluk", "#1f4fa8"),
                  Colour("p2", "Boşluk Biçici", "#2a2c31"),
                  Colour("p3", "Güneş Tehlikesi", "#e0b020"),
                  Colour("p4", "Kızıl Valkür", "#a82430"),
                  Colour("p5", "Güneş Alevi", "#e2621c")
              } } } },
          Own("assassin", "Suikastçı I", new List<SkinPalette>
          {
              Colour("p1", "Gölge", "#4a4f58"),
              Colour("p2", "Öncü", "#b89a6a"),
              Colour("p3", "Buzul", "#c9d8e6")
          }),
          new() { Id = "assassin-2", ShipClass = "assassin", Label = "Suikastçı II", Ready = true, Model = "ships/Warmonger", ModelScale = 2.7, Engines = new List<EnginePort>
          {
              new() { X = -0.125, Y = -0.15, Z = -0.26, Scale = 1 },
              new() { X = 0.125, Y = -0.15, Z = -0.26, Scale = 1 }
          }, Muzzles = new List<HullPoint>
          {
              new() { X = -0.06, Y = 0, Z = 0.37 },
              new() { X = 0.06, Y = 0, Z = 0.37 }
          }, Designs = new List<SkinDesign> { new() { Id = SkinBaseDesign, Label = "Standart", Ready = true, Palettes = new List<SkinPalette>
              {
                  Colour("p1", "Kızıl", "#b3262a"),
                  Colour("p2", "Gri-Turuncu", "#c7742e"),
                  Colour("p3", "Renk 3", "#5a6470", false)
              } } } },
          Own("tank", "Tank I", new List<SkinPalette>
          {
              Colour("p1", "Sarı", "#e0b81f"),
              Colour("p2", "Yeşil", "#7f8d4a"),
              Colour("p3", "Koyu", "#3a3d42"),
              Colour("p4", "Mavi", "#2e5f9e"),
              Colour("p5", "Koyu Yeşil", "#2f4a30")
          }),
          new() { Id = "tank-2", ShipClass = "tank", Label = "Tank II", Ready = true, Model = "ships/Gx8Fly", ModelScale = 2.6, Engines = new List<EnginePort>
          {
              new() { X = -0.117, Y = 0, Z = -0.431, Scale = 1.5 },
              new() { X = 0.114, Y = 0, Z = -0.431, Scale = 1.5 }
          }, Muzzles = new List<HullPoint>
          {
              new() { X = -0.15, Y = -0.33, Z = 0.17 },
              new() { X = 0.15, Y = -0.33, Z = 0.17 }
          }, Designs = new List<SkinDesign> { new() { Id = SkinBaseDesign, Label = "Standart", Ready = true, Palettes = FirstColourOnly("Gri", "#8f969e") } } },
          Own("mender", "Şifacı I", FirstColourOnly("Beyaz", "#d8e3ec")),
          Coming("mender", "Şifacı II"),
          Own("mage", "Büyücü I", FirstColourOnly("Lacivert", "#1f3566")),
          Coming("mage", "Büyücü II")
    };

    /// <summary>
    /// The 23 effect kinds. Every Kind passed to EffectCatalog.Def in Effects is one of these
    /// strings. EffectBoon below holds the same 23 keys in the same order, so a kind added here
    /// also needs a boon flag there.
    /// </summary>
    public static List<string> EffectKinds = new List<string>
    {
          "slow",
          "stun",
          "burn",
          "guard",
          "mend",
          "charge",
          "cloak",
          "haste",
          "weaken",
          "expose",
          "breach",
          "regen",
          "mark",
          "elusive",
          "immune",
          "empower",
          "dull",
          "leech",
          "root",
          "blind",
          "taunt",
          "stance",
          "hex"
    };

    /// <summary>
    /// Marks each kind in EffectKinds as true or false: 11 kinds are true (guard, mend, charge,
    /// cloak, haste, regen, elusive, immune, empower, leech, stance) and 12 are false. The
    /// collection initializer calls Add for every pair, so a repeated key throws ArgumentException
    /// while Rules is first initialized. The indexer throws KeyNotFoundException for a kind missing
    /// here, while TryGetValue returns false.
    /// </summary>
    public static Dictionary<string, bool> EffectBoon = new Dictionary<string, bool>
    {
          {
              "slow",
              false
          },
          {
              "stun",
              false
          },
          {
              "burn",
              false
          },
          {
              "guard",
              true
          },
          {
              "mend",
              true
          },
          {
              "charge",
              true
          },
          {
              "cloak",
              true
          },
          {
              "haste",
              true
          },
          {
              "weaken",
              false
          },
          {
              "expose",
              false
          },
          {
              "breach",
              false
          },
          {
              "regen",
              true
          },
          {
              "mark",
              false
          },
          {
              "elusive",
              true
          },
          {
              "immune",
              true
          },
          {
              "empower",
              true
          },
          {
              "dull",
              false
          },
          {
              "leech",
              true
          },
          {
              "root",
              false
          },
          {
              "blind",
              false
          },
          {
              "taunt",
              false
          },
          {
              "stance",
              true
          },
          {
              "hex",
              false
          }
    };

    /// <summary>
    /// A set of two effect Ids, "jumpshield" and RexWardEffect, both defined in Effects with kind
    /// "immune". The HashSet initializer calls Add, which silently ignores a duplicate instead of
    /// throwing, and Contains is a hashed lookup with ordinal string comparison.
    /// </summary>
    public static HashSet<string> BareEffects = new HashSet<string> { "jumpshield", RexWardEffect };


    /// <summary>
    /// Every effect that abilities, side modules and costs refer to, built by EffectCatalog.Def
    /// from an Id, a label, a kind from EffectKinds, then time and intensity, either by position or
    /// by name. The scale of intensity depends on the kind: slow entries use fractions such as 0.4,
    /// while mend, burn and charge use whole amounts such as 520 or 1000. Three entries pass
    /// "stack" with a cap (emberfall 4, voidburn 3, KeenEdgeEffect 3). Ids must be unique, because
    /// Abilities and SideModules find entries only by Id.
    /// </summary>
    public static List<EffectDef> Effects = new List<EffectDef>
    {
		EffectCatalog.Def("snare", "Snare", "slow", time: 4, intensity: 0.4),
		EffectCatalog.Def("stasis", "Stasis", "stun", time: 1.4, intensity: 1),
		EffectCatalog.Def("emberfall", "Emberfall", "burn", 6, 700, "stack", cap: 4, perHit: 1),
		EffectCatalog.Def("bulwark", "Bulwark", "guard", time: 6, intensity: 0.3),
		EffectCatalog.Def("suture", "Suture", "mend", time: 5, intensity: 520),
		EffectCatalog.Def("capacitor", "Capacitor", "charge", time: 5, intensity: 1000),
		EffectCatalog.Def("canopy", "Canopy", "mend", time: 12, intensity: 240),
		EffectCatalog.Def("triage", "Triage", "mend", time: 1.5, intensity: 6000),
		EffectCatalog.Def("wellgrip", "Wellgrip", "slow", time: 7, intensity: 0.55),
		EffectCatalog.Def("veil", "Veil", "cloak", time: 6, intensity: 2.5),
		EffectCatalog.Def("voidburn", "Voidburn", "burn", 8, 1000, "stack", cap: 3, perHit: 1),
		EffectCatalog.Def("overdrive", "Overdrive", "haste", time: 4, intensity: 0.5),
		EffectCatalog.Def(EmberEffect, "Ember", "burn", time: 5, intensity: 100, perHit: 1, casterImmune: true),
		EffectCatalog.Def(EmberWoundEffect, "Open Wound", "expose", time: 5, intensity: 0.05),
		EffectCatalog.Def("chill", "Chill", "slow", time: 3, intensity: 0.2),
		EffectCatalog.Def("heartmark", "Heartmark", "breach", time: 5, intensity: 0.1),
		EffectCatalog.Def("heartbeat", "Heartbeat", "mend", time: 1, intensity: 100),
		EffectCatalog.Def("nanoweave", "Nanoweave", "mend", time: 5, intensity: 100),
		EffectCatalog.Def("wardcircle", "Ward Circle", "regen", time: 0.6, intensity: 1),
		EffectCatalog.Def("succour", "Succour", "mend", time: 1, intensity: 100),
		EffectCatalog.Def("shadow", "Shadow", "cloak", time: 10, intensity: 1),
		EffectCatalog.Def(EmberLullEffect, "Ember Lull", "mark", time: 3, intensity: 0, source: true),
		EffectCatalog.Def("scramble", "Scramble", "elusive", time: 3, intensity: 1),
		EffectCatalog.Def("bulkhead", "Bulkhead", "immune", time: 3, intensity: 1),
		EffectCatalog.Def("jumpshield", "Işınlanma Kalkanı", "immune", time: 6, intensity: 1),
		EffectCatalog.Def(RexWardEffect, "Rex Kalkanı", "immune", time: 3600, intensity: 1),
		EffectCatalog.Def("nanobot", "Nanobot", "mend", time: 10, intensity: 10000),
		EffectCatalog.Def("veilfield", "Veil Field", "cloak", time: 90, intensity: 1),
		EffectCatalog.Def("focus", "Focus", "empower", time: 10, intensity: 0.1),
		EffectCatalog.Def("focusdrag", "Focus Drag", "slow", time: 10, intensity: 0.05),
		EffectCatalog.Def("bravado", "Bravado", "guard", time: 10, intensity: 0.2),
		EffectCatalog.Def("bravadodrag", "Bravado Drag", "slow", time: 10, intensity: 0.1),
		EffectCatalog.Def(DominionEffect, "Dominion", "leech", time: 10, intensity: 0.3),
		EffectCatalog.Def("dominiondull", "Dominion Dull", "dull", time: 10, intensity: 0.1),
		EffectCatalog.Def(DominionGripEffect, "Dominion Grip", "slow", time: 2, intensity: 0.1),
		EffectCatalog.Def(KeenEdgeEffect, "Keen Edge", "stance", 10, 0.2, "stack", cap: 3),
		EffectCatalog.Def("blindness", "Blindness", "blind", time: 2.5, intensity: 1),
		EffectCatalog.Def("nightstep", "Night Step", "haste", time: 3, intensity: 0.2),
		EffectCatalog.Def(HuntMarkEffect, "Heavy Wound", "hex", time: 10, intensity: 0.2),
		EffectCatalog.Def("huntexposed", "Hunter Exposed", "expose", time: 10, intensity: 0.2),
		EffectCatalog.Def("shadowhaste", "Shadow Haste", "haste", time: 6, intensity: 0.1),
		EffectCatalog.Def("shadowstride", "Shadow Stride", "haste", time: 3, intensity: 0.25),
		EffectCatalog.Def(ExecuteEffect, "Execution", "stance", time: 8, intensity: 1),
		EffectCatalog.Def("deathgrip", "Death Grip", "stun", time: 1.5, intensity: 1),
		EffectCatalog.Def(ElementPowerEffect, "Element Power", "stance", time: 10, intensity: 0.2),
		EffectCatalog.Def("provoke", "Provoked", "taunt", time: 3, intensity: 1),
		EffectCatalog.Def("provokeguard", "Provoke Guard", "guard", time: 3, intensity: 0.5),
		EffectCatalog.Def("provokeroot", "Anchored", "root", time: 3, intensity: 1),
		EffectCatalog.Def("quake", "Quake", "slow", time: 1, intensity: 0.5),
		EffectCatalog.Def("quakestrain", "Quake Strain", "expose", time: 1, intensity: 0.1),
		EffectCatalog.Def("bastionhaste", "Bastion Haste", "haste", time: 10, intensity: 0.1),
		EffectCatalog.Def("transferdrag", "Transfer Drag", "slow", time: 3, intensity: 0.1),
		EffectCatalog.Def(RingGuardEffect, "Ring Guard", "guard", time: 5, intensity: 0.5),
		EffectCatalog.Def(RingStrainEffect, "Ring Strain", "expose", time: 5, intensity: 0.2)
	    };

	/// <summary>
	/// Starts empty and has no entries in this table, so anything read from it must be added at run
	/// time first. Reading with the indexer throws KeyNotFoundException for an absent key, while
	/// TryGetValue returns false.
	/// </summary>
	public static Dictionary<string, double> GroupGates = new Dictionary<string, double>();

    /// <summary>
    /// The exponent 0.1111111111111111 is 1/9, so this is the ninth root of RocketGrowthToTen.
    /// Multiplying by RocketGrowth nine times gives back RocketGrowthToTen, apart from
    /// floating-point rounding. For example, if RocketGrowthToTen were 2, each step would be about
    /// 1.0801. The value is fixed once when Rules initializes, so a later change to
    /// RocketGrowthToTen does not update it.
    /// </summary>
    public static double RocketGrowth = System.Math.Pow(RocketGrowthToTen, 0.1111111111111111);

	/// <summary>
	/// Five side modules. MinLevel never falls through the list (10, 10, 12, 14, 16), and Price
	/// rises with each entry from 4,500,000 to 9,000,000. Each Active.SelfEffect names an Id in
	/// Effects (scramble, bulkhead, nanobot, veilfield). The last module sets no SelfEffect; it has
	/// Radius and CurrentHullShare instead. Only the first and last set Revealing. Only the fourth
	/// sets NeedsCalm and CooldownAfterEffect.
	/// </summary>
	public static List<SideModule> SideModules = new List<SideModule>
    {
		new SideModule
		{
			// Ids share the "md-" prefix and are distinct. The fourth module's Short contains the
			// dotted capital İ (U+0130), which culture-sensitive case conversion can turn into a
			// two-character lowercase form. Comparing these short codes with invariant or ordinal
			// rules avoids that mismatch.
			Id = "md-esd",
			Short = "ESD",
			Label = "ESD · Elektromanyetik Şok Dalgası",
			Blurb = "Üzerindeki kilitleri koparır ve 3 saniye hedef alınamazsın. Bu sırada ateş edebilirsin; alan hasarı (NBM) yine de işler. Bekleme 1,5 dakika.",
			Active = new ActiveModule
			{
				Cooldown = 90,
				SelfEffect = "scramble",
				Radius = 120,
				Revealing = true
			},
			MinLevel = 10,
			Price = 4500000
		}, new SideModule
		{
			Id = "md-ebr",
			Short = "EBR",
			Label = "EBR · Ekstrem Bariyer",
			Blurb = "3 saniye hiçbir hasar almazsın. Hedef alınmaya ve kilitlenmeye devam edersin — mermiler sadece işlemez. Bekleme 1 dakika.",
			Active = new ActiveModule
			{
				Cooldown = 60,
				SelfEffect = "bulkhead"
			},
			MinLevel = 10,
			Price = 6000000
		}, new SideModule
		{
			Id = "md-ntb",
			Short = "NTB",
			Label = "NTB · Nano Tamir Botu",
			Blurb = "10 saniye boyunca saniyede 10.000 can onarır. Başlayınca iptal edilemez; bu sırada patlarsan kalan saniyeler gemi onarıldığında devam eder. Bekleme 1,5 dakika.",
			Active = new ActiveModule
			{
				Cooldown = 90,
				SelfEffect = "nanobot"
			},
			MinLevel = 12,
			Price = 7000000
		}, new SideModule
		{
			Id = "md-giz",
			Short = "GİZ",
			Label = "GİZ · Gizlilik Modülü",
			Blurb = "6 saniye hasar almadıysan basılır: 1,5 dakikaya kadar görünmez kalırsın. Ateş edersen, hasar alırsan ya da yakınında bir NBM/ESD patlarsa bozulur. Görünmezlik bitince 1 dakika bekleme.",
			Active = new ActiveModule
			{
				Cooldown = 60,
				SelfEffect = "veilfield",
				NeedsCalm = 6,
				CooldownAfterEffect = true
			},
			MinLevel = 14,
			Price = 7500000
		}, new SideModule
		{
			Id = "md-nbm",
			Short = "NBM",
			Label = "NBM · Nükleer Bomba",
			Blurb = "Etrafındaki bütün düşmanların o anki canının %10’unu doğrudan cana vurur — azami candan değil, o an ne kadarı kaldıysa ondan. Yakındaki görünmezlikleri de bozar.",
			Active = new ActiveModule
			{
				Cooldown = 120,
				Radius = 120,
				CurrentHullShare = 0.1,
				Revealing = true
			},
			MinLevel = 16,
			Price = 9000000
		}
    };

	/// <summary>
	/// Holds five values, the same count as SideModules. The collection expression declares the
	/// array size as 5, so adding a value without changing the size, or the reverse, fails to
	/// compile.
	/// </summary>
	public static double[] SideModuleKeys = new double[5] { 7, 6, 9, 8, 0 };

	/// <summary>
	/// Five laser ammo tiers. Tier equals each entry's position plus one. Multiplier does not rise
	/// with tier: l3 has 0.6, like l1, and is the only entry with Drain. Price is null for l4 and
	/// l5, so Price must be a nullable type and code reading it has to handle null. Only l5 sets
	/// Cooldown.
	/// </summary>
	public static List<LaserAmmo> LaserAmmo = new List<LaserAmmo>
	{
		new LaserAmmo
		{
			// The priced tiers l1 to l3 are the same three ids listed in LootItemIds and
			// CrateAmmo. Their prices rise 10, 30, 80.
			Id = "l1",
			Label = "L1",
			Tier = 1,
			Multiplier = 0.6,
			Price = 10,
			Colour = "#ffb057"
		}, new LaserAmmo
		{
			Id = "l2",
			Label = "L2",
			Tier = 2,
			Multiplier = 0.8,
			Price = 30,
			Colour = "#5dff9b"
		}, new LaserAmmo
		{
			Id = "l3",
			Label = "L3",
			Tier = 3,
			Multiplier = 0.6,
			Price = 80,
			Colour = "#41b6ff",
			Drain = true
		}, new LaserAmmo
		{
			Id = "l4",
			Label = "L4",
			Tier = 4,
			Multiplier = 1,
			Price = null,
			Colour = "#ffffff"
		}, new LaserAmmo
		{
			Id = "l5",
			Label = "L5",
			Tier = 5,
			Multiplier = 1.2,
			Price = null,
			Colour = "#ff1f3d",
			Cooldown = 4
		}
    };

	/// <summary>
	/// Two batch sizes, 1000 and 10000, in ascending order; the second is ten times the first.
	/// </summary>
	public static List<double> LaserBatches = new List<double> {
		1000,
		10000
	};

	/// <summary>
	/// A single rocket type, not a list. Its Id "rocket" is the same string that appears first in
	/// LootItemIds.
	/// </summary>
	public static RocketType Rocket = new RocketType
	{
		Id = "rocket",
		Label = "Roket",
		Damage = 1000,
		Price = 1400,
		Colour = "#ff8a4a"
	};

	/// <summary>
	/// An array with one look, LookPixelBat; its length is fixed at creation, so adding a look
	/// means replacing the array.
	/// </summary>
	public static string[] Looks = new string[] { LookPixelBat };
	/// <summary>
	/// Five loot kinds keyed by id. Their Weight values 58, 18, 14, 10 and 0 add up to 100, so each
	/// weight reads directly as a share of that total; cargo carries 58 of 100. The "bonus" entry
	/// has weight 0 and all its amounts at 0. Each other entry sets exactly one of Credits, Repair
	/// or Charge above zero. A repeated key throws during initialization.
	/// </summary>
	public static Dictionary<string, LootConfig> LootTable = new Dictionary<string, LootConfig>
	{
		{
			"cargo",
			new LootConfig
			{
				Label = "Cargo",
				Model = "props/Pickup_Crate",
				ModelScale = 3.2,
				Credits = 1,
				Repair = 0,
				Charge = 0,
				Weight = 58
			}
		},
		{
			"bullion",
			new LootConfig
			{
				Label = "Bullion",
				Model = "props/Pickup_Sphere",
				ModelScale = 3.4,
				Credits = 6,
				Repair = 0,
				Charge = 0,
				Weight = 18
			}
		},
		{
			"repair",
			new LootConfig
			{
				Label = "Repair kit",
				Model = "props/Pickup_Health",
				ModelScale = 3.6,
				Credits = 0,
				Repair = 2200,
				Charge = 0,
				Weight = 14
			}
		},
		{
			"cell",
			new LootConfig
			{
				Label = "Shield cell",
				Model = "props/Pickup_Thunder",
				ModelScale = 3.6,
				Credits = 0,
				Repair = 0,
				Charge = 3000,
				Weight = 10
			}
		},
		{
			"bonus",
			new LootConfig
			{
				Label = "Bonus kutusu",
				Model = "",
				ModelScale = 1,
				Credits = 0,
				Repair = 0,
				Charge = 0,
				Weight = 0
			}
		}
	};

	/// <summary>
	/// A copy of LootTable's keys taken once when Rules initializes. ToList copies, so keys added
	/// to LootTable later do not show up here. The order follows Dictionary key enumeration, which
	/// the Dictionary type does not promise to match insertion order. "bonus" is included.
	/// </summary>
	public static List<string> LootKinds = LootTable.Keys.ToList();
	/// <summary>
	/// The rocket plus the three priced laser tiers; l4 and l5, whose Price is null, are not
	/// listed.
	/// </summary>
	public static List<string> LootItemIds = new List<string> { "rocket", "l1", "l2", "l3" };
	/// <summary>
	/// Crate ammo options for l1 to l3. Each has Weight 1, so the total weight is 3 and each option
	/// carries one third of it.
	/// </summary>
	public static List<CrateAmmoEntry> CrateAmmo = new List<CrateAmmoEntry>
	{
		new CrateAmmoEntry
		{
			// In every entry Min is at most Max, and both bounds shrink as the tier rises: 10 to
			// 20, then 5 to 10, then 2 to 5.
			Id = "l1",
			Weight = 1,
			Min = 10,
			Max = 20
		}, new CrateAmmoEntry
		{
			Id = "l2",
			Weight = 1,
			Min = 5,
			Max = 10
		}, new CrateAmmoEntry
		{
			Id = "l3",
			Weight = 1,
			Min = 2,
			Max = 5
		}
	};

	/// <summary>
	/// Six grades with StarsMin below StarsMax in each, and Ammo rising 2, 3, 4, 6, 8, 12.
	/// Neighbouring star ranges overlap, for example 200 to 500 and 350 to 1000, so a value such as
	/// 400 lies inside both of the first two grades. The array size is fixed at 6 in the
	/// expression.
	/// </summary>
	public static FixedList<BonusGrade> BonusGrades = new FixedList<BonusGrade>(new BonusGrade[6]
	{
		new() { StarsMin = 200, StarsMax = 500, Ammo = 2 },
		new() { StarsMin = 350, StarsMax = 1000, Ammo = 3 },
		new() { StarsMin = 600, StarsMax = 1500, Ammo = 4 },
		new() { StarsMin = 1000, StarsMax = 2500, Ammo = 6 },
		new() { StarsMin = 1500, StarsMax = 3500, Ammo = 8 },
		new() { StarsMin = 3000, StarsMax = 7000, Ammo = 12 }
	});

	/// <summary>
	/// Four values, each double the one before: 10,000, 20,000, 40,000, 80,000. The declared size 4
	/// must match the number of values, or the code does not compile.
	/// </summary>
	public static double[] MainMergeStars = new double[4] { 10_000, 20_000, 40_000, 80_000 };

	/// <summary>
	/// Six values rising from 50 to 400. This array is longer than MainMergeStars (6 against 4), so
	/// the two cannot be read together with one shared index past position 3.
	/// </summary>
	public static double[] MainMergeCrystal = new double[6] { 50, 100, 150, 200, 300, 400 };

	/// <summary>
	/// Four market kinds. The declared size 4 must be kept in step with the values listed.
	/// </summary>
	public static string[] MarketKinds = new string[4]
	{
		"module",
		"piece",
		"material",
		"skin"
	};

	/// <summary>
	/// Ten materials keyed by an id written without diacritics, with a display Label and a Colour.
	/// Every material id used in MaterialSectorDrops, ZektorPools and the Collect goals of Quests
	/// is one of these keys. A repeated key throws during initialization.
	/// </summary>
	public static Dictionary<string, MaterialConfig> Materials = new Dictionary<string, MaterialConfig>
	{
		{
			"demir",
			new MaterialConfig
			{
				Label = "Demir",
				Colour = "#9aa3ad"
			}
		},
		{
			"bakir",
			new MaterialConfig
			{
				Label = "Bakır",
				Colour = "#d8844a"
			}
		},
		{
			"celik",
			new MaterialConfig
			{
				Label = "Çelik",
				Colour = "#c9d6e3"
			}
		},
		{
			"karbon",
			new MaterialConfig
			{
				Label = "Karbon",
				Colour = "#5a5f66"
			}
		},
		{
			"lityum",
			new MaterialConfig
			{
				Label = "Lityum",
				Colour = "#f2e47a"
			}
		},
		{
			"titanyum",
			new MaterialConfig
			{
				Label = "Titanyum",
				Colour = "#8fd3e8"
			}
		},
		{
			"uranyum",
			new MaterialConfig
			{
				Label = "Uranyum",
				Colour = "#7be36a"
			}
		},
		{
			"plutonyum",
			new MaterialConfig
			{
				Label = "Plütonyum",
				Colour = "#ff6a5a"
			}
		},
		{
			"notronyum",
			new MaterialConfig
			{
				Label = "Nötronyum",
				Colour = "#b58cff"
			}
		},
		{
			"kuantum",
			new MaterialConfig
			{
				Label = "Kuantum",
				Colour = "#ff5ad7"
			}
		}
	};

	/// <summary>
	/// A one-time copy of the Materials keys. Materials added later are not reflected here, and the
	/// order follows Dictionary key enumeration.
	/// </summary>
	public static List<string> MaterialIds = Materials.Keys.ToList();

	/// <summary>
	/// Six drop rules. Each names a group of sector ids and the materials that drop there, built
	/// with NumericHelpers.Drop(material, low, high, fourth value). Every sector id listed exists
	/// in Sectors and appears in only one rule. "narrows" and DrillSector are in none. bakir and
	/// demir are in both the first and fourth rules with different values.
	/// </summary>
	public static List<MaterialSectorRule> MaterialSectorDrops = new List<MaterialSectorRule>
	{
		new MaterialSectorRule
		{
			// The sectors here are exactly the tier 1 and tier 2 sectors of the three belts. The
			// next rules follow the same grouping: tier 3, tiers 5 and 6, tier 7, then harbour
			// (tier 8) and pale (tier 9).
			Label = "1. ve 2. haritalar",
			Sectors = new List<string>
			{
				"aurora",
				"carmine",
				"elexis-1",
				"ember",
				"sinew",
				"elexis-2"
			},
			Drops = new List<MaterialDrop>
			{
				NumericHelpers.Drop("bakir", 2, 3, 1),
				NumericHelpers.Drop("demir", 3, 4, 1)
			}
		}, new MaterialSectorRule
		{
			Label = "3. harita",
			Sectors = new List<string>
			{
				"cinder",
				"marrow",
				"elexis-3"
			},
			Drops = new List<MaterialDrop>
			{
				NumericHelpers.Drop("karbon", 2, 3, 0.5),
				NumericHelpers.Drop("celik", 2, 3, 0.5)
			}
		}, new MaterialSectorRule
		{
			Label = "5. ve 6. haritalar",
			Sectors = new List<string>
			{
				"aitarion-5",
				"varkon-5",
				"elexis-5",
				"aitarion-6",
				"varkon-6",
				"elexis-6"
			},
			Drops = new List<MaterialDrop>
			{
				NumericHelpers.Drop("lityum", 3, 4, 0.5),
				NumericHelpers.Drop("titanyum", 3, 4, 0.5)
			}
		}, new MaterialSectorRule
		{
			Label = "7. harita",
			Sectors = new List<string>
			{
				"aitarion-7",
				"varkon-7",
				"elexis-7"
			},
			Drops = new List<MaterialDrop>
			{
				NumericHelpers.Drop("bakir", 1, 2, 0.8),
				NumericHelpers.Drop("demir", 3, 4, 0.8)
			}
		}, new MaterialSectorRule
		{
			Label = "Z-1",
			Sectors = new List<string> { "harbour" },
			Drops = new List<MaterialDrop>
			{
				NumericHelpers.Drop("uranyum", 2, 4, 0.5),
				NumericHelpers.Drop("plutonyum", 2, 4, 0.4),
				NumericHelpers.Drop("notronyum", 1, 2, 0.15)
			}
		}, new MaterialSectorRule
		{
			Label = "Z-2",
			Sectors = new List<string> { "pale" },
			Drops = new List<MaterialDrop>
			{
				NumericHelpers.Drop("notronyum", 2, 3, 0.4),
				NumericHelpers.Drop("kuantum", 1, 2, 0.25)
			}
		}
	};

	/// <summary>
	/// Starts as an empty list and receives no entries in this table.
	/// </summary>
	public static List<MaterialCreatureRule> MaterialCreatureDrops = new List<MaterialCreatureRule>();

	/// <summary>
	/// Three material pools keyed by a string, one key being the empty string, the others "arch"
	/// and "rex". Each pool is built with the three-argument form of NumericHelpers.Drop, and every
	/// material named is a Materials key. Only the "arch" and "rex" pools include kuantum.
	/// </summary>
	public static Dictionary<string, List<MaterialDrop>> ZektorPools = new Dictionary<string, List<MaterialDrop>>
	{
		{
			"",
			new List<MaterialDrop>
			{
				NumericHelpers.Drop("lityum", 100, 140),
				NumericHelpers.Drop("titanyum", 100, 140),
				NumericHelpers.Drop("uranyum", 50, 60),
				NumericHelpers.Drop("plutonyum", 30, 50),
				NumericHelpers.Drop("notronyum", 15, 25)
			}
		},
		{
			"arch",
			new List<MaterialDrop>
			{
				NumericHelpers.Drop("uranyum", 130, 170),
				NumericHelpers.Drop("plutonyum", 100, 140),
				NumericHelpers.Drop("notronyum", 60, 90),
				NumericHelpers.Drop("kuantum", 8, 12)
			}
		},
		{
			"rex",
			new List<MaterialDrop>
			{
				NumericHelpers.Drop("plutonyum", 100, 140),
				NumericHelpers.Drop("notronyum", 130, 170),
				NumericHelpers.Drop("kuantum", 30, 45)
			}
		}
	};

	/// <summary>
	/// Ten colour strings, one per tier index from 0 to 9. Index 0 counts toward the length even if
	/// no creature uses it, and MaxCreatureTier below is derived from this length.
	/// </summary>
	public static List<string> TierTints = new List<string>
	{
		"#000000",
		"#9d9cf5",
		"#4f9cff",
		"#3fe0b0",
		"#b6e64a",
		"#ffd53d",
		"#ff9a2b",
		"#ff5a3a",
		"#f0246e",
		"#f6f2ff"
	};

	/// <summary>
	/// Computed once from TierTints: 10 entries minus 1 gives 9, the highest valid index. A tier
	/// from 0 to this value can be used as an index into TierTints without going out of range.
	/// Adding a tint raises the value only if the field is declared after TierTints, as it is here.
	/// </summary>
	public static double MaxCreatureTier = TierTints.Count - 1;

	/// <summary>
	/// An accent colour for each of the five ship classes, the same class names used by SkinShips.
	/// A repeated key throws during initialization.
	/// </summary>
	public static Dictionary<string, string> ClassAccents = new Dictionary<string, string>
	{
		{
			"assassin",
			"#f06bff"
		},
		{
			"tank",
			"#ffc247"
		},
		{
			"warrior",
			"#ff6a3c"
		},
		{
			"mender",
			"#e6fff0"
		},
		{
			"mage",
			"#5be6d8"
		}
	};

	/// <summary>
	/// Seventeen ranks in strictly rising Points order, from 0 for the first to 280,000 for the
	/// last. Because the thresholds only rise, any total falls between one adjacent pair. For
	/// example, 30,000 lies between tegmen (28,000) and ustegmen (38,000). The array size 17 must
	/// match the entries, and MaxPilotRank and PowerPerRank below depend on that count.
	/// </summary>
	public static FixedList<RankStep> Ranks = new FixedList<RankStep>(new RankStep[17]
	{
		new() { Id = "er", Label = "Er", Points = 0 },
		new() { Id = "onbasi", Label = "Onbaşı", Points = 1500 },
		new() { Id = "cavus", Label = "Çavuş", Points = 4000 },
		new() { Id = "ustcavus", Label = "Üstçavuş", Points = 8000 },
		new() { Id = "bascavus", Label = "Başçavuş", Points = 13000 },
		new() { Id = "astegmen", Label = "Asteğmen", Points = 20000 },
		new() { Id = "tegmen", Label = "Teğmen", Points = 28000 },
		new() { Id = "ustegmen", Label = "Üsteğmen", Points = 38000 },
		new() { Id = "yuzbasi", Label = "Yüzbaşı", Points = 50000 },
		new() { Id = "binbasi", Label = "Binbaşı", Points = 65000 },
		new() { Id = "yarbay", Label = "Yarbay", Points = 83000 },
		new() { Id = "albay", Label = "Albay", Points = 105000 },
		new() { Id = "tuggeneral", Label = "Tuğgeneral", Points = 130000 },
		new() { Id = "tumgeneral", Label = "Tümgeneral", Points = 160000 },
		new() { Id = "korgeneral", Label = "Korgeneral", Points = 195000 },
		new() { Id = "orgeneral", Label = "Orgeneral", Points = 235000 },
		new() { Id = "maresal", Label = "Mareşal", Points = 280000 }
	});

	/// <summary>
	/// 17 ranks minus 1 gives 16, the index of the last rank. The field must stay below Ranks, or
	/// Ranks would still be null when this line runs.
	/// </summary>
	public static double MaxPilotRank = Ranks.Count - 1;

	/// <summary>
	/// 0.1 divided by 16 gives 0.00625. Multiplying it by a rank index from 0 to 16 yields 0 to
	/// 0.1; for example, index 8 gives 0.05. Adding a rank raises MaxPilotRank and so shrinks this
	/// step, keeping the top value at 0.1.
	/// </summary>
	public static double PowerPerRank = 0.1 / MaxPilotRank;

	/// <summary>
	/// Four helper plans of rising length and crystal cost. The cost per day falls as plans get
	/// longer, so the plans are not priced in proportion to their length.
	/// </summary>
	public static List<HelperPlan> HelperPlans = new List<HelperPlan>
	{
		new HelperPlan
		{
			// Worked per-day costs: 1500 / 7 ≈ 214, 2500 / 14 ≈ 179, 4500 / 30 = 150, 12000 / 90 ≈
			// 133.
			Days = 7,
			Crystal = 1500
		}, new HelperPlan
		{
			Days = 14,
			Crystal = 2500
		}, new HelperPlan
		{
			Days = 30,
			Crystal = 4500
		}, new HelperPlan
		{
			Days = 90,
			Crystal = 12000
		}
	};

	/// <summary>
	/// The four mode strings a hostile can be in; a mode compared against this list has to match
	/// one entry exactly, case included.
	/// </summary>
	public static List<string> HostileModes = new List<string>
	{
		"idle",
		"chase",
		"attack",
		"dead"
	};

	/// <summary>
	/// The two kinds of hit target.
	/// </summary>
	public static List<string> HitTargets = new List<string> { "player", "hostile" };

	/// <summary>
	/// Sixty quests, three for each level from 1 to 20, built by Quest(id, label, level, two
	/// amounts, goals). Each id starts with "l" and the same level number passed as the third
	/// argument. Goals come from Visit, Kill and Collect. Every Collect id is a Materials key, and
	/// the Kill names are the creature names listed in StarPortalSpecies, some with an "arch-" or
	/// "rex-" prefix, plus "zektor". Each goal array states its size, such as QuestGoal[3], so
	/// adding or removing a goal means changing that size too, or the code does not compile.
	/// </summary>
	public static List<QuestDef> Quests = new List<QuestDef>
	{
		Quest("l1-kesif", "Keşif", 1, 10000, 500, new QuestGoal[3]
		{
			Visit("X-1", "base", "X-1'de hangara (üsse) git"),
			Visit("X-1", "X-2", "X-1'de X-2 portalına git"),
			Visit("X-1", "X-3", "X-1'de X-3 portalına git")
		}),
		Quest("l1-ilk-av", "İlk Av", 1, 10000, 500, new QuestGoal[1]
		{
			Kill("skorax", 5, "Skorax kes")
		}),
		Quest("l1-materyal", "İlk Materyaller", 1, 10000, 500, new QuestGoal[2]
		{
			Collect("demir", 5, "Demir topla"),
			Collect("bakir", 5, "Bakır topla")
		}),
		Quest("l2-yeni-sinirlar", "Yeni Sınırlar", 2, 20000, 300, new QuestGoal[1]
		{
			Kill("zoraks", 5, "Zoraks kes")
		}),
		Quest("l2-karmasa", "Karmaşa", 2, 20000, 300, new QuestGoal[2]
		{
			Kill("zoraks", 5, "Zoraks kes"),
			Kill("skorax", 10, "Skorax kes")
		}),
		Quest("l2-materyal", "Materyaller 2", 2, 20000, 300, new QuestGoal[2]
		{
			Collect("demir", 10, "Demir topla"),
			Collect("bakir", 10, "Bakır topla")
		}),
		Quest("l3-suru-avi", "Sürü Avı", 3, 35000, 400, new QuestGoal[2]
		{
			Kill("skorax", 10, "Skorax kes"),
			Kill("arch-skorax", 5, "Arch Skorax kes")
		}),
		Quest("l3-zoraks-kusatma", "Zorakslara Kuşatma", 3, 35000, 400, new QuestGoal[2]
		{
			Kill("zoraks", 10, "Zoraks kes"),
			Kill("arch-zoraks", 5, "Arch Zoraks kes")
		}),
		Quest("l3-karmasik-av", "Karmaşık Av", 3, 70000, 800, new QuestGoal[4]
		{
			Kill("skorax", 10, "Skorax kes"),
			Kill("arch-skorax", 5, "Arch Skorax kes"),
			Kill("zoraks", 10, "Zoraks kes"),
			Kill("arch-zoraks", 5, "Arch Zoraks kes")
		}),
		Quest("l4-ikili-tehlike", "İkili Tehlike", 4, 50000, 600, new QuestGoal[2]
		{
			Kill("arch-skorax", 5, "Arch Skorax kes"),
			Kill("arch-zoraks", 5, "Arch Zoraks kes")
		}),
		Quest("l4-sonraki-adimlar", "Sonraki Adımlar", 4, 50000, 600, new QuestGoal[2]
		{
			Kill("zoraks", 5, "Zoraks kes"),
			Kill("kryzox", 5, "Kryzox kes")
		}),
		Quest("l4-materyal", "Materyaller 3", 4, 50000, 600, new QuestGoal[2]
		{
			Collect("celik", 10, "Çelik topla"),
			Collect("karbon", 10, "Karbon topla")
		}),
		Quest("l5-karmasik-av-2", "Karmaşık Av 2", 5, 75000, 800, new QuestGoal[3]
		{
			Kill("skorax", 10, "Skorax kes"),
			Kill("zoraks", 10, "Zoraks kes"),
			Kill("kryzox", 5, "Kryzox kes")
		}),
		Quest("l5-tirmanis", "Tırmanış", 5, 75000, 800, new QuestGoal[2]
		{
			Kill("karnoks", 3, "Karnoks kes"),
			Kill("kryzox", 5, "Kryzox kes")
		}),
		Quest("l5-kesif-2", "Keşif 2", 5, 75000, 800, new QuestGoal[3]
		{
			Visit("X-3", "X-1", "X-3'te X-1 portalına git"),
			Visit("X-3", "X-2", "X-3'te X-2 portalına git"),
			Visit("X-3", "P-4", "X-3'te P-4 portalına git")
		}),
		Quest("l6-sicak-temas", "Sıcak Temas", 6, 100000, 1200, new QuestGoal[2]
		{
			Kill("karnoks", 5, "Karnoks kes"),
			Kill("kryzox", 10, "Kryzox kes")
		}),
		Quest("l6-tanisma", "Tanışma", 6, 100000, 1200, new QuestGoal[2]
		{
			Kill("raxion", 5, "Raxion kes"),
			Kill("kryzox", 10, "Kryzox kes")
		}),
		Quest("l6-materyal", "Materyaller 4", 6, 100000, 1200, new QuestGoal[2]
		{
			Collect("celik", 20, "Çelik topla"),
			Collect("karbon", 20, "Karbon topla")
		}),
		Quest("l7-tanidik-dusman", "Tanıdık Düşman", 7, 140000, 2000, new QuestGoal[1]
		{
			Kill("zoraks", 30, "Zoraks kes")
		}),
		Quest("l7-raxion-tehdidi", "Raxion Tehdidi", 7, 140000, 2000, new QuestGoal[1]
		{
			Kill("raxion", 10, "Raxion kes")
		}),
		Quest("l7-kucuk-imhalar", "Küçük İmhalar", 7, 140000, 2000, new QuestGoal[2]
		{
			Kill("zoraks", 30, "Zoraks kes"),
			Kill("kryzox", 20, "Kryzox kes")
		}),
		Quest("l8-gucluler", "Güçlüler", 8, 200000, 3000, new QuestGoal[2]
		{
			Kill("arch-raxion", 3, "Arch Raxion kes"),
			Kill("arch-karnoks", 3, "Arch Karnoks kes")
		}),
		Quest("l8-kucuk-gucler", "Küçük Güçler", 8, 200000, 3000, new QuestGoal[2]
		{
			Kill("arch-kryzox", 5, "Arch Kryzox kes"),
			Kill("arch-zoraks", 10, "Arch Zoraks kes")
		}),
		Quest("l8-materyal", "Materyaller 5", 8, 200000, 3000, new QuestGoal[2]
		{
			Collect("celik", 30, "Çelik topla"),
			Collect("karbon", 30, "Karbon topla")
		}),
		Quest("l9-gucluler-2", "Güçlüler 2", 9, 280000, 4000, new QuestGoal[2]
		{
			Kill("arch-raxion", 5, "Arch Raxion kes"),
			Kill("arch-karnoks", 5, "Arch Karnoks kes")
		}),
		Quest("l9-kucuk-gucler-2", "Küçük Güçler 2", 9, 280000, 4000, new QuestGoal[2]
		{
			Kill("arch-kryzox", 10, "Arch Kryzox kes"),
			Kill("arch-zoraks", 20, "Arch Zoraks kes")
		}),
		Quest("l9-ava-devam", "Ava Devam", 9, 560000, 8000, new QuestGoal[3]
		{
			Kill("raxion", 10, "Raxion kes"),
			Kill("karnoks", 10, "Karnoks kes"),
			Kill("kryzox", 20, "Kryzox kes")
		}),
		Quest("l10-kaos", "Kaos", 10, 1000000, 12000, new QuestGoal[5]
		{
			Kill("raxion", 20, "Raxion kes"),
			Kill("karnoks", 20, "Karnoks kes"),
			Kill("kryzox", 30, "Kryzox kes"),
			Kill("zoraks", 40, "Zoraks kes"),
			Kill("skorax", 50, "Skorax kes")
		}),
		Quest("l10-arch-kaosu", "Arch Kaosu", 10, 1000000, 12000, new QuestGoal[5]
		{
			Kill("arch-raxion", 10, "Arch Raxion kes"),
			Kill("arch-karnoks", 10, "Arch Karnoks kes"),
			Kill("arch-kryzox", 15, "Arch Kryzox kes"),
			Kill("arch-zoraks", 20, "Arch Zoraks kes"),
			Kill("arch-skorax", 25, "Arch Skorax kes")
		}),
		Quest("l10-materyal", "Materyaller 6", 10, 800000, 6000, new QuestGoal[4]
		{
			Collect("demir", 50, "Demir topla"),
			Collect("bakir", 50, "Bakır topla"),
			Collect("celik", 50, "Çelik topla"),
			Collect("karbon", 50, "Karbon topla")
		}),
		Quest("l11-yeni-ufuklar", "Yeni Ufuklar", 11, 1300000, 15000, new QuestGoal[1]
		{
			Kill("volterix", 10, "Volterix kes")
		}),
		Quest("l11-kucumseyis", "Küçümseyiş", 11, 1300000, 15000, new QuestGoal[1]
		{
			Kill("mextron", 5, "Mextron kes")
		}),
		Quest("l11-gelisim", "Gelişim", 11, 1300000, 15000, new QuestGoal[2]
		{
			Kill("volterix", 20, "Volterix kes"),
			Kill("mextron", 10, "Mextron kes")
		}),
		Quest("l12-volterix-sinavi", "Volterix Sınavı", 12, 1700000, 20000, new QuestGoal[2]
		{
			Kill("rex-volterix", 20, "Rex Volterix kes"),
			Kill("volterix", 50, "Volterix kes")
		}),
		Quest("l12-mextron-sinavi", "Mextron Sınavı", 12, 1700000, 20000, new QuestGoal[2]
		{
			Kill("rex-mextron", 15, "Rex Mextron kes"),
			Kill("mextron", 30, "Mextron kes")
		}),
		Quest("l12-materyal", "Materyaller 7", 12, 1400000, 10000, new QuestGoal[2]
		{
			Collect("lityum", 20, "Lityum topla"),
			Collect("titanyum", 20, "Titanyum topla")
		}),
		Quest("l13-volterix-infazi", "Volterix İnfazı", 13, 2200000, 26000, new QuestGoal[2]
		{
			Kill("rex-volterix", 50, "Rex Volterix kes"),
			Kill("volterix", 100, "Volterix kes")
		}),
		Quest("l13-mextron-infazi", "Mextron İnfazı", 13, 2200000, 26000, new QuestGoal[2]
		{
			Kill("rex-mextron", 50, "Rex Mextron kes"),
			Kill("mextron", 100, "Mextron kes")
		}),
		Quest("l13-materyal", "Materyaller 8", 13, 1800000, 13000, new QuestGoal[2]
		{
			Collect("lityum", 50, "Lityum topla"),
			Collect("titanyum", 50, "Titanyum topla")
		}),
		Quest("l14-ust-duzey-gelisim", "Üst Düzey Gelişim", 14, 3000000, 34000, new QuestGoal[2]
		{
			Kill("rex-volterix", 100, "Rex Volterix kes"),
			Kill("volterix", 200, "Volterix kes")
		}),
		Quest("l14-adim-adim", "Adım Adım", 14, 3000000, 34000, new QuestGoal[2]
		{
			Kill("rex-mextron", 100, "Rex Mextron kes"),
			Kill("mextron", 200, "Mextron kes")
		}),
		Quest("l14-materyal", "Materyaller 9", 14, 2400000, 17000, new QuestGoal[2]
		{
			Collect("lityum", 100, "Lityum topla"),
			Collect("titanyum", 100, "Titanyum topla")
		}),
		Quest("l15-bolge-hakimiyeti", "Bölge Hakimiyeti", 15, 4000000, 45000, new QuestGoal[2]
		{
			Kill("rex-volterix", 200, "Rex Volterix kes"),
			Kill("volterix", 400, "Volterix kes")
		}),
		Quest("l15-kaynasma", "Kaynaşma", 15, 4000000, 45000, new QuestGoal[2]
		{
			Kill("rex-mextron", 200, "Rex Mextron kes"),
			Kill("mextron", 400, "Mextron kes")
		}),
		Quest("l15-kokunu-kazi", "Kökünü Kazı", 15, 8000000, 90000, new QuestGoal[4]
		{
			Kill("rex-volterix", 100, "Rex Volterix kes"),
			Kill("volterix", 300, "Volterix kes"),
			Kill("rex-mextron", 200, "Rex Mextron kes"),
			Kill("mextron", 400, "Mextron kes")
		}),
		Quest("l16-yeni-kesifler", "Yeni Keşifler", 16, 5000000, 55000, new QuestGoal[3]
		{
			Visit("X-5", "map", "X-5 haritasına git"),
			Visit("X-6", "map", "X-6 haritasına git"),
			Visit("X-7", "map", "X-7 haritasına git")
		}),
		Quest("l16-karli-tanisma", "Karlı Tanışma", 16, 5000000, 55000, new QuestGoal[2]
		{
			Kill("volkrox", 10, "Volkrox kes"),
			Kill("volterix", 20, "Volterix kes")
		}),
		Quest("l16-volkrox-avi", "Volkrox Avı", 16, 5000000, 55000, new QuestGoal[2]
		{
			Kill("rex-volkrox", 10, "Rex Volkrox kes"),
			Kill("volkrox", 20, "Volkrox kes")
		}),
		Quest("l17-buyuk-bela", "Büyük Bela", 17, 6500000, 70000, new QuestGoal[1]
		{
			Kill("zektor", 3, "Zektor kes")
		}),
		Quest("l17-kesintisiz", "Kesintisiz", 17, 6500000, 70000, new QuestGoal[2]
		{
			Kill("rex-volkrox", 20, "Rex Volkrox kes"),
			Kill("volkrox", 50, "Volkrox kes")
		}),
		Quest("l17-temizlik", "Temizlik", 17, 13000000, 140000, new QuestGoal[2]
		{
			Kill("rex-volterix", 300, "Rex Volterix kes"),
			Kill("volterix", 600, "Volterix kes")
		}),
		Quest("l18-zektor-avi", "Zektor Avı", 18, 8000000, 85000, new QuestGoal[1]
		{
			Kill("zektor", 10, "Zektor kes")
		}),
		Quest("l18-sinir-korumasi", "Sınır Koruması", 18, 8000000, 85000, new QuestGoal[2]
		{
			Kill("rex-volkrox", 50, "Rex Volkrox kes"),
			Kill("volkrox", 100, "Volkrox kes")
		}),
		Quest("l18-titiz-calisma", "Titiz Çalışma", 18, 16000000, 170000, new QuestGoal[2]
		{
			Kill("rex-volterix", 500, "Rex Volterix kes"),
			Kill("volterix", 1000, "Volterix kes")
		}),
		Quest("l19-buyuk-darbe", "Büyük Darbe", 19, 20000000, 200000, new QuestGoal[1]
		{
			Kill("zektor", 50, "Zektor kes")
		}),
		Quest("l19-volkrox-temizligi", "Volkrox Temizliği", 19, 10000000, 100000, new QuestGoal[2]
		{
			Kill("rex-volkrox", 100, "Rex Volkrox kes"),
			Kill("volkrox", 200, "Volkrox kes")
		}),
		Quest("l19-materyal", "Materyaller 10", 19, 10000000, 100000, new QuestGoal[4]
		{
			Collect("lityum", 100, "Lityum topla"),
			Collect("titanyum", 100, "Titanyum topla"),
			Collect("uranyum", 10, "Uranyum topla"),
			Collect("plutonyum", 10, "Plütonyum topla")
		}),
		Quest("l20-kral-katili", "Kral Katili", 20, 24000000, 240000, new QuestGoal[1]
		{
			Kill("zektor", 100, "Zektor kes")
		}),
		Quest("l20-is-bitirici", "İş Bitirici", 20, 12000000, 120000, new QuestGoal[2]
		{
			Kill("rex-volkrox", 200, "Rex Volkrox kes"),
			Kill("volkrox", 400, "Volkrox kes")
		}),
		Quest("l20-is-bitirici-2", "İş Bitirici 2", 20, 18000000, 180000, new QuestGoal[2]
		{
			Kill("rex-volkrox", 300, "Rex Volkrox kes"),
			Kill("volkrox", 600, "Volkrox kes")
		})
	};

	/// <summary>
	/// Seven reward entries. Each sets a single reward kind, except the second and fifth, which
	/// pair AmmoTier with an Ammo count. The AmmoTier values 2 and 3 refer to laser tiers that
	/// exist in LaserAmmo.
	/// </summary>
	public static List<RetentionReward> DailyRewards = new List<RetentionReward>
	{
		new RetentionReward { Stars = 20000 },
		new RetentionReward { AmmoTier = 2, Ammo = 200 },
		new RetentionReward
		{
			Crystal = 100
		},
		new RetentionReward
		{
			Stars = 50000
		},
		new RetentionReward
		{
			AmmoTier = 3,
			Ammo = 100
		},
		new RetentionReward
		{
			Rockets = 50
		},
		new RetentionReward
		{
			Crystal = 500
		}
	};

	/// <summary>
	/// Seven daily tasks, each with a Kind, a numeric Target and a Reward. Kinds used here are
	/// "creatures", "materials", "quests" and "pilots". Within each kind the larger target carries
	/// the larger or different reward, for example 60 creatures for 15,000 stars and 150 for 30,000
	/// stars plus 30 crystal.
	/// </summary>
	public static List<TaskDef> DailyTaskPool = new List<TaskDef>
	{
		new TaskDef
		{
			// Ids join a kind letter to the target number, "dc60" being creatures with target 60.
			// The Target value itself is set separately and is what a Target field holds, so the
			// id text does not need to be parsed.
			Id = "dc60",
			Kind = "creatures",
			Target = 60,
			Label = "60 yaratık yok et",
			Reward = new RetentionReward
			{
				Stars = 15000
			}
		}, new TaskDef
		{
			Id = "dc150",
			Kind = "creatures",
			Target = 150,
			Label = "150 yaratık yok et",
			Reward = new RetentionReward
			{
				Stars = 30000,
				Crystal = 30
			}
		}, new TaskDef
		{
			Id = "dm80",
			Kind = "materials",
			Target = 80,
			Label = "80 malzeme topla",
			Reward = new RetentionReward
			{
				Stars = 15000
			}
		}, new TaskDef
		{
			Id = "dm200",
			Kind = "materials",
			Target = 200,
			Label = "200 malzeme topla",
			Reward = new RetentionReward
			{
				AmmoTier = 2,
				Ammo = 150
			}
		}, new TaskDef
		{
			Id = "dq1",
			Kind = "quests",
			Target = 1,
			Label = "1 görev tamamla",
			Reward = new RetentionReward
			{
				Crystal = 50
			}
		}, new TaskDef
		{
			Id = "dq2",
			Kind = "quests",
			Target = 2,
			Label = "2 görev tamamla",
			Reward = new RetentionReward
			{
				Crystal = 80
			}
		}, new TaskDef
		{
			Id = "dp1",
			Kind = "pilots",
			Target = 1,
			Label = "1 düşman pilot yok et",
			Reward = new RetentionReward
			{
				Crystal = 60,
				Rockets = 20
			}
		}
	};

	/// <summary>
	/// Five weekly tasks using the same Kind strings as the daily pool. Targets are larger, for
	/// example 1000 and 2500 creatures against 60 and 150 per day.
	/// </summary>
	public static List<TaskDef> WeeklyTaskPool = new List<TaskDef>
	{
		new TaskDef
		{
			// The weekly ids follow the daily pattern with a "w" prefix. "wc1000" and "wc2500"
			// share the kind "creatures" at two sizes, like dc60 and dc150 in the daily pool.
			Id = "wc1000",
			Kind = "creatures",
			Target = 1000,
			Label = "1000 yaratık yok et",
			Reward = new RetentionReward
			{
				Stars = 150000,
				Crystal = 200
			}
		}, new TaskDef
		{
			Id = "wm1200",
			Kind = "materials",
			Target = 1200,
			Label = "1200 malzeme topla",
			Reward = new RetentionReward
			{
				Stars = 100000,
				AmmoTier = 3,
				Ammo = 200
			}
		}, new TaskDef
		{
			Id = "wq8",
			Kind = "quests",
			Target = 8,
			Label = "8 görev tamamla",
			Reward = new RetentionReward
			{
				Crystal = 400
			}
		}, new TaskDef
		{
			Id = "wp10",
			Kind = "pilots",
			Target = 10,
			Label = "10 düşman pilot yok et",
			Reward = new RetentionReward
			{
				Crystal = 500,
				Rockets = 100
			}
		}, new TaskDef
		{
			Id = "wc2500",
			Kind = "creatures",
			Target = 2500,
			Label = "2500 yaratık yok et",
			Reward = new RetentionReward
			{
				Stars = 300000,
				Crystal = 300
			}
		}
	};

	/// <summary>
	/// Fourteen achievements built by MakeAchievement(id, kind, target, label, text, reward,
	/// optional seventh string). Kinds are "creatures", "pilots", "level", "quests" and "streak".
	/// Within each kind the targets rise with the id suffix, such as creatures 100, 1000, 10,000,
	/// 50,000. Some entries pass the seventh argument and some leave it out.
	/// </summary>
	public static List<AchievementDef> Achievements = new List<AchievementDef>
	{
		MakeAchievement("hunter-1", "creatures", 100, "Avcı I", "100 yaratık yok et", new RetentionReward
		{
			Stars = 20000
		}),
		MakeAchievement("hunter-2", "creatures", 1000, "Avcı II", "1.000 yaratık yok et", new RetentionReward
		{
			Stars = 100000,
			Crystal = 100
		}, "Avcı"),
		MakeAchievement("hunter-3", "creatures", 10000, "Avcı III", "10.000 yaratık yok et", new RetentionReward
		{
			Crystal = 500
		}, "Yaratık Avcısı"),
		MakeAchievement("hunter-4", "creatures", 50000, "Avcı IV", "50.000 yaratık yok et", new RetentionReward
		{
			Crystal = 2000
		}, "Boşluğun Kâbusu"),
		MakeAchievement("ace-1", "pilots", 1, "İlk Kan", "Bir düşman pilotu yok et", new RetentionReward
		{
			Crystal = 50
		}),
		MakeAchievement("ace-2", "pilots", 50, "As Pilot", "50 düşman pilot yok et", new RetentionReward
		{
			Crystal = 300
		}, "As Pilot"),
		MakeAchievement("ace-3", "pilots", 500, "Savaş Ağası", "500 düşman pilot yok et", new RetentionReward
		{
			Crystal = 1500
		}, "Savaş Ağası"),
		MakeAchievement("level-10", "level", 10, "Çaylak Değil", "10. seviyeye ulaş", new RetentionReward
		{
			Stars = 50000
		}),
		MakeAchievement("level-20", "level", 20, "Kıdemli", "20. seviyeye ulaş", new RetentionReward
		{
			Crystal = 300
		}, "Kıdemli"),
		MakeAchievement("level-30", "level", 30, "Efsane", "30. seviyeye ulaş", new RetentionReward
		{
			Crystal = 1000
		}, "Efsane"),
		MakeAchievement("quests-10", "quests", 10, "Görev Adamı", "10 görev tamamla", new RetentionReward
		{
			Stars = 50000
		}),
		MakeAchievement("quests-40", "quests", 40, "Görev Ustası", "40 görev tamamla", new RetentionReward
		{
			Crystal = 400
		}, "Görev Ustası"),
		MakeAchievement("streak-7", "streak", 7, "Sadık", "7 gün üst üste günlük ödülü al", new RetentionReward
		{
			Crystal = 200
		}, "Sadık"),
		MakeAchievement("streak-30", "streak", 30, "Vazgeçilmez", "30 gün üst üste günlük ödülü al", new RetentionReward
		{
			Crystal = 1000
		}, "Vazgeçilmez")
	};

	/// <summary>
	/// Level, Weapon and Kit are all set to 1.
	/// </summary>
	public static RivalPilot RookiePilot = new RivalPilot
	{
		Level = 1,
		Weapon = 1,
		Kit = 1
	};

	/// <summary>
	/// One entry, "escort", mapped to a value tuple of 250 and 280, the first item smaller than the
	/// second. A lookup for any other key finds nothing, with the indexer throwing and TryGetValue
	/// returning false.
	/// </summary>
	public static Dictionary<string, System.ValueTuple<double, double>> CreatureHitRange = new Dictionary<string, System.ValueTuple<double, double>> { { "escort", new(250, 280) } };

	/// <summary>
	/// A scale of 1.25 for "escort" only; like CreatureHitRange, this table holds no other keys.
	/// </summary>
	public static Dictionary<string, double> PlainHitScale = new Dictionary<string, double> { { "escort", 1.25 } };

	/// <summary>
	/// Three sector ids, all present in Sectors. "narrows" and "harbour" are the two sectors with
	/// Pvp set; "pale" is an outer sector without Pvp.
	/// </summary>
	public static HashSet<string> LogoutHardMaps = new HashSet<string>
	{
		"narrows",
		"harbour",
		"pale"
	};

	/// <summary>
	/// Twenty-two sectors. Each gate created by SectorFactory.Gate(target, x, z, optional fourth
	/// value) has a return gate in the target sector, checked pair by pair. Every gate and Base
	/// position lies inside its sector's Bounds. The fourth gate argument, when given, is set on
	/// one direction of a pair only, such as aurora to cinder (2) without cinder to aurora. The
	/// order matters: HomeSector takes the first entry with Home set.
	/// </summary>
	public static List<SectorConfig> Sectors = new List<SectorConfig>
    {
          new()
          {
              // The first sector and the first with Home set, so HomeSector resolves to it. The
              // other two home sectors, carmine and elexis-1, place their Base at mirrored
              // coordinates, such as (-1370, 770) and (1370, -770).
              Id = "aurora",
              Belt = "aitarion",
              Label = "A-1",
              Chart = new SectorChart { X = 2.6, Y = 1.8 },
              Tier = 1,
              Backdrop = "A1",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Home = true,
              Base = new SectorBase
              {
                  X = 1370,
                  Z = 770
              },
              Palette = new SectorPalette
              {
                  Deep = "#060a15",
                  Cool = "#1f6d8a",
                  Warm = "#54205f",
                  Grid = "#1d5f70",
                  GridMajor = "#47e0d0"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("skorax-a", 75),
                  SectorFactory.Pop("arch-skorax-a", 12)
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("ember", -1570, -880),
                  SectorFactory.Gate("cinder", -1570, 880, 2),
                  SectorFactory.Gate(DrillSector, -1770, 0)
              }
          },
          new()
          {
              Id = "ember",
              Belt = "aitarion",
              Label = "A-2",
              Chart = new SectorChart { X = 1.95, Y = 1 },
              Tier = 2,
              Backdrop = "A2",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#0d0710",
                  Cool = "#8a4a1f",
                  Warm = "#6b1f3a",
                  Grid = "#70401d",
                  GridMajor = "#ffab47"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("zoraks-a", 45),
                  SectorFactory.Pop("skorax-a", 16),
                  SectorFactory.Pop("arch-zoraks-a", 12),
                  SectorFactory.Pop("arch-skorax-a", 6)
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("aurora", 1570, 880),
                  SectorFactory.Gate("cinder", -1570, 880, 2)
              }
          },
          new()
          {
              Id = "cinder",
              Belt = "aitarion",
              Label = "A-3",
              Chart = new SectorChart { X = 1.3, Y = 1.8 },
              Tier = 3,
              Backdrop = "A3",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#100610",
                  Cool = "#5a2a8a",
                  Warm = "#8a1f3f",
                  Grid = "#4a2070",
                  GridMajor = "#c77bff"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("karnoks-a", 15),
                  SectorFactory.Pop("raxion-a", 15),
                  SectorFactory.Pop("kryzox-a", 12),
                  SectorFactory.Pop("zoraks-a", 8),
                  SectorFactory.Pop("arch-karnoks-a", 6),
                  SectorFactory.Pop("arch-raxion-a", 6),
                  SectorFactory.Pop("arch-kryzox-a", 5)
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("aurora", 1570, 880),
                  SectorFactory.Gate("ember", 1570, -880),
                  SectorFactory.Gate("narrows", -1770, 0, 15)
              }
          },
          new()
          {
              Id = "carmine",
              Belt = "varkon",
              Label = "V-1",
              Chart = new SectorChart { X = -2.6, Y = 1.8 },
              Tier = 1,
              Backdrop = "V1",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Home = true,
              Base = new SectorBase
              {
                  X = -1370,
                  Z = 770
              },
              Palette = new SectorPalette
              {
                  Deep = "#140508",
                  Cool = "#8a2f3f",
                  Warm = "#5f2010",
                  Grid = "#70262f",
                  GridMajor = "#e04770"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("skorax-v", 75),
                  SectorFactory.Pop("arch-skorax-v", 12)
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("sinew", 1570, -880),
                  SectorFactory.Gate("marrow", 1570, 880, 2),
                  SectorFactory.Gate(DrillSector, 1770, 0)
              }
          },
          new()
          {
              Id = "sinew",
              Belt = "varkon",
              Label = "V-2",
              Chart = new SectorChart { X = -1.95, Y = 1 },
              Tier = 2,
              Backdrop = "V2",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#12070a",
                  Cool = "#a03a2a",
                  Warm = "#6b1f3a",
                  Grid = "#8a3320",
                  GridMajor = "#ff7a4a"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("zoraks-v", 45),
                  SectorFactory.Pop("skorax-v", 16),
                  SectorFactory.Pop("arch-zoraks-v", 12),
                  SectorFactory.Pop("arch-skorax-v", 6)
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("carmine", -1570, 880),
                  SectorFactory.Gate("marrow", 1570, 880, 2)
              }
          },
          new()
          {
              Id = "marrow",
              Belt = "varkon",
              Label = "V-3",
              Chart = new SectorChart { X = -1.3, Y = 1.8 },
              Tier = 3,
              Backdrop = "V3",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#1a0710",
                  Cool = "#8f2f5a",
                  Warm = "#7a1f28",
                  Grid = "#7a2a45",
                  GridMajor = "#ff5c8a"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("karnoks-v", 15),
                  SectorFactory.Pop("raxion-v", 15),
                  SectorFactory.Pop("kryzox-v", 12),
                  SectorFactory.Pop("zoraks-v", 8),
                  SectorFactory.Pop("arch-karnoks-v", 6),
                  SectorFactory.Pop("arch-raxion-v", 6),
                  SectorFactory.Pop("arch-kryzox-v", 5)
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("carmine", -1570, 880),
                  SectorFactory.Gate("sinew", -1570, -880),
                  SectorFactory.Gate("narrows", 1770, 0, 15)
              }
          },
          new()
          {
              Id = "narrows",
              Label = "P-4",
              Tier = 4,
              Pvp = true,
              LockGatesUnderFire = true,
              Backdrop = "P4",
              Bounds = new SectorBounds
              {
                  HalfX = 3000,
                  HalfZ = 2140
              },
              Lanes = new List<SafeLane>
              {
                  new()
                  {
                      // Four lanes, each a 500-unit band along one edge of the 6000 by 4280 area:
                      // left and right strips span the full depth, top and bottom strips the full
                      // width. Every gate in this sector lies inside one band. The three at z 1900
                      // are in the top band, the two at x ±2760 are in the side bands, and (0,
                      // -1900) is in the bottom band. The band corners overlap.
                      X1 = -3000,
                      Z1 = -2140,
                      X2 = -2500,
                      Z2 = 2140
                  },
                  new()
                  {
                      X1 = 2500,
                      Z1 = -2140,
                      X2 = 3000,
                      Z2 = 2140
                  },
                  new()
                  {
                      X1 = -3000,
                      Z1 = 1640,
                      X2 = 3000,
                      Z2 = 2140
                  },
                  new()
                  {
                      X1 = -3000,
                      Z1 = -2140,
                      X2 = 3000,
                      Z2 = -1640
                  }
              },
              YieldBonus = 0.35,
              Palette = new SectorPalette
              {
                  Deep = "#050b0e",
                  Cool = "#2f7a8a",
                  Warm = "#6b4a1f",
                  Grid = "#2a5f6b",
                  GridMajor = "#7ad0e0"
              },
              Population = new List<SectorPopulation>(),
              Chart = new SectorChart { X = 0, Y = 0 },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("marrow", -400, 1900),
                  SectorFactory.Gate("elexis-3", 0, 1900),
                  SectorFactory.Gate("cinder", 400, 1900),
                  SectorFactory.Gate("varkon-5", -2760, 0, 15),
                  SectorFactory.Gate("elexis-5", 0, -1900, 15),
                  SectorFactory.Gate("aitarion-5", 2760, 0, 15)
              }
          },
          new()
          {
              Id = "harbour",
              Label = "Z-1",
              Tier = 8,
              Pvp = true,
              LockGatesUnderFire = true,
              Outer = true,
              Backdrop = "Z1",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#04070f",
                  Cool = "#2a5f9a",
                  Warm = "#2f3f7a",
                  Grid = "#1f4a70",
                  GridMajor = "#5c9aff"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("rex-mextron", 14),
                  SectorFactory.Pop("rex-volkrox", 10),
                  SectorFactory.Pop("rex-xenorith", 6),
                  SectorFactory.Pop("arch-zektor", 1),
                  SectorFactory.Pop("gorgonax", 1)
              },
              Chart = new SectorChart { X = 1.5, Y = -1.5 },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("elexis-5", -1770, 0),
                  SectorFactory.Gate("varkon-5", -1570, 880),
                  SectorFactory.Gate("aitarion-5", 0, 1000),
                  SectorFactory.Gate("pale", 1570, -880, 15)
              }
          },
          new()
          {
              Id = "pale",
              Label = "Z-2",
              Tier = 9,
              Outer = true,
              Backdrop = "Z2",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#060610",
                  Cool = "#4a4a8a",
                  Warm = "#3a2f6b",
                  Grid = "#3a3a6b",
                  GridMajor = "#8a8aff"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("noxaris", 24),
                  SectorFactory.Pop("rex-zektor", 1),
                  SectorFactory.Pop("arch-gorgonax", 1),
                  SectorFactory.Pop("rex-gorgonax", 1)
              },
              Chart = new SectorChart { X = 2.6, Y = -1.5 },
              Portals = new List<PortalConfig> { SectorFactory.Gate("harbour", -1570, -880) }
          },
          new()
          {
              Id = "elexis-1",
              Belt = "elexis",
              Label = "E-1",
              Chart = new SectorChart { X = -0.65, Y = 2.6 },
              Tier = 1,
              Backdrop = "E1",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Home = true,
              Base = new SectorBase
              {
                  X = 1370,
                  Z = -770
              },
              Palette = new SectorPalette
              {
                  Deep = "#040d0a",
                  Cool = "#1f8a6a",
                  Warm = "#2f1f5f",
                  Grid = "#1d704f",
                  GridMajor = "#47e09a"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("skorax-e", 75),
                  SectorFactory.Pop("arch-skorax-e", 12)
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("elexis-2", 0, 1000),
                  SectorFactory.Gate("elexis-3", -1570, -880, 2),
                  SectorFactory.Gate(DrillSector, -1570, 880)
              }
          },
          new()
          {
              Id = "elexis-2",
              Belt = "elexis",
              Label = "E-2",
              Chart = new SectorChart { X = 0.65, Y = 2.6 },
              Tier = 2,
              Backdrop = "E2",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#050c0d",
                  Cool = "#1f7a8a",
                  Warm = "#3a1f6b",
                  Grid = "#1d6070",
                  GridMajor = "#47e0c0"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("zoraks-e", 45),
                  SectorFactory.Pop("skorax-e", 16),
                  SectorFactory.Pop("arch-zoraks-e", 12),
                  SectorFactory.Pop("arch-skorax-e", 6)
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("elexis-1", -1570, 880),
                  SectorFactory.Gate("elexis-3", -1570, -880, 2)
              }
          },
          new()
          {
              Id = "elexis-3",
              Belt = "elexis",
              Label = "E-3",
              Chart = new SectorChart { X = 0, Y = 1.4 },
              Tier = 3,
              Backdrop = "E3",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#08060f",
                  Cool = "#4a2a8a",
                  Warm = "#1f5f4a",
                  Grid = "#3a2070",
                  GridMajor = "#9a7bff"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("karnoks-e", 15),
                  SectorFactory.Pop("raxion-e", 15),
                  SectorFactory.Pop("kryzox-e", 12),
                  SectorFactory.Pop("zoraks-e", 8),
                  SectorFactory.Pop("arch-karnoks-e", 6),
                  SectorFactory.Pop("arch-raxion-e", 6),
                  SectorFactory.Pop("arch-kryzox-e", 5)
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("elexis-2", 1570, 880),
                  SectorFactory.Gate("elexis-1", -1570, 880),
                  SectorFactory.Gate("narrows", 0, -1000, 15)
              }
          },
          new()
          {
              Id = "aitarion-5",
              Belt = "aitarion",
              Label = "A-5",
              Tier = 5,
              Outer = true,
              Backdrop = "A5",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#03070c",
                  Cool = "#1f5a7a",
                  Warm = "#3f1f5f",
                  Grid = "#1d4f70",
                  GridMajor = "#47b8e0"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("mextron-a", 30),
                  SectorFactory.Pop("volterix-a", 20),
                  SectorFactory.Pop("rex-mextron-a", 10),
                  SectorFactory.Pop("rex-volterix-a", 5)
              },
              Chart = new SectorChart { X = 1.3, Y = 0 },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("narrows", -1770, 0),
                  SectorFactory.Gate("aitarion-6", 1570, 880, 15),
                  SectorFactory.Gate("harbour", 0, -1000, 15)
              }
          },
          new()
          {
              Id = "aitarion-6",
              Belt = "aitarion",
              Label = "A-6",
              Tier = 6,
              Outer = true,
              Backdrop = "A6",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#040810",
                  Cool = "#2a6a9a",
                  Warm = "#2f2f6b",
                  Grid = "#1f5070",
                  GridMajor = "#6cc8ff"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("volkrox-a", 25),
                  SectorFactory.Pop("volterix-a", 18),
                  SectorFactory.Pop("rex-volkrox-a", 10),
                  SectorFactory.Pop("rex-volterix-a", 5),
                  SectorFactory.Pop("zektor-a", 2)
              },
              Chart = new SectorChart { X = 2.3, Y = 0 },
              ZektorBoxes = new List<RoamBox>
              {
                  new()
                  {
                      // Two boxes in opposite corners of the 2000 by 1125 area. Both leave out the
                      // middle band from z -280 to 280. The first box here starts at x -915, while
                      // the matching boxes of varkon-6 and elexis-6 use 910.
                      MinX = -915,
                      MaxX = 2000,
                      MinZ = 280,
                      MaxZ = 1125
                  },
                  new()
                  {
                      MinX = -2000,
                      MaxX = 915,
                      MinZ = -1125,
                      MaxZ = -280
                  }
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("aitarion-5", -1570, 880),
                  SectorFactory.Gate("aitarion-7", 1570, -880, 15)
              }
          },
          new()
          {
              Id = "aitarion-7",
              Belt = "aitarion",
              Label = "A-7",
              Tier = 7,
              Outer = true,
              Outpost = true,
              Backdrop = "A7",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Base = new SectorBase
              {
                  X = 1370,
                  Z = 770
              },
              Palette = new SectorPalette
              {
                  Deep = "#0b0710",
                  Cool = "#6a3a1f",
                  Warm = "#5f1f4a",
                  Grid = "#5a3a1d",
                  GridMajor = "#7ae0ff"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("xenorith-a", 40),
                  SectorFactory.Pop("rex-xenorith-a", 10)
              },
              Chart = new SectorChart { X = 3.3, Y = 0 },
              Portals = new List<PortalConfig> { SectorFactory.Gate("aitarion-6", -1570, -880) }
          },
          new()
          {
              Id = "varkon-5",
              Belt = "varkon",
              Label = "V-5",
              Tier = 5,
              Outer = true,
              Backdrop = "V5",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#130508",
                  Cool = "#7a2f3a",
                  Warm = "#5f2a10",
                  Grid = "#6b2630",
                  GridMajor = "#e0605a"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("mextron-v", 30),
                  SectorFactory.Pop("volterix-v", 20),
                  SectorFactory.Pop("rex-mextron-v", 10),
                  SectorFactory.Pop("rex-volterix-v", 5)
              },
              Chart = new SectorChart { X = -1.3, Y = 0 },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("narrows", 1770, 0),
                  SectorFactory.Gate("varkon-6", -1570, 880, 15),
                  SectorFactory.Gate("harbour", 1570, -880, 15)
              }
          },
          new()
          {
              Id = "varkon-6",
              Belt = "varkon",
              Label = "V-6",
              Tier = 6,
              Outer = true,
              Backdrop = "V6",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#10060c",
                  Cool = "#8a2a4a",
                  Warm = "#6b1f2a",
                  Grid = "#70263f",
                  GridMajor = "#ff4a7a"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("volkrox-v", 25),
                  SectorFactory.Pop("volterix-v", 18),
                  SectorFactory.Pop("rex-volkrox-v", 10),
                  SectorFactory.Pop("rex-volterix-v", 5),
                  SectorFactory.Pop("zektor-v", 2)
              },
              Chart = new SectorChart { X = -2.3, Y = 0 },
              ZektorBoxes = new List<RoamBox>
              {
                  new()
                  {
                      // Mirrored in x from the aitarion-6 boxes: the upper box spans the left side
                      // up to x 910, and the lower box spans from x -910 to the right edge.
                      MinX = -2000,
                      MaxX = 910,
                      MinZ = 280,
                      MaxZ = 1125
                  },
                  new()
                  {
                      MinX = -910,
                      MaxX = 2000,
                      MinZ = -1125,
                      MaxZ = -280
                  }
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("varkon-5", 1570, 880),
                  SectorFactory.Gate("varkon-7", -1570, -880, 15)
              }
          },
          new()
          {
              Id = "varkon-7",
              Belt = "varkon",
              Label = "V-7",
              Tier = 7,
              Outer = true,
              Outpost = true,
              Backdrop = "V7",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Base = new SectorBase
              {
                  X = -1370,
                  Z = 770
              },
              Palette = new SectorPalette
              {
                  Deep = "#160509",
                  Cool = "#9a2a2a",
                  Warm = "#6b2a10",
                  Grid = "#802a20",
                  GridMajor = "#ff4ad0"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("xenorith-v", 40),
                  SectorFactory.Pop("rex-xenorith-v", 10)
              },
              Chart = new SectorChart { X = -3.3, Y = 0 },
              Portals = new List<PortalConfig> { SectorFactory.Gate("varkon-6", 1570, -880) }
          },
          new()
          {
              Id = "elexis-5",
              Belt = "elexis",
              Label = "E-5",
              Tier = 5,
              Outer = true,
              Backdrop = "E5",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#060a0f",
                  Cool = "#2a6a8a",
                  Warm = "#1f5f4a",
                  Grid = "#2a4f70",
                  GridMajor = "#6be0c8"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("mextron-e", 30),
                  SectorFactory.Pop("volterix-e", 20),
                  SectorFactory.Pop("rex-mextron-e", 10),
                  SectorFactory.Pop("rex-volterix-e", 5)
              },
              Chart = new SectorChart { X = 0, Y = -1 },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("narrows", 0, 1000),
                  SectorFactory.Gate("elexis-6", -1570, -880, 15),
                  SectorFactory.Gate("harbour", 1770, 0, 15)
              }
          },
          new()
          {
              Id = "elexis-6",
              Belt = "elexis",
              Label = "E-6",
              Tier = 6,
              Outer = true,
              Backdrop = "E6",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Palette = new SectorPalette
              {
                  Deep = "#050b08",
                  Cool = "#1f7a5a",
                  Warm = "#3a1f6b",
                  Grid = "#1d6a4a",
                  GridMajor = "#5cffb0"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("volkrox-e", 25),
                  SectorFactory.Pop("volterix-e", 18),
                  SectorFactory.Pop("rex-volkrox-e", 10),
                  SectorFactory.Pop("rex-volterix-e", 5),
                  SectorFactory.Pop("zektor-e", 2)
              },
              Chart = new SectorChart { X = 0, Y = -2 },
              ZektorBoxes = new List<RoamBox>
              {
                  new()
                  {
                      // The same layout as the aitarion-6 boxes, with the upper box from x -910 to
                      // 2000 and the lower box from -2000 to 910, again leaving out the z band
                      // from -280 to 280.
                      MinX = -910,
                      MaxX = 2000,
                      MinZ = 280,
                      MaxZ = 1125
                  },
                  new()
                  {
                      MinX = -2000,
                      MaxX = 910,
                      MinZ = -1125,
                      MaxZ = -280
                  }
              },
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("elexis-5", -1570, 880),
                  SectorFactory.Gate("elexis-7", 1570, -880, 15)
              }
          },
          new()
          {
              Id = "elexis-7",
              Belt = "elexis",
              Label = "E-7",
              Tier = 7,
              Outer = true,
              Outpost = true,
              Backdrop = "E7",
              Bounds = new SectorBounds
              {
                  HalfX = 2000,
                  HalfZ = 1125
              },
              Base = new SectorBase
              {
                  X = -1370,
                  Z = -770
              },
              Palette = new SectorPalette
              {
                  Deep = "#070510",
                  Cool = "#3a2a8a",
                  Warm = "#1f5f5a",
                  Grid = "#30207a",
                  GridMajor = "#a07bff"
              },
              Population = new List<SectorPopulation>
              {
                  SectorFactory.Pop("xenorith-e", 40),
                  SectorFactory.Pop("rex-xenorith-e", 10)
              },
              Chart = new SectorChart { X = 0, Y = -3 },
              Portals = new List<PortalConfig> { SectorFactory.Gate("elexis-6", 1570, 880) }
          },
          new()
          {
              Id = DrillSector,
              Label = "Proving Ground",
              Tier = 1,
              Arena = true,
              Backdrop = "Bg_Proving",
              Bounds = new SectorBounds
              {
                  HalfX = 700,
                  HalfZ = 700
              },
              Palette = new SectorPalette
              {
                  Deep = "#05070b",
                  Cool = "#4a5568",
                  Warm = "#6b5a2f",
                  Grid = "#3a4454",
                  GridMajor = "#ffb347",
                  Ground = new GroundPalette
                  {
                      Base = "#14161c",
                      High = "#262a34",
                      Vein = "#ffb347",
                      Fleck = "#ffe0a8",
                      VeinAmount = 0.35,
                      Plate = 18
                  }
              },
              Population = new List<SectorPopulation>(),
              Portals = new List<PortalConfig>
              {
                  SectorFactory.Gate("carmine", -560, 0),
                  SectorFactory.Gate("aurora", 560, 0),
                  SectorFactory.Gate("elexis-1", 0, -560)
              }
          }
    };

	/// <summary>
	/// A one-time filtered copy of Sectors without arena sectors; here that removes only
	/// DrillSector, leaving 21 entries. ToList copies, so sectors added to Sectors later do not
	/// show up. StarPortalArena is not in Sectors, so it never appears here.
	/// </summary>
	public static List<SectorConfig> ChartedSectors = Sectors.Where((sector) => {
		// With a nullable flag, null != true is true, so only an explicit true excludes a sector.
		return sector.Arena != true;
	})
	.ToList();
	/// <summary>
	/// Resolves to aurora, the first sector with Home set. If no sector set Home, it would fall
	/// back to Sectors[0], which throws ArgumentOutOfRangeException only when the list is empty.
	/// </summary>
	public static SectorConfig HomeSector = Sectors.FirstOrDefault((sector) => {
		// Written as == true so a nullable flag left null counts as not home.
		return sector.Home == true;
	}) ?? Sectors[0];
	/// <summary>
	/// Caches one widened SectorBounds per bounds object. ConditionalWeakTable compares keys by
	/// reference, not by value, so two distinct SectorBounds with equal halves get separate
	/// entries. An entry lives only as long as its key is alive, and the table is thread-safe for
	/// lookups and additions.
	/// </summary>
	public static ConditionalWeakTable<SectorBounds, SectorBounds> PilotBounds = new ConditionalWeakTable<SectorBounds, SectorBounds>();
	/// <summary>
	/// The factory for PilotBounds, meant for ConditionalWeakTable.GetValue(bounds, WidenBounds),
	/// which calls it only when the key has no cached value yet. Under contention it may run more
	/// than once for one key, but only one result is kept, so it must stay free of side effects.
	/// </summary>
	public static ConditionalWeakTable<SectorBounds, SectorBounds>.CreateValueCallback WidenBounds = (SectorBounds map) =>
		{
			// Adds 400 to each half-extent. For example, 2000 by 1125 becomes 2400 by 1525, and
			// narrows' 3000 by 2140 becomes 3400 by 2540. The full width and depth therefore grow
			// by 800 each.
			return new SectorBounds
			{
				HalfX = map.HalfX + 400,
				HalfZ = map.HalfZ + 400
			};
		};

	/// <summary>
	/// Three star portal definitions. Their Weight values 50, 30 and 20 sum to 100, so each reads
	/// as a share of that total. Pieces (30, 45, 60), Waves (20, 30, 40), Factor (1, 2, 3), both
	/// reward amounts and MaterialsTier (5, 6, 7) all rise from one entry to the next.
	/// </summary>
	public static List<StarPortalDef> StarPortalDefs = new List<StarPortalDef>
	{
		new StarPortalDef
		{
			// Ids are distinct and are the only link to this entry from other code. Its RewardL4
			// amount is four times RewardL5, the largest gap of the three entries, where nyx has
			// four times and omega three times.
			Id = "aster",
			Label = "Aster Kapısı",
			Pieces = 30,
			Waves = 20,
			Factor = 1,
			Weight = 50,
			RewardL4 = 20000,
			RewardL5 = 5000,
			MaterialsTier = 5
		}, new StarPortalDef
		{
			Id = "nyx",
			Label = "Nyx Yarığı",
			Pieces = 45,
			Waves = 30,
			Factor = 2,
			Weight = 30,
			RewardL4 = 40000,
			RewardL5 = 10000,
			MaterialsTier = 6
		}, new StarPortalDef
		{
			Id = "omega",
			Label = "Omega Çekirdeği",
			Pieces = 60,
			Waves = 40,
			Factor = 3,
			Weight = 20,
			RewardL4 = 60000,
			RewardL5 = 20000,
			MaterialsTier = 7
		}
	};

	/// <summary>
	/// Three spin batch sizes, 1, 10 and 100, each ten times the previous.
	/// </summary>
	public static double[] StarPortalSpinBatches = new double[3] { 1, 10, 100 };

	/// <summary>
	/// Three prize tiers. These tiers, StarPortalPrizeWeights and StarPortalPrizeMax each hold
	/// three values, so a shared index from 0 to 2 stays in range for all of them; adding a tier
	/// means extending the other two arrays as well.
	/// </summary>
	public static double[] StarPortalPrizeTiers = new double[3] { 1, 2, 3 };

	/// <summary>
	/// Weights 50, 30 and 20 sum to 100, so each reads directly as a share of that total, matching
	/// the weights of the three StarPortalDefs.
	/// </summary>
	public static double[] StarPortalPrizeWeights = new double[3] { 50, 30, 20 };

	/// <summary>
	/// Maximum amounts fall as the tier index rises: 300, 200, 100.
	/// </summary>
	public static double[] StarPortalPrizeMax = new double[3] { 300, 200, 100 };

	/// <summary>
	/// Three crystal batch sizes, each ten times the one before.
	/// </summary>
	public static double[] CrystalBatches = new double[3] { 100, 1000, 10000 };

	/// <summary>
	/// Nine base creature names. Each appears as the root of Population ids in Sectors, such as
	/// "skorax-a" or "rex-volterix-e", and of Kill goals in Quests.
	/// </summary>
	public static List<string> StarPortalSpecies = new List<string>
	{
		"skorax",
		"zoraks",
		"karnoks",
		"raxion",
		"kryzox",
		"volterix",
		"mextron",
		"volkrox",
		"xenorith"
	};

	/// <summary>
	/// An arena sector kept outside Sectors, so it is left out of ChartedSectors, HomeSector and
	/// the portal network. It has empty Population and Portals lists rather than null ones, so code
	/// that walks them finds nothing. Its width comes from SectorHalfSize, like DefaultBounds, but
	/// its depth is a fixed 787.5.
	/// </summary>
	public static SectorConfig StarPortalArena = new SectorConfig
	{
		Id = StarPortalSector,
		Label = "Yıldız Portalı",
		Tier = 10,
		Arena = true,
		StarPortal = true,
		Backdrop = "Portal",
		Bounds = new SectorBounds
		{
			HalfX = SectorHalfSize,
			HalfZ = 787.5
		},
		Palette = new SectorPalette
		{
			Deep = "#06040f",
			Cool = "#5b4b9a",
			Warm = "#b07a2a",
			Grid = "#2c2650",
			GridMajor = "#c9a6ff"
		},
		Population = new List<SectorPopulation>(),
		Portals = new List<PortalConfig>()
	};
}
