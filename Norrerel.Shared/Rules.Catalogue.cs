using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Norrerel.Shared;

public static partial class Rules
{
    /// <summary>
    /// A creature row as the game reads it; null, with the reason in problems, when the row
    /// cannot stand.
    /// </summary>
    public static EnemyConfig RowToCreature(CreatureRow row, List<CatalogueProblem> problems)
    {
        // The checks return at the first failure, so a row reports one problem at most.
        if (!CatalogueBuilder.IsStance(row.Stance))
        {
            problems.Add(new CatalogueProblem
            {
                What = row.CreatureId, Why = $"stance \"{row.Stance}\" is not passive or aggressive",
            });
            return null;
        }
        if (row.MaxHealth <= 0)
        {
            problems.Add(new CatalogueProblem { What = row.CreatureId, Why = "max_health must be above zero" });
            return null;
        }
        return new EnemyConfig
        {
            Id = row.CreatureId, Label = row.Label, Level = row.Level, Model = row.Model,
            ModelScale = row.ModelScale, ModelYaw = row.ModelYaw, Stance = row.Stance,
            MaxHealth = row.MaxHealth, HitRadius = row.HitRadius, BarHeight = row.BarHeight,
            Movement = new MovementConfig
            {
                MaxSpeed = row.MaxSpeed, Accel = row.Accel, Brake = row.Brake, TurnRate = row.TurnRate,
                ArriveRadius = row.ArriveRadius,
            },
            AggroRange = row.AggroRange,
            Standoff = row.Standoff,
            Tenacity = row.Tenacity,
            Weapon = new WeaponConfig
            {
                Damage = row.WeaponDamage, FireInterval = row.WeaponInterval, Speed = row.WeaponSpeed,
                Range = row.WeaponRange, BoltLength = row.WeaponBoltLength,
            },
            RespawnDelay = row.RespawnDelay,
            Bounty = row.BountyCredits.HasValue && row.BountyXp.HasValue
                ? new Bounty { Credits = row.BountyCredits.Value, Xp = row.BountyXp.Value }
                : null,
            Aim = row.Aim.HasValue ? (double?)Math.Max(0, Math.Min(1, row.Aim.Value)) : null,
            Rocket = row.RocketDamage.HasValue && row.RocketInterval.HasValue
                     && row.RocketSpeed.HasValue && row.RocketRange.HasValue
                ? new HostileRocket
                {
                    Damage = row.RocketDamage.Value, Interval = row.RocketInterval.Value,
                    Speed = row.RocketSpeed.Value, Range = row.RocketRange.Value,
                }
                : null,
            Livery = row.Livery == "own" || row.Livery == "tier" ? row.Livery : null,
            Boss = row.Boss ? true : (bool?)null,
            Presence = row.Presence.HasValue && row.Presence.Value >= 0 && row.Presence.Value < 1
                ? row.Presence
                : null,
            Species = IsCreatureSpecies(row.Species) ? row.Species : null,
            Variant = IsCreatureVariant(row.Variant) ? row.Variant : null,
        };
    }

    /// <summary>
    /// A hull row as the game reads it, level and price taken from the market of its class;
    /// null, with the reason in problems, when the row cannot stand.
    /// </summary>
    public static ShipConfig RowToHull(HullRow row, List<CatalogueProblem> problems)
    {
        if (!IsRace(row.Race))
        {
            problems.Add(new CatalogueProblem
            {
                What = row.HullId, Why = $"race \"{row.Race}\" is not aitarion, varkon or elexis",
            });
            return null;
        }
        // The class check comes before HullMarket is indexed with ClassId to take the level and
        // price.
        if (!IsShipClass(row.ClassId))
        {
            problems.Add(new CatalogueProblem { What = row.HullId, Why = $"class \"{row.ClassId}\" is not one of the six" });
            return null;
        }
        if (row.MaxHull <= 0)
        {
            problems.Add(new CatalogueProblem { What = row.HullId, Why = "max_hull must be above zero" });
            return null;
        }
        if (row.LaserDamage <= 0)
        {
            problems.Add(new CatalogueProblem { What = row.HullId, Why = "laser_damage must be above zero" });
            return null;
        }
        return new ShipConfig
        {
            Id = row.HullId, Label = row.Label, Race = row.Race, ShipClass = row.ClassId,
            MinLevel = HullMarket[row.ClassId].MinLevel, Price = HullMarket[row.ClassId].Price,
            Model = row.Model, ModelScale = row.ModelScale, ModelYaw = row.ModelYaw,
            Laser = row.LaserDamage, LootMagnet = row.LootMagnet, PayoutBonus = row.PayoutBonus,
            RocketCadence = row.RocketCadence, MaxSpeed = row.MaxSpeed, Accel = row.Accel, Brake = row.Brake,
            TurnRate = row.TurnRate, ArriveRadius = row.ArriveRadius,
            Engines = CatalogueBuilder.Points<EnginePort>(row.EnginesJson, $"{row.HullId} engines", problems),
            Weapon = new HullWeapon
            {
                FireInterval = row.WeaponInterval, Speed = row.WeaponSpeed, Range = row.WeaponRange,
                BoltLength = row.WeaponBoltLength,
                Muzzles = CatalogueBuilder.Points<HullPoint>(row.MuzzlesJson, $"{row.HullId} muzzles", problems),
            },
            Vitals = new VitalsConfig
            {
                MaxHull = row.MaxHull, MaxShield = row.MaxShield, ShieldRegen = row.ShieldRegen,
                ShieldDelay = row.ShieldDelay, HullRepair = row.HullRepair,
            },
        };
    }

    /// <summary>
    /// Converts the rows and puts what came through in place: creatures and their populations
    /// when there are any, hulls only when none is missing.
    /// </summary>
    public static CatalogueReport InstallCatalogue(CatalogueRows rows)
    {
        var converted = CatalogueBuilder.ConvertCatalogue(rows);
        // Populations are installed only alongside creatures. Hulls are installed only when
        // nothing is missing and at least one came through.
        if (converted.Creatures.Count > 0)
            InstallCreatures(converted.Creatures);
        if (converted.Missing.Count == 0 && converted.Hulls.Count > 0)
            InstallHulls(converted.Hulls);
        if (converted.Creatures.Count > 0)
            InstallPopulations(converted.ByMap);
        return CatalogueBuilder.Report(converted);
    }

    /// <summary>
    /// Reports on the rows without installing anything.
    /// </summary>
    public static CatalogueReport CheckCatalogue(CatalogueRows rows)
    {
        // It runs the same conversion as InstallCatalogue, so the report matches what installing
        // would have done.
        return CatalogueBuilder.Report(CatalogueBuilder.ConvertCatalogue(rows));
    }

    public static List<CatalogueField> CreatureFields => CatalogueData.CreatureFields;

    public static List<CatalogueField> HullFields => CatalogueData.HullFields;

    public static List<CatalogueField> PopulationFields => CatalogueData.PopulationFields;

    public static List<string> CatalogueTables => CatalogueData.CatalogueTables;

    public static Dictionary<string, List<CatalogueField>> CatalogueFields => CatalogueData.CatalogueFields;

    /// <summary>
    /// Turns a raw cell into the value its column wants, or the reason it cannot be one.
    /// </summary>
    public static CoercedField CoerceCatalogueField(CatalogueField field, JsonElement raw)
    {
        // JSON null and the empty string both count as blank before the column kind is looked at.
        // Only Nullable == true accepts blank, and a null Nullable does not.
        if (raw.ValueKind == JsonValueKind.Null
            || (raw.ValueKind == JsonValueKind.String && raw.GetString() == ""))
        {
            return field.Nullable == true
                ? new CoercedFieldTrue(null)
                : new CoercedFieldFalse($"{field.Label} boş bırakılamaz");
        }

        switch (field.Kind)
        {
            case "bool":
                if (raw.ValueKind == JsonValueKind.True)
                    return new CoercedFieldTrue(true);
                if (raw.ValueKind == JsonValueKind.False)
                    return new CoercedFieldTrue(false);
                return new CoercedFieldFalse($"{field.Label} işaretli ya da işaretsiz olmalı");

            case "text":
            {
                if (raw.ValueKind != JsonValueKind.String)
                    return new CoercedFieldFalse($"{field.Label} metin olmalı");
                var text = CatalogueData.JsTrim(raw.GetString());
                // A whitespace-only string passes the blank test above but trims to "" here. It is
                // refused even for a nullable column.
                if (text == "")
                    return new CoercedFieldFalse($"{field.Label} boş bırakılamaz");
                if (text.Length > ClanNoteMax)
                    return new CoercedFieldFalse($"{field.Label} en çok 120 karakter");
                return new CoercedFieldTrue(text);
            }

            case "choice":
            {
                if (raw.ValueKind != JsonValueKind.String)
                    return new CoercedFieldFalse($"{field.Label} seçeneklerden biri olmalı");
                var value = CatalogueData.JsTrim(raw.GetString());
                // Membership is tested before the empty check. With Choices null any non-blank
                // string is taken.
                if (field.Choices != null && !field.Choices.Any(choice => choice.Value == value))
                {
                    return new CoercedFieldFalse(
                        $"{field.Label} şunlardan biri olmalı: {string.Join(", ", field.Choices.Select(choice => choice.Value))}");
                }
                if (value == "")
                    return new CoercedFieldFalse($"{field.Label} seçilmeli");
                return new CoercedFieldTrue(value);
            }

            case "int":
            case "num":
            {
                // A JSON number too large for a double becomes infinity and is refused below. For
                // a string, only the first comma turns into a dot, so "1,5" reads as 1.5.
                var number = raw.ValueKind == JsonValueKind.Number
                    ? (raw.TryGetDouble(out var parsed) ? parsed : double.PositiveInfinity)
                    : CatalogueData.JsNumber(CatalogueData.ReplaceFirst(CatalogueData.JsString(raw), ",", "."));
                if (!double.IsFinite(number))
                    return new CoercedFieldFalse($"{field.Label} bir sayı olmalı");
                // For an int column, 2.0 passes and 2.5 does not.
                if (field.Kind == "int" && !JsNumbers.IsInteger(number))
                    return new CoercedFieldFalse($"{field.Label} tam sayı olmalı");
                if (field.Min.HasValue && number < field.Min.Value)
                    return new CoercedFieldFalse($"{field.Label} en az {JsNumbers.Str(field.Min.Value)} olmalı");
                if (field.Max.HasValue && number > field.Max.Value)
                    return new CoercedFieldFalse($"{field.Label} en çok {JsNumbers.Str(field.Max.Value)} olabilir");
                return new CoercedFieldTrue(number);
            }

            default:
                return new CoercedFieldFalse($"{field.Label} bilinmeyen sütun türü");
        }
    }

    /// <summary>
    /// Validate a proposed name: 3 to 24 characters of the name shape. A trimmed, squeezed name
    /// on success, otherwise null.
    /// </summary>
    public static string CleanClanName(string name)
    {
        // Whitespace runs are squeezed before the length check, so "a   b" counts as three
        // characters.
        var clean = Regex.Replace((name ?? "").Trim(), @"\s+", " ");
        if (clean.Length < 3 || clean.Length > ClanNameMax)
            return null;
        return ClanNameShape.IsMatch(clean) ? clean : null;
    }

    /// <summary>
    /// Validate a proposed tag: two to four characters of the tag shape. The Turkish optical pairs
    /// stand in for each other (i with İ, ı with I), everything is upper-cased, so a typed tag and
    /// the catalogued one agree whatever the player's hand; otherwise null.
    /// </summary>
    public static string CleanClanTag(string tag)
    {
        // 'i' becomes 'İ' before upper-casing so it does not become a plain 'I'. Each swap is one
        // character for one, so the length check below sees the typed length.
        var clean = (tag ?? "").Trim()
            .Replace('i', 'İ').Replace('ı', 'I')
            .ToUpperInvariant();
        if (clean.Length < 2 || clean.Length > 4)
            return null;
        return ClanTagShape.IsMatch(clean) ? clean : null;
    }

    /// <summary>
    /// Trim free text, drop carriage returns and cut it to a length; "" clears it.
    /// </summary>
    public static string CleanClanText(string text, int max)
    {
        // Carriage returns are removed before trimming. The cut comes after the trim, so the
        // result is never longer than max.
        var clean = (text ?? "").Replace("\r", "").Trim();
        return clean.Length > max ? clean[..max] : clean;
    }

    /// <summary>
    /// The catalogue's notion of equal: trimmed text with the Turkish optical pairs standing in
    /// for each other and case set aside.
    /// </summary>
    public static string ClanKey(string text)
    {
        return (text ?? "").Trim().Replace('İ', 'i').Replace('I', 'ı').ToLowerInvariant().Replace('ı', 'i');
    }

    /// <summary>
    /// The rank of a role: the leader above an officer; zero for anyone else.
    /// </summary>
    public static int ClanRoleRank(string role)
    {
        return role == ClanLeader ? 2 : role == ClanOfficer ? 1 : 0;
    }

    /// <summary>
    /// True for an officer or the leader.
    /// </summary>
    public static bool ClanMayManage(string role)
    {
        return ClanRoleRank(role) >= 1;
    }

    /// <summary>
    /// Found a clan from level 20, charged in crystal once the reserve has taken the name and the
    /// tag; a refusal from the reserve comes back as the failure.
    /// </summary>
    public static DepotResult FoundClan(DepotContext context, DepotActionClanFound found)
    {
        if (context.Level < 20)
            return new DepotResult { Ok = false, Failure = "level-too-low" };
        var name = CleanClanName(found.Name);
        if (name == null)
            return new DepotResult { Ok = false, Failure = "clan-bad-name" };
        var tag = CleanClanTag(found.Tag);
        if (tag == null)
            return new DepotResult { Ok = false, Failure = "clan-bad-tag" };
        if (context.Wallet.Crystal < ClanCreateCrystal)
            return new DepotResult { Ok = false, Failure = "not-enough-crystal" };
        if (context.ClanReserve == null)
            return new DepotResult { Ok = false, Failure = "clan-unavailable" };
        // The crystal check comes before the reserve call. Crystal is taken only once the reserve
        // has returned null, meaning it accepted the name and tag.
        var reserved = context.ClanReserve(name, tag);
        if (reserved != null)
            return new DepotResult { Ok = false, Failure = reserved };
        context.Wallet.Crystal -= ClanCreateCrystal;
        // Spent stays 0 because the charge is in crystal. DonateClan puts only stars into Spent.
        return new DepotResult { Ok = true, Spent = 0, Label = $"[{tag}] {name}" };
    }

    /// <summary>
    /// Xp a clan needs to reach a level; level one needs none.
    /// </summary>
    public static double ClanXpForLevel(double level)
    {
        // The threshold is ClanCreateCrystal times (level − 1) squared. Level 1 needs 0, level 3
        // needs 4 × ClanCreateCrystal, and anything above 10 is priced as 10.
        return ClanCreateCrystal * Math.Pow(Math.Max(0, Math.Min(10, level) - 1), 2);
    }

    /// <summary>
    /// The clan level a total of xp stands for.
    /// </summary>
    public static double ClanLevelForXp(double xp)
    {
        double level = 1;
        // Climbs while the next level's threshold is met, so xp exactly on a threshold reaches
        // that level. Negative xp stays at 1 and the result never passes 10.
        while (level < 10 && xp >= ClanXpForLevel(level + 1))
            level += 1;
        return level;
    }

    /// <summary>
    /// How many pilots a clan of a level may number — grows with the level.
    /// </summary>
    public static int ClanCapacity(double level)
    {
        // Level 1 holds 25 and level 10 holds 70. A fractional level is cut down, so 3.7 counts as
        // 3 and gives 35.
        return 25 + 5 * (int)(Math.Max(1, Math.Min(10, level)) - 1);
    }

    /// <summary>
    /// Give stars and crystal to the clan. The amounts are floored and checked, and each is
    /// checked against the purse before anything is asked of the clan; a refused one comes back
    /// through context.ClanDonate's string.
    /// </summary>
    public static DepotResult DonateClan(DepotContext context, double stars, double crystal)
    {
        // Flooring comes before the checks, so 999.9 stars becomes 999 and is refused as below the
        // minimum. NaN and infinity stay non-finite through the floor.
        stars = Math.Floor(stars);
        crystal = Math.Floor(crystal);
        // A given amount must meet its own minimum, 1000 stars or 10 crystal. At least one of the
        // two must be above zero.
        if (!double.IsFinite(stars) || !double.IsFinite(crystal)
            || stars < 0 || crystal < 0
            || (stars == 0 && crystal == 0)
            || (stars > 0 && stars < 1000)
            || (crystal > 0 && crystal < 10))
            return new DepotResult { Ok = false, Failure = "bad-quantity" };
        // The purse is checked before ClanDonate runs, so the clan is never credited with money
        // the wallet lacks.
        if (context.Wallet.Stars < stars)
            return new DepotResult { Ok = false, Failure = "too-poor" };
        if (context.Wallet.Crystal < crystal)
            return new DepotResult { Ok = false, Failure = "not-enough-crystal" };
        if (context.ClanDonate == null)
            return new DepotResult { Ok = false, Failure = "clan-unavailable" };
        var denied = context.ClanDonate(stars, crystal);
        if (denied != null)
            return new DepotResult { Ok = false, Failure = denied };
        // The wallet is debited only after ClanDonate returns null. A non-null string from it is
        // passed on as the failure code.
        context.Wallet.Stars -= stars;
        context.Wallet.Crystal -= crystal;
        return new DepotResult { Ok = true, Spent = stars, Label = "Birliğe bağış" };
    }

    /// <summary>
    /// A square of side 2 times half, centred on the sector's middle.
    /// </summary>
    public static SectorBounds SquareBounds(double half = SectorHalfSize)
    {
        return new SectorBounds { HalfX = half, HalfZ = half };
    }

    /// <summary>
    /// The distance from the centre to the nearer wall, where the rim gradient begins.
    /// </summary>
    public static double InnerRadius(SectorBounds bounds)
    {
        // For bounds of 800 by 500 the inner radius is 500.
        return Math.Min(bounds.HalfX, bounds.HalfZ);
    }

    /// <summary>
    /// In the middle of a fight: a shot in the last six seconds, or a hit in the last three.
    /// Both are measured on the player's own clock, in seconds since each happened.
    /// </summary>
    public static bool InCombat(double sinceAttack, double sinceHit)
    {
        // Both limits are strict, so exactly 6 seconds since a shot no longer counts as combat.
        return sinceAttack < 6.0 || sinceHit < 3.0;
    }

    public static SkinShip SkinShipById(string id)
    {
        return SkinShips.FirstOrDefault(ship => ship.Id == id);
    }

    public static IEnumerable<SkinShip> SkinShipsFor(string shipClass)
    {
        return SkinShips.Where(ship => ship.ShipClass == shipClass);
    }

    public static string SkinKey(string ship, string design, string palette)
    {
        return $"{ship}.{design}.{palette}";
    }

    public static string DefaultSkin(string shipClass)
    {
        // The free own livery: the class's "-1" ship, the base design, colour p1.
        return SkinKey($"{shipClass}-1", SkinBaseDesign, "p1");
    }

    /// <summary>
    /// Resolves a key, whether just the model ("aolh-1.base") or with the colour as well
    /// ("aolh-1.base.p2"): true with a null palette for the first, false if nothing matches.
    /// </summary>
    public static bool ResolveSkin(string key, out SkinShip ship, out SkinDesign design, out SkinPalette palette)
    {
        ship = null;
        design = null;
        palette = null;
        // Length is checked before splitting. Only two or three dot-separated parts are accepted,
        // so no id used in a key may contain a dot.
        if (string.IsNullOrEmpty(key) || key.Length > 32)
            return false;
        var parts = key.Split('.');
        if (parts.Length is < 2 or > 3)
            return false;
        var match = SkinShipById(parts[0]);
        var model = match?.Designs.FirstOrDefault(entry => entry.Id == parts[1]);
        if (match == null || model == null)
            return false;
        // Ship and design are already set here. When the colour part then fails to match, false is
        // returned with those two left filled in.
        ship = match;
        design = model;
        if (parts.Length == 3)
        {
            palette = model.Palettes.FirstOrDefault(entry => entry.Id == parts[2]);
            if (palette == null)
                return false;
        }
        return true;
    }

    /// <summary>
    /// The hull as the player's pick has it drawn — its own dimensions and anchors from the
    /// catalogue when the pick's model is among hasModel's, otherwise untouched. The catalogue
    /// ship and then its design lay their overrides on top.
    /// </summary>
    public static ShipConfig SkinnedHull(ShipConfig hull, string key, Func<string, bool> hasModel = null)
    {
        static void ApplyModelOverride(string model, double? scale, List<EnginePort> engines, List<HullPoint> muzzles,
            ref ShipConfig drawn, Func<string, bool> have)
        {
            // With hasModel left null nothing is overridden. A null scale, engines or muzzles
            // keeps what the earlier step left.
            if (model == null || have == null || !have(model))
                return;
            drawn.Model = model;
            drawn.ModelScale = scale ?? drawn.ModelScale;
            if (engines != null)
                drawn.Engines = engines;
            if (muzzles != null)
                drawn.Weapon.Muzzles = muzzles;
        }

        // A key for another class leaves the hull untouched. Otherwise a clone is changed, so the
        // catalogue hull is never altered.
        if (!ResolveSkin(key, out var ship, out var design, out _) || ship.ShipClass != hull.ShipClass)
            return hull;
        var drawn = hull.Clone();
        // The ship's overrides go first and the design's second, so the design wins wherever both
        // give a value.
        ApplyModelOverride(ship.Model, ship.ModelScale, ship.Engines, ship.Muzzles, ref drawn, hasModel);
        ApplyModelOverride(design.Model, design.ModelScale, design.Engines, design.Muzzles, ref drawn, hasModel);
        return drawn;
    }

    /// <summary>
    /// Whether the player holds the model itself; a free model is held from the beginning.
    /// </summary>
    public static bool OwnsSkinDesign(Inventory inventory, SkinShip ship, SkinDesign design)
    {
        // Ownership of a model is stored as "ship.design", the two-part key ResolveSkin accepts.
        return design.Price <= 0 || inventory.Skins.Contains($"{ship.Id}.{design.Id}");
    }

    /// <summary>
    /// Whether the player holds the model and, where there is one, its colour. The free model
    /// and its free colour are held from the beginning.
    /// </summary>
    public static bool OwnsSkinPalette(Inventory inventory, SkinShip ship, SkinDesign design, SkinPalette palette)
    {
        return OwnsSkinDesign(inventory, ship, design)
               && (palette.Price <= 0 || inventory.Skins.Contains(SkinKey(ship.Id, design.Id, palette.Id)));
    }

    /// <summary>
    /// Whether the client may wear the key — it resolves to a colour, the ship, model and colour
    /// are ready, and the player holds the colour with her holding the model.
    /// </summary>
    public static bool MayWearSkin(Inventory inventory, string key)
    {
        return ResolveSkin(key, out var ship, out var design, out var palette)
               && palette is { Ready: true }
               && ship.Ready
               && design.Ready
               && OwnsSkinPalette(inventory, ship, design, palette);
    }

    /// <summary>
    /// The live pick for a class: the one stored if her account may still wear it and it belongs
    /// to the class, else its free own livery.
    /// </summary>
    public static string WornSkin(Inventory inventory, string shipClass)
    {
        if (!inventory.SkinOn.TryGetValue(shipClass, out var stored) || !MayWearSkin(inventory, stored))
            return DefaultSkin(shipClass);

        // MayWearSkin does not look at class, so the stored key's ship class is checked again
        // here.
        var wornShip = SkinShipById(stored.Split('.')[0])?.ShipClass;
        return wornShip == shipClass ? stored : DefaultSkin(shipClass);
    }

    /// <summary>
    /// The class's pick in a body of its own — only when it is not the free own livery, so the
    /// common case carries nothing.
    /// </summary>
    public static string WornSkinWire(Inventory inventory, string shipClass)
    {
        var worn = WornSkin(inventory, shipClass);
        // Null whenever the pick equals the default, so only a changed pick is sent.
        return worn == DefaultSkin(shipClass) ? null : worn;
    }

    /// <summary>
    /// Buys what the key names, charged in crystal — the model when the key stops there, else a
    /// colour of a model already in hand.
    /// </summary>
    public static DepotResult BuySkin(DepotContext context, string key)
    {
        if (!ResolveSkin(key, out var ship, out var design, out var palette))
            return new DepotResult { Ok = false, Failure = "unknown-item" };
        // The palette's Ready is tested only when the key names one. A model-only key needs just
        // the ship and design ready.
        if (!ship.Ready || !design.Ready || palette is { Ready: false })
            return new DepotResult { Ok = false, Failure = "not-ready" };

        var inventory = context.Inventory;
        double price;
        string stateKey, label;
        if (palette == null)
        {
            if (OwnsSkinDesign(inventory, ship, design))
                return new DepotResult { Ok = false, Failure = "already-owned" };
            price = design.Price;
            stateKey = $"{ship.Id}.{design.Id}";
            label = $"{ship.Label} — {design.Label}";
        }
        else
        {
            // A colour can be bought only on top of its owned model. A free model counts as owned.
            if (!OwnsSkinDesign(inventory, ship, design))
                return new DepotResult { Ok = false, Failure = "not-owned" };
            if (OwnsSkinPalette(inventory, ship, design, palette))
                return new DepotResult { Ok = false, Failure = "already-owned" };
            price = palette.Price;
            stateKey = SkinKey(ship.Id, design.Id, palette.Id);
            label = $"{ship.Label} — {palette.Label}";
        }

        // Every refusal comes before any change. The crystal is taken and the key added together,
        // after the price check.
        if (context.Wallet.Crystal < price)
            return new DepotResult { Ok = false, Failure = "not-enough-crystal" };
        context.Wallet.Crystal -= price;
        inventory.Skins.Add(stateKey);
        return new DepotResult { Ok = true, Spent = 0, Label = label };
    }

    /// <summary>
    /// Puts an owned skin's colour on for its class, free.
    /// </summary>
    public static DepotResult WearSkin(DepotContext context, string key)
    {
        if (!ResolveSkin(key, out var ship, out var design, out var palette) || palette == null)
            return new DepotResult { Ok = false, Failure = "unknown-item" };
        if (!ship.Ready || !design.Ready || !palette.Ready)
            return new DepotResult { Ok = false, Failure = "not-ready" };
        if (!OwnsSkinPalette(context.Inventory, ship, design, palette))
            return new DepotResult { Ok = false, Failure = "not-owned" };
        // The pick is stored under the ship's own class, which is the same rule ReadSkinOn applies
        // on reading.
        context.Inventory.SkinOn[ship.ShipClass] = key;
        return new DepotResult { Ok = true, Spent = 0, Label = $"{ship.Label} — {palette.Label}" };
    }

    /// <summary>
    /// Reads the owned list off stock, keeping only what its catalogue still knows.
    /// </summary>
    public static List<string> ReadSkins(JsonElement raw)
    {
        var found = new List<string>();
        if (raw.ValueKind != JsonValueKind.Array)
            return found;
        foreach (var element in raw.EnumerateArray())
        {
            if (element.ValueKind != JsonValueKind.String)
                continue;
            var key = element.GetString();
            // Keys the catalogue no longer resolves are dropped, and duplicates keep only the
            // first.
            if (ResolveSkin(key, out _, out _, out _) && !found.Contains(key))
                found.Add(key);
        }
        return found;
    }

    /// <summary>
    /// Reads the picks off stock, keeping only keys resolving to a colour of the class they are
    /// stored under.
    /// </summary>
    public static Dictionary<string, string> ReadSkinOn(JsonElement raw)
    {
        var chosen = new Dictionary<string, string>();
        if (raw.ValueKind != JsonValueKind.Object)
            return chosen;
        foreach (var property in raw.EnumerateObject())
        {
            if (property.Value.ValueKind != JsonValueKind.String)
                continue;
            var key = property.Value.GetString();
            if (!ResolveSkin(key, out var ship, out _, out var palette))
                continue;
            // Model-only keys and keys stored under another class than their ship's are dropped.
            if (palette == null || ship.ShipClass != property.Name)
                continue;
            chosen[property.Name] = key;
        }
        return chosen;
    }

    private static SkinPalette Colour(string id, string label, string swatch, bool ready = true, double? price = null)
    {
        return new SkinPalette
        {
            Id = id, Label = label, Swatch = swatch, Ready = ready,
            Price = price ?? (id == "p1" ? 0 : SkinPalettePrice),
        };
    }

    /// <summary>
    /// Only p1 is ready, so the other two cannot be bought or worn.
    /// </summary>
    private static List<SkinPalette> FirstColourOnly(string label, string swatch)
    {
        return
        [
            Colour("p1", label, swatch, true),
            Colour("p2", "Renk 2", "#5a6470", false),
            Colour("p3", "Renk 3", "#5a6470", false),
        ];
    }

    /// <summary>
    /// Nothing here is ready, so BuySkin and WearSkin answer "not-ready".
    /// </summary>
    private static SkinShip Coming(string shipClass, string label)
    {
        return new SkinShip
        {
            Id = $"{shipClass}-2", ShipClass = shipClass, Label = label, Model = $"ships/{shipClass}-2", Ready = false,
            Designs =
            [
                new SkinDesign
                {
                    Id = SkinBaseDesign, Label = "Standart", Ready = false,
                    Palettes =
                    [
                        Colour("p1", "Renk 1", "#5a6470", false),
                        Colour("p2", "Renk 2", "#5a6470", false),
                        Colour("p3", "Renk 3", "#5a6470", false),
                    ],
                },
            ],
        };
    }

    private static SkinShip Own(string shipClass, string label, List<SkinPalette> palettes)
    {
        return new SkinShip
        {
            Id = $"{shipClass}-1", ShipClass = shipClass, Label = label, Model = null, Ready = true,
            Designs =
            [
                new SkinDesign
                {
                    Id = SkinBaseDesign, Label = "Standart", Ready = true, Palettes = palettes,
                },
            ],
        };
    }
}
