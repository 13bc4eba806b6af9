using System.Collections.Generic;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// The fixed kind names, kept in one place so a record, a filter and a test cannot
    /// drift apart. <see cref="All"/> holds the spellings callers may copy into the
    /// <c>kinds</c> argument.
    /// </summary>
    internal static class EventKinds
    {
        /// <summary>
        /// These spellings are the wire values; changing one breaks callers that send it in kinds.
        /// </summary>
        public const string Dialog = "dialog";
        public const string Failure = "failure";
        public const string DocumentOpened = "documentOpened";
        public const string DocumentCreated = "documentCreated";
        public const string DocumentSaved = "documentSaved";
        public const string DocumentClosing = "documentClosing";
        public const string DocumentClosed = "documentClosed";
        public const string LogError = "logError";
        public const string Test = "test";

        /// <summary>
        /// An exception recorded by the exception watch; see <see cref="ExceptionRules"/>
        /// and <see cref="ExceptionLog"/>.
        /// </summary>
        public const string Exception = "exception";

        /// <summary>
        /// Every kind this server can deliver. A filter entry that is not one of these
        /// is refused rather than quietly matching nothing.
        /// </summary>
        public static IReadOnlyList<string> All { get; } = new[]
        {
            Dialog,
            Failure,
            DocumentOpened,
            DocumentCreated,
            DocumentSaved,
            DocumentClosing,
            DocumentClosed,
            LogError,
            Test,
            Exception,
        };
    }
}
