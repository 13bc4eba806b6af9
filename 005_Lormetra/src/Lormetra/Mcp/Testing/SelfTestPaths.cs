/*
 * Gives the self-test folder under local application data, and tells whether a path lies inside
 * it.
 */
using System;
using System.IO;

namespace Lormetra.Mcp.Testing
{
    // Where the self-test keeps its documents.

    public static partial class SelfTestPaths
    {
        /// <summary>
        /// This is Root written with the environment variable, for use in messages.
        /// </summary>
        public const string DisplayName = "%LocalAppData%\\Lormetra\\Mcp\\selftest";

        /// <summary>
        /// Root is resolved again on every read.
        /// </summary>
        public static string Root => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lormetra", "Mcp", "selftest");

        public static bool IsSelfTestDocument(string path)
        {
            return IsInside(path, Root);
        }
    }
}
