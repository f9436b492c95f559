/*
 * Checks EncodingManager. It covers type detection from a file's first bytes, including files too
 * short to hold a full mark. It covers detection of a multibyte UTF-8 sequence at the 8192-byte
 * mark. It also checks that UTF-32 is neither mapped to an Encoding nor listed among system
 * encodings.
 */
using System;
using System.IO;

using Xunit;

using Codice.Client.Common;

namespace codeexternalparserreplay.Tests
{
    public class EncodingManagerTests
    {
        /// <summary>
        /// Each case writes the bytes as the whole file, so length matters: "FF FE" alone is
        /// expected as UNICODE but "FF FE 00" as NONE. Likewise "2B 2F 76" is NONE while "2B 2F 76
        /// 38" is UTF7.
        /// </summary>
        [Theory]
        [InlineData("FE FF 00 41", "BIGENDIAN")]
        [InlineData("FF FE 41 00", "UNICODE")]
        [InlineData("FF FE 00 00", "UTF32LE")]
        [InlineData("00 00 FE FF", "UTF32BE")]
        [InlineData("EF BB BF 41", "UTF8BOM")]
        [InlineData("2B 2F 76 38", "UTF7")]
        [InlineData("FF FE", "UNICODE")]
        [InlineData("EF BB BF", "UTF8BOM")]
        [InlineData("41 C3 A9 42", "UTF8")]
        [InlineData("41 42 43 44", "NONE")]
        [InlineData("41 42 C3", "NONE")]
        [InlineData("2B 2F", "NONE")]
        [InlineData("00 00", "NONE")]
        [InlineData("2B 2F 76", "NONE")]
        [InlineData("FF FE 00", "NONE")]
        public void DetectsTheEncodingFromBOMOrContent(string hexBytes, string expectedType)
        {
            string file = Path.GetTempFileName();
            // Convert.FromHexString needs an unbroken, even-length run of hex digits, so the
            // spaces are stripped first.
            File.WriteAllBytes(file, Convert.FromHexString(hexBytes.Replace(" ", "")));

            Assert.Equal(expectedType, EncodingManager.GetEncodingType(file));

            File.Delete(file);
        }

        [Fact]
        public void DetectsUTF8WhenASequenceGoesOnPastTheCheckedBytes()
        {
            string file = Path.GetTempFileName();
            // 8191 ASCII bytes put the two bytes of the accented letter at offsets 8191 and 8192,
            // so the sequence crosses the 8192-byte mark. UTF8WithoutBOM keeps a byte order mark
            // from deciding the result.
            File.WriteAllText(file, new string('a', 8191) + "\u00e9", EncodingManager.UTF8WithoutBOM);

            Assert.Equal("UTF8", EncodingManager.GetEncodingType(file));

            File.Delete(file);
        }

        [Fact]
        public void LeavesUTF32Out()
        {
            // Assert.Throws matches the exact type, so both calls must throw a plain Exception,
            // not a subclass.
            Assert.Throws<Exception>(() => EncodingManager.GetEncodingFromType("UTF32LE"));
            Assert.Throws<Exception>(() => EncodingManager.GetEncodingFromType("utf-32"));
            Assert.DoesNotContain(EncodingManager.GetSystemEncodings(), e => e.Name == "utf-32");
        }
    }
}
