using System;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Opens a view: activates it in the UI, where the user sees it. Showing a model is not editing one,
/// so the document is not touched. Find the view first with
/// <see cref="LormetraListViewsTool"/>, then pass its name (or id) here.
/// </summary>
internal sealed class LormetraOpenViewTool : McpTool<OpenViewArguments>
{
  public const string Name = "lormetra_open_view";

  public LormetraOpenViewTool()
      : base(new ToolDefinition(
          Name,
          "Open a view",
          "Opens a view in Revit and makes it the active view: a plan, section, elevation, 3D view, sheet or schedule. Pass the view name exactly as the user sees it in the Project Browser (or the view id). To find the right view first, use lormetra_list_views. Changes only what is shown on screen, not the model. Works in the active document.",
          @"{""type"":""object"",""properties"":{""view"":{""type"":""string"",""description"":""Name of the view as shown in the Project Browser, or its element id.""},""document"":{""type"":""string"",""description"":""Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.""}},""required"":[""view""]}",
          ViewNavigation.Annotations))
  {
  }

  protected override ToolCallResult Execute(OpenViewArguments arguments, McpToolContext context)
  {
    var revit = context as RevitToolContext
                ?? throw new InvalidOperationException("lormetra_open_view runs only inside Revit.");
    // The view can only be activated in the UI document, so the named document is resolved
    // together with its UI document.
    var (ui, document) = ViewNavigation.ResolveActive(revit, arguments.Document);
    var views = ViewNavigation.OpenableViews(document);

    // Matches the argument against the name or the id of each openable view; a missing view is
    // left to the matcher to report.
    var found = ViewMatcher.Find(views.Select(ViewNavigation.Candidate).ToArray(), arguments.View);
    // Maps the match back to the Revit view by id; it is found because the candidates were built
    // from these same views.
    var view = views.First(v => v.Id.ToLong() == found.Id);

    // Activation changes only what is shown; no transaction is opened and the model is not edited.
    ViewNavigation.Activate(ui, view);
    var info = ViewNavigation.Describe(view);
    return ToolCallResult.Structured($"Opened view '{info.Name}' ({info.ViewType}, id {info.Id}).", ViewNavigation.Finish(ui));
  }
}
