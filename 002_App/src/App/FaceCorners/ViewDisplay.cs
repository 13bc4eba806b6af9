using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Segments.Core;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Storage;

namespace App.FaceCorners
{
    /// <summary>
    /// Display of the add-in's plates in one view of a document.
    /// </summary>
    public sealed class ViewDisplay
    {
        private readonly Document _document;
        private readonly View _view;

        public ViewDisplay(Document document, View view)
        {
            _document = document;
            _view = view;
        }

        /// <summary>Shows a plate in the view when the view hides it.</summary>
        public void DisplayElementInView(ElementId elementId)
        {
            Element element = _document.GetElement(elementId);
            if (_view == null || element == null || !element.IsHidden(_view))
            {
                return;
            }

            _view.UnhideElements(new List<ElementId> { elementId });
        }
    
        /// <summary>The views among <paramref name="ids"/>, templates left out.</summary>
        public static IReadOnlyList<View> FindViews(Document document, IEnumerable<ElementId> ids) =>
            ids.Select(document.GetElement).OfType<View>().Where(v => !v.IsTemplate).ToList();

        /// <summary>
        /// Shows the add-in's plates in each view in the mode: hidden, or shown with the check view's
        /// transparency (Check) or none (Construction, Drafting). Needs an open transaction.
        /// </summary>
        public void ApplyDisplayMode(IReadOnlyList<View> views, SegmentViewDisplayMode mode)
        {
            var linker = new ElementLinker();
            List<ElementId> plates = new FilteredElementCollector(_document).OfClass(typeof(DirectShape))
                .Where(e => linker.GetSegmentId(e) is not null).Select(e => e.Id).ToList();
            foreach (View view in views)
            {
                if (plates.Count == 0)
                    continue;
                if (mode == SegmentViewDisplayMode.Hidden)
                {
                    view.HideElements(plates);
                    continue;
                }

                view.UnhideElements(plates);
                int transparency = mode == SegmentViewDisplayMode.Check
                    ? SegmentDefinition.CheckViewTransparency
                    : SegmentDefinition.DefaultTransparency;
                foreach (ElementId plate in plates)
                    view.SetElementOverrides(plate, new OverrideGraphicSettings().SetSurfaceTransparency(transparency));
            }
        }
    }
}
