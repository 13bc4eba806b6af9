/*
 * Narrows catalog rows to those whose mark, description or mark display contains the search text,
 * ignoring case, while keeping the catalog's structure. A first pass marks matching rows, and a
 * second pass widens visibility across type parent groups. A third pass copies the visible rows in
 * order. It emits a section header only before its first visible row, and a divider only after a
 * section that kept rows.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.UI.ViewModels;

namespace Lormetra.Segments.UI.Flows;

/// <summary>Filtert Katalog-Zeilen per Suchtext; Typ-Gruppen und Abschnittsköpfe mit Treffern bleiben erhalten.</summary>
internal static class TypeCatalogFilter
{
    public static IReadOnlyList<TypeCatalogRowViewModel> Apply(
        IReadOnlyList<TypeCatalogRowViewModel> rows,
        string filterText)
    {
        if (rows is null) throw new ArgumentNullException(nameof(rows));

        // Blank or whitespace-only text returns the original list unfiltered.
        if (string.IsNullOrWhiteSpace(filterText))
            return rows;

        // Surrounding spaces are trimmed, so " abc " searches for "abc".
        string needle = filterText.Trim();
        var visibility = new bool[rows.Count];
        for (int i = 0; i < rows.Count; i++)
        {
            switch (rows[i].Kind)
            {
                // Headers and dividers are never marked here; the last pass decides them from the
                // rows of their sections.
                case TypeCatalogRowKind.SectionHeader:
                case TypeCatalogRowKind.SectionDivider:
                    continue;
            }

            if (Matches(rows[i], needle))
                visibility[i] = true;
        }

        for (int i = 0; i < rows.Count; i++)
        {
            if (rows[i].Kind != TypeCatalogRowKind.TypeParent)
                continue;

            bool parentMatches = Matches(rows[i], needle);
            bool childMatches = false;
            // A parent's group is the run of TypeVariant rows directly after it, and the run ends
            // at the first row of another kind.
            int end = i + 1;
            while (end < rows.Count
                   && rows[end].Kind == TypeCatalogRowKind.TypeVariant)
            {
                if (visibility[end] || Matches(rows[end], needle))
                {
                    childMatches = true;
                    visibility[end] = true;
                }

                end++;
            }

            // A parent is shown when it or any of its children matches. A matching parent shows
            // its whole group, while a child match shows only the matching children. Example:
            // parent A with variants B and C, where only C matches, keeps A and C and drops B.
            if (!parentMatches && !childMatches)
                continue;

            visibility[i] = true;
            if (parentMatches)
            {
                for (int child = i + 1; child < end; child++)
                    visibility[child] = true;
            }
        }

        var result = new List<TypeCatalogRowViewModel>(rows.Count);
        bool sectionHasRows = false;
        TypeCatalogRowViewModel? pendingSectionHeader = null;

        for (int i = 0; i < rows.Count; i++)
        {
            TypeCatalogRowViewModel row = rows[i];

            if (row.Kind == TypeCatalogRowKind.SectionHeader)
            {
                // A new header resets the row flag and waits in pendingSectionHeader until a
                // visible row follows, so an empty section loses its header.
                FlushSectionDivider(result, ref sectionHasRows);
                pendingSectionHeader = row;
                sectionHasRows = false;
                continue;
            }

            if (row.Kind == TypeCatalogRowKind.SectionDivider)
            {
                // Dividers follow only sections that emitted rows. The pending header is cleared,
                // so rows after a divider with no new header get no header.
                if (sectionHasRows)
                    result.Add(row);
                pendingSectionHeader = null;
                sectionHasRows = false;
                continue;
            }

            if (!visibility[i])
                continue;

            if (pendingSectionHeader is not null)
            {
                result.Add(pendingSectionHeader);
                pendingSectionHeader = null;
            }

            result.Add(row);
            sectionHasRows = true;
        }

        return result;
    }

    private static void FlushSectionDivider(
        List<TypeCatalogRowViewModel> result,
        ref bool sectionHasRows) => sectionHasRows = false;

    private static bool Matches(TypeCatalogRowViewModel row, string needle)
        => ContainsIgnoreCase(row.Mark, needle)
           || ContainsIgnoreCase(row.Description, needle)
           || ContainsIgnoreCase(row.MarkDisplay, needle);

    private static bool ContainsIgnoreCase(string? value, string needle)
        => !string.IsNullOrEmpty(value)
           && value.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
}
