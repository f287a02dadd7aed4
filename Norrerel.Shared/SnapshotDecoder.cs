using System;
using System.Collections.Generic;
using System.IO;

namespace Norrerel.Shared;

/// <summary>
/// Reader for the per-talker stream SnapshotEncoder writes. Deltas are
/// against the last successfully decoded snapshot. The decoder keeps one
/// baseline of its own and refuses a delta whose base tick it does not
/// hold.
/// </summary>
public sealed class SnapshotDecoder
{
  private WireBaseline? @base;

  /// <summary>
  /// Any fault leaves no baseline. The next frame that decodes then has
  /// to be a full one, not a delta read against a half-written baseline.
  /// </summary>
  public SnapshotMessage Decode(ReadOnlySpan<byte> buffer)
  {
    try { return Read(buffer); }
    catch { @base = null; throw; }
  }

  private SnapshotMessage Read(ReadOnlySpan<byte> bytes)
  {
    var reader = new WireReader(bytes);
    var version = reader.U8();
    // Only version 12 is accepted, older or newer.
    if (version != 12)
      throw new InvalidDataException($"snapshot wire v{JsNumbers.Str(version)}, this build speaks v{JsNumbers.Str(12d)}");
    var flags = (int)reader.U8();
    var tick = reader.Uv();
    var baseTick = reader.Uv();
    // Bit 0 of the flags marks a full frame. No other bit is read here.
    var full = (flags & 1) != 0;
    //A full frame is read against nothing.
    var prior = full ? null : @base;
    // A delta needs the held baseline to be exactly its base tick, newer or older is refused.
    // Decode then drops the baseline, so nothing but a full frame decodes after a mismatch.
    if (!full && (prior is null || prior.Tick != baseTick))
      throw new InvalidDataException($"snapshot delta against tick {JsNumbers.Str(baseTick)}, holding {(prior is null ? "nothing" : JsNumbers.Str(prior.Tick))}");

    var ack = reader.Uv();
    var mob = reader.F32();
    //The baseline being built; committed only once the whole body reads.
    var now = new WireBaseline { Tick = tick };

    var ships = new List<ShipSnapshot>();
    var shipCount = (int)reader.Uv();
    for (var i = 0; i < shipCount; i++)
    {
      var id = (int)reader.Uv();
      var mask = (int)reader.Uv();
      // Bit 7 marks a ship sent as raw floats. Such a row is not stored in the new baseline, so a
      // later delta for that id starts from NoShip. It carries no energy, and only it carries a
      // target point.
      var hasTarget = (mask & (1 << 8)) != 0;
      if ((mask & (1 << 7)) != 0)
      {
        ships.Add(new ShipSnapshot
        {
          Id = id, X = reader.F32(), Z = reader.F32(), Heading = reader.F32(),
          Yaw = reader.F32(), Vel = reader.F32(), Hull = reader.U8(), Shield = reader.U8(),
          HasTarget = hasTarget, TargetX = reader.F32(), TargetZ = reader.F32()
        });
        continue;
      }

      // The new baseline starts empty, so a ship absent from this frame is forgotten. Its next
      // delta starts from zero.
      var before = prior is not null && prior.Ships.TryGetValue(id, out var b) ? b : WireLocal.NoShip;
      var after = (double[])before.Clone();
      // Bits 0-6 add to fixed-point values: position and speed in tenths, heading and yaw in
      // thousandths, then hull and shield. For example, a stored 1234 becomes X = 123.4. Bit 9
      // replaces the energy outright.
      for (var k = 0; k < 7; k++)
        if ((mask & (1 << k)) != 0) after[k] = before[k] + reader.Sv();
      if ((mask & (1 << 9)) != 0) after[7] = reader.Uv();
      now.Ships[id] = after;
      ships.Add(new ShipSnapshot
      {
        Id = id, X = after[0] / 10.0, Z = after[1] / 10.0, Heading = after[2] / 1000.0,
        Yaw = after[3] / 1000.0, Vel = after[4] / 10.0, Hull = after[5], Shield = after[6],
        Energy = after[7], HasTarget = hasTarget, TargetX = 0, TargetZ = 0
      });
    }

    var hostiles = new List<HostileSnapshot>();
    var hostileCount = (int)reader.Uv();
    for (var i = 0; i < hostileCount; i++)
    {
      var id = (int)reader.Uv();
      var mask = (int)reader.Uv();
      var before = prior is not null && prior.Hostiles.TryGetValue(id, out var b) ? b : WireLocal.NoHostile;
      var after = before.Clone();
      // Kind, shield and owner are replaced outright. The other fields add to the baseline.
      if ((mask & (1 << 0)) != 0) after.PosX = before.PosX + reader.Sv();
      if ((mask & (1 << 1)) != 0) after.PosZ = before.PosZ + reader.Sv();
      if ((mask & (1 << 2)) != 0) after.Heading = before.Heading + reader.Sv();
      if ((mask & (1 << 3)) != 0) after.Yaw = before.Yaw + reader.Sv();
      if ((mask & (1 << 4)) != 0) after.Speed = before.Speed + reader.Sv();
      if ((mask & (1 << 5)) != 0) after.Kind = reader.U8();
      if ((mask & (1 << 6)) != 0) after.Hull = before.Hull + reader.Sv();
      if ((mask & (1 << 7)) != 0) after.Shield = reader.Sv();
      if ((mask & (1 << 8)) != 0) after.Owner = reader.Sv();
      if ((mask & (1 << 9)) != 0)
      {
        //Read past the pattern to find its extent, then keep those bytes.
        var start = reader.At;
        WireLocal.ReadEffects(ref reader);
        after.Effects = reader.Since(start);
      }
      now.Hostiles[id] = after;
      var row = new HostileSnapshot
      {
        Id = id, X = after.PosX / 10.0, Z = after.PosZ / 10.0, Heading = after.Heading / 1000.0,
        Yaw = after.Yaw / 1000.0, Vel = after.Speed / 10.0, M = after.Kind, H = after.Hull
      };
      // Shield travels plus one so that 0 means no shield. A wire 1 is a shield of 0.
      if (after.Shield != 0) row.S = after.Shield - 1;
      // An owner below zero means none, and NoHostile starts at -1.
      if (after.Owner >= 0) row.O = after.Owner;
      var fx = new WireReader(after.Effects);
      var list = WireLocal.ReadEffects(ref fx);
      if (list.Count > 0) row.Fx = list;
      hostiles.Add(row);
    }

    //A section left out of the mask repeats the baseline's body.
    var sections = new WireSections();
    var sectionMask = (int)reader.Uv();
    for (var id = 0; id < 13; id++)
      if ((sectionMask & (1 << id)) != 0)
      {
        var start = reader.At;
        WireLocal.ReadSection(ref reader, id, sections);
        now.Sections[id] = reader.Since(start);
      }
      else
      {
        // A repeated section is parsed again from its stored bytes. A full frame holds no prior,
        // so every section must be present in it.
        var was = prior?.Sections[id]
          ?? throw new InvalidDataException($"snapshot section {id} left out of a frame with nothing to repeat");
        var cursor = new WireReader(was);
        WireLocal.ReadSection(ref cursor, id, sections);
        now.Sections[id] = was;
      }
    // Every byte must be used up, or the frame counts as a fault.
    if (!reader.Done) throw new InvalidDataException("snapshot has bytes left over");

    //Commit only once the whole body is known sound.
    @base = now;

    var message = new SnapshotMessage
    {
      Tick = tick, Ack = ack, Ships = ships, Hostiles = hostiles, Mob = mob,
      Shots = sections.Shots, Hits = sections.Hits, Vitals = sections.Vitals,
      Fx = sections.Effects, Abil = sections.Abil, Mcd = sections.Cooldowns, Main = sections.Main,
      Full = sections.Full, Arena = sections.Arena, Purse = sections.Purse,
      Loot = sections.Loot, Haul = sections.Haul, Rings = sections.Rings,
      Gh = sections.Ghosts
    };
    if (sections.Drill != null) message.Drill = sections.Drill;
    return message;
  }
}
