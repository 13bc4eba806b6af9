/*
 * Holds the fix kind, the original override graphics and button labels in both languages, plus the
 * label active for the chosen language; all labels start empty.
 */
using Autodesk.Revit.DB;

namespace Lormetra.WhyHidden.Models;

/// <summary>
/// Side payload stored alongside a diagnosis reason.
/// </summary>
public sealed class FixPayload
{
    public FixKind Kind { get; set; }
    public OverrideGraphicSettings? OriginalOverrides { get; set; }

    public string FixButtonLabel
    {
        get => _fixButtonLabel;
        set => _fixButtonLabel = value;
    }

    public string FixButtonLabelRu
    {
        get => _fixButtonLabelRu;
        set => _fixButtonLabelRu = value;
    }

    public string FixButtonLabelEn
    {
        get => _fixButtonLabelEn;
        set => _fixButtonLabelEn = value;
    }

    /// <summary>
    /// Returns a new payload carrying the same kind and overrides, with the active label re-picked
    /// from the Russian or English one.
    /// </summary>
    public FixPayload WithLanguage(bool useRussian) => new()
    {
        Kind = Kind,
        OriginalOverrides = OriginalOverrides,
        FixButtonLabelRu = FixButtonLabelRu,
        FixButtonLabelEn = FixButtonLabelEn,
        FixButtonLabel = useRussian ? FixButtonLabelRu : FixButtonLabelEn,
    };

    private string _fixButtonLabel = string.Empty;
    private string _fixButtonLabelRu = string.Empty;
    private string _fixButtonLabelEn = string.Empty;
}
