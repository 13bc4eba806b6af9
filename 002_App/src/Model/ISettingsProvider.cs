using Lormetra.Segments.Core.Models;

namespace Model;

/// <summary>
///     Reads and writes the settings the user can define via the UI
/// </summary>
public interface ISettingsProvider {
    UserSettings GetSettings();

    /// <summary>
    /// Settings are replaced as one whole UserSettings object, not per field.
    /// </summary>
    void SetSettings(UserSettings settings);
}
