using System.Globalization;
using System.Reflection;
using System.Resources;
using DORNEFEN.Core;
using Xunit;

namespace DORNEFEN.Tests;

/// <summary>
/// Swaps the global resource managers, language, message receiver and cached option lists. Dispose
/// restores each one from the values saved at construction.
/// </summary>
public class TaalTests : IDisposable
{
    // The caller's resources: "S" keys give "<taal>:<key>", other keys are unknown.
    sealed class Teksten(string taal) : ResourceManager
    {
        /// <summary>
        /// A null answer for an unknown key is what GetRes passes on (see the last assertion
        /// below).
        /// </summary>
        public override string GetString(string name, CultureInfo culture) => name.StartsWith('S') ? taal + ":" + name : null;
    }

    sealed class Melder : IMeldingGever
    {
        public string Laatste;
        public void GeefMelding(string title, string meldingen, bool bWarningIcon, bool vraag = false) => Laatste = $"{title}|{meldingen}|{bWarningIcon}|{vraag}";
    }

    // The option lists are cached in private fields; they are emptied for the test and put back after.
    static readonly FieldInfo[] Lijsten = new[] { "_fustVoorkeuren", "_verkoopprijzen", "_verpakkingsStaffels", "_verpakkingsTypes" }
        .Select(n => typeof(sGlobals).GetField(n, BindingFlags.NonPublic | BindingFlags.Static)).ToArray();
    /// <summary>
    /// Field initializers run before the constructor clears the fields, so these are the values to
    /// restore.
    /// </summary>
    readonly object[] _lijsten = Lijsten.Select(f => f.GetValue(null)).ToArray();
    readonly ResourceManager _nl = sGlobals.gm_resStringsNL, _de = sGlobals.gm_resStringsDE, _fr = sGlobals.gm_resStringsFR, _ru = sGlobals.gm_resStringsRU;
    readonly string _taal = sGlobals.gm_Taal;
    readonly IMeldingGever _melder = sGlobals.meldingGever;

    public TaalTests()
    {
        sGlobals.gm_resStringsNL = new Teksten("NL");
        sGlobals.gm_resStringsDE = new Teksten("DE");
        // FR is left without a manager to show the fallback to the key.
        sGlobals.gm_resStringsFR = null;
        sGlobals.gm_resStringsRU = new Teksten("RU");
        // With the caches cleared, the lists are built from the test resources on first read.
        foreach (var f in Lijsten) f.SetValue(null, null);
    }

    public void Dispose()
    {
        (sGlobals.gm_resStringsNL, sGlobals.gm_resStringsDE, sGlobals.gm_resStringsFR, sGlobals.gm_resStringsRU) = (_nl, _de, _fr, _ru);
        sGlobals.gm_Taal = _taal;
        sGlobals.meldingGever = _melder;
        for (int i = 0; i < Lijsten.Length; i++) Lijsten[i].SetValue(null, _lijsten[i]);
    }

    [Fact]
    public void GetResKiestDeTaalEnValtTerugOpDeSleutel()
    {
        sGlobals.gm_Taal = "DE";
        Assert.Equal("DE:S00057", sGlobals.GetRes("S00057"));
        Assert.Equal("NL:S00057", sGlobals.GetRes("S00057", "NL"));
        Assert.Equal("RU:S00057", sGlobals.GetRes("S00057", "RU"));
        // TaalRenmerex answers the same as GetRes for an explicit language.
        Assert.Equal("NL:S00057", new TaalRenmerex().GetString("S00057", "NL"));
        Assert.Equal("S00057", sGlobals.GetRes("S00057", "FR")); // no manager loaded
        // Language codes are matched case-sensitively.
        Assert.Equal("S00057", sGlobals.GetRes("S00057", "nl")); // not a known code
        Assert.Null(sGlobals.GetRes("X00001", "NL"));            // loaded manager, unknown key
    }

    static KeyValuePair<K, string> P<K>(K sleutel, string tekst) => new(sleutel, tekst);

    [Fact]
    public void KeuzelijstenKomenUitDeTekstenEnBlijvenBewaard()
    {
        sGlobals.gm_Taal = "NL";
        Assert.Equal(new[] { P("G", "NL:S01451"), P("E", "NL:S02210"), P("M", "NL:S02209") }, sGlobals.FustVoorkeuren);
        // Each selling price text is the same resource string followed by its number, 1 to 3.
        Assert.Equal(new[] { P<short>(1, "NL:S00057 1"), P<short>(2, "NL:S00057 2"), P<short>(3, "NL:S00057 3") }, sGlobals.Verkoopprijzen);
        // The first staffel has DBNull as key; the others run from 2 to 5.
        Assert.Equal(new object[] { DBNull.Value, 2, 3, 4, 5 }, sGlobals.VerpakkingsStaffels.Select(k => k.Key));
        Assert.Equal(new[] { "NL:S01451", "NL:S02118", "NL:S00092", "NL:S03969", "NL:S03368" }, sGlobals.VerpakkingsStaffels.Select(k => k.Value));
        Assert.Equal(new[] { P("S", "NL:S01234"), P("B", "NL:S02118"), P("F", "NL:S00092"), P("L", "NL:S03969"), P("K", "NL:S03368") }, sGlobals.VerpakkingsTypes);

        sGlobals.gm_Taal = "DE"; // built once: the lists keep their first language
        Assert.Equal("NL:S01451", sGlobals.FustVoorkeuren[0].Value);
    }

    [Fact]
    public void GeefMeldingGaatNaarDeMeldingGever()
    {
        sGlobals.meldingGever = null;
        sGlobals.GeefMelding("Titel", "Tekst", false); // no receiver: dropped

        var melder = new Melder();
        sGlobals.meldingGever = melder;
        sGlobals.GeefMelding("Titel", "Tekst", true, vraag: true);
        Assert.Equal("Titel|Tekst|True|True", melder.Laatste);
    }
}
