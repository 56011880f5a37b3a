using DORNEFEN.Calc.PrijsBerekeningen;
using DORNEFEN.Core;
using DORNEFEN.Data;
using DORNEFEN.Tests.Calc;
using Xunit;

namespace DORNEFEN.Tests.Data;

/// <summary>
/// Staffel has two rows: one from 10 with no upper bound and one up to 10 with no lower bound. The
/// third row belongs to another staffel and must never be picked.
/// </summary>
public class InkoopStaffelTests : DataTestBase
{
    private static readonly Guid Staffel = Guid.NewGuid();
    private readonly SqlAdmin _admin;

    public InkoopStaffelTests(SqlServerFixture sql) : base(sql)
    {
        // The formula keywords come from the caller's resources; the rows mix the three languages.
        sGlobals.gm_resStringsNL = new TestResources("NL");
        sGlobals.gm_resStringsDE = new TestResources("DE");
        sGlobals.gm_resStringsEN = new TestResources("EN");
        _admin = Current("Staffels" + Guid.NewGuid().ToString("N"));
        using var db = new SqlDB(_admin);
        const string insert = "INSERT INTO PrijsStaffelInkoopRegels (StaffelID, PrijsVanaf, PrijsTM, FormuleKostprijs, FormuleVerkoopprijs1, FormuleVerkoopprijs2, FormuleVerkoopprijs3) VALUES (?, ?, ?, ?, ?, ?, ?)";
        db.ExecuteNonQueryP(insert, Staffel, 10m, null, "@Inkoopprijs + 100", "@Kostprijs", "@Kostprijs", "@Kostprijs");
        // Dutch, English and German keywords are mixed in one row and must resolve to the same
        // values.
        db.ExecuteNonQueryP(insert, Staffel, null, 10m, "@PurchasePrice * 1.5", "@Selbstkosten * 2", "@Verkoopprijs1 - 1", "@SalesPrice2 + @Karrentoeslag");
        db.ExecuteNonQueryP(insert, Guid.NewGuid(), 0m, 1000m, "1", "1", "1", "1");
    }

    private static (decimal, decimal, decimal, decimal) Prijzen(BerekenInkoopStaffel s) => (s.Kostprijs, s.Verkoopprijs1, s.Verkoopprijs2, s.Verkoopprijs3);

    [Fact]
    public void TierRowsGiveCostAndSellingPrices()
    {
        var staffel = new BerekenInkoopStaffel(_admin);
        // 5 × 1.5 = 7.5 cost, 7.5 × 2 = 15, 15 − 1 = 14, 14 + 2 = 16. The second amount fills
        // @Karrentoeslag.
        staffel.BerekenInkoopPrijzen(Staffel, 5m, 2m);
        Assert.Equal((7.5m, 15m, 14m, 16m), Prijzen(staffel));
        staffel.BerekenInkoopPrijzen(Staffel, 10m); // both rows hold 10: the lower one
        // Without a second amount @Karrentoeslag is 0, so the third price equals the second.
        Assert.Equal((15m, 30m, 29m, 29m), Prijzen(staffel));
        staffel.BerekenInkoopPrijzen(Staffel, 15m); // an open upper bound runs to 999999
        Assert.Equal((115m, 115m, 115m, 115m), Prijzen(staffel));
        // Above every tier, all four prices equal the purchase price.
        staffel.BerekenInkoopPrijzen(Staffel, 1000000m);
        Assert.Equal((1000000m, 1000000m, 1000000m, 1000000m), Prijzen(staffel));
    }

    [Fact]
    public void GivenCostPriceDefaultTierAndUnknownTier()
    {
        var staffel = new BerekenInkoopStaffel(_admin);
        // The tier is chosen by 5; the cost is taken as given (8), and the cost formula is
        // skipped.
        staffel.BerekenInkoopPrijzenBijKostprijs(Staffel, 5m, 8m);
        Assert.Equal((8m, 16m, 15m, 15m), Prijzen(staffel));
        // An unknown staffel leaves every price at the given cost.
        staffel.BerekenInkoopPrijzenBijKostprijs(Guid.NewGuid(), 5m, 8m);
        Assert.Equal((8m, 8m, 8m, 8m), Prijzen(staffel));
        // Guid.Empty with no default staffel falls outside every tier.
        staffel.BerekenInkoopPrijzen(Guid.Empty, 15m);
        Assert.Equal((15m, 15m, 15m, 15m), Prijzen(staffel));

        // With a default staffel set, Guid.Empty uses its rows.
        staffel.StandaardStaffel = Staffel;
        staffel.BerekenInkoopPrijzen(Guid.Empty, 15m);
        Assert.Equal((115m, 115m, 115m, 115m), Prijzen(staffel));
    }
}
