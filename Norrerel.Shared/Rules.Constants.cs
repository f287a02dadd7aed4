/*
 * Holds the fixed numbers and id strings the shared rules read, grouped as wire and saves, sector
 * layout, the star portal arena, creatures, combat, progress, market and clans, and effect ids. As
 * public const fields, their values are copied into each compiled caller. A change therefore
 * reaches another assembly only once that assembly is rebuilt.
 */
namespace Norrerel.Shared;

public static partial class Rules
{
    #region Constants

    // Wire and saves.
    public const double TickMs = 50;
    public const double ProtocolVersion = 40;
    public const double ProfileVersion = 17;

    // Sector frame and places.
    public const double SectorHalfSize = 1400;
    public const double BaseRadius = 170;
    public const double PortalRadius = 74;
    public const double SpawnRingRadius = 45;
    public const double OutOfBoundsGrace = 14;
    public const double OutOfBoundsBurnFloor = 0.02;
    public const string DrillSector = "proving";

    // Star portal arena.
    public const string StarPortalSector = "starportal";
    /// <summary>
    /// Arrival at z 600 and the Rex at z -400 put 1000 units between them along z.
    /// </summary>
    public const double StarPortalArrivalZ = 600;
    public const double StarPortalRexZ = -400;
    public const double StarPortalGateReach = 250;
    public const double StarPortalGateSpacing = 260;
    public const double StarPortalGateMargin = 150;
    public const double StarPortalStrengthGrowth = 0.1;

    // Creatures and bosses.
    public const double CreatureAggroRange = 180;
    public const double BossScale = 2;
    public const double BossDamage = 2.5;
    public const double BossRespawn = 1000;
    public const double EscortsPerZektor = 15;
    /// <summary>
    /// GlowAt and HeartGlowAt scale this by Breath, which swings from 0 to 1 and back every two
    /// seconds. An elite's bodywork glow therefore runs from 0 to 0.4, and its heart glow, on a 0.6
    /// base, runs from 0.6 to 1.0.
    /// </summary>
    public const double EliteGlow = 0.4;
    public const double ShadowStepBehind = 60;
    public const double LootLifetime = 30;

    // Combat.
    public const double MinIncoming = 0.15;
    public const double MissChancePerLevel = 0.01;
    public const double DeathLossShare = 0.25;
    public const double GroupXpBonusPerPilot = 0.125;
    public const double BoltWidth = 1;
    /// <summary>
    /// Written as a # hex string, the same form ClassAccent falls back to with #ffffff.
    /// </summary>
    public const string BoltColour = "#41b6ff";
    public const double RocketInterval = 3;
    public const double RocketGrowthToTen = 2.74;

    // Modules and progress.
    public const string LaserModule = "mm-laser";
    public const string RocketModule = "mm-rocket";
    public const double WeaponXpPace = 0.1;
    public const double MainMasteryBonus = 0.1;
    public const double TierGrowth = 1.05;
    public const double ShipTierBase = 4000;
    public const double RankPointsLevel = 500;
    public const double HoldCapacity = 3000;
    public const double MinAge = 13;
    /// <summary>
    /// 3 * 3600 is 10800 seconds, three hours.
    /// </summary>
    public const double DayOffsetSeconds = 3 * 3600;

    // Market, skins, looks and clans.
    public const double MarketMaxListings = 10;
    public const double MarketMaxPrice = 1_000_000;
    public const double SkinPalettePrice = 1500;
    public const double SkinCostumePrice = 6000;
    public const string SkinBaseDesign = "base";
    public const string LookPixelBat = "pixel-bat";
    public const double ClanCreateCrystal = 5000;
    public const double ClanNameMax = 24;
    public const double ClanNoteMax = 120;
    public const string ClanLeader = "leader";
    public const string ClanOfficer = "officer";

    // Effect ids the abilities and modules share.
    public const string EmberEffect = "ember";
    public const string EmberWoundEffect = "openwound";
    public const string EmberLullEffect = "emberlull";
    public const string DominionEffect = "dominion";
    public const string DominionGripEffect = "dominiongrip";
    public const string ElementPowerEffect = "elementpower";
    public const string KeenEdgeEffect = "keenedge";
    public const string HuntMarkEffect = "huntmark";
    public const string ExecuteEffect = "executeedge";
    public const string RexWardEffect = "rexward";
    public const string RingGuardEffect = "ringguard";
    public const string RingStrainEffect = "ringstrain";

    #endregion
}
