namespace Lormetra.WhyHidden.Models;

/// <summary>
/// The mechanism that hides an element; the names are written as they are into the MCP results.
/// </summary>
public enum HiddenReason
{
    Unknown,
    DirectHide,
    CategoryHidden,
    ViewFilter,
    ViewRange,
    SectionBox,
    Phase,
    DesignOption,
    Workset,
    CropRegion,
    DetailLevel,
    TemporaryHide,
    ViewSpecificElement,
    AnnotationCrop,
    RevitLink,
    ViewTemplate,
    ViewDiscipline,
    OverrideGraphics,
}
