/*
 * Names every kind a kinds argument may ask for. ParseKinds resolves user input to these exact
 * strings, and All, in this order, is both its lookup list and the list quoted in its error
 * message.
 */
namespace Lormetra.Mcp.Tools;

/// <summary>The kinds of records the event journal holds.</summary>
internal static class EventKinds
{
    public const string Dialog = "dialog";
    public const string Failure = "failure";
    public const string DocumentOpened = "documentOpened";
    public const string DocumentCreated = "documentCreated";
    public const string DocumentSaved = "documentSaved";
    public const string DocumentClosing = "documentClosing";
    public const string DocumentClosed = "documentClosed";
    public const string LogError = "logError";
    public const string Test = "test";
    public const string Exception = "exception";

    public static IReadOnlyList<string> All { get; } =
    [
        Dialog, Failure, DocumentOpened, DocumentCreated, DocumentSaved,
        DocumentClosing, DocumentClosed, LogError, Test, Exception,
    ];
}
