/*
 * Records a fix attempt's status and optional error message; Succeeded is true only for the
 * Applied status.
 */
namespace Lormetra.WhyHidden.Models;

public sealed class VisibilityFixResult
{
    public VisibilityFixResult(FixStatus status, string? errorMessage = null)
    {
        Status = status;
        ErrorMessage = errorMessage;
    }

    public FixStatus Status { get; }

    public string? ErrorMessage { get; }

    public bool Succeeded => Status == FixStatus.Applied;
}
