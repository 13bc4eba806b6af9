/*
 * Holds per-user plugin preferences that round-trip through System.Text.Json, with each stored key
 * pinned by JsonPropertyName so renaming a C# property does not break saved files. Any key absent
 * from the JSON keeps the initializer default shown beside its property.
 */
using System.Text.Json.Serialization;
using Lormetra.WhatsChanged.Core.Localization;

namespace Lormetra.WhatsChanged.Core.Models;

public sealed class UserSettings
{
    [JsonPropertyName("alwaysFocusIn3D")]
    public bool AlwaysFocusIn3D { get; init; } = false;

    [JsonPropertyName("colorHostChangesOnView")]
    public bool ColorHostChangesOnView { get; init; } = true;

    [JsonPropertyName("hideDerivativeProperties")]
    public bool HideDerivativeProperties { get; init; } = true;

    /// <summary>
    /// Default tolerance of 1.0, in the millimetre unit its name carries.
    /// </summary>
    [JsonPropertyName("movementToleranceMm")]
    public double MovementToleranceMm { get; init; } = 1.0;

    [JsonPropertyName("confirmUpdateReferencePoint")]
    public bool ConfirmUpdateReferencePoint { get; init; } = true;

    [JsonPropertyName("autoAcceptHostOnSave")]
    public bool AutoAcceptHostOnSave { get; init; } = true;

    [JsonPropertyName("autoScanOnDocumentOpen")]
    public bool AutoScanOnDocumentOpen { get; init; } = false;

    [JsonPropertyName("updateChecksEnabled")]
    public bool UpdateChecksEnabled { get; init; } = true;

    /// <summary>
    /// Stored under the "language" key as a PluginLanguage value, English by default.
    /// </summary>
    [JsonPropertyName("language")]
    public PluginLanguage Language { get; init; } = PluginLanguage.English;
}
