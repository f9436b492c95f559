/*
 * Finds the file path an assembly was loaded from. It prefers the escaped code base when that is
 * an absolute file URI, converting it to a local path, and otherwise uses Assembly.Location.
 */
using System;
using System.Reflection;
using System.IO;

namespace Codice.Utils
{
    public class AssemblyLocation
    {
        public static string GetAssemblyLocation(Assembly assembly)
        {
            string location = assembly.EscapedCodeBase;

            if (location == null)
                return assembly.Location;

            Uri uri;

            if (!Uri.TryCreate(location, UriKind.Absolute, out uri))
            {
                // We can't convert from the escaped codebase to an uri: I try with location
                return assembly.Location;
            }

            // LocalPath unescapes the URI, so %20 becomes a space.
            if (uri.IsFile)
                return uri.LocalPath;

            return assembly.Location;
        }

        public static string GetAssemblyDirectory(Assembly assembly)
        {
            return Path.GetDirectoryName(GetAssemblyLocation(assembly));
        }
    }
}
