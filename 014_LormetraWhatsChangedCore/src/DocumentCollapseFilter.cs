/*
 * Decides whether a row stays visible: rows that are not child rows always show, and child rows
 * hide while their document key is collapsed.
 */
using System.Collections.Generic;

namespace Lormetra.WhatsChanged.Core;

public static class DocumentCollapseFilter
{
    public static bool ShouldIncludeRow(
        bool isDocumentGroupHeader,
        bool isChildRow,
        string documentKey,
        ICollection<string> collapsedDocumentKeys)
    {
        if (!isChildRow) return true;
        return !collapsedDocumentKeys.Contains(documentKey);
    }
}
