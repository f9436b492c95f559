/*
 * Creates and releases parsers: InitParser blocks until the external process is ready, and
 * DisposeParser makes it exit.
 */
using Codice.Tree;

namespace Codice.CM.SemanticMerge
{
    public static class ParserUtils
    {
        /// <summary>
        /// language is not read; every call starts a new ExternalParser process.
        /// </summary>
        public static IParser InitParser(Language language, ParserRunnerInfo runnerInfo)
        {
            ExternalParser parser = new ExternalParser(runnerInfo);
            parser.Start();

            return parser;
        }

        /// <summary>
        /// The hard cast throws InvalidCastException for any IParser that is not an ExternalParser.
        /// </summary>
        public static void DisposeParser(IParser parser)
        {
            ((ExternalParser)parser).Dispose();
        }
    }
}
