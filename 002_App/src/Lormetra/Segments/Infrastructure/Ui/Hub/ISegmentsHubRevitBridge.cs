/*
 * Binds a segments hub view model to a host document, and rebinds it when the document changes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.UI.ViewModels.Hub;

namespace Lormetra.Segments.Infrastructure.Ui.Hub
{
	public interface ISegmentsHubRevitBridge
	{
		Document Document { get; }

		void Wire(SegmentsHubViewModel hub);

		void Unwire(SegmentsHubViewModel hub);

		void UpdateContext(Document document, UIDocument uiDocument);

		bool IsBoundTo(Document document);
	}
}
