/*
 * Converts doubles to exact decimal text using BigInteger arithmetic. RoundTrip asks Shortest for
 * the fewest significant digits that still read back to the input, plus a decimal-point position,
 * then lays them out in fixed or exponent form. ExactFixed writes out the full binary value, which
 * always ends in decimal, padded to the number of places the caller asks for. Both start from
 * Decompose, which splits the bits into an integer mantissa and a power of two.
 */
namespace Norrerel.Shared;

using System;
using System.Numerics;
using System.Text;

// Exact decimal printing of doubles: the shortest digits that read back
// to the same value, and the full binary expansion in fixed notation.
internal static class DoubleFormat
{
    public static string RoundTrip(double x)
    {
        // Special values and both zeros are handled before Shortest, which needs a positive finite
        // input; the sign comes from the bits, so -0 keeps its minus.
        if (double.IsNaN(x)) return "NaN";
        if (double.IsPositiveInfinity(x)) return "Infinity";
        if (double.IsNegativeInfinity(x)) return "-Infinity";
        var negative = BitConverter.DoubleToInt64Bits(x) < 0;
        if (x == 0) return negative ? "-0" : "0";

        Shortest(Math.Abs(x), out var digits, out var scale);
        var text = new StringBuilder(32);
        if (negative) text.Append('-');
        // digits and scale mean 0.digits × 10^scale. 1e21 gives scale 22 and prints "1E+21";
        // 0.00001 gives scale -4 and prints "1E-05"; 0.0001 has scale -3 and stays "0.0001".
        if (scale > Math.Max(digits.Length, 17) || scale < -3)
        {
            // d.dddE+xx
            text.Append(digits[0]);
            if (digits.Length > 1) text.Append('.').Append(digits, 1, digits.Length - 1);
            var exponent = scale - 1;
            text.Append('E').Append(exponent < 0 ? '-' : '+');
            var magnitude = Math.Abs(exponent);
            if (magnitude < 10) text.Append('0');
            text.Append(magnitude);
        }
        else if (scale <= 0)
        {
            text.Append("0.").Append('0', -scale).Append(digits);
        }
        else if (scale >= digits.Length)
        {
            text.Append(digits).Append('0', scale - digits.Length);
        }
        else
        {
            text.Append(digits, 0, scale).Append('.').Append(digits, scale, digits.Length - scale);
        }
        return text.ToString();
    }

    /// <summary>The exact value in fixed notation with <paramref name="fraction"/>
    /// places, which must be enough for any double.</summary>
    public static string ExactFixed(double x, int fraction)
    {
        // The smallest subnormal, 2^-1074, has 1074 fraction digits.
        if (fraction < 1074) throw new ArgumentOutOfRangeException(nameof(fraction));
        Decompose(x, out var mantissa, out var exponent);
        string whole, part;
        if (exponent >= 0)
        {
            whole = (mantissa << exponent).ToString();
            part = "";
        }
        else
        {
            // m * 2^-k == m * 5^k / 10^k
            var places = -exponent;
            // Padding keeps at least one whole digit: 0.5 is mantissa 2^52 at exponent -53, giving
            // 5 then 52 zeros, padded to 54 characters, so whole is "0" and part is "5".
            var scaled = (mantissa * BigInteger.Pow(5, places)).ToString().PadLeft(places + 1, '0');
            whole = scaled.Substring(0, scaled.Length - places);
            part = scaled.Substring(scaled.Length - places).TrimEnd('0');
        }
        return new StringBuilder(whole.Length + 1 + fraction)
            .Append(x < 0 ? "-" : "").Append(whole).Append('.').Append(part).Append('0', fraction - part.Length)
            .ToString();
    }

    private static void Decompose(double x, out BigInteger mantissa, out int exponent)
    {
        // Biased exponent 0 marks a subnormal with no hidden bit. For 1.0, biased 1023 gives
        // mantissa 2^52 and exponent -52.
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

    private static void Shortest(double x, out string digits, out int scale)
    {
        Decompose(x, out var mantissa, out var exponent);
        var bits = BitConverter.DoubleToInt64Bits(x);
        // At a power of two the gap below is half the gap above.
        var unevenGaps = (bits & 0xF_FFFF_FFFF_FFFFL) == 0 && bits >> 52 > 1;
        // An even mantissa wins a tie when read back, so the interval endpoints count as inside.
        var inclusive = mantissa.IsEven;

        // Everything is scaled by 4 so both half-gaps are whole numbers.
        var value = mantissa << 2;
        // Over the shared denominator, value is x exactly and below and above are the half-gaps to
        // the neighbouring doubles.
        BigInteger below = unevenGaps ? BigInteger.One : 2;
        BigInteger above = 2;
        BigInteger denominator;
        if (exponent - 2 >= 0)
        {
            value <<= exponent - 2;
            denominator = BigInteger.One;
            below <<= exponent - 2;
            above <<= exponent - 2;
        }
        else
        {
            denominator = BigInteger.One << (2 - exponent);
        }

        // power ends with 10^(power-1) ≤ x < 10^power; the loops correct a Log10 estimate that can
        // be off by one.
        var power = (int)Math.Floor(Math.Log10(x)) + 1;
        while (Compare(value, denominator, power - 1) < 0) power--;
        while (Compare(value, denominator, power) >= 0) power++;

        // Each pass truncates x to count digits. It succeeds when rounding down or up stays within
        // a half-gap; if both do, the nearer wins, with ties going to the even quotient.
        for (var count = 1; count <= 17; count++)
        {
            var shift = power - count;
            var num = value;
            var den = denominator;
            var low = below;
            var high = above;
            if (shift >= 0)
            {
                den *= BigInteger.Pow(10, shift);
            }
            else
            {
                var factor = BigInteger.Pow(10, -shift);
                num *= factor;
                low *= factor;
                high *= factor;
            }

            var quotient = BigInteger.DivRem(num, den, out var remainder);
            var toLow = remainder.CompareTo(low);
            var toHigh = (den - remainder).CompareTo(high);
            var roundDown = toLow < 0 || toLow == 0 && inclusive;
            var roundUp = toHigh < 0 || toHigh == 0 && inclusive;
            if (!roundDown && !roundUp) continue;

            BigInteger chosen;
            if (roundDown && roundUp)
            {
                var half = (remainder * 2).CompareTo(den);
                chosen = half < 0 || half == 0 && quotient.IsEven ? quotient : quotient + 1;
            }
            else
            {
                chosen = roundDown ? quotient : quotient + 1;
            }

            var text = chosen.ToString();
            // A carry such as 99 up to 100 adds a digit and moves the point one place right.
            var place = text.Length > count ? power + 1 : power;
            digits = text.TrimEnd('0');
            if (digits.Length == 0) digits = "0";
            scale = place;
            return;
        }
        throw new InvalidOperationException("no round-trip digits within 17 places");
    }

    /// <summary>num / den against 10^power.</summary>
    private static int Compare(BigInteger num, BigInteger den, int power) =>
        power < 0
            ? (num * BigInteger.Pow(10, -power)).CompareTo(den)
            : num.CompareTo(den * BigInteger.Pow(10, power));
}
