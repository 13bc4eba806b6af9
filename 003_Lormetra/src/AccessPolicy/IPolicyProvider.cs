using System;

namespace AccessPolicy;

/// <summary>
/// Provides the current policy scope and localized texts.
/// </summary>
public interface IPolicyProvider
{
    /// <summary>
    /// Gets the current policy scope.
    /// </summary>
    PolicyScope? Current { get; }

    /// <summary>
    /// Gets a value indicating whether the provider is ready.
    /// </summary>
    bool IsReady { get; }

    /// <summary>
    /// Raised when the provider state changes.
    /// </summary>
    event EventHandler? StateChanged;

    /// <summary>
    /// Enables or disables the provider.
    /// </summary>
    /// <param name="enabled">Whether the provider is enabled.</param>
    void SetEnabled(bool enabled);

    /// <summary>
    /// Applies a policy scope.
    /// </summary>
    /// <param name="scope">Scope to apply.</param>
    /// <param name="notify">Whether listeners are notified.</param>
    void Apply(PolicyScope? scope, bool notify = true);

    /// <summary>
    /// Returns the localized text for a key.
    /// </summary>
    /// <param name="key">Text key.</param>
    /// <returns>Localized text.</returns>
    string Localize(string key);

    /// <summary>
    /// Returns the localized text for a key, formatted with the given arguments.
    /// </summary>
    /// <param name="key">Text key.</param>
    /// <param name="args">Format arguments.</param>
    /// <returns>Formatted localized text.</returns>
    string FormatText(string key, params object[] args);
}
