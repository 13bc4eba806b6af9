/*
 * Classifies catalog rows by their kind for type editing, using null-safe checks that return false
 * for a null row.
 */
using Lormetra.Segments.UI.ViewModels;

namespace Lormetra.Segments.UI.Flows;

/// <summary>Filtert Katalog-Zeilen für Typbearbeitung.</summary>
internal static class CatalogTypeRowFilter
{
    /// <summary>
    /// An editable row needs a definition id and one of five type kinds. The length-variant test
    /// accepts four of those kinds, all except TypeParent, and does not require a definition id.
    /// </summary>
    public static bool IsEditableTypeRow(TypeCatalogRowViewModel? row)
        => row?.DefinitionId is not null
           && row.Kind is TypeCatalogRowKind.TypeParent
               or TypeCatalogRowKind.Type
               or TypeCatalogRowKind.TypeVariant
               or TypeCatalogRowKind.ScheduleGroupType
               or TypeCatalogRowKind.ExcludedType;

    public static bool IsLengthVariantRow(TypeCatalogRowViewModel? row)
        => row is not null
           && row.Kind is TypeCatalogRowKind.ScheduleGroupType
               or TypeCatalogRowKind.ExcludedType
               or TypeCatalogRowKind.Type
               or TypeCatalogRowKind.TypeVariant;

    public static bool IsTypeParentRow(TypeCatalogRowViewModel? row)
        => row?.Kind == TypeCatalogRowKind.TypeParent;
}
