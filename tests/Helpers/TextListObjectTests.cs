/*
 * Tests a wide set of string, object, list and comparer extensions, mostly through one-line
 * asserts that pin down edge behaviour. It covers wrapping text into fixed-width lines, cutting
 * EDI-style segments, and property access and method calls by name that give defaults instead of
 * throwing. It also covers moving list elements, filtering by a hashed key list, natural-order
 * comparison, a list reached by key and by position, Guid lists as quoted strings, and running
 * async code synchronously.
 */
using System.Globalization;
using DORNEFEN.Core.Extensions;
using DORNEFEN.Core.Helpers;
using DORNEFEN.Extensions;
using Microsoft.Extensions.Primitives;
using Xunit;

namespace DORNEFEN.Tests.Helpers;

public class TextListObjectTests
{
    /// <summary>
    /// Gives the reflection helpers public properties and overloaded methods to find by name.
    /// </summary>
    public class Artikel
    {
        public string Code { get; set; }
        public decimal Prijs { get; set; }
        public void Zet(object waarde) => Code = waarde.ToString();
        public void Zet(object a, object b) => Code = "twee";
        public void Wis() => Code = "leeg";
        public int Som(int a, int b) => a + b;
    }

    private class Lijst : HashList { }

    [Fact]
    public void HelpersWorkTogether()
    {
        // At most 10 characters per line and 3 lines, broken at spaces; "wonderful" fits on a line
        // of its own.
        var regels = "hello wonderful world".Separeer(10, 3);
        Assert.Equal(new[] { "hello", "wonderful", "world" }, regels);
        var artikel = new Artikel();
        // The name matches whatever its case, and the text is converted to the decimal property
        // type.
        Assert.True(artikel.SetPropertyValue("prijs", "1.5"));
        Assert.Equal(1.5m, artikel.GetPropertyValue<decimal>("PRIJS"));
        // Digit runs compare as numbers, so a2 sorts before a10.
        Assert.Equal(new[] { "A2", "a10", "b1" }, new[] { "b1", "a10", "A2" }.OrderByMember(s => s.ToLower()).ToArray());
        // Each item is wrapped in quotes with inner quotes doubled.
        Assert.Equal("'a''b','c'", new List<string> { "a'b", "c" }.ToQuotedString());
        Assert.Equal(new List<string> { "@prijs", "@kg2" }, GetVariables.Parse("@prijs * 1.1 + @kg2"));
        // Counting from 1, as in spreadsheet columns: 1 is A, 26 is Z, 27 is AA.
        Assert.Equal("AA", 27.NaarLetters());
    }

    [Fact]
    public void StringRules()
    {
        // The separator goes after every 3 characters, not at the end.
        Assert.Equal("abc-def-g", "abcdefg".Separeer(3, "-"));
        Assert.Equal(new[] { "abcdefghij", "klmnopqrst", null }, "abcdefghijklmnopqrst".Separeer(10, 3)); // no space: cut
        Assert.Equal(new[] { "abc", "def" }, "abc def ghi".Separeer(3, 2)); // cut at the space, which is dropped
        // Each segment runs from one marker to the next.
        Assert.Equal(new List<string> { "A1", "A2", "A3" }, "A1A2A3".GetSegments("A"));
        // Text before the first marker is dropped, and the first end marker found stops the
        // cutting.
        Assert.Equal(new List<string> { "A1", "A2" }, "xA1A2END A3".GetSegments("A", new[] { "NONE", "END" }));
        // With none of the end markers in the text, nothing comes back.
        Assert.Empty("A1".GetSegments("A", new[] { "END" }));
        // The named segment is split on '+' and ':' up to the apostrophe that ends it.
        Assert.Equal(new List<string> { "NAD", "BY", "123", "9" }, ("UNH+1" + Environment.NewLine + "NAD+BY+123:9'").GetSegment("NAD"));
        // Start and length, clipped at the end of the text; a start past the end returns the whole
        // text.
        Assert.Equal("cd", "abcdef".DeelString(2, 2));
        Assert.Equal("ef", "abcdef".DeelString(4, 10));
        Assert.Equal("abc", "abc".DeelString(5, 1));
        // The two dots count within the length of 6.
        Assert.Equal("abcd..", "abcdefgh".AfkappenMetKarakters(6));
        // '?' is doubled and '+' gets a '?' before it.
        Assert.Equal("a?+b??", "a+b?".EDIEscape());
        Assert.Equal("a_b_", "a/b.".MakeValidFileName());
        Assert.Equal(12.50m, "12,50".NaarVasteDecimal());
        // Unparseable text gives the fallback 7.
        Assert.Equal(7, "x".NaarInt(7));
        // Empty pieces between semicolons are dropped.
        Assert.Equal(new List<string> { "a", "b" }, "a;;b".SplitBySemicolon());
        Assert.Equal("ab", " a\tb\n".WithoutWhiteSpace());
    }

    [Fact]
    public void ObjectRules()
    {
        var nl = CultureInfo.CurrentCulture;
        // The conversions follow the current culture, so nl-NL makes ',' the decimal separator;
        // the finally block puts the culture back.
        CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
        try
        {
            // The percent sign is stripped before parsing.
            Assert.Equal(12.5m, ((object)"12,5%").NaarDecimal(0m));
            Assert.Equal(3m, DBNull.Value.NaarDecimal(3m));
            Assert.Null(DBNull.Value.NaarDecimalNullable());
            Assert.Equal(2.5, ((object)2.5f).NaarDouble());
            // "3,5" is no whole number, so the fallback 4 comes back rather than a rounded value.
            Assert.Equal(4, ((object)"3,5").NaarInt(4));
        }
        finally { CultureInfo.CurrentCulture = nl; }

        var a = new Artikel();
        a.InvokeMethod("Wis");
        Assert.Equal("leeg", a.Code);
        // One argument picks the one-parameter Zet overload.
        a.InvokeMethod("Zet", 5);
        Assert.Equal("5", a.Code);
        Assert.Equal(5, a.InvokeMethod<int>("Som", 2, 3));
        // An unknown method name gives default(int) rather than an exception.
        Assert.Equal(0, a.InvokeMethod<int>("Bestaat niet"));
        // With true, "code" no longer finds Code, which the other helpers match whatever its case.
        Assert.False(a.HasProperty("code", true));
        Assert.Equal("x", a.GetPropertyValue("Onbekend", "x"));
        // The stored decimal is not a string, so the fallback comes back.
        Assert.Equal("d", a.GetPropertyValue("Prijs", "d")); // wrong type: default
        Assert.True(a.SetPropertyValue("code", (object)"K1"));
        Assert.Equal("K1", a.Code);
        // Unconvertible text fails with false in both the object and the string overload.
        Assert.False(a.SetPropertyValue("Prijs", (object)"geen getal"));
        Assert.False(a.SetPropertyValue("Prijs", "geen getal"));
        Assert.Equal(2m, DecimalHelper.VanObject(2m));
        // An int is not taken as a decimal; the fallback comes back.
        Assert.Equal(1m, DecimalHelper.VanObject(2, 1m));
    }

    [Fact]
    public void ListAndDictionaryRules()
    {
        var l = new List<string> { "a", "b", "c", "d" };
        // "a" is taken from 0 and put back at 2: b c a d.
        l.MoveElement(0, 2);
        Assert.Equal("bcad", string.Concat(l));
        // The last element moves to the front.
        l.MoveElement(3, 0);
        Assert.Equal("dbca", string.Concat(l));
        l.MoveElementUp(1);
        // Up swaps index 1 with index 0, giving bdca; Down on the last index leaves it there.
        l.MoveElementDown(3);
        Assert.Equal("bdca", string.Concat(l));
        Assert.Equal("''", new List<string>().ToQuotedString());
        // The result keeps the list's own order, c before a, not that of the key list.
        Assert.Equal(new List<string> { "c", "a" }, l.WhereContainsByHash(s => s, new List<string> { "a", "c" }));
        Assert.Equal(new List<string> { "b", "d" }, l.WhereNotContainsByHash(s => s, new List<string> { "a", "c" }));
        // The binding list wraps l, so adding to it grows l.
        var b = l.ToBindingList();
        b.Add("e");
        Assert.Equal(5, l.Count);

        var query = new Dictionary<string, StringValues> { ["k"] = new StringValues(new[] { "1", "2" }) };
        // Several values are joined with commas; a missing key gives the default.
        Assert.Equal("1,2", query.Waarde("k"));
        Assert.Equal("-", query.Waarde("x", "-"));
        var d = new Dictionary<string, int> { ["a"] = 1 };
        Assert.True(d.GetWaarde("a", out var v) && v == 1);
        // A null key gives false instead of throwing.
        Assert.False(d.GetWaarde(null, out _));

        Assert.Equal("Friday", DayOfWeek.Friday.ToEnumString());
        Assert.Equal(DayOfWeek.Friday, "Friday".ToEnum<DayOfWeek>());
        Assert.Equal("", 0.NaarLetters());
        // False counts from 0, so 0 is A.
        Assert.Equal("A", 0.NaarLetters(false));
        Assert.Equal("AAA", 53.NaarLettersDubbel());
        Assert.Equal("B", 1.NaarLettersDubbel(false));
    }

    [Fact]
    public void ComparersListsAndAsync()
    {
        var c = new AlphanumStringComparator();
        // Digit runs compare as numbers; on equal numbers the rest decides, and a prefix sorts
        // first.
        Assert.True(c.Compare("x9", "x10") < 0);
        Assert.True(c.Compare("x10b", "x10a") > 0);
        Assert.True(c.Compare("a1", "a1b") < 0);
        Assert.Equal("x10", AlphanumStringComparator.Hoogste("x9", "x10"));
        Assert.True(new AlphanumComparator().Compare(2m, 10m) < 0);
        Assert.True(new AlphanumComparator<DateTime>().Compare(DateTime.MaxValue, DateTime.MinValue) > 0);

        // Reachable by key and by position: removing "a" shifts "b" to 0, and setting by key
        // replaces the value in place.
        var h = new Lijst { { "a", 1 }, { "b", 2 } };
        Assert.Equal(2, h[1]);
        h.Remove("a");
        Assert.Equal(2, h[0]);
        h["b"] = 3;
        Assert.Equal(3, h[0]);

        var ids = new List<Guid> { Guid.NewGuid(), Guid.NewGuid() };
        Assert.Equal(ids, GuidList.QuotedStringToGuidList(GuidList.GuidListToQuotedString(ids)));
        // Empty quoted entries are skipped.
        Assert.Equal(ids.Take(1), GuidList.QuotedStringToGuidList("'','" + ids[0] + "'"));
        // A null list becomes a string that parses back to no Guids.
        Assert.Empty(GuidList.QuotedStringToGuidList(GuidList.GuidListToQuotedString(null)));
        // True makes an empty list yield the empty Guid, so the quoted string is never empty.
        Assert.Equal($"'{Guid.Empty}'", GuidList.GuidListToQuotedString(new List<Guid>(), true));

        Assert.Empty(GetVariables.Parse("1 + 2"));
        Assert.Equal(new List<string> { "@a" }, GetVariables.Parse("@a"));

        // RunSync waits past the Task.Yield continuation and returns the task's result.
        Assert.Equal(4, AsyncHelper.RunSync(async () => { await Task.Yield(); return 4; }));
        // A token that is already cancelled throws even though the task has finished.
        Assert.ThrowsAny<OperationCanceledException>(() => AsyncHelper.RunSync(() => Task.FromResult(4), new CancellationToken(true)));
        var gedaan = false;
        // The non-generic overload waits too: gedaan is set before it returns.
        AsyncHelper.RunSync(async () => { await Task.Delay(1); gedaan = true; });
        Assert.True(gedaan);
        var som = 0;
        new[] { 1, 2, 3 }.ForEach(i => som += i);
        Assert.Equal(6, som);
    }
}
