namespace Lormetra.WhyHidden.Models;

/// <summary>
/// Camouflaged: the element is in the view, but graphics (overrides, filters, detail level) hide it.
/// </summary>
public enum DiagnosisStatus
{
    Visible,
    Hidden,
    Camouflaged,
    ElementNotFound,
    ViewNotFound,
    UnsupportedView,
}
