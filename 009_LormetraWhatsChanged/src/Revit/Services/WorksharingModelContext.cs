/*
 * Keeps a snapshot of the current Revit document's worksharing state and workset visibility.
 * Update reads the project GUID, classifies the document as cloud, workshared local or standalone,
 * and asks WorksetVisibilityService for the visibility. Both results replace the public
 * properties. Reads of model metadata are wrapped in try/catch, so unreadable values become null
 * or the document's own path instead of an exception.
 */
using System;

using Autodesk.Revit.DB;

using Lormetra.WhatsChanged.Core.Interfaces;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Revit.Services
{
    /// <summary>
    /// Revit implementierung des modellkontexts: erzeugt aus dem dokument eine
    /// plattformfreie <see cref="WorksharingModelInfo"/>-snapshot.
    /// </summary>
    public sealed class WorksharingModelContext : IWorksharingModelContext
    {
        private readonly WorksetVisibilityService _worksetVisibility;
        public WorksharingModelInfo Current { get; private set; }
            = WorksharingModelInfo.Standalone(null);
        public WorksetVisibilityInfo WorksetVisibility { get; private set; }
            = WorksetVisibilityInfo.None;
        public WorksharingModelContext(WorksetVisibilityService worksetVisibility)
        {
            _worksetVisibility = worksetVisibility;
        }
        /// <summary>
        /// Current is assigned before Analyze runs, so an exception from Analyze leaves Current
        /// updated while WorksetVisibility keeps its previous value.
        /// </summary>
        public void Update(Document document)
        {
            var projectGuid = TryGetProjectGuid(document);
            Current = BuildModelInfo(document, projectGuid);
            WorksetVisibility = _worksetVisibility.Analyze(document);
        }
        private static WorksharingModelInfo BuildModelInfo(Document document, Guid? projectGuid)
        {
            // The cloud check comes first, so a model that is both in the cloud and workshared is
            // reported as Cloud.
            if (document.IsModelInCloud)
            {
                return new WorksharingModelInfo
                {
                    Kind = WorksharingModelKind.Cloud,
                    CentralOrCloudPath = TryGetCloudPath(document),
                    ProjectGuid = projectGuid
                };
            }
            if (document.IsWorkshared)
            {
                return new WorksharingModelInfo
                {
                    Kind = WorksharingModelKind.WorksharedLocal,
                    CentralOrCloudPath = TryGetCentralPath(document),
                    ProjectGuid = projectGuid
                };
            }
            return WorksharingModelInfo.Standalone(projectGuid);
        }
        private static Guid? TryGetProjectGuid(Document document)
        {
            try
            {
                string idString = document.ProjectInformation?.UniqueId;
                // Only the first 36 characters are parsed, the length of a hyphenated GUID, and
                // any suffix after them is ignored. A shorter or unparsable id yields null.
                if (!string.IsNullOrEmpty(idString) && idString.Length >= 36
                    && Guid.TryParse(idString.Substring(0, 36), out Guid id))
                {
                    return id;
                }
            }
            catch
            {
                // die metadaten sind nicht lesbar: null statt einem crash.
            }

            return null;
        }
        private static string TryGetCloudPath(Document document)
        {
            try
            {
                return ModelPathUtils.ConvertModelPathToUserVisiblePath(document.GetCloudModelPath());
            }
            catch
            {
                // If the cloud model path cannot be read or converted, the local PathName is
                // reported instead.
                return document.PathName;
            }
        }
        private static string TryGetCentralPath(Document document)
        {
            try
            {
                ModelPath central = document.GetWorksharingCentralModelPath();
                // A null central path falls through to PathName, just as a thrown exception does.
                if (central != null)
                {
                    return ModelPathUtils.ConvertModelPathToUserVisiblePath(central);
                }
            }
            catch
            {
                // zentrale ist nicht lesbar: auf den lokalen wert
                // zurückfallen.
            }

            return document.PathName;
        }
    }
}
