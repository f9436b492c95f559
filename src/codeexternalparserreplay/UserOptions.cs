/*
 * Turns command-line arguments of the form name=value into the replay settings. Each argument is
 * split at its first '=', the name is matched exactly against a long and a short spelling, and the
 * value is stored. HasError then reports a malformed or unknown argument, or a missing required
 * one.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace codeexternalparserreplay
{
    /// <summary>
    /// Parses name=value arguments. Source, result and external parser are required; the rest are
    /// optional.
    /// </summary>
    class UserOptions
    {
        internal string SourcesPath
        {
            get { return mSourcesPath; }
        }

        internal string ResultsPath
        {
            get { return mResultsPath; }
        }

        internal IList<string> FileExtensionToParser
        {
            get { return mFileExtensionToParser; }
        }

        internal string VirtualMachine
        {
            get { return mVirtualMachine; }
        }

        internal string ExternalParser
        {
            get { return mExternalParser; }
        }

        internal static UserOptions Get(string[] args)
        {
            // The constructor is private, so this is the only way to build one, and the result is
            // never null.
            return new UserOptions(args);
        }

        internal bool HasError()
        {
            // The virtual machine and the patterns may stay null; the executor treats a null
            // pattern list as "*.*".
            return mIsError || mSourcesPath == null || mResultsPath == null ||
                mExternalParser == null;
        }

        UserOptions(string[] args)
        {
            ProcessArguments(args);
        }

        void ProcessArguments(string[] args)
        {
            foreach (string arg in args)
            {
                // Only the first '=' ends the name, so a value may hold '=' as well.
                string[] pair = arg.Split(ARG_SPLITTER, 2);

                // An argument without '=' stops processing, and later arguments are left unread.
                if (pair.Length != 2)
                {
                    mIsError = true;
                    return;
                }

                StoreArgument(pair[0], pair[1]);
            }
        }

        void StoreArgument(string name, string value)
        {
            // Names are compared case-sensitively, so "--Source" is unknown; a repeated name keeps
            // its last value.
            switch (name)
            {
                case SOURCE:
                case SOURCE_SHORT:
                    // Made absolute against the current directory, so the file paths found under
                    // it start with this same text, which SaveTreeFile replaces with the result
                    // path.
                    mSourcesPath = Path.GetFullPath(value);
                    break;

                case RESULT:
                case RESULT_SHORT:
                    mResultsPath = Path.GetFullPath(value);
                    break;

                case FILE_EXTENSION:
                case FILE_EXTENSION_SHORT:
                    // For example, "*.cs;*.txt" gives two patterns, each passed to
                    // Directory.GetFiles.
                    mFileExtensionToParser = value.Split(LIST_SPLITTER);
                    break;

                case VIRTUAL_MACHINE:
                case VIRTUAL_MACHINE_SHORT:
                    mVirtualMachine = value;
                    break;

                case EXTERNAL_PARSER:
                case EXTERNAL_PARSER_SHORT:
                    mExternalParser = value;
                    break;

                default:
                    // An unknown name sets the error flag, but later arguments are still read.
                    mIsError = true;
                    break;
            }
        }

        bool mIsError = false;

        string mSourcesPath;
        string mResultsPath;

        IList<string> mFileExtensionToParser;

        string mVirtualMachine;
        string mExternalParser;

        const char ARG_SPLITTER = '=';
        const char LIST_SPLITTER = ';';

        const string SOURCE = "--source";
        const string SOURCE_SHORT = "-s";

        const string RESULT = "--result";
        const string RESULT_SHORT = "-r";

        const string FILE_EXTENSION = "--fileextension";
        const string FILE_EXTENSION_SHORT = "-fe";

        const string VIRTUAL_MACHINE = "--virtualmachine";
        const string VIRTUAL_MACHINE_SHORT = "-vm";

        const string EXTERNAL_PARSER = "--externalparser";
        const string EXTERNAL_PARSER_SHORT = "-ep";
    }
}
