/*
 * Replays an external parser over a folder tree and checks that parsing loses no text. Folders are
 * walked depth first from a stack, and each file matching the patterns is read in its detected
 * encoding and parsed, with the rebuilt text compared to the original. A read or parse failure
 * counts as a parse error. A text mismatch counts as a result error and writes a dump of the tree
 * to the same relative path under the result folder. The ParserStats counters feed status lines
 * logged after each 10,000 files and at the end.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Codice.CM.SemanticMerge;
using Codice.Tree;
using Codice.Client.Common;

using log4net;
using log4net.Config;

using Codice.Utils;

namespace codeexternalparserreplay
{
    class CodeExternalParserReplayerExecutor
    {
        public CodeExternalParserReplayerExecutor(
            string sourcePath, string resultPath, IList<string> fileExtension,
            string virtualMachine, string externalParser)
        {
            // Configured before any other step, from the LOG_FILE file beside the executable.
            ConfigureLogging();

            mSourcePath = sourcePath;
            mResultPath = resultPath;
            mFileExtensionToParser = fileExtension ?? new List<string>();

            mRunnerInfo = new ParserRunnerInfo(virtualMachine, externalParser);

            // With no patterns given, every file is matched through the "*.*" wildcard.
            if (mFileExtensionToParser.Count == 0)
                mFileExtensionToParser.Add(FILE_EXTENSION_WILDCARD);

            // A fresh counter set also restarts the clock that GetStats measures elapsed time
            // from.
            mParseStats = new ParserStats();
        }

        /// <summary>
        /// The parser is disposed also when an exception escapes the walk.
        /// </summary>
        public void Parser()
        {
            IParser parser = ParserUtils.InitParser(
                Codice.Tree.Language.Code, mRunnerInfo);

            try
            {
                DoParser(parser);
            }
            finally
            {
                ParserUtils.DisposeParser(parser);
            }
        }

        void DoParser(IParser parser)
        {
            PrintHeader();

            Stack<string> folders = new Stack<string>();
            folders.Push(mSourcePath);

            int freqPrint = 0;
            while (folders.Count > 0)
            {
                string folder = folders.Pop();

                // Subfolders go on the stack before this folder's files are handled, so they are
                // visited after it, depth first.
                SaveSubDirectoriesInStack(folders, folder);

                IList<string> files = GetFiles(folder);
                if (files == null || files.Count == 0)
                    continue;

                // The whole folder's count is added before parsing, so NumFiles also includes
                // files that then fail.
                mParseStats.NumFiles += files.Count;

                foreach (string file in files)
                {
                    string fileContent = string.Empty;
                    TreeNode tree = null;

                    try
                    {
                        fileContent = ReadFile(file);
                        // Any exception from reading or parsing, and a null tree, ends this file
                        // as a parse error with no comparison.
                        tree = parser.Parse(fileContent);

                        if (tree == null)
                            throw new Exception("The tree could not be built from the file descriptor");
                    }
                    catch (Exception ex)
                    {
                        string errorMessage = string.Format(
                            "FilePath: {0} - parse: ERROR", file);

                        mReplayLog.Error(errorMessage);
                        mReportBugLog.Error(errorMessage);

                        mReportBugLog.Debug("Dumping test:");
                        mReportBugLog.DebugFormat("\n{0}\n{1}", ex.Message, ex.StackTrace);

                        mParseStats.NumParseErrors++;
                        continue;
                    }

                    // This is the round-trip check: if no text was lost or changed, the tree's
                    // full text equals the content that was read.
                    string fileContentResult = tree.GetFullText(false);

                    if (fileContent.Equals(fileContentResult))
                    {
                        mReplayLog.ErrorFormat(
                            "FilePath: {0} - parse: OK - result: OK",
                            file);
                        continue;
                    }

                    mReplayLog.ErrorFormat(
                        "FilePath: {0} - parse: OK - result: ERROR",
                        file);

                    // Only mismatching files leave a dump in the result folder.
                    SaveTreeFile(file, tree);

                    mParseStats.NumResultErrors++;
                }

                // Checked once per folder; freqPrint holds how many multiples of 10,000 files were
                // last reported. For example, going from 9,800 to 10,300 files makes 10,300 /
                // 10,000 = 1 exceed 0, so a status line is written and freqPrint becomes 1. A
                // single folder of 25,000 files still gives only one line.
                if (freqPrint < mParseStats.NumFiles / FREQ_PRINTS)
                {
                    PrintStatus();

                    freqPrint = mParseStats.NumFiles / FREQ_PRINTS;
                }
            }

            PrintStatus();
        }

        void PrintHeader()
        {
            mReplayLog.InfoFormat("Starting CodeExternalParserReplay");
            mReplayLog.InfoFormat("Source: {0}", mSourcePath);
            mReplayLog.InfoFormat("Result: {0}", mResultPath);
            mReplayLog.InfoFormat("FileExtension: {0}", GetFileExtensionStr());
            mReplayLog.InfoFormat("ExternalParser: {0}", mRunnerInfo.Command);
            if (mRunnerInfo.VirtualMachine != null)
                mReplayLog.InfoFormat("VirtualMachine: {0}", mRunnerInfo.VirtualMachine);
        }

        string GetFileExtensionStr()
        {
            StringBuilder builder = new StringBuilder();

            foreach (string fileExtension in mFileExtensionToParser)
                builder.Append(string.Format("{0} ", fileExtension));

            return builder.ToString();
        }

        void PrintStatus()
        {
            mReplayLog.InfoFormat(mParseStats.GetStats());
        }

        void SaveSubDirectoriesInStack(Stack<string> stack, string folder)
        {
            try
            {
                string[] subDirectories = Directory.GetDirectories(folder);
                // Pushed in reverse, so the first listed subfolder is popped first.
                for (int i = subDirectories.Length - 1; i >= 0; i--)
                    stack.Push(subDirectories[i]);
            }
            catch (PathTooLongException)
            {
                mParseStats.NumNotChecked++;

                mReplayLog.WarnFormat(
                    "WARNING: Path: \"{0}\" too long, directory not checked",
                    folder);
            }
            catch (UnauthorizedAccessException)
            {
                mParseStats.NumNotChecked++;

                mReplayLog.WarnFormat(
                    "WARNING: Path: \"{0}\" access denied, directory not checked",
                    folder);
            }
        }

        IList<string> GetFiles(string folder)
        {
            List<string> files = new List<string>();

            try
            {
                // Files from each pattern are appended in turn; if a later pattern fails, the
                // files from earlier ones are kept.
                foreach (string fileExtension in mFileExtensionToParser)
                {
                    files.AddRange(Directory.GetFiles(
                        folder, fileExtension, SearchOption.TopDirectoryOnly));
                }
            }
            catch (PathTooLongException)
            {
                mParseStats.NumNotChecked++;

                mReplayLog.WarnFormat(
                    "WARNING: Path: \"{0}\" too long, directory not checked",
                    folder);
            }
            catch (UnauthorizedAccessException)
            {
                // Already counted and warned of when its subfolders were listed.
            }

            return files;
        }

        /// <summary>
        /// Braces are doubled for a path that is used as a log format string, where a lone brace
        /// would throw a FormatException. A path given as a format argument needs no doubling.
        /// </summary>
        string GetPathForFormat(string filePath)
        {
            return filePath.Replace("{", "{{").Replace("}", "}}");
        }

        string ReadFile(string filePath)
        {
            // Uses the detected encoding when there is one. NONE, which covers pure ASCII and
            // undetected files, falls back to the system default.
            Encoding encoding = EncodingManager.GetEncoding(filePath);

            if (encoding == null)
                encoding = Encoding.Default;

            // This StreamReader constructor also looks for a byte order mark and drops it, so the
            // compared content never includes the mark.
            StreamReader streamReader = new StreamReader(filePath, encoding);
            string fileData = streamReader.ReadToEnd();
            streamReader.Close();

            return fileData;
        }

        void SaveTreeFile(string path, TreeNode tree)
        {
            // Mirrors the path: with source src and result res, src\a\b.txt is written as
            // res\a\b.txt, and missing folders are created.
            string pathSaveResult = path.Replace(mSourcePath, mResultPath);
            string directory = Directory.GetParent(pathSaveResult).FullName;
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // The dump lists only the root's children, labelled starting from "0".
            File.WriteAllText(pathSaveResult,
                GetTreeStr(tree, ROOT_CHILD_IDENTIFIER), Encoding.UTF8);
        }

        /// <summary>
        /// Writes a node's text between # marks. A container also gets its end text and then its
        /// children through GetTreeStr.
        /// </summary>
        public string GetFullText(TreeNode tree, string parent)
        {
            if (!ContainerDeclaration.IsContainer(tree.Declaration))
            {
                return
                    "Text = #" + tree.Declaration.Text + "#" + Environment.NewLine;
            }

            ContainerDeclaration declaration =
                tree.Declaration as ContainerDeclaration;

            return
                "Text = #" + declaration.Text + "#" + Environment.NewLine +
                "EndText = #" + declaration.EndText + "#" + Environment.NewLine +
                GetTreeStr(tree, parent);
        }

        /// <summary>
        /// Labels each child by appending its position to the parent's label: the root's children
        /// are 0.0 and 0.1, and a child of 0.1 is 0.1.0. A node without children gives an empty
        /// string; otherwise the result ends with an empty line.
        /// </summary>
        string GetTreeStr(TreeNode tree, string parent)
        {
            if (!tree.HasChildren)
                return string.Empty;

            string result = string.Empty;

            int count = 0;
            // A copy is walked so that null children can be removed from the live tree without
            // disturbing the loop; removed nulls take no number.
            List<TreeNode> children = new List<TreeNode>(tree.Children);

            foreach (TreeNode child in children)
            {
                if (child == null)
                {
                    tree.Children.Remove(child);
                    continue;
                }

                string pathChild = parent + "." + count;

                result += "Children " + pathChild + Environment.NewLine +
                    GetFullText(child, pathChild);

                count++;
            }

            return result + Environment.NewLine;
        }

        void ConfigureLogging()
        {
            string log4NetPath = Path.Combine(GetAppPath(), LOG_FILE);

            XmlConfigurator.Configure(new FileInfo(log4NetPath));
        }

        static string GetAppPath()
        {
            return AssemblyLocation.GetAssemblyDirectory(Assembly.GetExecutingAssembly());
        }

        const int FREQ_PRINTS = 10000;
        const string LOG_FILE = "parsereplay.log.conf";
        const string FILE_EXTENSION_WILDCARD = "*.*";
        const string ROOT_CHILD_IDENTIFIER = "0";

        /// <summary>
        /// Static, but replaced by each constructor.
        /// </summary>
        static ParserStats mParseStats;

        string mSourcePath;
        string mResultPath;

        IList<string> mFileExtensionToParser;

        /// <summary>
        /// Replay outcomes go to one logger, and error details with stack traces go to another.
        /// </summary>
        ILog mReplayLog = LogManager.GetLogger("ParseReplay");
        ILog mReportBugLog = LogManager.GetLogger("BugReport");

        ParserRunnerInfo mRunnerInfo;
    }
}
