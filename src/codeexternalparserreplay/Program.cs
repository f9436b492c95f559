/*
 * Command-line entry point for the replay tool. It builds UserOptions from the arguments and
 * prints the usage text when they are missing or malformed. Otherwise it runs
 * CodeExternalParserReplayerExecutor over the source folder and reports any exception with its
 * stack trace.
 */
using System;

namespace codeexternalparserreplay
{
    /// <summary>
    /// Console entry point. It parses the options, runs the replay and exits with code 0, or 1
    /// when it prints the usage or stops on an error.
    /// </summary>
    class Program
    {
        const string USAGE =
@"
Usage:

codeexternalparserreplay <sourceDirPath> <resultDirPath> <externalParserCmd>
                         [<virtualMachinePath>] [<fileExtensionList>]

sourceDirPath:          {-s | --source}=<dirpath>
resultDirPath:          {-r | --result}=<dirpath>
externalParserCmd:      {-ep | --externalparser}=<command to execute the external parser>
virtualMachinePath:     {-vm | --virtualmachine}=<path to the virtual machine executable>
fileExtensionList:      {-fe | --fileextension}=<fileExt1;fileExt2;...>
";

        static void Main(string[] args)
        {
            // Starts at the failure code so that both the usage path and any exception leave 1.
            int exitCode = 1;

            try
            {
                UserOptions userOptions = null;

                try
                {
                    // An exception here, for example from resolving an invalid path, is shown and
                    // then handled like missing options.
                    userOptions = UserOptions.Get(args);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                if (userOptions == null || userOptions.HasError())
                {
                    PrintUsage();
                    // The return still runs the finally block, which exits with 1.
                    return;
                }

                CodeExternalParserReplayerExecutor parserReplayer =
                    new CodeExternalParserReplayerExecutor(
                        userOptions.SourcesPath,
                        userOptions.ResultsPath,
                        userOptions.FileExtensionToParser,
                        userOptions.VirtualMachine,
                        userOptions.ExternalParser);

                parserReplayer.Parser();

                exitCode = 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: {0}", ex.Message);
                Console.WriteLine("StackTrace: {0}", ex.StackTrace);
            }
            finally
            {
                // Exit ends the process here on every path, with the chosen code.
                Environment.Exit(exitCode);
            }
        }

        static void PrintUsage()
        {
            Console.WriteLine();
            Console.WriteLine("For testing a parsing code in semantic merge:");
            Console.WriteLine(USAGE);
            Console.WriteLine();
            Console.WriteLine("Example: ");
            // The parser command holds its own quoted path, so its inner quotes are escaped inside
            // the quoted value.
            Console.WriteLine("codeexternalparserreplay -s=\"D:\\semantic\\sources\" -r=\"D:\\semantic\\results\" -ep=\"-jar \\\"D:\\semantic\\myparser.jar\\\"\" -vm=\"C:\\Program Files\\Java\\jre7\\bin\\java.exe\" -fe=*.ext1;*.ext2");
        }
    }
}
