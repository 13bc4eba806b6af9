using System;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Testing;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// What a development tool is allowed to write to (<see cref="SelfTestPaths"/>).
    ///
    /// The rule is the folder, not the name: a document under the self-test folder is one a
    /// tool made and one a tool may change. A workshared document in that folder whose central
    /// model is elsewhere is refused, because saving it would also save the central model.
    /// </summary>
    public static class SelfTestDocuments
    {
        /// <summary>Whether this document is a copy a tool made.</summary>
        public static bool IsSelfTestCopy(Document document)
        {
            // A document is a self-test copy exactly when no refusal applies, so both checks share
            // one rule.
            return Refusal(document) == null;
        }

        /// <summary>
        /// Why this document cannot be changed by a tool, or <c>null</c> if it can. The reason
        /// is part of the answer a caller gets back, so it names the folder.
        /// </summary>
        public static string Refusal(Document document)
        {
            if (document == null) throw new System.ArgumentNullException("document");

            // The check is on the path: a document with no path fails here and gets the "not
            // saved" reason.
            if (!SelfTestPaths.IsSelfTestDocument(document.PathName))
            {
                var cause = string.IsNullOrEmpty(document.PathName)
                    ? "is not saved to a file" : "is not in that folder";
                return "Development tools work only with a copy of a test model in "
                    + SelfTestPaths.Root + ". Document '" + document.Title + "' " + cause
                    + ". Copy a test model there and open it with lormetra_dev_open_model.";
            }

            // Saving a workshared document also writes its central model. A document the user
            // copied locally has the same folder, so the folder alone would let a tool rewrite
            // the shared model.
            if (document.IsWorkshared
                && !SelfTestPaths.IsSelfTestDocument(CentralPath(document)))
            {
                return "Document '" + document.Title + "' is a workshared model whose central"
                    + " model is outside " + SelfTestPaths.Root + "; saving it would change that"
                    + " central model. Open the copy with lormetra_dev_open_model, which detaches it"
                    + " from its central model.";
            }

            return null;
        }

        private static string CentralPath(Document document)
        {
            var model = document.GetWorksharingCentralModelPath();
            // Converts to the path a user would see, so the same folder test can be applied to the
            // central model.
            return model == null ? null : ModelPathUtils.ConvertModelPathToUserVisiblePath(model);
        }
    }
}
