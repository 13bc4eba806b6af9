/*
 * Outcome of a save or create: success, a version conflict or a plain failure, each built by a
 * factory. ErrorMessage holds a message key or exception text.
 */
namespace Lormetra.ModelGuard.Core.Services;

public sealed class ConfigurationSaveResult
{
    public bool IsSuccess { get; init; }

    public bool IsConflict { get; init; }

    public string? ErrorMessage { get; init; }

    public static ConfigurationSaveResult Success()
    {
        return new ConfigurationSaveResult
        {
            IsSuccess = true
        };
    }

    public static ConfigurationSaveResult Conflict(string message)
    {
        return new ConfigurationSaveResult
        {
            IsConflict = true,
            ErrorMessage = message
        };
    }

    /// <summary>
    /// A failure leaves both IsSuccess and IsConflict false.
    /// </summary>
    public static ConfigurationSaveResult Failed(string message)
    {
        return new ConfigurationSaveResult
        {
            ErrorMessage = message
        };
    }
}
