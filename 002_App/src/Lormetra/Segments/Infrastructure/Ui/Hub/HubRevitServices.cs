using System;
using Autodesk.Revit.DB;
using App.FaceCorners;
using App.Updates;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Storage;

namespace Lormetra.Segments.Infrastructure.Ui.Hub
{
    /// <summary>
    /// Document-bound Revit service handles supplied to the Family Builder Hub.
    /// This carrier is deliberately thin: it groups the factories and shared services
    /// the hub needs.
    /// </summary>
    public sealed class HubRevitServices
    {
        /// <summary>
        /// Every dependency is required: a null for any argument throws ArgumentNullException
        /// naming that parameter, so a built instance never holds a null handle and callers need no
        /// null checks.
        /// </summary>
        public HubRevitServices(
            Func<Document, ISegmentDefinitionCatalogService> catalogServiceFactory,
            Func<Document, PlateScheduleBuilder> catalogReadServiceFactory,
            Func<Document, ISegmentDefinitionRepository> definitionRepositoryFactory,
            Func<Document, ViewDisplay> viewDisplayServiceFactory,
            Func<Document, PlateIndex> plateIndexFactory,
            ViewStateStorage displaySettings,
            ElementLinker segmentElementLink,
            ActionDispatcher plateDeleteToastSuppression)
        {
            // The five factories take a Document and produce a service for it, so the hub can
            // request fresh services whenever the active document changes; the instances are not
            // cached here.
            CatalogServiceFactory = catalogServiceFactory ?? throw new ArgumentNullException(nameof(catalogServiceFactory));
            CatalogReadServiceFactory = catalogReadServiceFactory ?? throw new ArgumentNullException(nameof(catalogReadServiceFactory));
            DefinitionRepositoryFactory = definitionRepositoryFactory ?? throw new ArgumentNullException(nameof(definitionRepositoryFactory));
            ViewDisplayServiceFactory = viewDisplayServiceFactory ?? throw new ArgumentNullException(nameof(viewDisplayServiceFactory));
            PlateIndexFactory = plateIndexFactory ?? throw new ArgumentNullException(nameof(plateIndexFactory));
            // The last three are single instances shared across all documents, unlike the
            // factories above; anything kept in them outlives any one Document.
            DisplaySettings = displaySettings ?? throw new ArgumentNullException(nameof(displaySettings));
            SegmentElementLink = segmentElementLink ?? throw new ArgumentNullException(nameof(segmentElementLink));
            // Parameter and property names differ from their types, and nameof reports the
            // parameter name, so rename both together or the exception message will drift.
            PlateDeleteToastSuppression = plateDeleteToastSuppression ?? throw new ArgumentNullException(nameof(plateDeleteToastSuppression));
        }

        /// <summary>Catalog service bound to a Document.</summary>
        public Func<Document, ISegmentDefinitionCatalogService> CatalogServiceFactory { get; }

        /// <summary>Read-side builder bound to a Document.</summary>
        public Func<Document, PlateScheduleBuilder> CatalogReadServiceFactory { get; }

        /// <summary>Repository bound to a Document.</summary>
        public Func<Document, ISegmentDefinitionRepository> DefinitionRepositoryFactory { get; }

        /// <summary>Per-document view display service.</summary>
        public Func<Document, ViewDisplay> ViewDisplayServiceFactory { get; }

        /// <summary>
        /// Factory for the document-scoped Plate index.
        /// </summary>
        public Func<Document, PlateIndex> PlateIndexFactory { get; }

        /// <summary>
        /// Shared view-state storage.
        /// </summary>
        public ViewStateStorage DisplaySettings { get; }

        /// <summary>
        /// Shared element linker.
        /// </summary>
        public ElementLinker SegmentElementLink { get; }

        /// <summary>
        /// Shared action dispatcher.
        /// </summary>
        public ActionDispatcher PlateDeleteToastSuppression { get; }
    }
}
