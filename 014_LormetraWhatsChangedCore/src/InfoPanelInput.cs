/*
 * Immutable value record holding the worksharing, closed-workset and partial-scan flags, each with
 * the banner or warning text shown for it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lormetra.WhatsChanged.Core;

public readonly record struct InfoPanelInput(
    bool IsWorkshared,
    string WorksharingBannerText,
    bool HasClosedWorksets,
    string WorksetWarningText,
    bool IsPartialScan,
    string PartialScanBannerText);
