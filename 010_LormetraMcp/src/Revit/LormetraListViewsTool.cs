/*
 * Lists the views of a Revit document that can be opened, with optional type and name filters and
 * a limit, and returns the list as text and as structured content. Execute resolves the document
 * and turns each openable view into a candidate. ViewList.Build then applies the filters and the
 * limit, and ViewList.Text renders the result.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Lists the views a plugin can open with view activation, so
/// the model can find the right one to <see cref="LormetraOpenViewTool"/> to by name.
/// </summary>
internal sealed class LormetraListViewsTool : McpTool<ListViewsArguments>
{
  public const string Name = "lormetra_list_views";

  /// <summary>
  /// In the schema all four properties are optional. The limit is described as ranging from 1 to
  /// 200 with a default of 50.
  /// </summary>
  public LormetraListViewsTool()
      : base(new ToolDefinition(
          Name,
          "List views",
          "Lists the views of a Revit document that can be opened (plans, sections, elevations, 3D views, sheets, schedules) with name, type and id, sorted by name. "
              + "Filter with 'type' (a part of the type name: ThreeD or 3D, FloorPlan, CeilingPlan, Section, Elevation, DrawingSheet, Schedule, ...) and 'name' (a part of the name, any case). "
              + "Big models have hundreds of views, so filter. The result also counts the views of each type in the document. "
              + "Use it to find what to pass to lormetra_open_view. Read-only.",
          @"{""type"":""object"",""properties"":{""type"":{""type"":""string"",""description"":""Part of the view type name, any case, for example 3D, FloorPlan, Section, DrawingSheet.""},""name"":{""type"":""string"",""description"":""Part of the view name, any case.""},""limit"":{""type"":""integer"",""description"":""At most this many views, from 1 to 200. Defaults to 50.""},""document"":{""type"":""string"",""description"":""Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.""}}}",
          new ToolAnnotations(ReadOnlyHint: true, DestructiveHint: false, IdempotentHint: true)))
  {
  }

  /// <summary>
  /// The argument checks are handed to the arguments type itself.
  /// </summary>
  protected override void Validate(ListViewsArguments arguments) => arguments.Validate();

  protected override ToolCallResult Execute(ListViewsArguments arguments, McpToolContext context)
  {
    // Outside Revit the call throws instead of returning an empty list.
    var revit = context as RevitToolContext
                ?? throw new InvalidOperationException("lormetra_list_views runs only inside Revit.");
    // With no document given, the schema says the active document is used.
    var document = revit.GetDocument(arguments.Document);
    // The same openable set and candidate shape are used by lormetra_open_view, so a name listed
    // here can be matched there.
    var candidates = ViewNavigation.OpenableViews(document).Select(ViewNavigation.Candidate).ToArray();
    // The filters and the limit are passed on unchanged. ViewList.Build applies them to the
    // candidates and also counts the views of each type.
    var result = ViewList.Build(candidates, arguments.Type, arguments.Name, arguments.Limit);
    // The same result goes out twice: once as readable text and once as structured data.
    return ToolCallResult.Structured(ViewList.Text(result), result);
  }
}
