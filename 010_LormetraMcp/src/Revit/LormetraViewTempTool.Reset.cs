using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Lormetra.Mcp.Revit
{
    internal sealed partial class LormetraViewTempTool
    {
        /// <summary>
        /// Turns off the temporary isolation this tool made in the view. One the user made by hand
        /// has no stored entry and is left on, with a warning.
        /// </summary>
        private void Reset(Document document, Autodesk.Revit.DB.View view, List<string> applied, List<string> warnings)
        {
            bool ours = _state.Remove(document.Title, RevitIds.ToLong(view.Id));
            if (!view.IsTemporaryHideIsolateActive())
            {
                return;
            }

            if (!ours)
            {
                warnings.Add("The temporary hide/isolate in this view was made by the user; reset leaves it as it is.");
                return;
            }

            InTransaction(
                document,
                "Lormetra: reset temporary isolate",
                () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate));
            applied.Add("reset: temporary isolation turned off");
        }
    }
}
