using System.Linq;

using Autodesk.Revit.DB;

using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Revit.Services
{
    /// <summary>
    /// Finds the user worksets that are closed in the open model: their elements are not loaded,
    /// so a scan cannot see them and may report them as deleted.
    /// </summary>
    public sealed class WorksetVisibilityService
    {
        public WorksetVisibilityInfo Analyze(Document document)
        {
            if (!document.IsWorkshared)
            {
                return WorksetVisibilityInfo.None;
            }

            var closed = new FilteredWorksetCollector(document)
                .OfKind(WorksetKind.UserWorkset)
                .Where(workset => !workset.IsOpen)
                .Select(workset => workset.Name)
                .ToList();

            return closed.Count == 0
                ? WorksetVisibilityInfo.None
                : new WorksetVisibilityInfo { HasClosedWorksets = true, ClosedWorksetNames = closed };
        }
    }
}
