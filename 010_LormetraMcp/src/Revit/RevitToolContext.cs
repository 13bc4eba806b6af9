/*
 * Gives tools the Revit application and resolves which document a call refers to: the active one
 * when none is named, otherwise a title match among the open, non-linked documents.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    // Revit API thread only.
    public sealed class RevitToolContext : McpToolContext
    {
        internal RevitToolContext(UIApplication uiApplication)
        {
            UiApplication = uiApplication;
        }

        public UIApplication UiApplication { get; }

        public Document GetDocument(string document)
        {
            // A null name means the active document; with no model open the call fails with
            // NoActiveDocument.
            if (document == null)
            {
                var active = UiApplication.ActiveUIDocument?.Document;
                if (active == null)
                    throw new McpErrorException(McpErrorCodes.NoActiveDocument,
                        "No active document. Ask the user to open a model, or pass 'document' with a title from lormetra_get_context.");
                return active;
            }
            var docs = OpenDocuments();
            var all = new string[docs.Count];
            for (int i = 0; i < docs.Count; i++) all[i] = docs[i].Title;
            // The matcher sees the titles in the same order as docs and returns an index into it.
            return docs[DocumentMatcher.Find(all, document)];
        }

        internal IReadOnlyList<Document> OpenDocuments()
        {
            // Linked models are excluded, so they cannot be picked by title.
            return UiApplication.Application.Documents
                .Cast<Document>()
                .Where(d => !d.IsLinked)
                .ToArray();
        }
    }
}
