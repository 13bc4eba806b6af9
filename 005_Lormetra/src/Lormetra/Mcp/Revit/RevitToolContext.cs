/*
 * Wraps the UIApplication for tools and resolves a document argument to a Revit Document. A null
 * argument means the active document. A title is matched against the open documents, with linked
 * models excluded, through DocumentMatcher, which returns an index into the titles.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>The tool context inside Revit: the UIApplication and its open documents.</summary>
    /// <remarks>All access is assumed to happen on Revit's API thread.</remarks>
    public sealed class RevitToolContext : McpToolContext
    {
        internal RevitToolContext(UIApplication uiApplication)
        {
            UiApplication = uiApplication;
        }

        public UIApplication UiApplication { get; }

        public Document GetDocument(string document)
        {
            // A null argument selects the active document; error -32002 is raised when no model is
            // active.
            if (document == null)
            {
                var active = UiApplication.ActiveUIDocument?.Document;
                if (active == null)
                    throw new McpErrorException(-32002,
                        "No active document. Ask the user to open a model, or pass 'document' with a title from lormetra_get_context.");
                return active;
            }

            // The titles array is built from the same list in the same order, so the index
            // DocumentMatcher.Find returns picks the matching Document.
            var open = OpenDocuments();
            var titles = open.Select(d => d.Title).ToArray();
            return open[DocumentMatcher.Find(titles, document)];
        }

        /// <summary>Open documents, linked models excluded.</summary>
        internal IReadOnlyList<Document> OpenDocuments()
        {
            var result = new List<Document>();
            foreach (Document doc in UiApplication.Application.Documents)
            {
                // Linked models are left out, so they can never be chosen by title.
                if (doc.IsLinked) continue;
                result.Add(doc);
            }
            return result.ToArray();
        }
    }
}
