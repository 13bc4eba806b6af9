/*
 * A Revit updater that checks each committed change for deleted levels and grids. Execute reads
 * both mode delegates, with strict winning when both are on, and ignores read-only and family
 * documents. It keeps only the deleted IDs that KnownLevelGrids tracks, and it lets the change
 * pass when the same change added at least as many levels or grids. Otherwise strict mode posts a
 * failure under the fixed failure definition and calls the strict callback, while justify mode
 * only calls the justify callback. RegisterFailureDefinition has to run before any failure with
 * that ID is posted.
 */
using AccessPolicy;
using Autodesk.Revit.DB;
using Localization;
using System;
using System.Collections.Generic;

namespace App.Updates;

/// <summary>
/// Intercepts Level / Grid deletions in real time via IUpdater.
///
/// Two operating modes:
///   Strict mode:   posts a Revit failure message and reports the deleted elements.
///   Justify mode:  reports the deleted elements only.
/// </summary>
public sealed class LevelGridDeletionUpdater : IUpdater
{
    /// <summary>
    /// One fixed ID is shared by registration, the FailureMessage posted in Execute, and
    /// GetFailureDefinitionId, which lets other code recognize this failure.
    /// </summary>
    private static readonly FailureDefinitionId FailureDefinitionId
        = new FailureDefinitionId(new Guid("4C4D2B0F-B7DE-4B8F-823F-7C9EA0281F4A"));

    private readonly AddInId _addInId;
    /// <summary>
    /// The delegates are called on every Execute, so a mode change takes effect without registering
    /// the updater again.
    /// </summary>
    private readonly Func<bool> _isStrictBlockEnabled;
    private readonly Func<bool> _isJustifyEnabled;
    /// <summary>
    /// Both callbacks get the document and only the filtered deleted IDs; the strict one runs after
    /// the failure has been posted.
    /// </summary>
    private readonly Action<Document, IReadOnlyList<ElementId>> _onStrictBlocked;
    private readonly Action<Document, IReadOnlyList<ElementId>> _onJustifyDetected;

    // Guards against re-entrant Execute calls.
    private bool _reentrancy;

    public LevelGridDeletionUpdater(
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
        // Uses the custom translator when one is set, and the fallback text otherwise.
        var resolutionMessage = PolicyContext.CustomTranslator?.Localize(StringTable.Text68())
            ?? StringTable.Text69();

        try
        {
            FailureDefinition.CreateFailureDefinition(
                FailureDefinitionId,
                FailureSeverity.Error,
                resolutionMessage);
        }
        catch (Exception exception)
        {
            // A failed registration is reported and not rethrown.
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
        // Justify is consulted only when strict is off; when both are true, the justify delegate
        // is never called.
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
            // If the deleted IDs can't be read, the change passes after the error is reported.
            return;
        }

        if (deletedIds == null || deletedIds.Count == 0)
        {
            return;
        }

        // Deleted elements can no longer be looked up by type, so the known set decides which of
        // the IDs were levels or grids.
        var deleted = KnownLevelGrids.FilterKnownIds(document, deletedIds);

        // Levels and grids added in the same change offset the deleted ones.
        var addedLevelGridIds = new List<ElementId>();
        // Added elements still exist, so GetElement can sort them by type. For example, 2 known
        // deletions with 1 level added gives 1 < 2 and is blocked, while 2 added would pass.
        foreach (ElementId id in data.GetAddedElementIds())
        {
            var element = document.GetElement(id);
            if (element is Level || element is Grid)
            {
                addedLevelGridIds.Add(id);
            }
        }
        
        if (deleted.Count == 0)
        {
            return;
        }

        // As many levels/grids added as deleted: treated as a replacement, let it through.
        if (addedLevelGridIds.Count >= deleted.Count)
        {
            return;
        }

        // The flag is set while the failure is posted and the callback runs, so an Execute
        // triggered inside them returns at once; finally clears it even if the callback throws.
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

    public string GetAdditionalInformation() => nameof(LevelGridDeletionUpdater);

    public ChangePriority GetChangePriority() => ChangePriority.GridsLevelsReferencePlanes;

    /// <summary>
    /// Combines the add-in ID with a fixed GUID, so the updater ID stays the same between
    /// registration and later lookups.
    /// </summary>
    public UpdaterId GetUpdaterId() => new UpdaterId(_addInId, new Guid("107C8B6E-0430-4F15-87AA-8C7E54B32101"));

    public string GetUpdaterName() => nameof(LevelGridDeletionUpdater);
}
