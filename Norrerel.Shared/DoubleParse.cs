/*
 * Reads JSON numbers to the correctly rounded double. Read takes the runtime's parse as a guess,
 * and Refine splits the token's bytes into integer digits and a power-of-ten exponent. Small cases
 * are computed directly. Otherwise Nearest moves the guess one double at a time, using
 * CompareToMid to test the exact value against each neighbour's midpoint. Malformed or very long
 * text keeps the guess.
 */
namespace Norrerel.Shared;

using System;
using System.Buffers;
using System.Numerics;
using System.Text.Json;

// Correctly rounded reading of JSON numbers: the runtime's result is used
// as a first guess and corrected against the exact decimal text.
internal static class DoubleParse
{
    public static double Read(ref Utf8JsonReader reader)
    {
        var approx = reader.GetDouble();
        // Zero and non-finite results are returned without refining.
        if (reader.TokenType != JsonTokenType.Number || approx == 0 ||
            double.IsInfinity(approx) || double.IsNaN(approx))
            return approx;
        ReadOnlySpan<byte> text;
        // A number spread over buffer segments is copied into one array.
        if (reader.HasValueSequence)
            text = reader.ValueSequence.ToArray();
        else
            text = reader.ValueSpan;
        return Refine(text, approx);
    }

    public static double Refine(ReadOnlySpan<byte> text, double approx)
    {
        var i = 0;
        var negative = text.Length > 0 && text[0] == '-';
        if (negative) i++;

        var digits = BigInteger.Zero;
        ulong small = 0;
        var count = 0;
        var exponent = 0;
        var afterPoint = false;
        for (; i < text.Length; i++)
        {
            var b = text[i];
            if (b == '.')
            {
                afterPoint = true;
                continue;
            }
            if (b == 'e' || b == 'E') break;
            if (b < '0' || b > '9') return approx;
            // For "0.05" both zeros are skipped, leaving digits 5 and exponent -2.
            if (count == 0 && b == '0')
            {
                // Leading zeros move the scale but add no digits.
                if (afterPoint) exponent--;
                continue;
            }
            // Nineteen digits fit in a ulong, because 10^19 - 1 is below 2^64; later digits go to
            // BigInteger.
            if (count < 19)
            {
                small = small * 10 + (ulong)(b - '0');
            }
            else
            {
                if (count == 19) digits = small;
                digits = digits * 10 + (b - '0');
            }
            count++;
            if (afterPoint) exponent--;
            // More than 800 significant digits gives up and keeps the guess.
            if (count > 800) return approx;
        }
        if (count <= 19) digits = small;

        if (i < text.Length)
        {
            i++;
            var minus = false;
            if (i < text.Length && (text[i] == '+' || text[i] == '-'))
            {
                minus = text[i] == '-';
                i++;
            }
            var written = 0;
            for (; i < text.Length; i++)
            {
                var b = text[i];
                if (b < '0' || b > '9') return approx;
                // The exponent stops growing past 100,000, so the int cannot overflow.
                if (written < 100_000) written = written * 10 + (b - '0');
            }
            exponent += minus ? -written : written;
        }

        if (count == 0) return approx;

        double result;
        // Up to 15 digits are exact in a double, and 10^22 is the largest exact power of ten, so
        // one operation rounds once: "12.5" becomes 125 / 10.
        if (count <= 15 && exponent >= -22 && exponent <= 22)
            result = exponent >= 0 ? small * Pow10[exponent] : small / Pow10[-exponent];
        else
            result = Nearest(digits, exponent, Math.Abs(approx));
        return negative ? -result : result;
    }

    /// <summary>Walks from <paramref name="guess"/> to the double nearest
    /// <c>digits * 10^exponent</c>, ties to even.</summary>
    private static double Nearest(BigInteger digits, int exponent, double guess)
    {
        var candidate = guess;
        // The loop climbs while the value lies above the upper midpoint and descends while it lies
        // below the lower one; exactly on a midpoint, the even bit pattern wins. After 64 steps
        // the guess is returned.
        for (var step = 0; step < 64; step++)
        {
            var lower = Prev(candidate);
            var upper = Next(candidate);
            // Infinity is never stepped to, and no step is taken below the smallest subnormal.
            var vsUpper = double.IsInfinity(upper) ? -1 : CompareToMid(digits, exponent, candidate, upper);
            if (vsUpper > 0)
            {
                candidate = upper;
                continue;
            }
            var vsLower = lower <= 0 && candidate == double.Epsilon
                ? 1
                : CompareToMid(digits, exponent, candidate, lower);
            if (vsLower < 0 && lower > 0)
            {
                candidate = lower;
                continue;
            }
            if (vsUpper == 0) return IsEven(candidate) ? candidate : upper;
            if (vsLower == 0) return IsEven(candidate) ? candidate : lower;
            return candidate;
        }
        return guess;
    }

    private static bool IsEven(double x) => (BitConverter.DoubleToInt64Bits(x) & 1) == 0;

    /// <summary>
    /// For positive finite doubles the bit patterns are ordered, so plus or minus one gives the
    /// adjacent double.
    /// </summary>
    private static double Next(double x) => BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(x) + 1);

    private static double Prev(double x) => BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(x) - 1);

    /// <summary><c>digits * 10^exponent</c> against the midpoint of
    /// <paramref name="a"/> and <paramref name="b"/>.</summary>
    private static int CompareToMid(BigInteger digits, int exponent, double a, double b)
    {
        Split(a, out var mantissaA, out var exponentA);
        Split(b, out var mantissaB, out var exponentB);
        var common = Math.Min(exponentA, exponentB);
        // Aligning to the smaller exponent makes the midpoint an integer times a power of two: 1
        // and its successor sum to 2^53 + 1 at exponent -52, a midpoint of 1 + 2^-53.
        var sum = (mantissaA << (exponentA - common)) + (mantissaB << (exponentB - common));
        // The midpoint is sum * 2^(common - 1).
        var half = common - 1;
        var left = digits;
        var right = sum;
        // Negative powers move to the opposite side, so both sides stay integers.
        if (exponent >= 0)
            left *= BigInteger.Pow(10, exponent);
        else
            right *= BigInteger.Pow(10, -exponent);
        if (half >= 0)
            right <<= half;
        else
            left <<= -half;
        return left.CompareTo(right);
    }

    private static void Split(double x, out BigInteger mantissa, out int exponent)
    {
        var bits = BitConverter.DoubleToInt64Bits(x) & long.MaxValue;
        var biased = (int)(bits >> 52);
        var stored = bits & 0xF_FFFF_FFFF_FFFFL;
        if (biased == 0)
        {
            mantissa = stored;
            exponent = -1074;
            return;
        }
        mantissa = stored | 0x10_0000_0000_0000L;
        exponent = biased - 1075;
    }

    private static readonly double[] Pow10 =
    {
        1e0, 1e1, 1e2, 1e3, 1e4, 1e5, 1e6, 1e7, 1e8, 1e9, 1e10, 1e11,
        1e12, 1e13, 1e14, 1e15, 1e16, 1e17, 1e18, 1e19, 1e20, 1e21, 1e22,
    };
}
