/*
 * Gives the segments tools one place to read licence, document and hub state, read catalog and
 * placed-segment data from the per-document context, and wrap model changes. LicenseRefusal and
 * TryCheckMutationPreconditions report whether a change may start. RunProtectedChange runs the
 * change and then either refreshes the hub or discards and rebuilds the document caches. Services
 * are fetched from Host on every call rather than held in fields. GetHubStatus and
 * RefreshHubIfBound both address the hub through DocumentKey.ComputeKey.
 */
using App.FaceCorners;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Licensing;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Revit;
using Lormetra.Mcp.Tools;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Infrastructure.Ui;
using Lormetra.Segments.Infrastructure.Ui.Hub;
using Lormetra.Segments.UI.ViewModels.Hub;
using Lormetra.Segments.UI.Views;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using Lormetra.Segments.Core;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lormetra.Segments.Mcp;

/// <summary>
/// Shared building blocks for the Lormetra.Segments MCP tools: document access
/// (reusing the plugin's own per-document context cache), application-service
/// access, colour conversion, and the mutation guard.
/// </summary>
internal sealed class SegmentsToolServices
{
    public const string UndoPrefix = "Lormetra Segments: ";

    /// <summary>
    /// Flattens the licence manager's current state for JSON. DaysLeft is reported only during a
    /// trial and ExpiresAt only for an active licence, so a trial that has an expiry date still
    /// reports ExpiresAt as null.
    /// </summary>
    public LicenseStatusDto GetLicenseStatus()
    {
        LicenseState state = Host.GetService<LicenseManager>().State;

        int? daysLeft = state.Status == LicenseStatus.Trial ? state.DaysLeft : null;

        string expiresAt = null;
        // Only an active licence reports an expiry, as a UTC round-trip ("O") timestamp; any
        // other status leaves it null.
        switch (state.Status)
        {
            case LicenseStatus.Active:
                expiresAt = state.ExpiresAt?.UtcDateTime.ToString("O");
                break;
        }

        return new LicenseStatusDto
        {
            IsLicensed = state.IsLicensed,
            Status = state.Status.ToString(),
            DaysLeft = daysLeft,
            ExpiresAt = expiresAt,
        };
    }

    /// <summary>
    /// Returns the standard refusal result when the plugin license is inactive,
    /// or null when mutating tools may proceed.
    /// </summary>
    public ToolCallResult LicenseRefusal()
    {
        LicenseStatusDto license = GetLicenseStatus();
        if (license.IsLicensed)
        {
            return null;
        }

        return ToolCallResult.Error(
            $"Lormetra.Segments license is not active (status: {license.Status}). "
            + "Ask the user to open Lormetra.Segments in Revit (Shift+click the ribbon button) "
            + "to activate or sign in, then try again.");
    }

    /// <summary>
    /// Builds a tool-error result whose text starts with the outcome code. For example,
    /// Refused("HubBusy", "Edit open.") gives "HubBusy: Edit open.". Segment ids are appended only
    /// when at least one is supplied.
    /// </summary>
    public static ToolCallResult Refused(string outcome, string message, IEnumerable<Guid> segmentIds = null)
    {
        List<Guid> ids = segmentIds != null ? new List<Guid>(segmentIds) : null;
        string text = $"{outcome}: {message}";
        if (ids is { Count: > 0 })
        {
            text += " Segment ids: " + string.Join(", ", ids) + ".";
        }

        return ToolCallResult.Error(text);
    }

    public Document ResolveDocument(McpToolContext context, string documentTitle)
    {
        // The cast requires the Revit-hosted context type; any other context type throws
        // InvalidCastException.
        return ((RevitToolContext)context).GetDocument(documentTitle);
    }

    public UIDocument ResolveUIDocument(McpToolContext context, Document document)
    {
        // Reuses the active UI document only when it wraps this exact Document instance. Otherwise
        // it builds a new UIDocument for the requested document, for example when the tool targets
        // an open model that is not active.
        UIDocument uiDocument = ((RevitToolContext)context).UiApplication.ActiveUIDocument;
        if (uiDocument != null && ReferenceEquals(uiDocument.Document, document))
        {
            return uiDocument;
        }

        return new UIDocument(document);
    }

    public AgentUnits CreateUnits(Document document)
    {
        return new AgentUnits(UnitSystemDetector.DetectUnitSystem(document));
    }

    public DocumentContext GetContext(Document document)
    {
        return Host.GetService<Func<Document, DocumentContext>>().Invoke(document);
    }

    public ILogger GetLogger()
    {
        return Host.GetService<ILogger>();
    }

    public bool AreParametersReady(Document document)
    {
        return !Host.GetService<ParameterChecker>().IsMissing(document);
    }

    public HubStatusDto GetHubStatus(Document document)
    {
        // Finds the hub session bound to this document by its computed key. When there is none,
        // IsOpen still reports whether any primary hub is open, and the edit flags stay false.
        var registry = Host.GetService<HubSessionRegistry>();
        string documentKey = App.Updates.DocumentKey.ComputeKey(document);
        HubSession session = registry.FindByDocumentKey(documentKey);
        if (session == null)
        {
            return new HubStatusDto
            {
                IsOpen = registry.TryGetPrimary() != null,
                IsBoundToDocument = false,
            };
        }

        (bool isEditingType, bool isEditingPlate) = ReadHubEditFlags(session);
        return new HubStatusDto
        {
            IsOpen = true,
            IsBoundToDocument = true,
            IsEditingType = isEditingType,
            IsEditingPlate = isEditingPlate,
        };
    }

    /// <summary>
    /// Checks the refusal conditions in a fixed order and reports the first one that applies as an
    /// outcome code and message: read-only, open transaction, busy hub, then missing parameters
    /// when required. On success both out values are empty strings, not null.
    /// </summary>
    public bool TryCheckMutationPreconditions(Document document, bool requireParametersReady, out string outcome, out string message)
    {
        if (document.IsReadOnly)
        {
            outcome = ChangeOutcomes.DocumentReadOnly;
            message = $"Document '{document.Title}' is read-only.";
            return false;
        }

        // IsModifiable is true while a transaction is already open on the document, so this
        // refuses rather than starting another change inside it.
        if (document.IsModifiable)
        {
            outcome = ChangeOutcomes.TransactionAlreadyOpen;
            message = $"Document '{document.Title}' already has an open transaction. Close active commands or dialogs first.";
            return false;
        }

        HubStatusDto hubStatus = GetHubStatus(document);
        // A hub bound to another document, or one that is bound but idle, does not block the
        // change.
        if (hubStatus.IsBoundToDocument && (hubStatus.IsEditingType || hubStatus.IsEditingPlate))
        {
            outcome = ChangeOutcomes.HubBusy;
            message = "Lormetra.Segments hub currently has an active type or plate edit open. Ask the user to save or cancel it first.";
            return false;
        }

        if (requireParametersReady && !AreParametersReady(document))
        {
            outcome = ChangeOutcomes.SetupRequired;
            message = "Lormetra.Segments shared parameters are not initialized in this document. Ask the user to open the Lormetra.Segments hub once in this model, then retry.";
            return false;
        }

        outcome = string.Empty;
        message = string.Empty;
        return true;
    }

    /// <summary>
    /// Reports the first element in the list that another user has checked out and returns its id
    /// through lockedElementId. Invalid ids are skipped. A non-workshared document never reports a
    /// lock and leaves the id at 0.
    /// </summary>
    public bool HasWorksharingLocks(Document document, IEnumerable<ElementId> elementIds, out long lockedElementId)
    {
        lockedElementId = 0;
        if (!document.IsWorkshared)
        {
            return false;
        }

        foreach (ElementId elementId in elementIds)
        {
            if (elementId == ElementId.InvalidElementId)
            {
                continue;
            }

            if (WorksharingUtils.GetCheckoutStatus(document, elementId) == CheckoutStatus.OwnedByOtherUser)
            {
                lockedElementId = elementId.Value;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs an application-service mutation inside the edit guards, then
    /// refreshes the hub when the change was committed, or resets the
    /// document caches and triggers when it was not.
    /// </summary>
    public T RunProtectedChange<T>(Document document, string undoName, bool dryRun, Func<T> action, ChangeReport report)
    {
        // Both scopes are disposed only after the finally block has run, so the cache reset or hub
        // refresh happens while they are still active.
        using (ScopeGuard.Capture())
        using (ModelTransactionScope.Begin())
        {
            bool committed = false;
            try
            {
                T result = RevitChange.Run(document, undoName, dryRun, action, report);
                // Reached only when RevitChange.Run returns normally. An exception leaves
                // committed false, so the finally block resets the caches and the exception still
                // propagates.
                committed = true;
                return result;
            }
            finally
            {
                // A dry run is handled like a failed change: caches are rebuilt from the model
                // instead of refreshing the hub.
                if (dryRun || !committed)
                {
                    ResetDocumentCachesAndTriggers(document);
                }
                else
                {
                    RefreshHubIfBound(document);
                }
            }
        }
    }

    public CatalogSnapshot ReadCatalog(Document document)
    {
        DocumentContext context = GetContext(document);
        var builder = new PlateScheduleBuilder(
            document,
            context.GetRepository(),
            context.GetSegmentStore(),
            context.GetProfileStore(),
            context.GetPlateIndex(),
            Host.GetService<ElementLinker>(),
            Host.GetService<SegmentWriter>());
        return builder.Build();
    }

    public IReadOnlyList<SegmentInstanceQueryItem> ReadSegmentItems(Document document)
    {
        DocumentContext context = GetContext(document);
        var linker = Host.GetService<ElementLinker>();
        var writer = Host.GetService<SegmentWriter>();
        // The plate index is ensured first so that segment ids can be mapped to placed plate
        // elements below.
        context.GetPlateIndex().Ensure(document, linker);
        // Definition ids must be unique; ToDictionary throws ArgumentException on a duplicate.
        Dictionary<Guid, SegmentDefinition> definitionsById = context.GetProfileStore().GetAll()
            .ToDictionary(d => d.Id);
        IReadOnlyList<Segment> segments = context.GetSegmentStore().GetAll();
        var items = new List<SegmentInstanceQueryItem>(segments.Count);
        foreach (Segment segment in segments)
        {
            // Segments whose definition is not in the profile store are left out of the result
            // entirely.
            if (!definitionsById.TryGetValue(segment.DefinitionId, out SegmentDefinition definition))
            {
                continue;
            }

            // These are the values kept when a segment has no mapped plate: element id 0, included
            // in the schedule, and the definition's schedule group.
            long elementId = 0;
            bool includeInSchedule = true;
            string scheduleGroup = definition.ScheduleGroup;
            if (context.GetPlateIndex().TryGetElementId(segment.Id, out ElementId plateElementId))
            {
                elementId = plateElementId.Value;
                Element element = document.GetElement(plateElementId);
                if (element != null)
                {
                    // When the plate element exists, its stored parameters replace the defaults. A
                    // mapped id whose element is gone keeps the id but keeps the defaults.
                    includeInSchedule = ParameterReader.ReadIncludeInSchedule(element, writer);
                    scheduleGroup = ParameterReader.ReadScheduleGroup(element, writer);
                }
            }

            items.Add(new SegmentInstanceQueryItem(
                segment.Id,
                elementId,
                definition.Id,
                definition.Mark,
                definition.Description,
                SegmentEffectiveLength.Resolve(segment, definition),
                SegmentEffectiveRal.Resolve(segment, definition),
                SegmentEffectiveConstructionColor.Resolve(segment, definition),
                segment.IsWidthMirrored,
                segment.Overlap,
                segment.SideOffset,
                includeInSchedule,
                scheduleGroup,
                segment.StartPoint));
        }

        return items;
    }

    public static RgbDto ToRgbDto(SegmentColor color)
    {
        return new RgbDto { Red = color.R, Green = color.G, Blue = color.B };
    }

    /// <summary>Standard refusal result for a change that was not committed.</summary>
    public static ToolCallResult NotCommitted(TransactionCommitException error, ChangeReport report)
    {
        // Revit error messages are appended only when the report recorded any, giving text of the
        // form "Failed: <error message> <Revit messages>".
        string suffix = report.RevitErrors.Count > 0
            ? " " + string.Join(" ", report.ToMessages())
            : string.Empty;
        return Refused(ChangeOutcomes.Failed, error.Message + suffix);
    }

    private void ResetDocumentCachesAndTriggers(Document document)
    {
        DocumentContext context = GetContext(document);
        // Drops every cached store for the document and then rebuilds the plate index at once, so
        // the next read reflects the model after an uncommitted or dry-run change.
        context.InvalidateAll();
        context.GetPlateIndex().Ensure(document, Host.GetService<ElementLinker>());
        DocumentRegenerator.ClearRepetitionCellBindings(document);
        DocumentRegenerator.ClearAdjustableLengthStamps(document);
        Host.GetService<CacheInvalidator>().RestartPolling();
    }

    private void RefreshHubIfBound(Document document)
    {
        // Restarts cache polling, as the reset path also does, and requests a catalog refresh
        // addressed by the same document key that GetHubStatus uses to find the session.
        Host.GetService<CacheInvalidator>().RestartPolling();
        Host.GetService<SegmentsHubActionHandler>()
            .RequestCatalogRefresh(App.Updates.DocumentKey.ComputeKey(document));
    }

    private static (bool, bool) ReadHubEditFlags(HubSession session)
    {
        SegmentsHubView window = session.View;
        CatalogSectionViewModel catalog = window.ViewModel.CatalogSection;
        // The hub's view-model belongs to the window's UI thread. On that thread the flags are
        // read directly; otherwise the read is marshalled through Dispatcher.Invoke, which blocks
        // until the UI thread runs it.
        if (window.Dispatcher.CheckAccess())
        {
            return (catalog.IsEditingType, catalog.IsEditingPlate);
        }

        return window.Dispatcher.Invoke(() => (catalog.IsEditingType, catalog.IsEditingPlate));
    }
}
