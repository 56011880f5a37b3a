/*
 * Checks the validators for Dutch and Belgian VAT numbers, IBAN and BIC, EAN-13 check-digit
 * completion and GLN, both on good input, which may carry spaces or lower case, and on input with
 * the wrong length, wrong characters or wrong check digits.
 */
using DORNEFEN.Core.Extensions;
using DORNEFEN.Core.Helpers;
using OBRETIX.Renmerex.Helpers;
using Xunit;

namespace DORNEFEN.Tests.Helpers;

public class CheckNumberTests
{
    [Fact]
    public void ChecksVatIbanBicEanAndGln()
    {
        // Spaces and lower case are accepted.
        Assert.True(BTWNummer.ValideerBTWNummerNL("nl 123456789 b01"));
        Assert.True(BTWNummer.ValideerBTWNummerBE("BE 0123 456 789"));
        Assert.True(IbanBIC.ValideerIban("nl91 abna 0417 1643 00"));
        Assert.True(IbanBIC.ValideerBIC("ABNANL2A"));
        // Twelve digits in, the computed check digit appended.
        Assert.Equal("4006381333931", Ean13.GetEan13("400638133393"));
        Assert.True("8712345678906".IsGln());
    }

    [Fact]
    public void RejectsMalformedNumbers()
    {
        // Only one digit after the B, so the pattern fails.
        Assert.False(BTWNummer.ValideerBTWNummerNL("NL123456789B1"));
        Assert.False(BTWNummer.ValideerBTWNummerNL(null));
        Assert.False(BTWNummer.ValideerBTWNummerBE("BE1123456789"));
        Assert.False(IbanBIC.ValideerIban("NL91ABNA0417164301")); // check digits off
        Assert.False(IbanBIC.ValideerIban("NL9"));                // too short: Substring throws, caught
        Assert.False(IbanBIC.ValideerIban("NL91-ABNA"));          // '-' does not parse, caught
        Assert.True(IbanBIC.ValideerBIC("abnanl2axxx"));
        Assert.False(IbanBIC.ValideerBIC("ABNANL2"));
        Assert.False(IbanBIC.ValideerBIC("ABN1NL2A"));
        // Eleven digits give null rather than a code.
        Assert.Null(Ean13.GetEan13("40063813339"));
        Assert.Equal("0000000000000", Ean13.GetEan13("000000000000")); // 10 - 0 becomes 0
        Assert.False("871234567890".IsGln());
        Assert.False("87123456789AB".IsGln());
    }

    /// <summary>
    /// IsNumeric accepts digits mixed with '.', '-' and ',' in any order, even "1.2.3", and also
    /// the empty string; IsNumber accepts none of these except "-1.5".
    /// </summary>
    [Theory]
    [InlineData("-1.5", true, true)]
    [InlineData("1.2.3", false, true)]
    [InlineData("1-2-3", false, true)]
    [InlineData("12a", false, false)]
    [InlineData("1,5", false, true)]
    [InlineData("", false, true)]
    public void IsNumberAndIsNumeric(string value, bool isNumber, bool isNumeric)
    {
        Assert.Equal(isNumber, value.IsNumber());
        Assert.Equal(isNumeric, value.IsNumeric());
    }
}
