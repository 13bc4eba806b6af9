using System;
using Lormetra.ModelGuard.Core.Localization;

namespace AccessPolicy;

/// <summary>
/// Provides the current policy scope and localized texts.
/// </summary>
public interface IPolicyProvider
{
    /// <summary>
    /// Gets the current policy scope.
    /// </summary>
    UiLanguage Current { get; }

    /// <summary>
    /// Gets a value indicating whether the provider is ready.
    /// </summary>
    bool IsReady();

    /// <summary>
    /// Adds or removes a handler called when the provider state changes.
    /// </summary>
    void AddStateChanged(EventHandler handler);

    void RemoveStateChanged(EventHandler handler);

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
    void Apply(UiLanguage scope, bool notify = true);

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
