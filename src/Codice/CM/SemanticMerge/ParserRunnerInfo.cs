namespace Codice.CM.SemanticMerge
{
    /// <summary>
    /// How to start an external parser: its command, run by the virtual machine when one is set.
    /// </summary>
    public class ParserRunnerInfo
    {
        public ParserRunnerInfo(string virtualMachine, string command)
        {
            mVirtualMachine = virtualMachine;
            mCommand = command;
        }

        public string VirtualMachine
        {
            get { return mVirtualMachine; }
        }

        public string Command
        {
            get { return mCommand; }
        }

        string mVirtualMachine;
        string mCommand;
    }
}
