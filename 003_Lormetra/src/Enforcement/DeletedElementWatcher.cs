/*
 * Policy plugin for a document guard: Attach registers the shared KnownLevelGrids refresh and this
 * class's Evaluate check under the plugin title. Evaluate handles only DocumentChanged events in
 * non-family documents and compares the deletions with the known level and grid IDs before it
 * updates that set.
 */
using AccessPolicy;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Localization;
using System;
using System.Collections.Generic;

namespace Enforcement;

/// <summary>
/// Checks each document change for deleted levels and grids that were known before the change.
/// When more of them were deleted than added, a blocking alert is returned. Undo refreshes
/// the known set instead.
/// </summary>
public sealed class DeletedElementWatcher : PluginBase
{
    public string GetTitle() => StringTable.Text107();

    public string GetDisplayName() => PolicyContext.Translate(GetTitle());

    public string GetDescription() => PolicyContext.TranslateDirect(GetTitle());

    public void Attach(DocumentGuardBase guard)
    {
        guard.RegisterRefresh(KnownLevelGrids.RefreshFromObject);
        guard.RegisterCheck(GetTitle(), Evaluate);
    }

    private PolicyDetection? Evaluate(ChangeContext context)
    {
        if (context.EventArgs is not DocumentChangedEventArgs args)
        {
            return null;
        }

        var document = args.GetDocument();
        if (document.IsFamilyDocument)
        {
            return null;
        }

        // Undo rebuilds the known set from the document and raises no alert.
        if (context.UndoAction == ChangeOperation.Undo)
        {
            KnownLevelGrids.RefreshKnownIds(document);
            return null;
        }

        var deletedIds = args.GetDeletedElementIds();

        IReadOnlyList<ElementId> removed;
        if (deletedIds == null || deletedIds.Count <= 0)
        {
            removed = Array.Empty<ElementId>();
        }
        else
        {
            // Matching happens before UpdateOnChange, so deletions are checked against the IDs
            // known before this change.
            removed = KnownLevelGrids.FilterKnownIds(document, deletedIds);
        }

        // Additions are counted only when some known element was removed, which skips that scan
        // otherwise.
        var addedCount = removed.Count > 0 ? KnownLevelGrids.CountAddedLevelGrids(document, args) : 0;

        // The known set is updated even when an alert follows, so the next change starts from the
        // current state.
        KnownLevelGrids.UpdateOnChange(document, args, context.UndoAction);

        if (removed.Count == 0 || addedCount >= removed.Count)
        {
            return null;
        }

        var alert = new PolicyDetection { Name = GetTitle(), Style = AlertStyle.Block };
        alert.SetLabel(PolicyContext.CustomTranslator?.Localize(StringTable.Text68()) ?? StringTable.Text69());
        // The tag shows the net loss; for example, 3 removed and 1 added shows 2.
        alert.SetTag(string.Format(StringTable.LookupString966(), removed.Count - addedCount));
        return alert;
    }
}
