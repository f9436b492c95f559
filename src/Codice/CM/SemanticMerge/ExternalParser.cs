using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using YamlDotNet.RepresentationModel;

using Codice.Client.Common;
using Codice.Tree;

namespace Codice.CM.SemanticMerge
{
    /// <summary>
    /// Client of an external parser process. The process is started once and is given one file
    /// at a time as three lines (file, encoding, descriptor output); it answers OK or KO.
    /// </summary>
    public class ExternalParser : IParser
    {
        public ExternalParser(ParserRunnerInfo runnerInfo)
        {
            mRunnerInfo = runnerInfo;
        }

        /// <summary>
        /// Returns once the parser has created the flag file, which tells that it is ready.
        /// </summary>
        public void Start()
        {
            string flagFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string arguments = string.Format("shell \"{0}\"", flagFile);

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;

            if (mRunnerInfo.VirtualMachine != null)
            {
                startInfo.FileName = mRunnerInfo.VirtualMachine;
                startInfo.Arguments = mRunnerInfo.Command + " " + arguments;
            }
            else
            {
                startInfo.FileName = mRunnerInfo.Command;
                startInfo.Arguments = arguments;
            }

            mProcess = Process.Start(startInfo);

            while (!File.Exists(flagFile))
            {
                if (mProcess.HasExited)
                {
                    throw new Exception(string.Format(
                        "The external parser exited with code {0} before it was ready",
                        mProcess.ExitCode));
                }

                Thread.Sleep(READY_WAIT_MILLISECONDS);
            }

            File.Delete(flagFile);
        }

        /// <summary>
        /// Returns null when the parser answers KO or gives no answer.
        /// </summary>
        public TreeNode Parse(string text)
        {
            string inputFile = Path.GetTempFileName();
            string outputFile = Path.GetTempFileName();

            try
            {
                File.WriteAllText(inputFile, text, EncodingManager.UTF8WithoutBOM);

                mProcess.StandardInput.WriteLine(inputFile);
                mProcess.StandardInput.WriteLine(EncodingManager.UTF8WithoutBOM.WebName);
                mProcess.StandardInput.WriteLine(outputFile);
                mProcess.StandardInput.Flush();

                if (mProcess.StandardOutput.ReadLine() != PARSE_OK)
                    return null;

                return BuildTree(File.ReadAllText(outputFile), text);
            }
            finally
            {
                File.Delete(inputFile);
                File.Delete(outputFile);
            }
        }

        public void Dispose()
        {
            mProcess.StandardInput.WriteLine(END_COMMAND);
            mProcess.StandardInput.Flush();

            mProcess.WaitForExit();
        }

        static TreeNode BuildTree(string descriptor, string text)
        {
            YamlStream yaml = new YamlStream();
            yaml.Load(new StringReader(descriptor));

            return BuildNode((YamlMappingNode)yaml.Documents[0].RootNode, text);
        }

        /// <summary>
        /// A node with a span is a plain node; any other node is a container. The root has no
        /// header span, so its Text is empty.
        /// </summary>
        static TreeNode BuildNode(YamlMappingNode node, string text)
        {
            if (node.Children.ContainsKey(SPAN))
                return new TreeNode(new Declaration(GetSpanText(node, SPAN, text)));

            TreeNode result = new TreeNode(new ContainerDeclaration(
                GetSpanText(node, HEADER_SPAN, text),
                GetSpanText(node, FOOTER_SPAN, text)));

            foreach (YamlNode child in (YamlSequenceNode)node.Children[CHILDREN])
                result.Children.Add(BuildNode((YamlMappingNode)child, text));

            return result;
        }

        /// <summary>
        /// Both ends of a span are included, so [0, -1] is empty.
        /// </summary>
        static string GetSpanText(YamlMappingNode node, string spanKey, string text)
        {
            YamlNode span;
            if (!node.Children.TryGetValue(spanKey, out span))
                return string.Empty;

            YamlSequenceNode bounds = (YamlSequenceNode)span;
            int start = int.Parse(((YamlScalarNode)bounds.Children[0]).Value);
            int end = int.Parse(((YamlScalarNode)bounds.Children[1]).Value);

            return text.Substring(start, end - start + 1);
        }

        const int READY_WAIT_MILLISECONDS = 50;
        const string PARSE_OK = "OK";
        const string END_COMMAND = "end";

        const string SPAN = "span";
        const string HEADER_SPAN = "headerSpan";
        const string FOOTER_SPAN = "footerSpan";
        const string CHILDREN = "children";

        ParserRunnerInfo mRunnerInfo;
        Process mProcess;
    }
}
