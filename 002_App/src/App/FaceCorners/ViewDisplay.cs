using System.Collections.Generic;
using Autodesk.Revit.DB;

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
    }
}
