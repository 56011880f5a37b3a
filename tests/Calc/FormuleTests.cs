using System.Resources;
using DORNEFEN.Calc.PrijsBerekeningen;
using DORNEFEN.Core;
using DORNEFEN.Interfaces;
using Xunit;

namespace DORNEFEN.Tests.Calc;

/// <summary>The keyword texts a caller's resources give, per language (NL, DE, EN).</summary>
internal sealed class TestTaal : ITaal
{
    private static readonly Dictionary<string, string[]> Words = new()
    {
        ["S03215"] = ["Verkoopprijs", "Verkaufspreis", "Sales price"],
        ["S03214"] = ["Inkoopprijs", "Einkaufspreis", "PurchasePrice"],
        ["S00101"] = ["Inkoop Commissie", "Einkaufs Provision", "Purchase Commission"],
        ["S01078"] = ["Kostprijs", "Selbstkosten", "Cost Price"],
        ["S00057"] = ["Opslag", "Aufschlag", "Markup"],
        ["S04134"] = ["Verkoopprijs 1", "Verkaufspreis 1", "Sales price 1"],
        ["S04976"] = ["Verkoopprijs 2", "Verkaufspreis 2", "SalesPrice 2"],
        ["S05110"] = ["Verkoopprijs 3", "Verkaufspreis 3", "SalesPrice 3"],
        ["S00099"] = ["Prijs", "Preis", "Price"],
    };

    public static string Get(string id, string taal) => Words[id][Array.IndexOf(["NL", "DE", "EN"], taal)];

    public string GetString(string ID, string Taal) => Get(ID, Taal);
}

internal sealed class TestResources(string taal) : ResourceManager
{
    public override string GetString(string name) => TestTaal.Get(name, taal);
}

public class FormuleTests : IDisposable
{
    private readonly TestTaal _taal = new();

    // Passing a taal replaces the static language source of FormuleBerekening and FormuleVertaling;
    // this puts the default TaalRenmerex back in both.
    public void Dispose() => _ = new FormuleBerekening(new TaalRenmerex());

    [Fact]
    public void TranslatesNlToDeToEnAndBack()
    {
        const string nl = "AfrondenBoven(@Kostprijs * (100 + @Opslag1) / 100 + Inkoopprijs, 0.05) - @Verkoopprijs2";
        var de = new FormuleVertaling(nl, _taal).FormuleDE;
        Assert.Equal("AfrondenBoven(@Selbstkosten * (100 + @Aufschlag1) / 100 + Einkaufspreis, 0.05) - @Verkaufspreis2", de);

        var vanDe = new FormuleVertaling(de, _taal);
        Assert.True(vanDe.IsDE);
        Assert.False(vanDe.IsNL);
        Assert.Equal("AfrondenBoven(@CostPrice * (100 + @Markup1) / 100 + PurchasePrice, 0.05) - @SalesPrice2", vanDe.FormuleEN);

        var vanEn = new FormuleVertaling(_taal) { Formule = vanDe.FormuleEN };
        Assert.True(vanEn.IsEN);
        Assert.Equal(nl, vanEn.FormuleNL);
        Assert.Equal(de, vanEn.FormuleDE);

        // "@Verkoopprijs1" holds "Verkoopprijs"; "Sales price" keeps its space, "@Salesprice1" does not.
        var en = new FormuleVertaling("@Verkoopprijs1 * 2 + Verkoopprijs", _taal).FormuleEN;
        Assert.Equal("@Salesprice1 * 2 + Sales price", en);
        Assert.Equal("@Verkoopprijs1 * 2 + Verkoopprijs", new FormuleVertaling(en, _taal).FormuleNL);
    }

    [Fact]
    public void DefaultTaalReadsTheResourcesTheCallerHandsIn()
    {
        var (nl, de, en) = (sGlobals.gm_resStringsNL, sGlobals.gm_resStringsDE, sGlobals.gm_resStringsEN);
        try
        {
            sGlobals.gm_resStringsNL = new TestResources("NL");
            sGlobals.gm_resStringsDE = new TestResources("DE");
            sGlobals.gm_resStringsEN = new TestResources("EN");
            Assert.Equal("@Kostprijs * 2 + @InkoopCommissie", new FormuleVertaling("@CostPrice * 2 + @EinkaufsProvision").FormuleNL);
            var calc = new FormuleBerekening("@Preis * 2", [new("@Prijs", 1.25)]);
            Assert.Equal(2.5m, calc.Calculate());
        }
        finally
        {
            (sGlobals.gm_resStringsNL, sGlobals.gm_resStringsDE, sGlobals.gm_resStringsEN) = (nl, de, en);
        }
    }

    [Theory]
    // An unknown word: the position where each run of invalid characters starts.
    [InlineData("@Kostprijs * marge + 2 / korting", null, false, true, false, "13,25", "marge|korting")]
    // The same words handed in as user variables; the trial evaluation runs (korting's trial value is 0).
    [InlineData("@Kostprijs * marge + korting / 2", "marge,korting", true, true, true, "", "")]
    // German keywords of a German formula; a missing bracket; both checks run.
    [InlineData("(@Selbstkosten * 2", null, false, false, true, "", "")]
    // Mixed NL and DE is no language of its own: it is checked against the English words.
    [InlineData("@Selbstkosten * @Kostprijs", null, false, true, false, "0,16", "@Selbstkosten|@Kostprijs")]
    // A keyword that holds another ("Verkoopprijs", "Inkoopprijs") is masked as a whole.
    [InlineData("@Verkoopprijs1 * 0.9 + @Inkoopprijs", "@Inkoopprijs", true, true, true, "", "")]
    // Known words that do not evaluate: the trial evaluation fails.
    [InlineData("@Kostprijs * / 2", null, false, true, true, "", "")]
    public void ValidatesBracketsAndKnownWords(string formule, string vars, bool ok, bool braces, bool words, string positions, string invalid)
    {
        var v = new FormuleValidatie(formule, vars?.Split(',').ToList(), _taal);
        Assert.Equal((ok, braces, words, ok), (v.IsOK, v.BraceMatchOK, v.KeywordsOK, v.EvalOK));
        Assert.Equal(positions, string.Join(",", v.ErrorPositions));
        Assert.Equal(invalid, string.Join("|", v.InvalidStrings));
    }

    [Theory]
    // A German formula with parameters and AfrondenBoven to 0.05: 10.5 * 1.17 = 12.285 -> 12.30.
    [InlineData("AfrondenBoven(@Selbstkosten * (100 + @Aufschlag1) / 100, 0.05)", 12.3)]
    // AfrondenBoven's default precision; a parameter goes in with at most two decimals (1.125 -> 1.13).
    [InlineData("AfrondenBoven(@Kostprijs) + @Prijs * 100", 124)]
    // Afronden rounds a midpoint away from zero: 2.625 -> 2.63.
    [InlineData("Afronden(@Kostprijs / 4, 2)", 2.63)]
    // A whole value goes in as 17.0, so 17 / 100 is no integer division.
    [InlineData("@Kostprijs * (1 + @Opslag1 / 100)", 12.285)]
    // A field without a parameter gives 0.
    [InlineData("@Kostprijs + @Verkoopprijs1", 0)]
    public void CalculatesWithParameters(string formule, double expected)
    {
        var calc = new FormuleBerekening(formule, [new("@Kostprijs", 10.5), new("@Opslag1", 17), new("@Prijs", 1.125)], _taal);
        Assert.Equal((decimal)expected, calc.Calculate());
    }

    [Fact]
    public void ATextThatDoesNotEvaluateThrows() =>
        Assert.Throws<InvalidOperationException>(() => new FormuleBerekening("@Kostprijs * / 2", [new("@Kostprijs", 10.5)], _taal).Calculate());

    [Fact]
    public void CachesCompiledFormulasPerDutchText()
    {
        var calc = new FormuleBerekening(_taal);
        var f = calc.GetCachedFunction("@Selbstkosten * 1.1 + @Preis");
        Assert.Equal(13.5m, f(new FormuleScope { Kostprijs = 10, Prijs = 2.5 }));
        Assert.Same(f, calc.GetCachedFunction("@Kostprijs * 1.1 + @Prijs"));
        Assert.Null(calc.GetCachedFunction("@Kostprijs *"));
    }

    [Fact]
    public void RoundingFunctionsTakeEachBranch()
    {
        Assert.Equal(12.35, FormuleFunctions.AfrondenBoven(12.31, 0.05), 10);
        Assert.Equal(13, FormuleFunctions.AfrondenBoven(12.31, 0));
        Assert.Equal(1.1, FormuleFunctions.AfrondenBoven(1.1, 0.01));   // already on the step
        Assert.Equal(1.24m, FormuleFunctions.AfrondenBovenDecimal(1.231m));
        Assert.Equal(2m, FormuleFunctions.AfrondenBovenDecimal(1.231m, -1));
        Assert.Equal(-3, FormuleFunctions.Afronden(-2.5, 0));
        Assert.Throws<OverflowException>(() => FormuleFunctions.Afronden(1e30, 0));
        Assert.Equal(2.35m, FormuleFunctions.AfrondenDecimal(2.345m));
    }
}
