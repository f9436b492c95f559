/*
 * Checks how UserOptions reads command-line arguments and when it reports an error.
 */
using System.IO;

using Xunit;

namespace codeexternalparserreplay.Tests
{
    public class UserOptionsTests
    {
        [Fact]
        public void ParsesAFullSetOfOptions()
        {
            // Long and short option forms are mixed. Source and result paths come back made
            // absolute against the current folder, while the parser and virtual machine stay as
            // given. -fe is split at semicolons.
            UserOptions options = UserOptions.Get(new string[] {
                "--source=src", "-r=out", "-ep=parser", "--virtualmachine=vm", "-fe=*.a;*.b" });

            Assert.False(options.HasError());
            Assert.Equal(Path.GetFullPath("src"), options.SourcesPath);
            Assert.Equal(Path.GetFullPath("out"), options.ResultsPath);
            Assert.Equal("parser", options.ExternalParser);
            Assert.Equal("vm", options.VirtualMachine);
            Assert.Equal(new string[] { "*.a", "*.b" }, options.FileExtensionToParser);
        }

        /// <summary>
        /// In order, the cases are -ep with no value, an unknown -x option, and a set that lacks
        /// -r.
        /// </summary>
        [Theory]
        [InlineData("-s=src", "-r=out", "-ep")]
        [InlineData("-s=src", "-r=out", "-x=parser")]
        [InlineData("-s=src", "-ep=parser", "-fe=*.a")]
        public void HasErrorForAMalformedUnknownOrMissingOption(string a, string b, string c)
        {
            Assert.True(UserOptions.Get(new string[] { a, b, c }).HasError());
        }
    }
}
