/*
 * Seven catalog row kinds; SectionHeader is zero, the default value.
 */
namespace Lormetra.Segments.UI.ViewModels;

public enum TypeCatalogRowKind
{
    SectionHeader,
    ScheduleGroupType,
    ExcludedType,
    SectionDivider,
    Type,
    TypeParent,
    TypeVariant,
}
