/*
 * Stores, reads and clears the path of the configuration file in use.
 */
namespace Lormetra.ModelGuard.Core.Services;

public interface IConnectionService
{
    bool IsConfigured();

    string? GetConfigurationPath();

    void SaveConfigurationPath(string configurationPath);

    void Clear();
}
