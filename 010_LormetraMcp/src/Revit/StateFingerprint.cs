using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Collects a <see cref="Fingerprint"/> of a document and its active view through the Revit
    /// API. It only reads. The 'full' level counts elements per category until the deadline, and
    /// is marked partial when the deadline runs out first.
    /// </summary>
    internal static class StateFingerprint
    {
        public static Fingerprint Collect(RevitToolContext revit, Document document, FingerprintLevel level, System.TimeSpan deadline)
        {
            var clock = Stopwatch.StartNew();
            var ui = revit.UiApplication.ActiveUIDocument;
            // The view and the selection belong to the window, so only the active document has them.
            bool active = ui != null && document.Equals(ui.Document);
            View? view = active ? ui!.ActiveView : null;

            var selection = active
                ? ui!.Selection.GetElementIds().Select(RevitIds.ToLong)
                : Enumerable.Empty<long>();

            FingerprintViewSettings? settings = null;
            if (view != null)
            {
                var categories = document.Settings.Categories.Cast<Category>().ToArray();
                settings = new FingerprintViewSettings(
                    view.IsTemporaryHideIsolateActive(),
                    view.IsTemporaryViewPropertiesModeEnabled(),
                    view.DetailLevel.ToString(),
                    view.DisplayStyle.ToString(),
                    // Category overrides and worksets are not read by this collector: null reports
                    // them as unavailable.
                    null,
                    categories.Count(c => view.GetCategoryHidden(c.Id)),
                    view.ViewTemplateId == ElementId.InvalidElementId ? null : view.ViewTemplateId.ToLong());
            }

            var links = new FilteredElementCollector(document).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>()
                .Select(link => new FingerprintLink(link.Id.ToLong(), link.GetLinkDocument() == null ? "unloaded" : "loaded"));

            FingerprintFull? full = null;
            bool partial = false;
            if (level == FingerprintLevel.Full)
            {
                var counts = new Dictionary<string, int>();
                int total = 0;
                foreach (Element element in new FilteredElementCollector(document).WhereElementIsNotElementType())
                {
                    if (clock.Elapsed > deadline)
                    {
                        partial = true;
                        break;
                    }
                    total++;
                    string name = element.Category?.Name ?? "(none)";
                    counts[name] = counts.TryGetValue(name, out int count) ? count + 1 : 1;
                }
                // A partial count would read as a change, so it is left out.
                full = partial ? null : new FingerprintFull(total, counts, null);
            }

            return new Fingerprint(
                level,
                partial,
                new FingerprintDocument(document.Title, document.IsModified),
                revit.OpenDocuments().Count,
                view == null ? null : new FingerprintView(view.Id.ToLong(), view.Name, view.ViewType.ToString()),
                new FingerprintSelection(selection),
                settings,
                null,
                new FingerprintLinks(links),
                full);
        }
    }
}
