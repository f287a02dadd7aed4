/*
 * Encodes and decodes the snapshot sections and effect lists that both ends exchange, writing
 * through WireWriter and reading through WireReader. WriteSection and ReadSection are mirror
 * switches on the section id. Each case must read the same fields, in the same order and in the
 * same number forms, as its writer wrote, because nothing in the bytes marks where a field ends.
 * Optional values sit behind a per-entry flag word that Has, Flag and Opt set and test. Num
 * carries any double exactly, and Str writes text as a length-prefixed run of UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Norrerel.Shared;

/// <summary>
/// The wire forms both ends share: the empty baselines, the effects
/// pattern and the thirteen snapshot sections.
///
/// Sections by id: 0 shots, 1 hits, 2 vitals, 3 effects, 4 abilities,
/// 5 module cooldowns, 6 main modules and arena, 7 purse, 8 loot and
/// the hold-full flag, 9 haul, 10 rings, 11 ghosts, 12 drill tally.
///
/// Positions, angles and sizes travel as 32-bit floats. Other numbers
/// travel whole as a zigzag varint with its low bit clear, or, when not
/// whole, as a 1 followed by the eight bytes of the double.
/// </summary>
internal static class WireLocal
{
  /// <summary>The wire form of no effects: a zero count.</summary>
  public static readonly byte[] NoEffects = { 0 };
  /// <summary>The baseline of a ship new to the stream.</summary>
  public static readonly double[] NoShip = new double[8];
  /// <summary>The baseline of a hostile new to the stream; it has no owner.</summary>
  public static readonly WireHostile NoHostile = new() { Owner = -1 };

  public static void WriteEffects(WireWriter w, List<EffectView>? effects)
  {
    // A null list is written as a zero count, the same single byte as NoEffects, so the reader
    // cannot tell null from empty and gets back an empty list.
    w.Uv(effects?.Count ?? 0);
    if (effects == null) return;
    foreach (var e in effects)
    {
      Num(w, e.K); Num(w, e.T); Num(w, e.M); Num(w, e.N);
      Str(w, e.D);
    }
  }

  public static List<EffectView> ReadEffects(ref WireReader r)
  {
    var count = (int)r.Uv();
    var list = new List<EffectView>(count);
    for (var i = 0; i < count; i++)
      list.Add(new EffectView { K = Num(ref r), T = Num(ref r), M = Num(ref r), N = Num(ref r), D = Str(ref r) });
    return list;
  }

  public static void WriteSection(WireWriter w, int id, SnapshotMessage m)
  {
    switch (id)
    {
      case 0:
        w.Uv(m.Shots.Count);
        foreach (var s in m.Shots)
        {
          w.F32(s.X); w.F32(s.Z); w.F32(s.Yaw); w.F32(s.Speed); w.F32(s.Range); w.F32(s.Len);
          Num(w, s.Team); Num(w, s.By);
          // In the flag word, bit 0 marks that W is present, bits 1 and 2 hold Rk's presence and
          // value, and bits 3 to 5 mark Lt, Tk and Tid. The present values then follow in that
          // order. For a shot with Rk true, Lt set and the rest absent, the word is 2+4+8 = 14 and
          // only Lt's number follows.
          w.Uv(Has(s.W, 0) | Flag(s.Rk, 1) | Has(s.Lt, 3) | Has(s.Tk, 4) | Has(s.Tid, 5));
          Opt(w, s.W); Opt(w, s.Lt); Opt(w, s.Tk); Opt(w, s.Tid);
        }
        break;
      case 1:
        w.Uv(m.Hits.Count);
        foreach (var h in m.Hits)
        {
          Num(w, h.K); Num(w, h.Id); w.F32(h.X); w.F32(h.Z); Num(w, h.D); Num(w, h.By);
          // Each bool? takes two bits, so Kill, Ms, Cr, Dr and Bn sit at bits 0, 2, 4, 6 and 8,
          // with their values one bit higher. Bit 10 says a reward's credits and xp follow.
          w.Uv(Flag(h.Kill, 0) | Flag(h.Ms, 2) | Flag(h.Cr, 4) | Flag(h.Dr, 6) | Flag(h.Bn, 8)
            | (h.Reward != null ? 1 << 10 : 0));
          if (h.Reward != null) { Num(w, h.Reward.Credits); Num(w, h.Reward.Xp); }
        }
        break;
      case 2:
        var v = m.Vitals;
        Num(w, v.Hull); Num(w, v.Shield); Num(w, v.MaxHull); Num(w, v.MaxShield);
        Num(w, v.RespawnIn); Num(w, v.JumpIn); Num(w, v.GateLock);
        break;
      case 3:
        WriteEffects(w, m.Fx);
        break;
      case 4:
        w.Uv(m.Abil.Count);
        foreach (var a in m.Abil) { Num(w, a.CooldownLeft); Num(w, a.CastLeft); }
        break;
      case 5:
        w.Uv(m.Mcd.Count);
        foreach (var c in m.Mcd) Num(w, c);
        break;
      case 6:
        // The arena number comes before the module count. Each module's flag word marks which of
        // Shots and Charges follow.
        Num(w, m.Arena);
        w.Uv(m.Main.Count);
        foreach (var mv in m.Main)
        {
          Num(w, mv.Open); Num(w, mv.Cooldown); Num(w, mv.Level);
          w.Uv(Has(mv.Shots, 0) | Has(mv.Charges, 1));
          Opt(w, mv.Shots); Opt(w, mv.Charges);
        }
        break;
      case 7:
        var p = m.Purse;
        Num(w, p.Stars); Num(w, p.Xp); Num(w, p.Level); Num(w, p.Kills); Num(w, p.Tier);
        Num(w, p.Points); Num(w, p.Flight); Num(w, p.Crystal); Num(w, p.Rank);
        break;
      case 8:
        // The hold-full byte, 1 or 0, leads the section and comes before the loot count.
        w.U8(m.Full ? 1 : 0);
        w.Uv(m.Loot.Count);
        foreach (var l in m.Loot) { Num(w, l.Id); w.F32(l.X); w.F32(l.Z); Num(w, l.K); }
        break;
      case 9:
        var haul = m.Haul;
        // A single byte says whether a haul follows; when it is 0, nothing else is written for
        // this section, and the same holds for the drill tally in case 12.
        w.U8(haul != null ? 1 : 0);
        if (haul == null) break;
        Num(w, haul.Stars); Num(w, haul.Repair); Num(w, haul.Charge); Num(w, haul.Crystal);
        w.Uv(haul.Kinds.Count);
        foreach (var k in haul.Kinds) Num(w, k);
        Items(w, haul.Items);
        Items(w, haul.Mat);
        break;
      case 10:
        w.Uv(m.Rings.Count);
        foreach (var ring in m.Rings) { w.F32(ring.X); w.F32(ring.Z); w.F32(ring.R); w.F32(ring.F); Num(w, ring.T); }
        break;
      case 11:
        w.Uv(m.Gh.Count);
        foreach (var g in m.Gh) { Num(w, g.Id); w.F32(g.X); w.F32(g.Z); }
        break;
      case 12:
        var d = m.Drill;
        w.U8(d != null ? 1 : 0);
        if (d == null) break;
        Num(w, d.Elapsed); Num(w, d.Dealt); Num(w, d.Taken); Num(w, d.Kills); Num(w, d.Deaths);
        Num(w, d.Shots); Num(w, d.Hits); Num(w, d.Alive); Num(w, d.Total);
        break;
    }
  }

  public static void ReadSection(ref WireReader r, int id, WireSections into)
  {
    switch (id)
    {
      case 0:
        // List sections append to the lists already in into rather than replacing them, while
        // cases 2, 3 and 7 overwrite their field.
        for (var n = (int)r.Uv(); n > 0; n--)
        {
          var s = new ShotEvent { X = r.F32(), Z = r.F32(), Yaw = r.F32(), Speed = r.F32(), Range = r.F32(), Len = r.F32() };
          s.Team = Num(ref r); s.By = Num(ref r);
          var f = (int)r.Uv();
          // Rk is read from its two flag bits first. The optional numbers then follow in the
          // writer's bit order 0, 3, 4, 5.
          s.Rk = Flag(f, 1);
          s.W = Opt(ref r, f, 0); s.Lt = Opt(ref r, f, 3); s.Tk = Opt(ref r, f, 4); s.Tid = Opt(ref r, f, 5);
          into.Shots.Add(s);
        }
        break;
      case 1:
        for (var n = (int)r.Uv(); n > 0; n--)
        {
          var h = new HitEvent { K = Num(ref r), Id = Num(ref r), X = r.F32(), Z = r.F32(), D = Num(ref r), By = Num(ref r) };
          var f = (int)r.Uv();
          h.Kill = Flag(f, 0); h.Ms = Flag(f, 2); h.Cr = Flag(f, 4); h.Dr = Flag(f, 6); h.Bn = Flag(f, 8);
          if ((f & (1 << 10)) != 0) h.Reward = new Bounty { Credits = Num(ref r), Xp = Num(ref r) };
          into.Hits.Add(h);
        }
        break;
      case 2:
        into.Vitals = new VitalsSnapshot
        {
          Hull = Num(ref r), Shield = Num(ref r), MaxHull = Num(ref r), MaxShield = Num(ref r),
          RespawnIn = Num(ref r), JumpIn = Num(ref r), GateLock = Num(ref r)
        };
        break;
      case 3:
        into.Effects = ReadEffects(ref r);
        break;
      case 4:
        for (var n = (int)r.Uv(); n > 0; n--)
          into.Abil.Add(new AbilityView { CooldownLeft = Num(ref r), CastLeft = Num(ref r) });
        break;
      case 5:
        for (var n = (int)r.Uv(); n > 0; n--) into.Cooldowns.Add(Num(ref r));
        break;
      case 6:
        into.Arena = Num(ref r);
        for (var n = (int)r.Uv(); n > 0; n--)
        {
          var mv = new MainView { Open = Num(ref r), Cooldown = Num(ref r), Level = Num(ref r) };
          var f = (int)r.Uv();
          mv.Shots = Opt(ref r, f, 0); mv.Charges = Opt(ref r, f, 1);
          into.Main.Add(mv);
        }
        break;
      case 7:
        into.Purse = new PurseSnapshot
        {
          Stars = Num(ref r), Xp = Num(ref r), Level = Num(ref r), Kills = Num(ref r), Tier = Num(ref r),
          Points = Num(ref r), Flight = Num(ref r), Crystal = Num(ref r), Rank = Num(ref r)
        };
        break;
      case 8:
        into.Full = r.U8() != 0;
        for (var n = (int)r.Uv(); n > 0; n--)
          into.Loot.Add(new LootSnapshot { Id = Num(ref r), X = r.F32(), Z = r.F32(), K = Num(ref r) });
        break;
      case 9:
        // With a 0 presence byte the section ends here, and into.Haul keeps whatever it already
        // held.
        if (r.U8() == 0) break;
        var haul = new HaulEvent { Stars = Num(ref r), Repair = Num(ref r), Charge = Num(ref r), Crystal = Num(ref r) };
        for (var n = (int)r.Uv(); n > 0; n--) haul.Kinds.Add(Num(ref r));
        Items(ref r, haul.Items);
        Items(ref r, haul.Mat);
        into.Haul = haul;
        break;
      case 10:
        for (var n = (int)r.Uv(); n > 0; n--)
          into.Rings.Add(new RingSnapshot { X = r.F32(), Z = r.F32(), R = r.F32(), F = r.F32(), T = Num(ref r) });
        break;
      case 11:
        for (var n = (int)r.Uv(); n > 0; n--)
          into.Ghosts.Add(new GhostSnapshot { Id = Num(ref r), X = r.F32(), Z = r.F32() });
        break;
      case 12:
        if (r.U8() == 0) break;
        into.Drill = new DrillTally
        {
          Elapsed = Num(ref r), Dealt = Num(ref r), Taken = Num(ref r), Kills = Num(ref r), Deaths = Num(ref r),
          Shots = Num(ref r), Hits = Num(ref r), Alive = Num(ref r), Total = Num(ref r)
        };
        break;
    }
  }

  private static void Items(WireWriter w, List<HaulItem> items)
  {
    w.Uv(items.Count);
    foreach (var item in items) { Num(w, item.K); Num(w, item.N); }
  }

  private static void Items(ref WireReader r, List<HaulItem> into)
  {
    for (var n = (int)r.Uv(); n > 0; n--) into.Add(new HaulItem { K = Num(ref r), N = Num(ref r) });
  }

  /// <summary>Any double, exactly: whole ones short, the rest as their eight bytes.</summary>
  private static void Num(WireWriter w, double v)
  {
    // Whole numbers under 2^50 in magnitude take the short form: a zigzag makes them non-negative,
    // then a shift left leaves the low bit 0 as their marker. The bound keeps the result under
    // 2^52, which passes exactly through the double parameter of Uv and back. Negative zero fails
    // the test, since the cast to long would turn it into +0. For -3, the zigzag gives 5, the
    // shift gives 10, and one byte is written.
    if (v == Math.Floor(v) && Math.Abs(v) < 1L << 50 && !(v == 0 && double.IsNegative(v)))
    {
      var n = (long)v;
      w.Uv((double)((ulong)((n << 1) ^ (n >> 63)) << 1));
      return;
    }
    // Everything else takes the long form: fractions, large values, infinities, NaN and -0 are
    // written as a varint 1 followed by the eight bytes of the double in BitConverter's byte
    // order.
    w.Uv(1);
    Span<byte> bytes = stackalloc byte[8];
    BitConverter.TryWriteBytes(bytes, v);
    w.Raw(bytes);
  }

  private static double Num(ref WireReader r)
  {
    // An even value is the short form: dropping the marker bit and undoing the zigzag gives the
    // number back, so 10 becomes 5 and then 2 ^ -1 = -3. An odd value means eight raw double bytes
    // follow.
    var u = (ulong)r.Uv();
    if ((u & 1) == 0)
    {
      u >>= 1;
      return (long)(u >> 1) ^ -(long)(u & 1);
    }
    Span<byte> bytes = stackalloc byte[8];
    for (var i = 0; i < 8; i++) bytes[i] = (byte)r.U8();
    return BitConverter.ToDouble(bytes);
  }

  private static void Str(WireWriter w, string s)
  {
    // A null string is written as empty, so it reads back as "". The length prefix counts UTF-8
    // bytes, not characters.
    var bytes = Encoding.UTF8.GetBytes(s ?? "");
    w.Uv(bytes.Length);
    w.Raw(bytes);
  }

  private static string Str(ref WireReader r)
  {
    var bytes = new byte[(int)r.Uv()];
    for (var i = 0; i < bytes.Length; i++) bytes[i] = (byte)r.U8();
    return Encoding.UTF8.GetString(bytes);
  }

  /// <summary>
  /// Sets the bit only for a present value; Opt writes the value itself separately.
  /// </summary>
  private static int Has(double? v, int bit) => v.HasValue ? 1 << bit : 0;

  /// <summary>A bool? in two bits: whether it is there, then its value.</summary>
  private static int Flag(bool? v, int bit) => v.HasValue ? (1 << bit) | (v.Value ? 1 << (bit + 1) : 0) : 0;

  /// <summary>
  /// Returns null when the presence bit is clear; otherwise it returns the value bit one above it,
  /// undoing the writing Flag.
  /// </summary>
  private static bool? Flag(int flags, int bit) => (flags & (1 << bit)) != 0 ? (flags & (1 << (bit + 1))) != 0 : null;

  private static void Opt(WireWriter w, double? v)
  {
    if (v.HasValue) Num(w, v.Value);
  }

  /// <summary>
  /// Reads a number only when the flag bit is set, so the calls to this method must follow the
  /// order of the writer's Opt calls.
  /// </summary>
  private static double? Opt(ref WireReader r, int flags, int bit) => (flags & (1 << bit)) != 0 ? Num(ref r) : null;
}
