/*
 * Raises a blocking policy detection when a document change adds at least one ImportInstance that
 * is not linked. Attach hands Name and DeleteWarning to the guard. DeleteWarning checks the
 * event's added element ids and, on a match, builds the detection through CreateWarningText.
 */
#nullable enable
using System.Collections.Generic;
using AccessPolicy;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Localization;

namespace Enforcement
{
    public sealed class ImportAddWarner : PluginBase
    {
        public string Name => StringTable.Text109();

        public string DisplayName => PolicyContext.Translate(Name);

        public string Description => PolicyContext.TranslateDirect(Name);

        public void Attach(DocumentGuardBase guard)
        {
            // Passes this plugin's Name and the DeleteWarning callback to the guard's A.
            guard.A(Name, DeleteWarning);
        }

        private PolicyDetection CreateWarningText()
        {
            PolicyDetection warning = new PolicyDetection
            {
                Name = Name,
                Style = AlertStyle.Block
            };
            // When a custom translator is set and returns non-null, its localization is used;
            // otherwise the cached fallback string is used.
            warning.SetLabel(PolicyContext.CustomTranslator?.Localize(StringTable.GetCachedString521()) ?? StringTable.GetCachedString522());
            warning.SetTag(StringTable.LookupString993());
            return warning;
        }

        private PolicyDetection? DeleteWarning(ChangeContext context)
        {
            if (context.EventArgs is not DocumentChangedEventArgs args)
                return null;

            // Undo steps never warn, so reverting a change produces no block.
            if (context.UndoAction == ChangeOperation.Undo)
                return null;

            Document document = args.GetDocument();

            ICollection<ElementId> addedIds = args.GetAddedElementIds();

            if (addedIds.Count == 0) // not likely
                return null;

            foreach (var elementId in addedIds)
            {
                // Missing elements, non-import elements and linked imports are skipped.
                if (document.GetElement(elementId) is not ImportInstance instance || instance.IsLinked)
                    continue;

                // Stops at the first match, so a change that adds several imports still yields one
                // detection.
                return CreateWarningText(); // return if one dwg import is new
            }

            return null;
        }
    }
}
