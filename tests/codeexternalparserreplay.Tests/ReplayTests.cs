/*
 * End-to-end tests of the replay tool and of parser startup. Each builds a throwaway folder under
 * the temp path. It runs CodeExternalParserReplayerExecutor through python3 with the
 * braceparser.py script copied beside the test binaries. It then checks the console log, the dumps
 * written for files whose result fails, and that the parser process is gone after a failed run.
 * These tests need python3 on the path and a /proc file system.
 */
using System;
using System.IO;

using Xunit;

using Codice.CM.SemanticMerge;
using Codice.Tree;

namespace codeexternalparserreplay.Tests
{
    public class ReplayTests
    {
        [Fact]
        public void ReplaysAFolderThroughTheExternalParser()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string source = Path.Combine(root, "src");
            string result = Path.Combine(root, "result");
            Directory.CreateDirectory(Path.Combine(source, "sub"));

            // good.br mixes CRLF and LF endings, comment.br holds a "# note" line, and broken.br
            // lacks its closing brace. notes.txt must be skipped by the *.br filter.
            File.WriteAllText(Path.Combine(source, "good.br"), "class A {\r\n  x = 1\n}\n");
            File.WriteAllText(Path.Combine(source, "sub", "comment.br"), "block {\n# note\n  y = 2\n}\n");
            File.WriteAllText(Path.Combine(source, "sub", "broken.br"), "open {\n  z = 3\n");
            File.WriteAllText(Path.Combine(source, "notes.txt"), "not parsed\n");

            UserOptions options = UserOptions.Get(new string[] {
                "-s=" + source, "-r=" + result, "-vm=python3", "-fe=*.br",
                "-ep=" + Path.Combine(AppContext.BaseDirectory, "braceparser.py") });

            // The executor reports to Console.Out, so the writer is swapped for a StringWriter and
            // restored in finally even if the run throws.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                new CodeExternalParserReplayerExecutor(
                    options.SourcesPath, options.ResultsPath, options.FileExtensionToParser,
                    options.VirtualMachine, options.ExternalParser).Parser();
            }
            finally
            {
                Console.SetOut(console);
            }

            string output = log.ToString();
            Assert.Contains("good.br - parse: OK - result: OK", output);
            Assert.Contains("comment.br - parse: OK - result: ERROR", output);
            Assert.Contains("broken.br - parse: ERROR", output);
            Assert.DoesNotContain("notes.txt", output);
            // One parse error and one result error out of three files each show as 33.33%.
            Assert.Contains(
                "STATUS  TotalFiles: 3   TotalParseErrors: 1 (33.33%)   TotalResultErrors: 1 (33.33%)",
                output);

            string nl = Environment.NewLine;
            // Only comment.br leaves a dump, at the same relative path under result; neither the
            // OK file nor the one that failed to parse writes one.
            Assert.Equal(new string[] { Path.Combine(result, "sub", "comment.br") },
                Directory.GetFiles(result, "*", SearchOption.AllDirectories));
            // The dump names nodes by index path (0.0, then 0.0.0 for its child), wraps each text
            // in # marks and ends with blank lines. No node holds the "# note" line.
            Assert.Equal(
                "Children 0.0" + nl + "Text = #block {\n#" + nl + "EndText = #}\n#" + nl +
                "Children 0.0.0" + nl + "Text = #  y = 2\n#" + nl + nl + nl,
                File.ReadAllText(Path.Combine(result, "sub", "comment.br")));

            Directory.Delete(root, true);
        }

        [Fact]
        public void StopsTheParserWhenTheReplayFails()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string source = Path.Combine(root, "src");
            string result = Path.Combine(root, "result");
            // A private copy of the script under the unique root gives a command line that
            // IsRunning can match to this test's process alone.
            string parser = Path.Combine(root, "braceparser.py");
            Directory.CreateDirectory(source);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "braceparser.py"), parser);
            File.WriteAllText(Path.Combine(source, "comment.br"), "# note\n");
            // A file stands where the dump's folder must be created.
            File.WriteAllText(result, string.Empty);

            // ThrowsAny also accepts IOException subclasses. The check that follows needs the
            // parser stopped even though the run threw.
            Assert.ThrowsAny<IOException>(() => new CodeExternalParserReplayerExecutor(
                source, result, null, "python3", parser).Parser());
            Assert.False(IsRunning(parser));

            Directory.Delete(root, true);
        }

        [Fact]
        public void InitParserThrowsWhenTheParserExitsBeforeItIsReady()
        {
            // The command false exits at once without creating the flag file, so Start sees
            // HasExited in its wait loop and throws a plain Exception.
            Assert.Throws<Exception>(() => ParserUtils.InitParser(
                Language.Code, new ParserRunnerInfo(null, "false")));
        }

        /// <summary>
        /// Linux only: scans /proc and looks for the command as a substring of each entry's
        /// cmdline. Entries without a cmdline file, or processes that end during the scan, raise
        /// IOException and are skipped.
        /// </summary>
        static bool IsRunning(string command)
        {
            foreach (string process in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (File.ReadAllText(Path.Combine(process, "cmdline")).Contains(command))
                        return true;
                }
                catch (IOException)
                {
                }
            }

            return false;
        }
    }
}
