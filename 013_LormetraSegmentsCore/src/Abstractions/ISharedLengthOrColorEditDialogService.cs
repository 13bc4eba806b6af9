/*
 * Defines a dialog contract that prompts after an edit to a shared mark, given the placement,
 * family and selection counts.
 */
namespace Lormetra.Segments.Core.Abstractions;

public interface ISharedLengthOrColorEditDialogService
{
    SharedLengthOrColorEditDialogResult PromptAfterSharedEdit(string sharedEditMark, int placementCount, int sharedFamilyCount, int selectedObjectCount);
    void OpenLengthAndColorHelp();
}

/// <summary>
/// OpenHelpRequested defaults to false, so implementations may omit it.
/// </summary>
public readonly record struct SharedLengthOrColorEditDialogResult(
    SharedLengthOrColorEditChoice Choice,
    bool SuppressFurtherPromptsForMark,
    bool OpenHelpRequested = false);
