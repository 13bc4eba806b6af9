// Stand-in for the CAD host's API (family load events): FamilyLoadingIntoDocument is raised
// before a family file is loaded into a project (a handler may cancel the load) and
// FamilyLoadedIntoDocument after it. RaiseFamilyLoading/RaiseFamilyLoaded are the stand-in's seams
// for the host's part.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB.Events
{
    public class FamilyLoadingIntoDocumentEventArgs : RevitAPIPreDocEventArgs
    {
        internal FamilyLoadingIntoDocumentEventArgs(Document document, string familyName, string familyPath)
            : base(document) { FamilyName = familyName; FamilyPath = familyPath; }

        public string FamilyName { get; }
        public string FamilyPath { get; }
        internal bool Cancelled { get; private set; }
        public new bool Cancellable => true;
        public void Cancel() => Cancelled = true;
    }

    public class FamilyLoadedIntoDocumentEventArgs : RevitAPIPostDocEventArgs
    {
        internal FamilyLoadedIntoDocumentEventArgs(Document document, string familyName, string familyPath)
            : base(document, RevitAPIEventStatus.Succeeded) { FamilyName = familyName; FamilyPath = familyPath; }

        public string FamilyName { get; }
        public string FamilyPath { get; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public event EventHandler<FamilyLoadingIntoDocumentEventArgs>? FamilyLoadingIntoDocument;
        public event EventHandler<FamilyLoadedIntoDocumentEventArgs>? FamilyLoadedIntoDocument;

        /// <summary>Raises FamilyLoadingIntoDocument; true when no handler cancelled the load.</summary>
        internal bool RaiseFamilyLoading(Document document, string familyName, string familyPath)
        {
            var args = new FamilyLoadingIntoDocumentEventArgs(document, familyName, familyPath);
            FamilyLoadingIntoDocument?.Invoke(this, args);
            return !args.Cancelled;
        }

        internal void RaiseFamilyLoaded(Document document, string familyName, string familyPath) =>
            FamilyLoadedIntoDocument?.Invoke(this, new FamilyLoadedIntoDocumentEventArgs(document, familyName, familyPath));
    }

    public partial class ControlledApplication
    {
        public event EventHandler<FamilyLoadingIntoDocumentEventArgs>? FamilyLoadingIntoDocument { add => App.FamilyLoadingIntoDocument += value; remove => App.FamilyLoadingIntoDocument -= value; }
        public event EventHandler<FamilyLoadedIntoDocumentEventArgs>? FamilyLoadedIntoDocument { add => App.FamilyLoadedIntoDocument += value; remove => App.FamilyLoadedIntoDocument -= value; }
    }
}
