/*
 * Builds a localized toast text from a list of revert reasons. AppendReasonLine turns each reason
 * into message lines, and exact duplicates are dropped in first-seen order. The result is either a
 * short text for a single revert or a counted header, one line per unique reason, and a closing
 * restored-values line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Segments;
using Lormetra.Segments.Localization;
using Resources;

namespace Model
{
    /// <summary>
    /// Текст toast после revert: строки причин и строка о восстановлении значений.
    /// </summary>
    public static class RevertMessages
    {
        /// <summary>
        /// Собирает текст toast по списку причин revert; повторяющиеся строки причин выводятся один раз.
        /// </summary>
        public static string? BuildRevertMessage(IReadOnlyList<(RevertReason Reason, ReferenceDimensionParameters Elements)> reverts,
            IPluginStrings t)
        {
            // An empty list yields null, so the caller gets no toast text.
            if (reverts.Count == 0) return null;

            var lines = new List<string>();
            foreach (var (reason, elements) in reverts)
            {
                AppendReasonLine(lines, reason, elements, t);
            }

            // Lines stay empty when no reason matches a switch case, because AppendReasonLine has
            // no default branch; that also yields null.
            if (lines.Count == 0) return null;

            var unique = new List<string>();
            // Ordinal comparison keeps the first copy of each exact string, so unique preserves
            // input order.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var line in lines)
            {
                if (!seen.Add(line)) continue;
                unique.Add(line);
            }

            // Singular wording is used only for one revert that produced one line; two EmptyMark
            // reverts give one unique line but still use the plural.
            var revertValueKey = reverts.Count == 1 && unique.Count == 1
                ? t.ToastParameterRevertValueRestored
                : t.ToastParameterRevertValuesRestored;

            if (unique.Count == 1 && reverts.Count == 1)
            {
                return unique[0] + Environment.NewLine + revertValueKey;
            }

            // Example: two EmptyMark reverts give the header for count 2, one prefixed EmptyMark
            // line, a blank line, then the plural restored text.
            var sb = new StringBuilder();
            sb.Append(t.ToastParameterRevertCouldNotApply(reverts.Count));
            foreach (var u in unique)
            {
                sb.Append(Environment.NewLine);
                sb.Append(StringTable.CachedString736());
                sb.Append(u);
            }

            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(revertValueKey);
            return sb.ToString();
        }

        private static void AppendReasonLine(List<string> lines, RevertReason reason,
            ReferenceDimensionParameters elements,
            IPluginStrings t)
        {
            switch (reason)
            {
                case RevertReason.EmptyMark:
                    lines.Add(t.ToastParameterRevertEmptyMark);
                    break;
                case RevertReason.DuplicateMark:
                    lines.Add(t.ToastParameterRevertDuplicateMark);
                    break;
                case RevertReason.InvalidDimensions:
                    var bad = false;
                    if (elements.Length <= 0)
                    {
                        lines.Add(t.ToastParameterRevertInvalidLength);
                        bad = true;
                    }

                    if (elements.Width <= 0)
                    {
                        lines.Add(t.ToastParameterRevertInvalidWidth);
                        bad = true;
                    }

                    if (elements.Height <= 0)
                    {
                        lines.Add(t.ToastParameterRevertInvalidThickness);
                        bad = true;
                    }

                    // When all three values are positive, the length message is still added, so
                    // this reason always contributes at least one line.
                    if (!bad) lines.Add(t.ToastParameterRevertInvalidLength);
                    break;
            }
        }
    }
}
