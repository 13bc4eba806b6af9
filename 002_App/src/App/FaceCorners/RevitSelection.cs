using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Lormetra.Segments.Storage;

namespace App.FaceCorners
{
    /// <summary>
    /// The segments behind the host's current selection: the selected plates' linked segment ids,
    /// in selection order, each once.
    /// </summary>
    internal static class RevitSelection
    {
        public static IReadOnlyList<Guid> GetSelectedSegmentIds(UIDocument uiDocument, ElementLinker link, PlateIndex plateIndex = null)
        {
            var ids = new List<Guid>();
            foreach (var elementId in uiDocument.Selection.GetElementIds())
            {
                if (uiDocument.Document.GetElement(elementId) is { } element
                    && link.GetSegmentId(element) is { } segmentId
                    && (plateIndex == null || plateIndex.TryGetElementId(segmentId, out _))
                    && !ids.Contains(segmentId))
                {
                    ids.Add(segmentId);
                }
            }

            return ids;
        }
    }
}
