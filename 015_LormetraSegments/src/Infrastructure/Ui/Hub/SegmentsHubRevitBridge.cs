/*
 * Connects a hub view model to one Revit document by assigning delegates. Wire's callbacks that
 * change the model queue a SegmentsHubActionItem, tagged with the bound document's key, on the
 * shared action handler. Read-only callbacks (placement options, definition lookups, edit targets,
 * selection) call commands and services on Document and _uiDocument directly, on the caller's
 * thread. Unwire clears the delegates Wire set. UpdateContext rebinds to another document without
 * rewiring, because every delegate reads Document and _uiDocument each time it runs.
 */
using System;
using App.FaceCorners;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.Commands;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.ViewModels.Hub;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>
/// Joins the hub's view models to the document: each Revit action callback queues its
/// <see cref="SegmentsHubActionItem"/> on the action handler (run in the API context), and the
/// read-only callbacks read the bound document directly.
/// </summary>
public sealed class SegmentsHubRevitBridge : ISegmentsHubRevitBridge
{
    private readonly SegmentsHubActionHandler _handler;
    private readonly ILocalizationService _localization;
    private readonly HubRevitServices _services;
    /// <summary>
    /// Not readonly, because UpdateContext replaces it together with Document; it may be null,
    /// since neither the constructor nor UpdateContext checks it.
    /// </summary>
    private UIDocument _uiDocument;

    public SegmentsHubRevitBridge(
        SegmentsHubActionHandler handler,
        Document document,
        UIDocument uiDocument,
        ILocalizationService localization,
        HubRevitServices services)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        Document = document ?? throw new ArgumentNullException(nameof(document));
        _uiDocument = uiDocument;
        _localization = localization;
        _services = services ?? throw new ArgumentNullException(nameof(services));
    }

    public Document Document { get; private set; }

    /// <summary>
    /// Computed on every read, so items queued after UpdateContext carry the new document's key,
    /// which the action handler uses to find the session.
    /// </summary>
    private string DocumentKey => App.Updates.DocumentKey.ComputeKey(Document);

    private void Enqueue(SegmentsHubActionKind kind) => _handler.Enqueue(new SegmentsHubActionItem(kind, DocumentKey));

    public void Wire(SegmentsHubViewModel hub)
    {
        var catalog = hub.CatalogSection;
        // Called directly rather than queued; the closure captures the catalog section once but
        // reads Document at call time.
        hub.RefreshPlacementOptions = () => CreateSegmentCommand.LoadPlacementOptions(Document, catalog.Placement, true);
        hub.RefreshCatalog = () => Enqueue(SegmentsHubActionKind.RefreshCatalog);
        hub.OnRefreshScheduleGroups = () => Enqueue(SegmentsHubActionKind.RefreshScheduleGroups);
        hub.OnRefreshDisplayTargets = () => Enqueue(SegmentsHubActionKind.RefreshDisplayTargets);

        catalog.OnPlaceSegment = () => Enqueue(SegmentsHubActionKind.Place);
        catalog.OnSaveTypeEdit = () => Enqueue(SegmentsHubActionKind.SaveType);
        catalog.OnSavePlateEdit = () => Enqueue(SegmentsHubActionKind.SavePlateEdit);
        catalog.OnApplyLengthModeInEdit = () => Enqueue(SegmentsHubActionKind.ApplyLengthModeInEdit);
        // Delete carries the definition id and mark on the item, so it builds the item itself
        // instead of using the Enqueue helper.
        catalog.OnDeleteType = (definitionId, mark) => _handler.Enqueue(new SegmentsHubActionItem(
            SegmentsHubActionKind.DeleteType, DocumentKey, DeleteDefinitionId: definitionId, DeleteMark: mark));
        catalog.PrepareTypeEdit = definition => EditSegmentCommand.ConfigureMarkValidation(Document, definition, catalog.TypeEdit);
        catalog.FindDefinition = id => _services.DefinitionRepositoryFactory(Document).FindById(id);
        catalog.ResolvePlateEditTarget = () => EditSegmentPlateCommand.TryBuildTarget(Document, _uiDocument, catalog.Catalog.SelectedRow);
        // The `is var id` pattern always matches, so only FindById decides; when no definition is
        // found, the resolver yields null.
        catalog.ResolveLengthEditTarget = () => catalog.TypeEdit.DefinitionId is var id
            && _services.DefinitionRepositoryFactory(Document).FindById(id) is { } definition
            ? CatalogLengthEditTargetResolver.Resolve(Document, _uiDocument, definition,
                catalog.TypeEdit.GetTargetLengthInheritanceMode(), catalog.Catalog.SelectedRow, _services.SegmentElementLink,
                Host.GetService<Func<Document, ISegmentRepository>>()(Document))
            : null;
        // Yields null when TryResolveTypeFromSelection returns false; otherwise it packs the
        // definition, length in feet and element ids.
        catalog.ResolveTypeFromSelection = () =>
            EditSegmentCommand.TryResolveTypeFromSelection(_uiDocument, out var definition, out var lengthFeet, out var ids)
                ? new CatalogTypeEditSelection(definition, lengthFeet, ids)
                : null;
        catalog.ResolveSelectedSegmentIds = () =>
            RevitSelection.GetSelectedSegmentIds(_uiDocument, _services.SegmentElementLink, _services.PlateIndexFactory(Document));

        var schedules = hub.ScheduleSection;
        schedules.OnOpenSchedule = () => Enqueue(SegmentsHubActionKind.OpenSchedule);
        schedules.OnCreateSchedule = () => Enqueue(SegmentsHubActionKind.CreateSchedule);
        schedules.OnCreateAllSchedules = () => Enqueue(SegmentsHubActionKind.CreateAllSchedules);
        // Both export callbacks put the path chosen in the UI on the item, and the export action
        // later writes the workbook there.
        schedules.OnExportSchedule = path => _handler.Enqueue(new SegmentsHubActionItem(
            SegmentsHubActionKind.ExportSchedule, DocumentKey, ExportFilePath: path));
        schedules.OnExportAllSchedules = path => _handler.Enqueue(new SegmentsHubActionItem(
            SegmentsHubActionKind.ExportAllSchedules, DocumentKey, ExportFilePath: path));

        hub.DisplaySection.OnApplyDisplay = () => Enqueue(SegmentsHubActionKind.ApplyDisplay);
    }

    /// <summary>
    /// Must mirror Wire; a delegate set there but not cleared here would keep calling into this
    /// bridge after the session closes.
    /// </summary>
    public void Unwire(SegmentsHubViewModel hub)
    {
        var catalog = hub.CatalogSection;
        hub.RefreshPlacementOptions = null;
        hub.RefreshCatalog = null;
        hub.OnRefreshScheduleGroups = null;
        hub.OnRefreshDisplayTargets = null;
        catalog.OnPlaceSegment = null;
        catalog.OnSaveTypeEdit = null;
        catalog.OnSavePlateEdit = null;
        catalog.OnApplyLengthModeInEdit = null;
        catalog.OnDeleteType = null;
        catalog.PrepareTypeEdit = null;
        catalog.FindDefinition = null;
        catalog.ResolvePlateEditTarget = null;
        catalog.ResolveLengthEditTarget = null;
        catalog.ResolveTypeFromSelection = null;
        catalog.ResolveSelectedSegmentIds = null;
        hub.ScheduleSection.OnOpenSchedule = null;
        hub.ScheduleSection.OnCreateSchedule = null;
        hub.ScheduleSection.OnCreateAllSchedules = null;
        hub.ScheduleSection.OnExportSchedule = null;
        hub.ScheduleSection.OnExportAllSchedules = null;
        hub.DisplaySection.OnApplyDisplay = null;
    }

    /// <summary>
    /// Only the target changes; the delegates set by Wire stay in place and pick up the new
    /// document on their next call.
    /// </summary>
    public void UpdateContext(Document document, UIDocument uiDocument)
    {
        Document = document ?? throw new ArgumentNullException(nameof(document));
        _uiDocument = uiDocument;
    }

    /// <summary>
    /// Compares by reference, so only the very Document object the bridge holds counts as bound.
    /// </summary>
    public bool IsBoundTo(Document document) => ReferenceEquals(Document, document);
}
