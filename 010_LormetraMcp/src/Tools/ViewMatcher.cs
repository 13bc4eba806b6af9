using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Picking a view out of the document by the name Revit shows in its Project Browser, or by its element
    /// id. Kept apart from the view tools so the behaviour that actually decides correctness is testable
    /// without a running Revit.
    /// </summary>
    internal readonly record struct ViewCandidate(long Id, string Name, string ViewType = "");

    /// <summary>
    /// Holds no state: every call works only on the candidate list it is given, so the result
    /// depends on nothing but the arguments.
    /// </summary>
    internal static class ViewMatcher
    {
        /// <summary>
        /// The most views a failure report lists, so a model with thousands of sheets and details does not
        /// turn one typo into a page of text the agent has to read.
        /// </summary>
        public const int MaxListed = 20;

        /// <summary>
        /// Resolves what the caller asked for. The order is deliberate: an exact name wins over a
        /// case-insensitive one, which wins over an id. An element id never shadows a name, so a view
        /// that happens to be called "12345" still opens by name.
        /// </summary>
        public static ViewCandidate Find(IReadOnlyList<ViewCandidate> candidates, string requested)
        {
            // Surrounding spaces are dropped before any comparison, so " Level 1 " finds "Level
            // 1"; a null request counts as blank.
            var wanted = (requested ?? string.Empty).Trim();
            if (wanted.Length == 0)
            {
                throw new McpInvalidParamsException("Argument 'view' must be the name or the id of a view.");
            }
            if (candidates.Count == 0)
            {
                throw new McpInvalidParamsException("The document has no views that can be opened.");
            }

            // Ordinal match first: with "Level 1" and "level 1" both present, asking for "Level 1"
            // returns that one instead of reporting both.
            var exact = candidates.Where(c => string.Equals(c.Name, wanted, System.StringComparison.Ordinal)).ToArray();
            if (exact.Length == 1)
            {
                return exact[0];
            }

            // Two exact matches skip the case-insensitive pass, so the ambiguity report lists only
            // the views whose names really are identical.
            var loose =
                exact.Length > 1
                    ? exact
                    : candidates
                        .Where(c => string.Equals(c.Name, wanted, System.StringComparison.OrdinalIgnoreCase))
                        .ToArray();
            if (loose.Length == 1)
            {
                return loose[0];
            }
            // A shared name is reported as ambiguous rather than resolved by picking one, even
            // when the requested text also parses as an id.
            if (loose.Length > 1)
            {
                throw new McpInvalidParamsException(
                    $"Several views are named '{wanted}':{string.Join(", ", loose.Select(Describe))}. "
                        + "Pass the id of the one you need.");
            }

            // The id is tried only after no name matched; a numeric name found earlier has already
            // returned.
            if (long.TryParse(wanted, NumberStyles.Integer, CultureInfo.InvariantCulture, out var byId))
            {
                foreach (var candidate in candidates)
                {
                    if (candidate.Id == byId)
                    {
                        return candidate;
                    }
                }
            }

            // Reached both for text that is not a number and for a number no candidate carries.
            throw new McpInvalidParamsException(NotFound(candidates, wanted));
        }

        private static string NotFound(IReadOnlyList<ViewCandidate> candidates, string wanted)
        {
            // Substring match ignoring case, so "level" lists "Level 1" and "Level 2"; when
            // nothing contains the text, every view is listed instead.
            var similar = candidates
                .Where(c => c.Name.IndexOf(wanted, System.StringComparison.OrdinalIgnoreCase) >= 0)
                .ToArray();
            var available = similar.Length > 0 ? similar : candidates.ToArray();
            var lead = similar.Length > 0 ? "Similar views" : "Views";

            var shown = string.Join(", ", available.Take(MaxListed).Select(Describe));
            // Example: 35 similar views with a cap of 20 read "Similar views (first 20 of 35):
            // ...".
            var more = available.Length > MaxListed
                ? $" (first {MaxListed.ToString(CultureInfo.InvariantCulture)} of {available.Length.ToString(CultureInfo.InvariantCulture)})"
                : string.Empty;

            return $"View '{wanted}' was not found. {lead}{more}: {shown}. "
                + "Use lormetra_list_views to search the views by name or type.";
        }

        private static string Describe(ViewCandidate view)
        {
            var id = view.Id.ToString(CultureInfo.InvariantCulture);
            // An empty view type leaves out the type and its comma, giving "Name (id 42)".
            return view.ViewType.Length > 0 ? $"{view.Name} ({view.ViewType}, id {id})" : $"{view.Name} (id {id})";
        }
    }
}
