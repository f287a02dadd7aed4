/*
 * Decides whether a sigma at a given index counts as word-final, and holds the one-to-many
 * uppercase mappings in UpperSpecial. IsFinalSigma looks back from the index and then forward,
 * skipping characters that IsCaseIgnorable accepts. It needs a cased letter before the sigma and
 * none after it. IsCased and IsCaseIgnorable classify single UTF-16 chars, so surrogate pairs are
 * judged by their halves.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Norrerel.Shared;

/// <summary>Las dos particularidades de la capitalización que el motor web aplica y .NET no.</summary>
internal static class CaseMapping
{
	/// <summary>
	/// The character at `at` is never read, only its neighbours. For "ΟΔΟΣ." at index 3, the
	/// look-back finds Ο, and the look-forward skips '.' and runs off the end, so the result is
	/// true. For "ΟΣΑ" at index 1, Α follows, so the result is false.
	/// </summary>
	public static bool IsFinalSigma(string s, int at)
	{
		// ¿Hay una letra con caso antes de la sigma, saltando lo ignorable?
		int b = at - 1;
		while (b >= 0 && IsCaseIgnorable(s[b]))
		{
			b--;
		}
		// A sigma at the very start, or preceded only by ignorable characters or by an uncased
		// one, is never final.
		if (b < 0 || !IsCased(s[b]))
		{
			return false;
		}
		// ¿Y detrás no hay ninguna?
		int a = at + 1;
		while (a < s.Length && IsCaseIgnorable(s[a]))
		{
			a++;
		}
		// Running off the end of the string counts as having no cased letter after the sigma.
		return a >= s.Length || !IsCased(s[a]);
	}

	private static bool IsCased(char c)
	{
		// Only the upper, lower and title letter categories count as cased, so OtherLetter and
		// ModifierLetter characters return false here.
		switch (CharUnicodeInfo.GetUnicodeCategory(c))
		{
			case UnicodeCategory.UppercaseLetter:
			case UnicodeCategory.LowercaseLetter:
			case UnicodeCategory.TitlecaseLetter:
				return true;
			default:
				return false;
		}
	}

	// Las mayúsculas especiales de Unicode que pasan de un carácter a varios.
	public static readonly System.Collections.Generic.Dictionary<char, string> UpperSpecial = new System.Collections.Generic.Dictionary<char, string>
	{
		{ 'ß', "SS" },
		{ 'ı', "I" },
		{ 'ŉ', "ʼN" },
		{ 'ſ', "S" },
		{ 'ǰ', "J̌" },
		{ 'ΐ', "Ϊ́" },
		{ 'ΰ', "Ϋ́" },
		{ 'և', "ԵՒ" },
		{ 'ẖ', "H̱" },
		{ 'ẗ', "T̈" },
		{ 'ẘ', "W̊" },
		{ 'ẙ', "Y̊" },
		{ 'ẚ', "Aʾ" },
		{ 'ὐ', "Υ̓" },
		{ 'ὒ', "Υ̓̀" },
		{ 'ὔ', "Υ̓́" },
		{ 'ὖ', "Υ̓͂" },
		{ 'ᾀ', "ἈΙ" },
		{ 'ᾁ', "ἉΙ" },
		{ 'ᾂ', "ἊΙ" },
		{ 'ᾃ', "ἋΙ" },
		{ 'ᾄ', "ἌΙ" },
		{ 'ᾅ', "ἍΙ" },
		{ 'ᾆ', "ἎΙ" },
		{ 'ᾇ', "ἏΙ" },
		{ 'ᾈ', "ἈΙ" },
		{ 'ᾉ', "ἉΙ" },
		{ 'ᾊ', "ἊΙ" },
		{ 'ᾋ', "ἋΙ" },
		{ 'ᾌ', "ἌΙ" },
		{ 'ᾍ', "ἍΙ" },
		{ 'ᾎ', "ἎΙ" },
		{ 'ᾏ', "ἏΙ" },
		{ 'ᾐ', "ἨΙ" },
		{ 'ᾑ', "ἩΙ" },
		{ 'ᾒ', "ἪΙ" },
		{ 'ᾓ', "ἫΙ" },
		{ 'ᾔ', "ἬΙ" },
		{ 'ᾕ', "ἭΙ" },
		{ 'ᾖ', "ἮΙ" },
		{ 'ᾗ', "ἯΙ" },
		{ 'ᾘ', "ἨΙ" },
		{ 'ᾙ', "ἩΙ" },
		{ 'ᾚ', "ἪΙ" },
		{ 'ᾛ', "ἫΙ" },
		{ 'ᾜ', "ἬΙ" },
		{ 'ᾝ', "ἭΙ" },
		{ 'ᾞ', "ἮΙ" },
		{ 'ᾟ', "ἯΙ" },
		{ 'ᾠ', "ὨΙ" },
		{ 'ᾡ', "ὩΙ" },
		{ 'ᾢ', "ὪΙ" },
		{ 'ᾣ', "ὫΙ" },
		{ 'ᾤ', "ὬΙ" },
		{ 'ᾥ', "ὭΙ" },
		{ 'ᾦ', "ὮΙ" },
		{ 'ᾧ', "ὯΙ" },
		{ 'ᾨ', "ὨΙ" },
		{ 'ᾩ', "ὩΙ" },
		{ 'ᾪ', "ὪΙ" },
		{ 'ᾫ', "ὫΙ" },
		{ 'ᾬ', "ὬΙ" },
		{ 'ᾭ', "ὭΙ" },
		{ 'ᾮ', "ὮΙ" },
		{ 'ᾯ', "ὯΙ" },
		{ 'ᾲ', "ᾺΙ" },
		{ 'ᾳ', "ΑΙ" },
		{ 'ᾴ', "ΆΙ" },
		{ 'ᾶ', "Α͂" },
		{ 'ᾷ', "Α͂Ι" },
		{ 'ᾼ', "ΑΙ" },
		{ 'ῂ', "ῊΙ" },
		{ 'ῃ', "ΗΙ" },
		{ 'ῄ', "ΉΙ" },
		{ 'ῆ', "Η͂" },
		{ 'ῇ', "Η͂Ι" },
		{ 'ῌ', "ΗΙ" },
		{ 'ῒ', "Ϊ̀" },
		{ 'ΐ', "Ϊ́" },
		{ 'ῖ', "Ι͂" },
		{ 'ῗ', "Ϊ͂" },
		{ 'ῢ', "Ϋ̀" },
		{ 'ΰ', "Ϋ́" },
		{ 'ῤ', "Ρ̓" },
		{ 'ῦ', "Υ͂" },
		{ 'ῧ', "Ϋ͂" },
		{ 'ῲ', "ῺΙ" },
		{ 'ῳ', "ΩΙ" },
		{ 'ῴ', "ΏΙ" },
		{ 'ῶ', "Ω͂" },
		{ 'ῷ', "Ω͂Ι" },
		{ 'ῼ', "ΩΙ" },
		{ 'ﬀ', "FF" },
		{ 'ﬁ', "FI" },
		{ 'ﬂ', "FL" },
		{ 'ﬃ', "FFI" },
		{ 'ﬄ', "FFL" },
		{ 'ﬅ', "ST" },
		{ 'ﬆ', "ST" },
		{ 'ﬓ', "ՄՆ" },
		{ 'ﬔ', "ՄԵ" },
		{ 'ﬕ', "ՄԻ" },
		{ 'ﬖ', "ՎՆ" },
		{ 'ﬗ', "ՄԽ" }
	};

	// Lo que se salta al buscar las letras vecinas de una Σ final.
	private static bool IsCaseIgnorable(char c)
	{
		// The listed punctuation marks are accepted before any category lookup. They include the
		// apostrophes, periods and colons, plus their full-width and small forms.
		switch (c)
		{
			case '\'':
			case '.':
			case ':':
			case '^':
			case '`':
			case '·':
			case '״':
			case '‘':
			case '’':
			case '․':
			case '‧':
			case '︓':
			case '﹒':
			case '﹕':
			case '＇':
			case '．':
			case '：':
				return true;
			default:
				// Everything else is ignorable only by category: combining and enclosing marks,
				// format characters, and modifier symbols or letters.
				switch (CharUnicodeInfo.GetUnicodeCategory(c))
				{
					case UnicodeCategory.NonSpacingMark:
					case UnicodeCategory.EnclosingMark:
					case UnicodeCategory.Format:
					case UnicodeCategory.ModifierSymbol:
					case UnicodeCategory.ModifierLetter:
						return true;
					default:
						return false;
				}
		}
	}
}
