/*
 * Reports the state of Revit: each open document with its title, whether it is the active one and
 * whether it is a family document. For one resolved document it also reports the active view, and
 * the selected element ids only when that document is the active one. Execute needs a
 * RevitToolContext, and the report is built by ContextReport.Build.
 */
using System;
using System.Linq;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>The document, view and selection the other Revit tools act on, so the model can
/// state what it is about to change.</summary>
internal sealed class LormetraGetContextTool : McpTool<McpDocumentArguments>
{
  public const string Name = "lormetra_get_context";

  public LormetraGetContextTool()
      : base(new ToolDefinition(
          Name,
          "Get Revit context",
          "Lists the documents open in Revit and, for one document (the active one by default), returns its active view and, for the active document, the ids of the selected elements. Call this first to learn which document, view and elements the user means. Read-only.",
          @"{""type"":""object"",""properties"":{""document"":{""type"":""string"",""description"":""Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.""}}}",
          new ToolAnnotations(ReadOnlyHint: true, DestructiveHint: false, IdempotentHint: true))) { }

  protected override ToolCallResult Execute(McpDocumentArguments arguments, McpToolContext context)
  {
    // Any other context throws instead of returning a result, because every later step reads the
    // Revit application.
    var revit = context as RevitToolContext
                ?? throw new InvalidOperationException("lormetra_get_context runs only inside Revit.");
    // ActiveUIDocument can be null when nothing is active, so the UI document and its Document
    // both stay nullable.
    var activeUi = revit.UiApplication.ActiveUIDocument;
    var active = activeUi?.Document;
    var open = revit.OpenDocuments();
    // The document list is built before the early return, so it is reported even when no document
    // context is.
    var all = open.Select(d => new DocumentInfo(d.Title, IsSame(d, active), d.IsFamilyDocument)).ToArray();

    // No document to report on: the empty Revit start screen, or no open document at all.
    if (open.Count == 0 || (arguments.Document == null && active == null))
      return ContextReport.Build(all, null);

    // An explicit title is always resolved, but without a title this line is reached only when an
    // active document exists.
    var document = revit.GetDocument(arguments.Document);
    var isEffective = IsSame(document, active);

    var view = document.ActiveView;
    // ActiveView can be null, and then the view part is left out.
    var viewInfo = view == null
        ? null
        : new ViewInfo(view.Id.ToLong(), view.Name, view.ViewType.ToString());
    // Selection belongs to the active UI document, so it is read only when the resolved document
    // is that document; otherwise it stays null.
    var selection = isEffective && activeUi != null
        ? activeUi.Selection.GetElementIds().Select(RevitIds.ToLong).ToArray()
        : null;
    return ContextReport.Build(all, DocumentContext.Create(document.Title, isEffective, viewInfo, selection));
  }

  /// <summary>
  /// A null other never matches, so with no active document every entry is marked not active.
  /// </summary>
  private static bool IsSame(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Document? other)
      => other != null && document.Equals(other);
}
