/*
 * Reports Revit context as an MCP tool. It first lists every open document, marking which one is
 * active and which are family documents. It then adds details for one resolved document: its
 * active view, and the selected element ids when that document is the active one. Both parts go to
 * ContextReport.Build. Running outside a RevitToolContext throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Mcp.Tools;
using Autodesk.Revit.DB;

namespace Lormetra.Mcp.Revit
{
    internal sealed class LormetraGetContextTool : McpTool<McpDocumentArguments>
    {
        public const string Name = "lormetra_get_context";

        public LormetraGetContextTool() : base(new Protocol.ToolDefinition(Name,
            "Get Revit context",
            "Lists the documents open in Revit and, for one document (the active one by default), returns its active view and, " +
            "for the active document, the ids of the selected elements. Call this first to learn which document, view and " +
            "elements the user means. Read-only.",
            "{\"type\":\"object\",\"properties\":{\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by " + Name + ". Defaults to the active document.\"}}}",
            new Protocol.ToolAnnotations(true, false, true), null, false)) { }

        protected override Protocol.ToolCallResult Execute(McpDocumentArguments arguments, McpToolContext context)
        {
            RevitToolContext revit = context as RevitToolContext ?? throw new InvalidOperationException(Name + " runs only inside Revit.");
            Autodesk.Revit.UI.UIDocument ui = revit.UiApplication.ActiveUIDocument;
            Document active = ui == null ? null : ui.Document;
            IReadOnlyList<Document> open = revit.OpenDocuments();
            DocumentInfo[] documents = open.Select(d => new DocumentInfo(d.Title, IsSame(d, active), d.IsFamilyDocument)).ToArray();

            // With no open documents, or no title given and no active document, only the document
            // list is returned, with a null context, and GetDocument is never called.
            if (open.Count == 0 || (arguments.Document == null && active == null))
                return ContextReport.Build(documents, null);

            Document document = revit.GetDocument(arguments.Document);
            bool isActive = IsSame(document, active);
            View view = document.ActiveView;
            // A document can lack an active view, in which case viewInfo stays null.
            ViewInfo viewInfo = view == null ? null : new ViewInfo(RevitIds.ToLong(view.Id), view.Name, view.ViewType.ToString());
            // The selection is read only for the active document, since Selection belongs to the
            // active UIDocument. Otherwise it is null rather than an empty array, so "not known"
            // stays distinct from "nothing selected".
            long[] selection = isActive && ui != null
                ? ui.Selection.GetElementIds().Select(RevitIds.ToLong).ToArray()
                : null;
            return ContextReport.Build(documents, DocumentContext.Create(document.Title, isActive, viewInfo, selection));
        }

        /// <summary>
        /// Returns false whenever other is null, so with no active document every listed document
        /// is marked as not active.
        /// </summary>
        private static bool IsSame(Document document, Document other) => other != null && document.Equals(other);
    }
}
