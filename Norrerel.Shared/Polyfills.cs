/*
 * Small helpers: an ASCII digit test, a per-thread Random, elapsed time from a Stopwatch
 * timestamp, and reinterpretation of float and double bits.
 */
namespace Norrerel.Shared;

using System;
using System.Buffers.Binary;
using System.Diagnostics;

internal static class CharPolyfill
{
    /// <summary>
    /// Unsigned subtraction wraps characters below '0' to large values, so one comparison checks
    /// both bounds.
    /// </summary>
    public static bool IsAsciiDigit(char c) => (uint)(c - '0') <= 9;
}

internal static class RandomPolyfill
{
    /// <summary>
    /// Each thread gets its own Random, created on first use with ??= because a ThreadStatic
    /// initializer runs on one thread only.
    /// </summary>
    [ThreadStatic]
    private static Random local;

    public static Random Shared => local ??= new Random();
}

internal static class StopwatchPolyfill
{
    public static TimeSpan GetElapsedTime(long startingTimestamp) =>
        new((long)((Stopwatch.GetTimestamp() - startingTimestamp) * TickFrequency));

    /// <summary>
    /// Converts Stopwatch ticks to TimeSpan's 10,000,000 ticks per second.
    /// </summary>
    private static readonly double TickFrequency = 1e7 / Stopwatch.Frequency;
}

internal static class BitConverterPolyfill
{
    public static uint SingleToUInt32Bits(float value) => (uint)BitConverter.SingleToInt32Bits(value);

    public static ulong DoubleToUInt64Bits(double value) => (ulong)BitConverter.DoubleToInt64Bits(value);
}

internal static class BinaryPrimitivesPolyfill
{
    /// <summary>
    /// Bytes are little-endian whatever the machine's order.
    /// </summary>
    public static float ReadSingleLittleEndian(ReadOnlySpan<byte> source) =>
        BitConverter.Int32BitsToSingle(BinaryPrimitives.ReadInt32LittleEndian(source));

    public static double ReadDoubleLittleEndian(ReadOnlySpan<byte> source) =>
        BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64LittleEndian(source));
}
