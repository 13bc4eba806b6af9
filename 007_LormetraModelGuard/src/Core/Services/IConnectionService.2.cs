namespace Lormetra.ModelGuard.Core.Services;

/// <summary>
/// Stores the configuration path locally, separate from the configuration itself.
/// </summary>
public interface IConnectionService
{
    bool IsConfigured();

    string GetConfigurationPath();

    void SaveConfigurationPath(string configurationPath);

    /// <summary>
    /// Removes the stored path.
    /// </summary>
    void Clear();
}
