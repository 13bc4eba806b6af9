/*
 * A Revit updater that checks each committed change for deleted link elements. It is built like
 * the level and grid updater, with two differences: deletions are never offset by additions, and
 * the filter comes from the snapshot that LinkedModelWatcher keeps for each document. Strict mode,
 * which wins when both modes are on, posts a failure under this class's failure definition and
 * calls the strict callback; justify mode only calls the justify callback.
 * RegisterFailureDefinition has to run before any failure with that ID is posted.
 */
using AccessPolicy;
using Autodesk.Revit.DB;
using Enforcement;
using Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Updates;

/// <summary>
/// Intercepts deletions of link elements in real time via IUpdater. When the link elements
/// of the document are known, only deletions of those are reported.
///
/// Strict mode posts a Revit failure message and reports the deleted elements;
/// justify mode reports them only.
/// </summary>
public sealed class LinkedElementUpdater : IUpdater
{
    /// <summary>
    /// Fixed ID shared by registration, the FailureMessage posted in Execute, and
    /// GetFailureDefinitionId.
    /// </summary>
    private static readonly FailureDefinitionId FailureDefinitionId
        = new FailureDefinitionId(new Guid("6A0C2F7B-9D41-4E8A-9F9B-2C2D4E1B7A90"));

    private readonly AddInId _addInId;
    /// <summary>
    /// Evaluated on each Execute, so mode switches apply at once.
    /// </summary>
    private readonly Func<bool> _isStrictBlockEnabled;
    private readonly Func<bool> _isJustifyEnabled;
    private readonly Action<Document, IReadOnlyList<ElementId>> _onStrictBlocked;
    private readonly Action<Document, IReadOnlyList<ElementId>> _onJustifyDetected;

    private bool _reentrancy;

    public LinkedElementUpdater(
        AddInId addInId,
        Func<bool> isStrictBlockEnabled,
        Func<bool> isJustifyEnabled,
        Action<Document, IReadOnlyList<ElementId>> onStrictBlocked,
        Action<Document, IReadOnlyList<ElementId>> onJustifyDetected)
    {
        _addInId = addInId;
        _isStrictBlockEnabled = isStrictBlockEnabled;
        _isJustifyEnabled = isJustifyEnabled;
        _onStrictBlocked = onStrictBlocked;
        _onJustifyDetected = onJustifyDetected;
    }

    internal static FailureDefinitionId GetFailureDefinitionId() => FailureDefinitionId;

    public static void RegisterFailureDefinition()
    {
        // Uses the custom translator's text when one is set, and the fallback text otherwise; a
        // failed registration is reported and not rethrown.
        var resolutionMessage = PolicyContext.CustomTranslator?.Localize(StringTable.Text77())
            ?? StringTable.Text78();

        try
        {
            FailureDefinition.CreateFailureDefinition(
                FailureDefinitionId,
                FailureSeverity.Error,
                resolutionMessage);
        }
        catch (Exception exception)
        {
            ErrorReporter.Report(exception);
        }
    }

    public void Execute(UpdaterData data)
    {
        if (_reentrancy)
        {
            return;
        }

        var strictEnabled = _isStrictBlockEnabled();
        // Justify is consulted only when strict is off.
        var justifyEnabled = !strictEnabled && _isJustifyEnabled();

        if (!strictEnabled && !justifyEnabled)
        {
            return;
        }

        var document = data.GetDocument();
        if (document == null || document.IsReadOnly || document.IsFamilyDocument)
        {
            return;
        }

        ICollection<ElementId> deletedIds;

        try
        {
            deletedIds = data.GetDeletedElementIds();
        }
        catch (Exception exception)
        {
            ErrorReporter.Report(exception);
            return;
        }

        if (deletedIds == null || deletedIds.Count == 0)
        {
            return;
        }

        // Keeps the collection as it is when it already allows indexed read-only access; otherwise
        // it is copied into a list.
        IReadOnlyList<ElementId> deleted = deletedIds as IReadOnlyList<ElementId> ?? deletedIds.ToList();

        // With no snapshot for this document, every deleted ID goes to the callbacks unfiltered;
        // for example, deleting a wall in such a document would be reported.
        if (LinkedModelWatcher.TryGetKnownLinks(document, out var knownLinks))
        {
            // The snapshot holds the IDs recorded at the watcher's last refresh or change check,
            // so only deletions of those link elements remain.
            deleted = deleted.Where(knownLinks.Contains).ToList();

            if (deleted.Count == 0)
            {
                return;
            }
        }

        // Blocks re-entrant Execute calls while the failure is posted and the callback runs;
        // finally clears the flag even if the callback throws.
        _reentrancy = true;
        try
        {
            if (strictEnabled)
            {
                var failure = new FailureMessage(FailureDefinitionId);
                document.PostFailure(failure);
                _onStrictBlocked(document, deleted);
            }
            else
            {
                _onJustifyDetected(document, deleted);
            }
        }
        finally
        {
            _reentrancy = false;
        }
    }

    public string GetAdditionalInformation() => nameof(LinkedElementUpdater);

    public ChangePriority GetChangePriority() => ChangePriority.Views;

    /// <summary>
    /// Fixed GUID with the add-in ID keeps the updater ID stable between registration and lookup.
    /// </summary>
    public UpdaterId GetUpdaterId() => new UpdaterId(_addInId, new Guid("AFBE059F-9E44-437F-9CFC-509FFEDCDFA6"));

    public string GetUpdaterName() => nameof(LinkedElementUpdater);
}
