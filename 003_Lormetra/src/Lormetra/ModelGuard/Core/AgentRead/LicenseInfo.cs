namespace Lormetra.ModelGuard.Core.AgentRead;

using System;
using System.Globalization;
using System.Text.Json.Serialization;

/// <summary>
/// The Settings → License snapshot: whether the extension is licensed plus generic stage/status.
/// Surfaced by a dedicated unlicensed-state line and this stage label. Never names the
/// commercial licensing plan/tier in the user-facing surface.
/// </summary>
public sealed class LicenseInfo
{
    /// <summary>True when the extension is licensed (trial or an activation code applied offline).</summary>
    [JsonPropertyName("licensed")]
    public bool Licensed { get; set; }

    /// <summary>Lifecycle status: trial, licensed, not_entitled, no_license, subscription_expired, unsubscribed.</summary>
    [JsonPropertyName("status")]
    public string Status { get; set; } = string.Empty;

    /// <summary>Whole days remaining of an active trial; null for non-trial stages.</summary>
    [JsonPropertyName("daysLeft")]
    public int? DaysLeft { get; set; }

    /// <summary>Validity end date (yyyy-MM-dd) for trials and subscriptions; null for other stages.</summary>
    [JsonPropertyName("expiresAt")]
    public string? ExpiresAt { get; set; }

    /// <summary>
    /// Builds the snapshot. Only trials carry <see cref="DaysLeft"/>; trials and subscriptions carry
    /// <see cref="ExpiresAt"/> when a validity end is known. Every other stage gets null for both.
    /// </summary>
    public static LicenseInfo Create(bool licensed, string status, bool isTrial, bool isSubscription, int daysLeft, DateTimeOffset? expiresAt)
    {
        // DaysLeft is passed through only for trials. ExpiresAt needs both a trial or subscription
        // stage and a known date. The date uses invariant culture so the format does not depend on
        // the machine's culture. It is the calendar date in the value's own offset, not converted
        // to UTC.
        return new LicenseInfo
        {
            Licensed = licensed,
            Status = status,
            DaysLeft = isTrial ? daysLeft : null,
            ExpiresAt = (isTrial || isSubscription) && expiresAt.HasValue
                ? expiresAt.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : null
        };
    }
}
