using System.Collections.Generic;

namespace Norrerel.Shared;

/// <summary>
/// The decoder's baseline. It holds entity rows in the units they travel
/// in, positions and speed in tenths and angles in thousandths, along
/// with the section bodies. It is keyed by the tick it was decoded at.
/// </summary>
internal sealed class WireBaseline
{
  /// <summary>
  /// Delta bodies name this tick as their base.
  /// </summary>
  public double Tick;
  public readonly Dictionary<int, double[]> Ships = new();
  public readonly Dictionary<int, WireHostile> Hostiles = new();
  /// <summary>
  /// This holds one body for each of the 13 section ids the encoder writes.
  /// </summary>
  public readonly byte[][] Sections = new byte[13][];
}

sealed class WireHostile
{
  /// <summary>
  /// Hull is kept as a plain number, not masked to a byte the way kind is.
  /// </summary>
  public double PosX, PosZ, Heading, Yaw, Speed, Kind, Hull;
  /// <summary>
  /// Shield travels one up, so zero means none. Owner is minus one when
  /// there is none.
  /// </summary>
  public double Shield, Owner;
  /// <summary>The effects pattern in its wire form.</summary>
  public byte[] Effects = WireLocal.NoEffects;
  /// <summary>
  /// The copy is shallow, so Effects is shared with the original. A pattern must therefore be
  /// replaced, never edited in place.
  /// </summary>
  public WireHostile Clone() => (WireHostile)MemberwiseClone();
}

/// <summary>
/// Sections as the decoder reads them, before the message is built from
/// them.
/// </summary>
sealed class WireSections
{
  public List<ShotEvent> Shots = new();
  public List<HitEvent> Hits = new();
  public VitalsSnapshot Vitals = new();
  public List<EffectView> Effects = new();
  public List<AbilityView> Abil = new();
  public List<double> Cooldowns = new();
  public List<MainView> Main = new();
  public double Arena;
  public PurseSnapshot Purse = new();
  public List<LootSnapshot> Loot = new();
  public HaulEvent? Haul;
  public bool Full;
  public List<RingSnapshot> Rings = new();
  public List<GhostSnapshot> Ghosts = new();
  public DrillTally? Drill;
}
