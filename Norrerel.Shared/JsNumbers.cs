/*
 * Mimics JavaScript number and string behaviour in .NET, alongside plain data classes for clans,
 * clan depot actions and map bounds. The CatalogueData part turns JSON values and text into
 * strings and doubles the way JS String() and Number() would. JsNumbers rebuilds Math-style
 * helpers, 32-bit integer wrapping, toFixed/toString formatting, stable sorting and case mapping
 * on top of double and string. JsNumber leans on JsTrim, and ToFixed hands non-finite or huge
 * values to Str. Shared state is limited to RandomOverride, which redirects Random, and Origin,
 * the timestamp PerformanceNow measures from.
 */
namespace Norrerel.Shared;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

internal static partial class CatalogueData {
  public static string ReplaceFirst(string s, string find, string with) {
    // Ordinal search for the first match only. An empty find matches at index 0, so with is simply
    // prepended.
    int at = s.IndexOf(find, System.StringComparison.Ordinal);
    if (at >= 0) {
      return s.Substring(0, at) + with + s.Substring(at + find.Length);
    } else {
      return s;
    }
  }

  // JS'in trim'i BOM'u da atar (TS'deki .trim() ile aynı); .NET atamaz
  public static string JsTrim(string s) {
    return s.Trim().Trim('\uFEFF').Trim();
  }

  // Değer yoksa (JS'in `undefined`'ı) "undefined" metni döner
  public static string JsString(JsonElement raw) {
    switch (raw.ValueKind) {
      case JsonValueKind.String: {
        return raw.GetString() ?? "";
      }
      case JsonValueKind.Number: {
        // Raw JSON text is returned unchanged, so a number written as 1.0 stays "1.0" instead of
        // being reformatted.
        return raw.GetRawText();
      }
      case JsonValueKind.True: {
        return "true";
      }
      case JsonValueKind.False: {
        return "false";
      }
      case JsonValueKind.Null: {
        return "null";
      }
      case JsonValueKind.Array: {
        // Null and undefined items become empty strings and nested arrays recurse, so
        // [1,null,[2,3]] yields "1,,2,3".
        return string.Join(",", from item
                                in raw.EnumerateArray()
                                select (item.ValueKind == JsonValueKind.Null
                                    || item.ValueKind == JsonValueKind.Undefined ? "" : JsString(item)));
      }
      case JsonValueKind.Object: {
        return "[object Object]";
      }
      default: {
        return "undefined";
      }
    }
  }

  // JS Number(text) semantiği: baş/son boşluk atılır, boş metin 0,
  // 0x/0o/0b önekleri, Infinity; saf sayı değilse NaN.
  public static double JsNumber(string text) {
    string line = JsTrim(text);
    if (line.Length == 0) {
      return 0;
    }
    // Radix prefixes need at least one digit after them. "0x" alone skips this branch and later
    // fails the character filter, giving NaN. A signed form such as "-0x10" also ends as NaN
    // there.
    if (line.Length > 2 && line[0] == '0') {
      int radix;
      switch (line[1]) {
        case 'x':
        case 'X': {
          radix = 16;
          break;
        }
        case 'o':
        case 'O': {
          radix = 8;
          break;
        }
        case 'b':
        case 'B': {
          radix = 2;
          break;
        }
        default: {
          radix = 0;
          break;
        }
      }
      if (radix != 0) {
        double value = 0;
        for (int at = 2; at < line.Length; at++) {
          // Any non-hex character maps to 99, which is always at least the radix, so it forces
          // NaN. "0x1F" gives 1*16+15 = 31, while "0b102" stops at '2' because 2 >= 2.
          int digit = (Uri.IsHexDigit(line[at])
              ? Convert.ToInt32(line[at].ToString(), 16)
              : 99);
          if (digit >= radix) {
            return double.NaN;
          }
          value = value * radix + digit;
        }
        return value;
      }
    }
    if (line == "Infinity" || line == "+Infinity") {
      return double.PositiveInfinity;
    }
    if (line == "-Infinity") {
      return double.NegativeInfinity;
    }
    // double.Parse "NaN" gibi metinleri de kabul ederdi; yalnız sayı karakterlerine izin verilir
    foreach (char c in line) {
      // Only digits, signs, '.' and exponent letters get through, so "NaN", "1,000" and inner
      // spaces return NaN before TryParse ever sees them.
      if (!(CharPolyfill.IsAsciiDigit(c) || c == '+' || c == '-' || c == '.'
          || c == 'e' || c == 'E')) {
        return double.NaN;
      }
    }
    // Invariant culture keeps '.' as the decimal point, so "1e3" gives 1000 and ".5" gives 0.5.
    // Misplaced signs such as "+-1" fail TryParse and become NaN.
    NumberStyles styles = (NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent|NumberStyles.AllowLeadingSign);
    if (double.TryParse(line, styles, CultureInfo.InvariantCulture, out double number)) {
      return number;
    }
    return double.NaN;
  }
}

public sealed class ClanAction {
  public string Do = "";
  public string Clan;
  public string Pilot;
  public string Name;
  public string Tag;
  public string Text;
  public string Query;
}

public sealed class ClanCard {
  public string Id = "";
  public string Name = "";
  public string Tag = "";
  public string Race = "";
  public string Leader = "";
  public double Level = 1;
  public double Members;
  public double Online;
  public string Description;
  public double WarScore;
}

public sealed class ClanMemberView {
  public string PilotId = "";
  public string Name = "";
  public string Role = "member";
  public double Level;
  public bool Online;
  public string? Sector;
}

public sealed class ClanApplicationView {
  public string PilotId = "";
  public string Name = "";
  public double Level;
  public bool Online;
  public string Text = "";
}

/// <summary>Lonca içinden okunur görünüm — üyeler, başvurular, banka, savaş puanı.</summary>
public sealed class ClanView {
  public string Id = "";
  public string Name = "";
  public string Tag = "";
  public string Race = "";
  public string Description = "";
  public double Level = 1;
  public double Xp;
  public double LevelXp;
  public double NextXp;
  public double Capacity = 25;
  public double Stars;
  public double Crystal;
  public double WarScore;
  public string Role = "member";
  public List<ClanMemberView> Members = new List<ClanMemberView>();
  /// <summary>
  /// Has no initializer, so it stays null until assigned, whereas Members always starts as an empty
  /// list.
  /// </summary>
  public List<ClanApplicationView> Applications;
}

/// <summary>Depo eylemlerinin loncalara dokunan ailesi.</summary>
public sealed class DepotActionClanFound : DepotAction {
  public string Name = "";
  public string Tag = "";
  public string Text = "";

  /// <summary>
  /// Each instance passes the fixed kind string "clan-found" to the DepotAction base constructor.
  /// </summary>
  public DepotActionClanFound() : base("clan-found") {
  }
}

public sealed class DepotActionClanDonate : DepotAction {
  public double Stars;
  public double Crystal;

  public DepotActionClanDonate() : base("clan-donate") {
  }
}

/// <summary>Haritanın sınırları.</summary>
public sealed class SectorBounds {
  public double HalfX;
  public double HalfZ;
}

// JS sayı metinleri ve dizgi sıralaması
public static class JsNumbers {
  /// <summary>
  /// When set, Random returns this delegate's value instead of RandomPolyfill.Shared.NextDouble().
  /// </summary>
  public static Func<Double>? RandomOverride = null;

  public static double Round(double x) {
    if (!double.IsFinite(x)) {
      // sonsuz ve NaN küsuratta yok — ToFixed aynı durumda Str'e düşer
      return x;
    }
    double floor = Math.Floor(x);
    // Halves round toward positive infinity: 2.5 gives 3 and -2.5 gives -2, because floor is -3
    // and the difference is exactly 0.5.
    double rounded = (x - floor) >= 0.5 ? floor + 1 : floor;
    // Negative inputs that round to zero keep the sign, so -0.4 and -0.0 both return -0.0.
    if (rounded == 0 && (x < 0 || double.IsNegative(x))) {
      return -0.0; // JS −0,4 → −0 verir
    }
    return rounded;
  }

  public static double Sign(double x) {
    if (double.IsNaN(x)) {
      return double.NaN;
    }
    // Zero is returned as passed in, so -0.0 keeps its sign.
    return x > 0 ? 1 : x < 0 ? -1 : x;
  }

  // JS hypot eleman SAYISI kadar arar — üçüncü argümansız çağrı iki boyutlu
  public static double Hypot(double x, double y) {
    return HypotOf(x, y, 0, 2);
  }

  public static double Hypot(double x, double y, double z) {
    return HypotOf(x, y, z, 3);
  }

  /// <summary>
  /// count decides how many of a, b, c are read, so the two-argument form ignores c entirely.
  /// Values are divided by the largest magnitude before squaring to avoid overflow. Hypot(3,4)
  /// gives max 4, squares 0.5625+1 = 1.5625, sqrt 1.25, times 4 = 5.
  /// </summary>
  private static double HypotOf(double a, double b, double c, int count) {
    a = Math.Abs(a);
    b = Math.Abs(b);
    c = Math.Abs(c);
    double max = 0;
    bool foundNaN = false;
    for (int at = 0; at < count; at++) {
      double n = (at == 0 ? a : at == 1 ? b : c);
      if (double.IsNaN(n)) {
        foundNaN = true;
      } else if (n > max) {
        max = n;
      }
    }
    // Infinity is checked before NaN, so Hypot(Infinity, NaN) returns Infinity.
    if (double.IsPositiveInfinity(max)) {
      return double.PositiveInfinity;
    }
    if (foundNaN) {
      return double.NaN;
    }
    if (max == 0) {
      return 0;
    }
    // Kahan toplamı
    double sum = 0;
    double comp = 0;
    for (int at = 0; at < count; at++) {
      double n = (at == 0 ? a : at == 1 ? b : c);
      double div = n / max;
      // comp carries the rounding error lost in the previous addition and subtracts it from the
      // next term.
      double next = div * div - comp;
      double t = sum + next;
      comp = (t - sum) - next;
      sum = t;
    }
    return Math.Sqrt(sum) * max;
  }

  public static double Max(params double[] values) {
    double m = double.NegativeInfinity;
    // A single NaN makes the result NaN. An empty call returns -Infinity, and Min likewise returns
    // +Infinity.
    foreach (double? v in values) {
      if (double.IsNaN(v.Value)) {
        return double.NaN;
      }
      if (v > m) {
        m = v.Value;
      }
    }
    return m;
  }

  public static double Max(IEnumerable<double> values) {
    return Max(values.ToArray());
  }

  public static double Min(params double[] values) {
    double m = double.PositiveInfinity;
    foreach (double? v in values) {
      if (double.IsNaN(v.Value)) {
        return double.NaN;
      }
      if (v < m) {
        m = v.Value;
      }
    }
    return m;
  }

  public static double Min(IEnumerable<double> values) {
    return Min(values.ToArray());
  }

  public static double Random() {
    if (RandomOverride == null) {
      return RandomPolyfill.Shared.NextDouble();
    }
    return RandomOverride();
  }

  public static int ToInt32(double x) {
    if (double.IsNaN(x) || double.IsInfinity(x)) {
      return 0;
    }
    // Wraps modulo 2^32 after truncation: 4294967297 becomes 1, and -1 becomes 4294967295. The
    // uint-to-int cast then turns that into -1, and 2147483648 into -2147483648. NaN and
    // infinities give 0.
    double wrapped = Math.Truncate(x) % 4294967296.0;
    if (wrapped < 0) {
      wrapped += 4294967296.0;
    }
    return unchecked((int)(uint)wrapped);
  }

  public static uint ToUint32(double x) {
    // Reinterprets the same 32 bits, so -1 becomes 4294967295.
    return unchecked((uint)ToInt32(x));
  }

  public static int Imul(int a, int b) {
    // unchecked makes overflow wrap instead of throwing, keeping only the low 32 bits of the
    // product.
    return unchecked(a * b);
  }

  public static bool IsInteger(double x) {
    return double.IsFinite(x) && Math.Floor(x) == x;
  }

  // Sürecin başlangıç anı — PerformanceNow buna göre ölçülür
  private static readonly long Origin = Stopwatch.GetTimestamp();

  public static double Now() {
    // Wall-clock milliseconds since the Unix epoch. PerformanceNow uses the monotonic Stopwatch
    // instead.
    return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
  }

  public static double PerformanceNow() {
    return StopwatchPolyfill.GetElapsedTime(Origin).TotalMilliseconds;
  }

  public static string ToFixed(double x, int digits) {
    if (!double.IsFinite(x) || Math.Abs(x) >= 1e21) {
      return Str(x);
    }
    bool negative = x < 0;
    // Asks for far more digits than requested so that the character right after the last kept
    // digit can decide rounding.
    string exact = DoubleFormat.ExactFixed(Math.Abs(x), digits + 1080);
    int dot = exact.IndexOf('.');
    // With zero digits the dot itself is cut off, and the rounding digit is the first one after
    // it.
    int end = (digits == 0 ? dot : dot + 1 + digits);
    char[] chars = exact.Substring(0, end).ToCharArray();
    // Rounding is half-up on that single next digit. With expansion "9.995…" and digits 2, the
    // loop turns "9.99" into "0.00" by skipping the dot and carrying through each 9. at then falls
    // below 0, so "1" is prepended and the result is "10.00".
    if (exact[dot + 1 + digits] >= '5') {
      int at = chars.Length - 1;
      while (at >= 0 && (chars[at] == '.' || chars[at] == '9')) {
        if (chars[at] == '9') {
          chars[at] = '0';
        }
        at -= 1;
      }
      if (at < 0) {
        chars = ("1" + new string(chars)).ToCharArray();
      } else {
        chars[at] = (char)(chars[at] + 1);
      }
    }
    return (negative ? "-" : "") + new string(chars);
  }

  /// <summary>
  /// JS Number(d).toString() — tam sayılar onluk, diğerleri gidiş-dönüş biçiminde.
  /// </summary>
  public static string Str(double x) {
    if (double.IsNaN(x)) {
      return "NaN";
    }
    if (double.IsPositiveInfinity(x)) {
      return "Infinity";
    }
    if (double.IsNegativeInfinity(x)) {
      return "-Infinity";
    }
    if (x == 0) {
      return "0"; // −0 dahil
    }
    // Integers below 1e21 print in plain decimal through "F0"; everything else goes to
    // DoubleFormat.RoundTrip.
    if (x == Math.Floor(x) && Math.Abs(x) < 1e21) {
      return x.ToString("F0", CultureInfo.InvariantCulture);
    }
    return DoubleFormat.RoundTrip(x);
  }

  public static void SortStable<T>(List<T> list, Func<T, T, double> compare) {
    (T item, int at)[] tagged = new (T, int)[list.Count];
    for (int at = 0; at < list.Count; at += 1) {
      tagged[at] = (list[at], at);
    }
    Array.Sort(tagged, (a, b) => {
      double direction = compare(a.item, b.item); // NaN → özgün sıra korunur
      if (direction < 0) {
        return -1;
      }
      if (direction > 0) {
        return 1;
      }
      // Reached for equal items and for NaN comparer results alike, since NaN is neither below nor
      // above zero.
      return a.at.CompareTo(b.at);
    });
    for (int at = 0; at < tagged.Length; at += 1) {
      // Results are written back into the same list, so the caller's list is reordered in place.
      list[at] = tagged[at].item;
    }
  }

  public static void SortStable(List<string> list) {
    SortStable(list, (a, b) => {
      return string.CompareOrdinal(a, b); // JS'in varsayılan sort'u gibi UTF-16 birimleriyle
    });
  }

  public static int LocaleCompare(string a, string b) {
    return string.Compare(a, b, CultureInfo.InvariantCulture, CompareOptions.None);
  }

  public static string Lower(string s) {
    // Fast path: without 'İ' or 'Σ', ToLowerInvariant is used for the whole string.
    bool turkishSafe = true;
    foreach (char ch in s) {
      if (ch == 'İ' || ch == 'Σ') {
        turkishSafe = false;
        break;
      }
    }
    if (turkishSafe) {
      return s.ToLowerInvariant();
    }
    // Four extra characters of capacity leave room for output that is longer than the input, since
    // 'İ' expands to two characters.
    StringBuilder result = new StringBuilder(s.Length + 4);
    for (int at = 0; at < s.Length; at += 1) {
      char ch = s[at];
      if (ch == 'İ') {
        result.Append("i\u0307"); // U+0069 U+0307 — JS'teki gibi
      } else if (ch == 'Σ') {
        result.Append(CaseMapping.IsFinalSigma(s, at) ? 'ς' : 'σ');
      } else {
        result.Append(char.ToLowerInvariant(ch));
      }
    }
    return result.ToString();
  }

  /// <summary>
  /// String.prototype.toUpperCase'in karşılığı: özel dönüşümler CaseMapping.UpperSpecial'dan alınır.
  /// </summary>
  public static string Upper(string s) {
    bool fits = true;
    foreach (char ch in s) {
      // Only characters above 127 are checked against UpperSpecial before choosing the
      // ToUpperInvariant fast path.
      if (ch > 127 && CaseMapping.UpperSpecial.ContainsKey(ch)) {
        fits = false;
        break;
      }
    }
    if (fits) {
      return s.ToUpperInvariant();
    }
    StringBuilder result = new StringBuilder(s.Length + 4);
    string cased;
    foreach (char ch in s) {
      // Table entries may be multi-character strings, which is why a StringBuilder is used instead
      // of mapping char by char.
      if (CaseMapping.UpperSpecial.TryGetValue(ch, out cased)) {
        result.Append(cased);
      } else {
        result.Append(char.ToUpperInvariant(ch));
      }
    }
    return result.ToString();
  }
}
