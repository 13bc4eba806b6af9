/*
 * Keeps, for each open project document, a set of the element ids of its levels and grids, so
 * other code can test ids against it without collecting them again. CollectLevelGridIds builds the
 * set. GetKnownIds creates it on first read, RefreshKnownIds replaces it, and UpdateOnChange keeps
 * it current from document-change events. RefreshFromObject and UpdateOnChange skip family
 * documents. FilterKnownIds reads the set to keep only the given ids that are levels or grids,
 * while CountAddedLevelGrids inspects the elements of a change directly, without the set.
 */
using System;
using System.Collections.Generic;
using AccessPolicy;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Localization;

namespace App.Updates
{
    internal static class KnownLevelGrids
    {
        public static void RefreshFromObject(object value)
        {
            // An argument that is not a Document, null included, is ignored, and so is a family
            // document.
            Document document = value as Document;
            if (document == null || document.IsFamilyDocument)
            {
                return;
            }
            KnownLevelGrids.RefreshKnownIds(document);
        }

        public static void RefreshKnownIds(Document document)
        {
            KnownIds.Set(document, KnownLevelGrids.CollectLevelGridIds(document));
        }

        public static HashSet<ElementId> GetKnownIds(Document document)
        {
            // The collector is passed as the factory, so a document with no stored set gets one
            // built from a full collection.
            return KnownIds.GetOrAdd(document, new Func<Document, HashSet<ElementId>>(KnownLevelGrids.CollectLevelGridIds));
        }

        public static void UpdateOnChange(Document document, DocumentChangedEventArgs args, ChangeOperation operation)
        {
            if (document.IsFamilyDocument)
            {
                return;
            }
            // Only a committed change is applied incrementally; any other operation rebuilds the
            // whole set from the document.
            bool fullRefresh = operation != ChangeOperation.Committed;
            if (fullRefresh)
            {
                KnownLevelGrids.RefreshKnownIds(document);
            }
            else
            {
                // The incremental path edits the returned set in place rather than storing a new
                // one.
                HashSet<ElementId> knownIds = KnownLevelGrids.GetKnownIds(document);
                foreach (ElementId addedId in args.GetAddedElementIds())
                {
                    try
                    {
                        Element element = document.GetElement(addedId);
                        bool isLevelOrGrid;
                        // An added element is kept only if it is a Level or a Grid; a null element
                        // from GetElement fails both tests.
                        if (!(element is Level) && !(element is Grid))
                        {
                            isLevelOrGrid = false;
                        }
                        else
                        {
                            isLevelOrGrid = true;
                        }
                        if (isLevelOrGrid)
                        {
                            knownIds.Add(addedId);
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failure on one added id is reported, and the loop goes on with the
                        // next id.
                        ErrorReporter.Report(exception, null, StringTable.Text94(), 59, StringTable.Text95());
                    }
                }
                foreach (ElementId deletedId in args.GetDeletedElementIds())
                {
                    // Deleted ids are removed without a type check; removing an id that is not in
                    // the set does nothing.
                    knownIds.Remove(deletedId);
                }
            }
        }

        public static HashSet<ElementId> CollectLevelGridIds(Document document)
        {
            HashSet<ElementId> ids = new HashSet<ElementId>();
            try
            {
                // Levels and grids are collected in two passes into one set; if the second pass
                // throws, the returned set still holds the levels found before the error.
                foreach (ElementId levelId in new FilteredElementCollector(document).OfClass(typeof(Level)).ToElementIds())
                {
                    ids.Add(levelId);
                }
                foreach (ElementId gridId in new FilteredElementCollector(document).OfClass(typeof(Grid)).ToElementIds())
                {
                    ids.Add(gridId);
                }
            }
            catch (Exception exception)
            {
                ErrorReporter.Report(exception, null, StringTable.Text96(), 83, StringTable.Text95());
            }
            return ids;
        }

        public static int CountAddedLevelGrids(Document document, DocumentChangedEventArgs args)
        {
            // Counts the added elements that are a Level or a Grid; for example, added ids of a
            // level, a wall and a grid give 2. Unlike UpdateOnChange, an exception from GetElement
            // is not caught here.
            return System.Linq.Enumerable.Count<ElementId>(args.GetAddedElementIds(), delegate (ElementId id)
            {
                Element element = document.GetElement(id);
                bool isLevelOrGrid;
                if (!(element is Level) && !(element is Grid))
                {
                    isLevelOrGrid = false;
                }
                else
                {
                    isLevelOrGrid = true;
                }
                return isLevelOrGrid;
            });
        }

        public static IReadOnlyList<ElementId> FilterKnownIds(Document document, IEnumerable<ElementId> ids)
        {
            HashSet<ElementId> knownIds = KnownLevelGrids.GetKnownIds(document);
            List<ElementId> result = new List<ElementId>();
            // Keeps input order and duplicates: each occurrence of an id is added if the known set
            // contains it.
            foreach (ElementId id in ids)
            {
                if (knownIds.Contains(id))
                {
                    result.Add(id);
                }
            }
            return result;
        }

        /// <summary>
        /// Stored sets are keyed by document, compared with Equals, and IsValidObject is also given
        /// to the store as a predicate on documents.
        /// </summary>
        private static readonly LockedEntryList<Document, HashSet<ElementId>> KnownIds = new LockedEntryList<Document, HashSet<ElementId>>((Document left, Document right) => left.Equals(right), (Document document) => document.IsValidObject);
    }
}
