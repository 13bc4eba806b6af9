using System;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Testing;

namespace Lormetra.Mcp.Revit
{
    // Revit API thread only. Development tools change documents, so they run
    // only on copies of the test models under the fixed self-test folder.
    public static class SelfTestDocuments
    {
        public static bool IsSelfTestCopy(Document document) { return Refusal(document) == null; }

        /// <summary>
        /// Null means the document may be used; otherwise the text explains to the agent why it is
        /// refused and what to do.
        /// </summary>
        public static string Refusal(Document document)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (!SelfTestPaths.IsSelfTestDocument(document.PathName))
            {
                string why = string.IsNullOrEmpty(document.PathName) ? "is not saved to a file" : "is not in that folder";
                return "Development tools work only with a copy of a test model in " + SelfTestPaths.Root + ". "
                    + "Document '" + document.Title + "' " + why + ". "
                    + "Copy a test model there and open it with lormetra_dev_open_model.";
            }
            // A workshared copy is accepted only if its central model is also under the self-test
            // folder.
            if (document.IsWorkshared && !SelfTestPaths.IsSelfTestDocument(CentralPath(document)))
            {
                // Copying a workshared file copies its central-model pointer;
                // letting Save through would write that remote central model.
                return "Document '" + document.Title + "' is a workshared model whose central model is outside "
                    + SelfTestPaths.Root + "; saving it would change that central model. "
                    + "Open the copy with lormetra_dev_open_model, which detaches it from its central model.";
            }
            return null;
        }

        private static string CentralPath(Document document)
        {
            ModelPath central = document.GetWorksharingCentralModelPath();
            return central == null ? null : ModelPathUtils.ConvertModelPathToUserVisiblePath(central);
        }
    }
}
