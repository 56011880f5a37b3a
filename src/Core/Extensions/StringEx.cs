/*
 * Provides string helpers for file names, length limits, fixed-width and word splitting,
 * marker-based segments, number parsing and checks, and '?' escaping. Many of them return null or
 * empty input unchanged, or an empty list or the given default, instead of throwing. Number
 * parsing comes in three forms: NaarDecimal follows the current culture, NaarVasteDecimal follows
 * the shared VasteNumberFormatInfo, and NaarInt accepts plain integers only.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace DORNEFEN.Core.Extensions;

public static class StringEx
{
    /// <summary>
    /// The first alternative replaces a trailing run of dots, together with any invalid characters
    /// before it, by one '_', and the second replaces each run of invalid characters by one '_'. So
    /// "report..." becomes "report_" and "a//b" becomes "a_b". Which characters count as invalid
    /// depends on the platform.
    /// </summary>
    public static string MakeValidFileName(this string name)
    {
        if (_invalidRegStr == null)
        {
            string invalidChars = System.Text.RegularExpressions.Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars()));
            _invalidRegStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
        }

        return System.Text.RegularExpressions.Regex.Replace(name, _invalidRegStr, "_");
    }

    /// <summary>
    /// Filled on the first MakeValidFileName call and reused afterwards.
    /// </summary>
    private static string? _invalidRegStr;

    public static string? Truncate(this string value, int length)
    {
        if (string.IsNullOrEmpty(value))
            return value;

        return value.Length <= length ? value : value.Substring(0, length);
    }

    /// <summary>
    /// Cuts value into pieces of length characters and joins them with karakter, so "abcdefg", 3,
    /// "-" gives "abc-def-g", with the last piece possibly shorter.
    /// </summary>
    public static string? Separeer(this string value, int length, string karakter)
    {
        if (string.IsNullOrEmpty(value))
            return value;

        if (value.Length <= length)
            return value;

        var result = new List<string>();
        result.Add(value.Substring(0, length));

        while (value.Length > length)
        {
            value = value.Substring(length);
            result.Add(value.Substring(0, length <= value.Length ? length : value.Length));
        }

        return string.Join(karakter, result);
    }

    /// <summary>
    /// Splits een string; met een maximale aantal van de string (stringLength) verdeeld over het aantal array elementen (arraylength)
    /// De eventuele spatie aan het begin of einde wordt verwijderd
    /// </summary>
    public static string[] Separeer(this string value, int stringLength, int arrayLength)
    {
        // Wraps the trimmed text into at most arrayLength lines of at most stringLength
        // characters, leaving unused entries null and dropping text past the last line. A line
        // breaks at a space at index stringLength, or else at the nearest space up to 15 positions
        // back, and that space is removed; failing both, it is cut hard with no character lost.
        value = value.Trim();

        var result = new string[arrayLength];

        if (string.IsNullOrEmpty(value))
            return result;

        int i = 0;
        while (!string.IsNullOrEmpty(value) && i < arrayLength)
        {
            if ((value.Length <= stringLength) || (value[stringLength] == ' '))   //dan is alles klaar of netjes afgekapt
            {
                result[i] = value.Substring(0, (value.Length <= stringLength ? value.Length : stringLength));
                if (value.Length <= stringLength)
                    value = "";
                else
                {
                    value = value.Substring(stringLength + 1);
                }
            }
            else
            {
                // With stringLength 8 and arrayLength 2, "hello world foo" has 'r' at index 8, and
                // searching back finds the space at 5, giving "hello". Then "world foo" gives
                // "world", and "foo" is dropped.
                int n = stringLength;
                while (n > Math.Max(0, stringLength - 15) && value[n] != ' ')
                    n--;

                if (value[n] == ' ')
                {
                    result[i] = value.Substring(0, n);
                    value = value.Substring(n + 1);
                }
                else
                {
                    result[i] = value.Substring(0, stringLength);
                    value = value.Substring(stringLength);
                }
            }
            i++;
        }

        return result;
    }

    /// <summary>
    /// Beginnend vanaf "de eerste voorkomende schrijfwijze van segment", zolang:
    /// - de eerste voorkomende schrijfwijze van segment voorkomt
    /// haalt alle gevonden string op t/m net voor de eerste voorkomende schrijfwijze van iedere mogelijke toestemde "end"
    /// </summary>
    /// <returns>Bij niet geldig een lege list van string, anders de gevonden segmenten</returns>
    public static List<string> GetSegments(this string tekst, string segment, string[] end)
    {
        var result = new List<string>();

        if (string.IsNullOrEmpty(tekst) || tekst.IndexOf(segment) == -1)
            return result;

        // The end markers are tried in array order, and the first one found anywhere wins, not the
        // one nearest the segment. For example, "xA1A2Ey" with segment "A" and end ["E"] is cut to
        // "A1A2" and gives ["A1", "A2"].
        int eind = -1;
        int n = 0;
        while (eind == -1 && n < end.Length)
        {
            eind = tekst.IndexOf(end[n]);
            n++;
        }
        if (eind == -1)
            return result;

        tekst = tekst.Substring(tekst.IndexOf(segment), eind - tekst.IndexOf(segment));

        return GetSegments(tekst, segment);
    }

    public static List<string> GetSegments(this string tekst, string segment)
    {
        var result = new List<string>();

        if (string.IsNullOrEmpty(tekst) || tekst.IndexOf(segment) == -1)
            return result;

        while (!string.IsNullOrEmpty(tekst))
        {
            // Searching from index 1 stops a piece from matching its own leading segment. Text
            // before the first occurrence becomes a piece of its own, so "xA1A2" gives ["x", "A1",
            // "A2"].
            int n = tekst.IndexOf(segment, 1);

            if (n == -1)     //dan is de rest van de string het resultaat (en tevens einde)
            {
                result.Add(tekst);
                tekst = "";
            }
            else
            {
                result.Add(tekst.Substring(0, n));
                tekst = tekst.Substring(n);
            }
        }

        return result;
    }

    public static List<string> SplitBySemicolon(this string? lines)
    {
        if (string.IsNullOrEmpty(lines))
            return new List<string>();

        // "a;;b;" gives ["a", "b"].
        return lines.Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    public static List<string> GetSegment(this string? lines, string segment)
    {
        if (string.IsNullOrEmpty(lines))
            return new List<string>();

        return lines.Split(Environment.NewLine).ToList().GetSegment(segment);
    }

    /// <summary>
    /// Takes the first line that starts with segment, trims every trailing apostrophe and splits on
    /// both '+' and ':' into one flat list, keeping empty entries: "NAD+BY+123::9'" gives ["NAD",
    /// "BY", "123", "", "9"].
    /// </summary>
    public static List<string> GetSegment(this List<string> lines, string segment)
    {
        if (!lines.Any(l => l.StartsWith(segment)))
            return new List<string>();

        string regel = lines.First(l => l.StartsWith(segment));
        //we nemen aan dat de laatste regel eindigt met '
        regel = regel.TrimEnd('\'');

        return regel.Split(new[] { "+", ":" }, StringSplitOptions.None).ToList();
    }

    /// <summary>
    /// A start at or past the end, or a length below 1, returns the whole input. Otherwise length
    /// is clipped to what remains, so "abcdef", 4, 10 gives "ef".
    /// </summary>
    public static string? DeelString(this string? value, int start, int length)
    {
        if (string.IsNullOrEmpty(value) || length < 1 || start >= value.Length)
            return value;

        return value.Substring(start, Math.Min(length, value.Length - start));
    }

    public static string? DeelString(this string? value, int start)
    {
        if (string.IsNullOrEmpty(value) || start >= value.Length)
            return value;

        return value.Substring(start);
    }

    /// <summary>
    /// Zet de string om naar een decimal.
    /// WEL rekening houdend met de huidige culture
    /// </summary>
    public static decimal NaarDecimal(this string? value, decimal standaard = 0)
    {
        if (string.IsNullOrEmpty(value))
            return standaard;

        if (decimal.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out decimal d))
            return d;

        return standaard;
    }

    /// <summary>
    /// Ignores the machine culture, so "1234,56" gives 1234.56, and any failure gives 0.
    /// </summary>
    public static decimal NaarVasteDecimal(this string? value)
    {
        if (string.IsNullOrEmpty(value))
            return decimal.Zero;

        if (decimal.TryParse(value, System.Globalization.NumberStyles.Any, VasteNumberFormatInfo, out decimal d))
            return d;

        return decimal.Zero;
    }

    public static int NaarInt(this string? value, int standaard = 0)
    {
        if (string.IsNullOrEmpty(value))
            return standaard;

        // Uses integer style only, so "12.5" and "1.000" yield standaard, unlike the object
        // overload.
        if (int.TryParse(value, out int i))
            return i;

        return standaard;
    }

    public static string? AfkappenMetKarakters(this string? value, int maxLengte, char karakter = '.', int aantalKarakters = 2)
    {
        if (string.IsNullOrEmpty(value))
            return value;

        if (value.Length <= maxLengte)
            return value;

        // The result is exactly maxLengte long: "Amsterdam", 6 gives "Amst..".
        return value.Truncate(maxLengte - aantalKarakters) + new string(karakter, aantalKarakters);
    }

    /// <summary>
    /// Controleert of de string een geldig getal is
    /// </summary>
    public static bool IsNumber(this string value)
    {
        // A value passes only with digits, '.' and '-' alone, no two dots or two minus signs with
        // only digits between them, and a match of a pattern that must end in a digit. So "-12.5"
        // passes, while "12.", "12,5" and "" fail.
        Regex objNotNumberPattern = new Regex("[^0-9.-]");
        Regex objTwoDotPattern = new Regex("[0-9]*[.][0-9]*[.][0-9]*");
        Regex objTwoMinusPattern = new Regex("[0-9]*[-][0-9]*[-][0-9]*");

        string strValidRealPattern = "^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
        string strValidIntegerPattern = "^([-]|[0-9])[0-9]*$";

        Regex objNumberPattern = new Regex("(" + strValidRealPattern + ")|(" + strValidIntegerPattern + ")");

        return !objNotNumberPattern.IsMatch(value) && !objTwoDotPattern.IsMatch(value) && !objTwoMinusPattern.IsMatch(value) && objNumberPattern.IsMatch(value);
    }

    public static bool IsGln(this string value)
    {
        if (string.IsNullOrEmpty(value) || value.Length != 13)
            return false;

        // True for exactly 13 characters that long.TryParse accepts.
        if (long.TryParse(value, out _))
        {
            return true;
        }

        return false;
    }

    public static bool IsNumeric(this string s)
    {
        // Digits, '.', ',' and '-' may appear in any number and order, so "1-,2" passes, and an
        // empty string returns true.
        foreach (char c in s)
        {
            // Controleer of het teken een cijfer is
            if (!char.IsDigit(c))
            {
                // Als het teken geen cijfer is, controleer dan op een decimaal teken of negatief teken
                if (c != '.' && c != ',' && c != '-')
                {
                    return false;
                }
            }
        }
        return true;
    }

    public static string? ToTitleCase(this string s)
    {
        // TextInfo.ToTitleCase leaves words in all capitals unchanged: "hello WORLD" gives "Hello
        // WORLD".
        return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s);
    }

    public static string EDIEscape(this string s)
    {
        // '?' is doubled first so that later escapes are not escaped again, so "a+b?" gives
        // "a?+b??". A null string returns null.
        return s?.Replace("?", "??")
                 .Replace("+", "?+")
                 .Replace(":", "?:")
                 .Replace("*", "?*")
                 .Replace("'", "?'");
    }


    /// <summary>
    /// Verwijder alle vorm van whitespace, space, tab enz ttz
    /// </summary>
    public static string WithoutWhiteSpace(this string input)
    {
        return Regex.Replace(input, @"\s", string.Empty);
    }

    /// <summary>
    /// Every NaarVasteDecimal call reads this shared instance, so changing it changes their
    /// parsing. NumberDecimalDigits affects only formatting.
    /// </summary>
    public static NumberFormatInfo VasteNumberFormatInfo = new NumberFormatInfo() { NumberDecimalDigits = 2, NumberDecimalSeparator = ",", NumberGroupSeparator = "" };
}
