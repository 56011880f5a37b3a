/*
 * Checks the UTF-8 Base64 string extensions against Convert and Encoding.UTF8 as the reference, at
 * the lengths where they switch between direct conversion and chunked streaming, and shows that
 * malformed input throws FormatException.
 */
using System.Text;
using Base64;
using Xunit;

namespace DORNEFEN.Tests.Helpers;

public class Base64Tests
{
    [Fact]
    public void LongTextRoundTripsLikeConvert()
    {
        // Mixes one-, three- and four-byte UTF-8 sequences, and repeats them to pass the streaming
        // thresholds.
        var text = string.Concat(Enumerable.Repeat("Prijs € 12,50 — 𝄞 ", 300));
        var base64 = text.ToUtf8Base64String();
        Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)), base64);
        Assert.Equal(text, base64.FromUtf8Base64String());
        // Decoding also accepts the line breaks Convert inserts every 76 characters.
        Assert.Equal(text, Convert.ToBase64String(Encoding.UTF8.GetBytes(text), Base64FormattingOptions.InsertLineBreaks).FromUtf8Base64String());
    }

    [Theory]
    [InlineData(157, 0)]    // 159 chars: both direct
    [InlineData(158, 0)]    // 160 chars: streamed encode, direct decode
    [InlineData(1023, 400)] // surrogate pair split over the 1024-char chunk, streamed decode
    [InlineData(5000, 4000)] // several encode chunks, ReadToBase64 blocks and transform buffers
    public void RoundTripsAroundTheThresholds(int before, int after)
    {
        // The surrogate pair counts as 2 chars, so before 157 gives 159 chars in all; each 'ü'
        // adds two UTF-8 bytes.
        var text = new string('a', before) + "𝄞" + new string('ü', after);
        var expected = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        Assert.Equal(expected, text.ToUtf8Base64String());
        Assert.Equal(text, expected.FromUtf8Base64String());
    }

    [Fact]
    public void InvalidBase64Throws()
    {
        Assert.Throws<FormatException>(() => "abc!".FromUtf8Base64String());
        Assert.Throws<FormatException>(() => (new string('A', 2000) + "!A==").FromUtf8Base64String());
        // 2001 characters is not a multiple of 4, so the input cannot be whole Base64.
        Assert.Throws<FormatException>(() => new string('A', 2001).FromUtf8Base64String());
    }
}
