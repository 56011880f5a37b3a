/*
 * Round-trips text with non-ASCII characters through Encrypt and Decrypt, checks HashSHA256
 * against a fixed uppercase hex digest, and shows that null or undecodable input yields an empty
 * string rather than an exception.
 */
using DORNEFEN.Core.Helpers;
using Xunit;

namespace DORNEFEN.Tests.Helpers;

public class CryptTests
{
    [Fact]
    public void EncryptsDecryptsAndHashes()
    {
        var cipher = Crypt.Encrypt("Wachtwoord € 123");
        Assert.NotEqual("Wachtwoord € 123", cipher);
        Assert.Equal("Wachtwoord € 123", Crypt.Decrypt(cipher));
        Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", Crypt.HashSHA256("abc"));
    }

    [Fact]
    public void BadInputGivesEmptyText()
    {
        Assert.Equal("", Crypt.Encrypt(null));
        Assert.Equal("", Crypt.Decrypt(null));
        // Not Base64 at all, yet no exception comes out.
        Assert.Equal("", Crypt.Decrypt("no base64!"));
        Assert.Equal("", Crypt.Decrypt(Convert.ToBase64String(new byte[16]))); // bad padding
    }
}
