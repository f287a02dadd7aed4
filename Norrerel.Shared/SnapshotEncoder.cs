using System;
using System.Collections.Generic;

namespace Norrerel.Shared;

/// <summary>
/// One talker's snapshot stream on the wire.
///
/// The encoder writes into two buffers it owns for its whole life. It
/// copies the finished body out once per encode.
///
/// Per-ship and per-hostile values are kept as rows in two alternating
/// frames. A delta then writes only the fields that changed since the
/// last encode.
/// </summary>
public sealed class SnapshotEncoder
{
  /// <summary>
  /// A ship row: x, z, heading, yaw, vel, hull, shield and energy.
  /// </summary>
  private const int ShipWidth = 8;
  /// <summary>
  /// A hostile row: x, z, heading, yaw, vel, kind, hull, shield and owner.
  /// </summary>
  private const int HostileWidth = 9;

  private readonly WireWriter w = new(8192);
  private readonly WireWriter scratch = new(1024);

  private Frame last = new();   //Committed
  private Frame next = new();   //This encode, which becomes last when it returns
  private bool hasBase;
  private double baseTick;
  private readonly List<byte[]> changed = new(13);

  /// <summary>The baseline a hostile new to this talker is compared against.</summary>
  private static readonly double[] NoHostileRow = { 0, 0, 0, 0, 0, 0, 0, 0, -1 };

  /// <summary>
  /// Drops the baseline, so the next encode sends everything in full form.
  /// </summary>
  public void Reset() => hasBase = false;

  /// <summary>
  /// Writes one snapshot body for the talker whose ship id is self. That
  /// ship always goes out whole. Other ships, hostiles and sections go as
  /// deltas against the last encode, unless there is no baseline to
  /// compare against.
  ///
  /// The returned array is a copy the caller owns.
  /// </summary>
  public byte[] Encode(SnapshotMessage message, double self)
  {
    var full = !hasBase;
    var old = last;
    next.Clear();
    w.Reset();

    w.U8(12);
    w.U8(full ? 1 : 0);
    w.Uv(JsNumbers.ToUint32(message.Tick));
    w.Uv(full ? 0 : baseTick);
    w.Uv(JsNumbers.ToUint32(message.Ack));
    w.F32(message.Mob);

    w.Uv(message.Ships.Count);
    foreach (var sh in message.Ships)
    {
      var id = JsNumbers.ToInt32(sh.Id);
      w.Uv(id);
      if (sh.Id == self)
      {
        // Bit 7 marks the whole form. A delta mask only uses bits 0 to 6, 8 and 9, so the decoder
        // can tell the two forms apart.
        w.Uv((sh.HasTarget ? 1 << 8 : 0) | (1 << 7));
        w.F32(sh.X);
        w.F32(sh.Z);
        w.F32(sh.Heading);
        w.F32(sh.Yaw);
        w.F32(sh.Vel);
        w.U8(sh.Hull);
        w.U8(sh.Shield);
        w.F32(sh.TargetX);
        w.F32(sh.TargetZ);
        continue;
      }

      //Seven fields sent as signed differences, then energy as a whole number.
      var o = next.AddShip(id);
      var now = next.Ships.AsSpan(o * ShipWidth, ShipWidth);
      // Positions are sent in tenths, so an x of 12.34 is stored as 123. Angles are sent in
      // thousandths, so 1.5708 is stored as 1571.
      now[0] = JsNumbers.Round(sh.X * 10);
      now[1] = JsNumbers.Round(sh.Z * 10);
      now[2] = JsNumbers.Round(sh.Heading * 1000);
      now[3] = JsNumbers.Round(sh.Yaw * 1000);
      now[4] = JsNumbers.Round(sh.Vel * 10);
      // Only the low byte is kept, so a hull of 300 is sent as 44.
      now[5] = JsNumbers.ToInt32(sh.Hull) & 0xFF;
      now[6] = JsNumbers.ToInt32(sh.Shield) & 0xFF;
      now[7] = JsNumbers.ToInt32(sh.Energy) & 0x7FFFFFFF;

      // A ship that is new, or any ship on a full encode, is compared against the NoShip row.
      var before = full || !old.ShipAt.TryGetValue(id, out var at)
        ? WireLocal.NoShip
        : old.Ships.AsSpan(at * ShipWidth, ShipWidth);
      var mask = 0;
      for (var k = 0; k < 7; k++)
        if (now[k] != before[k]) mask |= 1 << k;
      // Energy takes bit 9 so that bits 7 and 8 stay free for the whole form and the target flag.
      if (now[7] != before[7]) mask |= 1 << 9;

      // The target flag is sent every time and is not part of the change test.
      w.Uv(mask | (sh.HasTarget ? 1 << 8 : 0));
      for (var k = 0; k < 7; k++)
        if ((mask & (1 << k)) != 0) w.Sv(now[k] - before[k]);
      if ((mask & (1 << 9)) != 0) w.Uv(now[7]);
      // The self ship never gets a row, so it is never in the baseline and always goes out whole.
      next.ShipAt[id] = o;
    }

    w.Uv(message.Hostiles.Count);
    foreach (var he in message.Hostiles)
    {
      // Only the low 16 bits are kept, so ids 1 and 65537 share one row.
      var id = JsNumbers.ToInt32(he.Id) & 0xFFFF;
      scratch.Reset();
      WireLocal.WriteEffects(scratch, he.Fx);
      var at = -1;
      // The early -1 is needed because on a full encode the lookup is skipped, so the out value is
      // never assigned.
      var tracked = !full && old.HostileAt.TryGetValue(id, out at);
      // The owner slot of the fresh baseline is -1, so a new hostile with no owner writes no owner
      // field.
      var before = tracked ? old.Hostiles.AsSpan(at * HostileWidth, HostileWidth) : NoHostileRow;
      var fxBase = tracked ? old.HostileFx[at] : WireLocal.NoEffects;

      var o = next.AddHostile(id);
      var now = next.Hostiles.AsSpan(o * HostileWidth, HostileWidth);
      now[0] = JsNumbers.Round(he.X * 10);
      now[1] = JsNumbers.Round(he.Z * 10);
      now[2] = JsNumbers.Round(he.Heading * 1000);
      now[3] = JsNumbers.Round(he.Yaw * 1000);
      now[4] = JsNumbers.Round(he.Vel * 10);
      now[5] = JsNumbers.ToInt32(he.M) & 0xFF;
      now[6] = JsNumbers.ToInt32(he.H);
      // Shield is shifted up by one, so a missing shield is 0 and a shield of 0 is 1.
      now[7] = he.S is null ? 0 : JsNumbers.ToInt32(he.S.Value) + 1;
      now[8] = he.O is null ? -1 : JsNumbers.ToInt32(he.O.Value);
      var same = scratch.EqualTo(fxBase);
      //An unchanged pattern keeps the last frame's array, so the reference
      //alone tells whether it changed.
      var effx = same ? fxBase : scratch.Copy();
      next.HostileFx[o] = effx;

      var mask = 0;
      if (now[0] != before[0]) mask |= 1 << 0;
      if (now[1] != before[1]) mask |= 1 << 1;
      if (now[2] != before[2]) mask |= 1 << 2;
      if (now[3] != before[3]) mask |= 1 << 3;
      if (now[4] != before[4]) mask |= 1 << 4;
      if (now[5] != before[5]) mask |= 1 << 5;
      if (now[6] != before[6]) mask |= 1 << 6;
      if (now[7] != before[7]) mask |= 1 << 7;
      if (now[8] != before[8]) mask |= 1 << 8;
      if (!ReferenceEquals(effx, fxBase)) mask |= 1 << 9;

      w.Uv(id);
      w.Uv(mask);
      if ((mask & (1 << 0)) != 0) w.Sv(now[0] - before[0]);
      if ((mask & (1 << 1)) != 0) w.Sv(now[1] - before[1]);
      if ((mask & (1 << 2)) != 0) w.Sv(now[2] - before[2]);
      if ((mask & (1 << 3)) != 0) w.Sv(now[3] - before[3]);
      if ((mask & (1 << 4)) != 0) w.Sv(now[4] - before[4]);
      // Kind goes out as a raw byte, not as a difference.
      if ((mask & (1 << 5)) != 0) w.U8(now[5]);
      if ((mask & (1 << 6)) != 0) w.Sv(now[6] - before[6]);
      // Shield and owner go out whole, not as differences, and owner is signed so it can carry -1.
      if ((mask & (1 << 7)) != 0) w.Sv(now[7]);
      if ((mask & (1 << 8)) != 0) w.Sv(now[8]);
      if ((mask & (1 << 9)) != 0) w.Raw(effx);
      next.HostileAt[id] = o;
    }

    //Sections compare as whole bodies, which is what makes this a delta:
    //a section equal to the last frame's repeats at zero bytes plus one
    //mask bit.
    var sectionMask = 0;
    changed.Clear();
    for (var id = 0; id < 13; id++)
    {
      scratch.Reset();
      WireLocal.WriteSection(scratch, id, message);
      // On a full encode the last frame's bodies are ignored.
      var was = full ? null : old.Sections[id];
      if (scratch.EqualTo(was))
      {
        // The same array is kept so the next encode compares against the bytes that were actually
        // sent.
        next.Sections[id] = was;
        continue;
      }
      var copy = scratch.Copy();
      next.Sections[id] = copy;
      // Changed bodies are held back because the mask has to come first. They are then written in
      // section id order.
      changed.Add(copy);
      sectionMask |= 1 << id;
    }

    w.Uv(sectionMask);
    foreach (var part in changed) w.Raw(part);

    //The frames swap rather than free. This encode's rows become the
    //baseline, and the old baseline is cleared and refilled next time.
    (last, next) = (next, last);
    // The next delta names this tick as its base.
    baseTick = JsNumbers.ToUint32(message.Tick);
    hasBase = true;
    // A copy is returned because w is overwritten by the next encode.
    return w.Copy();
  }

  /// <summary>
  /// One half of the encoder's double buffer. The row arrays grow by
  /// doubling and never shrink. A row is found through its index map.
  /// </summary>
  private sealed class Frame
  {
    public int[] ShipIds = new int[32];
    public double[] Ships = new double[32 * ShipWidth];
    public readonly Dictionary<int, int> ShipAt = new();
    public int ShipCount;
    public int[] HostileIds = new int[32];
    public double[] Hostiles = new double[32 * HostileWidth];
    public byte[][] HostileFx = new byte[32][];
    public readonly Dictionary<int, int> HostileAt = new();
    public int HostileCount;

    /// <summary>The section bodies this frame sent or repeated, by section id.</summary>
    public byte[][] Sections = new byte[13][];

    public void Clear()
    {
      // Sections are left alone because every encode rewrites all 13 of them.
      ShipCount = 0; ShipAt.Clear();
      HostileCount = 0; HostileAt.Clear();
    }

    /// <summary>Grows the rows by doubling when they are full.</summary>
    public int AddShip(int id)
    {
      if (ShipCount == ShipIds.Length)
      {
        // For example, 32 rows grow to 64, and the ship values grow from 256 to 512.
        Array.Resize(ref ShipIds, ShipCount * 2);
        Array.Resize(ref Ships, ShipCount * 2 * ShipWidth);
      }
      ShipIds[ShipCount] = id;
      return ShipCount++;
    }

    public int AddHostile(int id)
    {
      if (HostileCount == HostileIds.Length)
      {
        Array.Resize(ref HostileIds, HostileCount * 2);
        Array.Resize(ref Hostiles, HostileCount * 2 * HostileWidth);
        Array.Resize(ref HostileFx, HostileCount * 2);
      }
      HostileIds[HostileCount] = id;
      return HostileCount++;
    }
  }
}
