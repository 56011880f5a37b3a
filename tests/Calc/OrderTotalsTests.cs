/*
 * Checks OrderTotals by adding goods lines, crates, levies and surcharges, then reading the sums
 * kept per VAT code and in total. Each expected value can be traced by hand from the amounts the
 * test hands in. One test changes the static sGlobals.gm_KortingsBerekening and puts it back in a
 * finally block, so that other tests see the old mode.
 */
using DORNEFEN.Calc.Orderberekeningen;
using DORNEFEN.Core;
using Xunit;

namespace DORNEFEN.Tests.Calc;

public class OrderTotalsTests
{
    [Fact]
    public void TotalsPerVatCodeWithDiscountCratesAndLevy()
    {
        var ot = new OrderTotals();
        // 40 x 2.50 at 9%, 10% discount, 4 returnable crates of 1.25 under the 21% code.
        ot.AddAmount(2.5m, 40, 10, 4, 1.25m, 9, "E", "1", 21, "E", "2", false);
        ot.AddAmount(20, 1, 0, 0, 0, 21, "E", " 2", 0, null, null, false);
        ot.AddHeffing(3, 21, "E", "2", 1, "Milieuheffing", 0, null, null, false);

        // The codes "1" and " 2" both come back padded to three characters, which is why every
        // lookup below uses "  1" and "  2".
        Assert.Equal(["  1", "  2"], ot.BtwCodes.Cast<string>().Order());
        // 40 x 2.50 = 100, less 10% = 90, and 9% of that is 8.10.
        Assert.Equal((90m, 8.1m), (ot.BtwGrondslag("  1"), ot.BtwBedrag("  1")));
        // The 20 line, the crates (4 x 1.25 = 5) and the levy of 3 give 28, and 21% of that is
        // 5.88.
        Assert.Equal((28m, 5.88m), (ot.BtwGrondslag("  2"), ot.BtwBedrag("  2")));
        // 8.10 + 5.88.
        Assert.Equal(13.98m, ot.TotaalBedragBtw);
        Assert.Equal((120m, 10m, 5m, 3m), (ot.TotaalBedragExBtwExKorting, ot.TotaalBedragKorting, ot.TotaalBedragFust, ot.TotaalBedragHeffingen));
        // 21% of the levy of 3, read back by its index 1.
        Assert.Equal((0.63m, "Milieuheffing"), (ot.BedragBtwHeffing("  2", 1), ot.OmschrijvingHeffing("  2", 1)));
    }

    [Theory]
    // Inclusive price, discount on the inclusive gross ("I"): 121 - 12.10, then VAT out.
    [InlineData("I", "I", 121, 1, 0, 12.10, 102.10)]
    // Inclusive price, other mode: VAT out of 121 first, the discount scales it down.
    [InlineData("N", "I", 121, 1, 0, 10.00, 100.00)]
    // Exclusive price: 2 x 49 plus 2 shipping.
    [InlineData("I", "E", 49, 2, 2, 10.00, 100.00)]
    public void SplitsVatAndDiscountPerPriceType(string mode, string btwType, double amount, int aantal, double zend, double korting, double exBtw)
    {
        // The discount mode is static shared state, so it is saved here and restored after the
        // test.
        var old = sGlobals.gm_KortingsBerekening;
        try
        {
            sGlobals.gm_KortingsBerekening = mode;
            var ot = new OrderTotals();
            ot.AddAmount((decimal)amount, aantal, 10, 0, 0, 21, btwType, "1", 0, null, null, false, (decimal)zend);
            // Each case ends at the same 90 net and 18.90 VAT (21% of 90); only the gross before
            // discount differs.
            Assert.Equal(((decimal)korting, (decimal)exBtw, 18.9m), (ot.RegelBedragKorting, ot.RegelBedragExBtwExKorting, ot.RegelBedragBtw));
            Assert.Equal(90m, ot.BedragExBtwExKorting("  1"));
        }
        finally
        {
            sGlobals.gm_KortingsBerekening = old;
        }
    }

    [Fact]
    public void BooksCratesOneWayReturnableAndReturned()
    {
        var ot = new OrderTotals();
        ot.AddAmount(10, 1, 0, 0, 0, 9, "E", "3", 0, null, null, false);
        ot.AddAmount(0, 0, 0, 1, 12.10m, 9, "E", null, 21, "I", "3", true);   // inclusive: 10.00 + 2.10
        ot.AddAmount(0, 0, 0, 4, 1.25m, 9, "E", null, 21, "E", "3", false);
        ot.AddAmount(0, 0, 0, -2, 1.25m, 9, "E", null, 21, "E", "3", false);

        // The inclusive 12.10 at 21% splits into 10.00 net and 2.10 VAT.
        Assert.Equal((10m, 2.1m), (ot.BedragFustEenmalig("  3"), ot.BedragBtwFustEenmalig("  3")));
        // 4 x 1.25 going out, -2 x 1.25 coming back, and 21% of the 2.50 balance.
        Assert.Equal((5m, -2.5m, 0.525m), (ot.BedragMeermaligFustUitgaand("  3"), ot.BedragMeermaligFustRetour("  3"), ot.BedragBtwMeermaligFust("  3")));
        // 10 one-way + 5 outgoing - 2.50 returned.
        Assert.Equal((12.5m, 21m), (ot.TotaalBedragFust, ot.BtwPercentage("  3")));   // the crate rate replaces the goods rate

        ot.SubtractAmount(0, 0, 0, -2, 1.25m, 9, "E", null, 21, "E", "3", false);
        // No totals exist for code "4", so the total stays at 10.
        ot.SubtractAmount(10, 1, 0, 0, 0, 9, "E", "4", 0, null, null, false);   // unknown code: nothing
        Assert.Equal((0m, 10m), (ot.BedragMeermaligFustRetour("  3"), ot.TotaalBedragExBtwExKorting));
        ot.SubtractAmount(10, 1, 0, 0, 0, 9, "E", "3", 0, null, null, false);
        Assert.Equal(0m, ot.TotaalBedragExBtwExKorting);
    }

    [Fact]
    public void SurchargeVatGoesUnderItsOwnCode()
    {
        var ot = new OrderTotals();
        ot.AddHeffing(50, 21, "E", "1", 0, "Heffing", 9, "E", "T", true);
        ot.AddFusthuur(20, 21, "E", "1", 9, "E", "T", true);
        ot.AddPvs(4, 21, "E", "1", 9, "E", "T", true);
        ot.AddEtiketTotaal(10, 21, "E", "1", 9, "E", "T", true);
        Assert.Equal(0.9m, ot.RegelBedragBtwToeslag);   // 9% over the label's 10
        ot.AddHeffing(5, 21, "E", "1", 5, "Leges", 9, "E", "", true);   // no surcharge code, no surcharge

        Assert.Equal(2, ot.BtwCodes.Count);
        // 9% of the levy of 50 and of the rental of 20.
        Assert.Equal((4.5m, 1.8m), (ot.BedragBtwHeffing("T", 0), ot.BedragBtwFusthuur("T")));
        Assert.Equal(85m, ot.BtwGrondslag("  1"));   // levies 55, rental 20, labels 10; PVS left out
        Assert.Equal(89m * 0.21m + 60m * 0.09m, ot.TotaalBedragBtw);
        ot.ClearHeffingen();
        ot.ClearFusthuur();
        // Only the label's 10 is left once levies and rental are cleared.
        Assert.Equal(10m, ot.BtwGrondslag("  1"));
    }

    [Fact]
    public void CommissionPvsAndSurchargeBaseComeFromTheNetLine()
    {
        var ot = new OrderTotals { PercentageFactuurCommissie = 5, PercentagePvs = 1 };
        ot.AddAmount(100, 1, 10, 2, 2.5m, 21, "E", "1", 21, "E", "2", false);
        // 100 less 10% = 90; commission is 5% of 90 = 4.50 with 21% VAT of 0.945, and the base
        // becomes 90 + 4.50.
        Assert.Equal((4.5m, 0.945m, 94.5m), (ot.BedragCommissie("  1"), ot.BedragCommissieBtw("  1"), ot.BtwGrondslag("  1")));
        // The PVS is 1% of the net 90.
        Assert.Equal((4.5m, 0.9m), (ot.TotaalBedragFactuurCommissie, ot.TotaalBedragPvs));

        ot.AddAmountToeslag("T", "E", 9, "F", "E", 21);
        // The crate surcharge takes the goods rate: 5.00 at 9%.
        Assert.Equal((90m, 8.1m, 0.45m), (ot.RegelBedragBasisBTWToeslag, ot.RegelBedragBtwToeslag, ot.RegelBedragFustBtwToeslag));
        ot.SubtractAmountToeslag(null, "E", 9, "F", "E", 21);   // a null goods code stops after the crates
        // The net-plus-commission base, the 5.00 of crates and the goods surcharge on 90 at 9%.
        Assert.Equal(94.5m * 0.21m + 5m * 0.21m + 90m * 0.09m, ot.TotaalBedragBtw);
    }
}
