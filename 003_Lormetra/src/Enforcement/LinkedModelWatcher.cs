/*
 * Keeps a snapshot of link element IDs for each document and raises a blocking alert when a change
 * removes any of them. Attach registers RefreshFromObject as the guard's refresh and Evaluate as
 * its check. Each non-undo change rebuilds the current set, counts the snapshot IDs that are gone,
 * and replaces the snapshot. LinkedElementUpdater reads the same snapshot through TryGetKnownLinks
 * to filter its deletions.
 */
using AccessPolicy;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Localization;
using System.Collections.Generic;
using System.Linq;

namespace Enforcement;

/// <summary>
/// Tracks the link elements of each document (Revit link instances and types, external CAD link
/// types, linked imports and their types). After each change the known set is compared with the
/// current one; when elements went missing, a blocking alert names how many. Undo refreshes
/// the known set instead.
/// </summary>
public sealed class LinkedModelWatcher : PluginBase
{
    /// <summary>
    /// Entries are keyed by Document and compared with Equals; the second delegate tells whether a
    /// document is still a valid object.
    /// </summary>
    private static readonly LockedEntryList<Document, HashSet<ElementId>> KnownLinkElementIds
        = new LockedEntryList<Document, HashSet<ElementId>>(
            (left, right) => left.Equals(right),
            document => document.IsValidObject);

    public string GetTitle() => StringTable.Text108();

    public string GetDisplayName() => PolicyContext.Translate(GetTitle());

    public string GetDescription() => PolicyContext.TranslateDirect(GetTitle());

    public void Attach(DocumentGuardBase guard)
    {
        guard.RegisterRefresh(RefreshFromObject);
        guard.RegisterCheck(GetTitle(), Evaluate);
    }

    /// <summary>
    /// Returns false when no snapshot exists for the document, and callers then have no filter to
    /// apply.
    /// </summary>
    internal static bool TryGetKnownLinks(Document document, out HashSet<ElementId> knownLinks)
    {
        return KnownLinkElementIds.TryGetValue(document, out knownLinks);
    }

    /// <summary>
    /// Accepts any object; anything other than a non-family Document is ignored.
    /// </summary>
    private static void RefreshFromObject(object state)
    {
        if (state is not Document document || document.IsFamilyDocument)
        {
            return;
        }

        RefreshKnownLinks(document);
    }

    private static void RefreshKnownLinks(Document document)
    {
        KnownLinkElementIds.Set(document, CollectLinkElementIds(document));
    }

    /// <summary>
    /// Collects Revit link instances and types, CAD link types that reference an external file, and
    /// linked imports together with their type, skipping a type ID that is invalid. The HashSet
    /// keeps an ID that appears twice only once.
    /// </summary>
    private static HashSet<ElementId> CollectLinkElementIds(Document document)
    {
        var ids = new HashSet<ElementId>();

        foreach (var id in new FilteredElementCollector(document).OfClass(typeof(RevitLinkInstance)).ToElementIds())
        {
            ids.Add(id);
        }

        foreach (var id in new FilteredElementCollector(document).OfClass(typeof(RevitLinkType)).ToElementIds())
        {
            ids.Add(id);
        }

        foreach (var linkType in new FilteredElementCollector(document).OfClass(typeof(CADLinkType)).Cast<CADLinkType>())
        {
            if (linkType.IsExternalFileReference())
            {
                ids.Add(linkType.Id);
            }
        }

        foreach (var import in new FilteredElementCollector(document).OfClass(typeof(ImportInstance)).Cast<ImportInstance>())
        {
            if (import.IsLinked)
            {
                ids.Add(import.Id);

                var typeId = import.GetTypeId();
                if (typeId != ElementId.InvalidElementId)
                {
                    ids.Add(typeId);
                }
            }
        }

        return ids;
    }

    private PolicyDetection CreateAlert(int removedCount)
    {
        // The label uses the custom translator when one is set, and the tag formats the number of
        // removed elements.
        var alert = new PolicyDetection { Name = GetTitle(), Style = AlertStyle.Block };
        alert.SetLabel(PolicyContext.CustomTranslator?.Localize(StringTable.Text77()) ?? StringTable.Text78());
        alert.SetTag(string.Format(StringTable.LookupString967(), removedCount));
        return alert;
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

        // Undo rebuilds the snapshot from the document and raises no alert.
        if (context.UndoAction == ChangeOperation.Undo)
        {
            RefreshKnownLinks(document);
            return null;
        }

        // The whole set is rebuilt by scanning the document on every change.
        var currentIds = CollectLinkElementIds(document);

        // The first check for a document only stores a baseline, so it raises no alert even if
        // links were deleted in that change.
        if (!KnownLinkElementIds.TryGetValue(document, out var knownIds))
        {
            KnownLinkElementIds.Set(document, currentIds);
            return null;
        }

        // Only missing IDs count, and new links don't offset them; for example, known {A,B,C} and
        // current {A,D} gives 2.
        var removedCount = 0;
        foreach (var id in knownIds)
        {
            if (!currentIds.Contains(id))
            {
                removedCount++;
            }
        }

        // The snapshot is replaced before returning, so the same deletions aren't counted again on
        // the next change.
        KnownLinkElementIds.Set(document, currentIds);

        if (removedCount == 0)
        {
            return null;
        }

        return CreateAlert(removedCount);
    }
}
