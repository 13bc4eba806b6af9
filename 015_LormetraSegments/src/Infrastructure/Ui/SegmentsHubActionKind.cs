/*
 * Hub action kinds, with None = 0 as the default, plus the result an action enqueue reports:
 * Enqueued, Coalesced (a third outcome distinct from both) or RejectedQueueFull.
 */
namespace Lormetra.Segments.Infrastructure.Ui;

public enum SegmentsHubActionKind
{
    None = 0,
    Place,
    SaveType,
    DeleteType,
    OpenSchedule,
    CreateSchedule,
    CreateAllSchedules,
    ExportSchedule,
    ExportAllSchedules,
    RefreshScheduleGroups,
    ApplyDisplay,
    RefreshDisplayTargets,
    RefreshCatalog,
    ApplyLengthModeInEdit,
    /// <summary>Сохранить правку пластины.</summary>
    SavePlateEdit,
    /// <summary>Показать тост «Удалено N пластин».</summary>
    ShowPlateDeletedToast,
}

public enum SegmentsHubActionEnqueueResult
{
    Enqueued,
    Coalesced,
    RejectedQueueFull,
}
