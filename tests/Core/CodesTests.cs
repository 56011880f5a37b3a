using DORNEFEN.Core;
using DORNEFEN.Core.Helpers;
using Xunit;

namespace DORNEFEN.Tests;

public class CodesTests
{
    [Theory]
    [InlineData("A09", "A10")] // digit carry
    [InlineData("AZ", "BA")]   // upper-case carry
    [InlineData("az", "ba")]   // lower-case carry
    [InlineData("99", "100")]  // carry out of the first position grows the code
    [InlineData("1-9", "2-0")] // separators keep their place
    public void StrIncTeltOp(string code, string verwacht) => Assert.Equal(verwacht, sGlobals.strInc(code));

    [Theory]
    [InlineData("A10", "A09")]   // digit borrow
    [InlineData("B0", "A9")]
    [InlineData("BAa0", "AZz9")] // letter borrows, both cases
    [InlineData("ABC", "ABC")]   // no digits: unchanged
    public void StrDecTeltAf(string code, string verwacht) => Assert.Equal(verwacht, sGlobals.strDec(code));

    [Fact]
    public void StripAlhaHoudtCijfers() => Assert.Equal("123", sGlobals.StripAlha("AB-12.3"));

    [Theory]
    [InlineData("Bloem En Plant Groep", "BEPG")]
    [InlineData("Van Der Berg", "VDBE")]
    [InlineData("Jan de B", "JDEB")]
    [InlineData("Jan d B", "JADB")]
    [InlineData("A B C", "ABC1")]
    [InlineData("A.B. & Zn.", "ABZN")]
    [InlineData("J Bouw", "JBOU")]
    [InlineData("Jansen B", "JANB")]
    [InlineData("Ab C", "ABC1")]
    [InlineData("Jansen", "JANS")]
    [InlineData("AB", "__AB")]
    [InlineData(null, "")]
    public void LeveranciercodeUitNaam(string naam, string verwacht) => Assert.Equal(verwacht, Leveranciercode.Genereer(naam));
}
