using System;
using System.Buffers.Binary;

namespace Norrerel.Shared;

/// <summary>
/// A growing byte buffer the snapshot encoder writes into: bytes,
/// varints (unsigned, and signed by zigzag) and little-endian floats.
/// </summary>
public sealed class WireWriter
{
  private byte[] buf;
  private int len;

  public WireWriter(int capacity) => buf = new byte[capacity];

  public void Reset() => len = 0;

  private Span<byte> Take(int n)
  {
    // The buffer grows to double its size, or to just enough if that is more. With 16 bytes held,
    // 14 used and 4 wanted, it grows to 32.
    if (len + n > buf.Length) Array.Resize(ref buf, Math.Max(buf.Length * 2, len + n));
    var span = buf.AsSpan(len, n);
    len += n;
    return span;
  }

  public void U8(double v) => Take(1)[0] = (byte)(JsNumbers.ToInt32(v) & 0xFF);

  /// <summary>An unsigned varint, seven bits a byte, low bits first.</summary>
  public void Uv(double v)
  {
    // The fraction is dropped.
    var n = (ulong)v;
    while (n >= 0x80)
    {
      Take(1)[0] = (byte)(n | 0x80);
      n >>= 7;
    }
    Take(1)[0] = (byte)n;
  }

  /// <summary>A signed whole number, zigzagged so small magnitudes stay short.</summary>
  public void Sv(double v)
  {
    var n = (long)v;
    // Zigzag maps -1 to 1, 1 to 2 and -2 to 3.
    Uv((ulong)((n << 1) ^ (n >> 63)));
  }

  private void Uv(ulong n)
  {
    while (n >= 0x80)
    {
      Take(1)[0] = (byte)(n | 0x80);
      n >>= 7;
    }
    Take(1)[0] = (byte)n;
  }

  /// <summary>
  /// Narrowing to float loses precision past about seven significant digits.
  /// </summary>
  public void F32(double v) => BinaryPrimitives.WriteInt32LittleEndian(Take(4), BitConverter.SingleToInt32Bits((float)v));

  public void Raw(ReadOnlySpan<byte> bytes) => bytes.CopyTo(Take(bytes.Length));

  /// <summary>The bytes written so far, as an array the caller owns.</summary>
  public byte[] Copy() => buf.AsSpan(0, len).ToArray();

  /// <summary>Whether the bytes written so far are exactly these.</summary>
  public bool EqualTo(byte[]? other) => other != null && buf.AsSpan(0, len).SequenceEqual(other);
}

/// <summary>A cursor over bytes a WireWriter wrote, read in the same order.</summary>
public ref struct WireReader
{
  private readonly ReadOnlySpan<byte> data;
  private int pos;

  public WireReader(ReadOnlySpan<byte> bytes)
  {
    data = bytes;
    pos = 0;
  }

  public int At => pos;
  public bool Done => pos == data.Length;

  /// <summary>The bytes read since a position, copied out.</summary>
  public byte[] Since(int start) => data.Slice(start, pos - start).ToArray();

  /// <summary>
  /// Reading past the end throws from the span indexer, and Decode treats that as a fault.
  /// </summary>
  public double U8() => data[pos++];

  public double Uv() => UvBits();

  public double Sv()
  {
    var n = UvBits();
    // This undoes the writer's zigzag.
    return (long)(n >> 1) ^ -(long)(n & 1);
  }

  public double F32()
  {
    var v = BitConverter.Int32BitsToSingle(BinaryPrimitives.ReadInt32LittleEndian(data.Slice(pos, 4)));
    pos += 4;
    return v;
  }

  private ulong UvBits()
  {
    ulong n = 0;
    for (var shift = 0; ; shift += 7)
    {
      var b = data[pos++];
      n |= (ulong)(b & 0x7F) << shift;
      if (b < 0x80) return n;
    }
  }
}
