using System.Reflection;
using DORNEFEN.Core;
using Xunit;

namespace DORNEFEN.Tests;

public class OptiesTests
{
    // The flag that each bit of the mask switches on, from bit 0 up.
    static readonly string[] PerBit =
    {
        "STANDARDMODE", "HALVERKOOP", "RECHTEN", "NOHTMODE", "EXPORTFIN", "VOORRAAD", "XXX1", "GRENSFACTUREN",
        "MEARTOMS", "ARTIKELKENMERKEN", "FUSTADMINISTRATIE", "REPLICATIE", "TERMINALCLIENT", "MAATWERK", "INCASSO", "XXX2",
        "INKOOP", "STATISTIEKAANGIFTE", "OVERGAVE", "WEBSHOP", "ARTIKELCODESKLANTEN", "FLORIDATA_AANGIFTE", "XXX3", "INTERN",
        "POS", "ORDERIMPORT", "IDEVStatistiek", "CONTRACT", "CRM", "PRODUCTIE", "VERDELEN", "PRIJSLIJSTEN", "ETRADE", "ECERT",
    };

    static IEnumerable<string> Aan() => typeof(sGlobals).GetProperties(BindingFlags.Public | BindingFlags.Static)
        .Where(p => p.Name.StartsWith("OPT_") && (bool)p.GetValue(null)).Select(p => p.Name);

    [Fact]
    public void VlaggenKomenUitHetMasker()
    {
        // The library as it stands reads its flags from DebugOptions (DevelopLicense is on).
        var oud = Opties.DebugOptions;
        try
        {
            Opties.DebugOptions = 0;
            Assert.Equal(["OPT_READONLY"], Aan());

            for (int bit = 0; bit < PerBit.Length; bit++)
            {
                Opties.DebugOptions = 1UL << bit;
                Assert.Equal(["OPT_" + PerBit[bit]], Aan());
            }

            Opties.DebugOptions = 1UL << 34; // a bit with no flag
            Assert.Empty(Aan());
        }
        finally
        {
            Opties.DebugOptions = oud;
        }
    }
}
