/*
 * Keeps a per-document snapshot of the ids of non-linked ImportInstances and compares each
 * document change against it to decide whether to raise a blocking detection. OnDocumentEvent
 * seeds the snapshot from the model. On each change, DeleteWarning recomputes the current set,
 * stores it as the new baseline, and warns when elements were added and either previously known
 * imports vanished or were deleted, or the transaction name matches a reload and imports existed
 * before. Transactions whose names match group strings, or that add only groups or group types,
 * are excluded. Undo rebuilds the snapshot without warning.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using AccessPolicy;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

using Localization;

namespace Enforcement
{
    public sealed class ImportInstanceWatcher : PluginBase
    {
        /// <summary>
        /// Static, so all watcher instances share one snapshot per document; the constructor
        /// receives an Equals comparison for keys and a document.IsValidObject check.
        /// </summary>
        private static readonly LockedEntryList<Document, HashSet<ElementId>> KnownImportInstances =
            new((first, second) => first.Equals(second), document => document.IsValidObject);

        public string Name => StringTable.Text103();

        public string DisplayName => PolicyContext.Translate(Name);

        public string Description => PolicyContext.TranslateDirect(Name);

        public void Attach(DocumentGuardBase guard)
        {
            // Hands two callbacks to the guard through separate A overloads, one for document
            // events and one named change check.
            guard.A(OnDocumentEvent);
            guard.A(Name, DeleteWarning);
        }

        private static void OnDocumentEvent(object sender)
        {
            // Only a Document sender seeds the snapshot; any other sender is ignored.
            if (sender is not Document document)
                return;
            InitializeForDocument(document);
        }

        private static void InitializeForDocument(Document document)
        {
            // Initialize the state based on current DB model
            KnownImportInstances.Set(document, get_dwg_current(document));
        }

        private PolicyDetection CatchDwgUpdate(int addedCount)
        {
            PolicyDetection warning = new PolicyDetection
            {
                Name = Name,
                Style = AlertStyle.Block
            };
            warning.SetLabel(PolicyContext.CustomTranslator?.Localize(StringTable.GetCachedString519()) ?? StringTable.GetCachedString520());
            // The count is of all added elements, not only imports, so a change adding three
            // elements of which one is an import puts 3 in the tag.
            warning.SetTag(string.Format(StringTable.LookupString985(), addedCount));
            return warning;
        }

        private static bool IsGroupOrTypeAddedTransaction(Document document, DocumentChangedEventArgs args)
        {
            // The name check runs first, and elements are inspected only when no transaction name
            // matches.
            if (IsGroupTransactionName(args))
                return true;

            return IsGroupOrTypeAdded(document, args);
        }

        private static bool IsGroupTransactionName(DocumentChangedEventArgs args)
        {
            try
            {
                foreach (string transactionName in args.GetTransactionNames())
                {
                    if (string.IsNullOrWhiteSpace(transactionName))
                        continue;

                    // Case-insensitive substring match against either of two table strings; blank
                    // names are skipped.
                    if ((transactionName ?? string.Empty).Contains(StringTable.LookupString986(), StringComparison.OrdinalIgnoreCase) ||
                        (transactionName ?? string.Empty).Contains(StringTable.LookupString987(), StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch (Exception ex)
            {
                // A failure while reading names is reported and then treated as no match, so the
                // method returns false.
                ErrorReporter.Report(ex, null, StringTable.LookupString988(), 126, StringTable.LookupString989());
            }

            return false;
        }

        private static bool IsGroupOrTypeAdded(Document document, DocumentChangedEventArgs args)
        {
            ICollection<ElementId> addedIds = args.GetAddedElementIds();
            if (addedIds.Count == 0) // not likely
            {
                return false;
            }

            bool groupAdded = false;
            // Returns true only if every resolvable added element is a Group or GroupType; the
            // first other element returns false. If every id resolves to null, groupAdded stays
            // false.
            foreach (ElementId addedId in addedIds)
            {
                Element element = document.GetElement(addedId);
                if (element == null)
                    continue;

                bool isGroup = element is Group or GroupType;

                if (isGroup)
                    groupAdded = true;
                else
                    return false;
            }

            return groupAdded;
        }

        private static bool IsReloadTransaction(DocumentChangedEventArgs args)
        {
            try
            {
                foreach (string transactionName in args.GetTransactionNames())
                {
                    if (string.IsNullOrWhiteSpace(transactionName))
                        continue;

                    if ((transactionName ?? string.Empty).Contains(StringTable.LookupString990(), StringComparison.OrdinalIgnoreCase) ||
                        (transactionName ?? string.Empty).Contains(StringTable.LookupString991(), StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex, null, StringTable.LookupString992(), 175, StringTable.LookupString989());
            }

            return false;
        }

        private static HashSet<ElementId> get_dwg_current(Document document)
        {
            // Linked imports are excluded, so only embedded imports enter the snapshot.
            return new FilteredElementCollector(document)
                .OfClass(typeof(ImportInstance))
                .Cast<ImportInstance>()
                .Where(instance => !instance.IsLinked)
                .Select(instance => instance.Id)
                .ToHashSet();
        }

        private PolicyDetection? DeleteWarning(ChangeContext context)
        {
            if (context.EventArgs is not DocumentChangedEventArgs args)
                return null;

            Document document = args.GetDocument();

            // Rebuilding from the model after an undo keeps the undone state from counting as a
            // removal on the next change.
            if (context.UndoAction == ChangeOperation.Undo)
            {
                InitializeForDocument(document);
                return null;
            }

            // This includes elements of any type, not only imports.
            int addedCount = args.GetAddedElementIds().Count;

            HashSet<ElementId> current = get_dwg_current(document);

            bool formReload = IsReloadTransaction(args);

            if (!KnownImportInstances.TryGetValue(document, out HashSet<ElementId> previous))
            {
                // it's a first external update event when no data about previous exists
                // so remembering current state and going away
                KnownImportInstances.Set(document, current);
                // every next update will analyze the current state and compare it to this known state

                if (addedCount == 0)
                    return null;

                // On this first event there is no previous set to compare, so only a reload-named
                // transaction can warn.
                if (IsGroupOrTypeAddedTransaction(document, args))
                    return null;

                if (formReload)
                    return CatchDwgUpdate(addedCount);

                return null;
            }

            bool hadImports = previous.Count > 0;
            // Example: previous {A,B} and current {B,C} make importRemoved true because A is gone.
            bool importRemoved = previous.Any(id => !current.Contains(id));
            bool importDeleted = args.GetDeletedElementIds().Any(previous.Contains);

            // The baseline is replaced before the early returns, so every non-undo change updates
            // it, including changes that do not warn.
            KnownImportInstances.Set(document, current);

            if (addedCount == 0)
                return null;

            if (IsGroupOrTypeAddedTransaction(document, args))
                return null; // skip warning in this scenario

            // Example: previous {A}, current {C}, two added elements and no group transaction warn
            // with a count of 2. A reload alone warns only if imports existed before.
            if (importRemoved || importDeleted || (formReload && hadImports))
                return CatchDwgUpdate(addedCount);

            return null;
        }
    }
}
