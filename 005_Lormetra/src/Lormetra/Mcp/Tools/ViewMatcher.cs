using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Works out which view a caller meant when they asked for one by its <c>Name</c>. Pure, so it is
    /// tested without a Revit document; the caller supplies the name, type and id of every candidate.
    /// </summary>
    /// <remarks>
    /// Errors are thrown as <see cref="McpInvalidParamsException"/> so their wording reaches the client.
    ///
    /// <para>A name can match more than one view - the plans with the same name on different levels - and
    /// then choosing quietly would open whichever came back first. The match therefore falls back in
    /// steps and refuses to choose once a step finds several: the exact name first, then the name
    /// ignoring the case, then the text read as a view id. Views whose names merely contain the request
    /// are only listed in the error, never opened.</para>
    /// </remarks>
    internal static class ViewMatcher
    {
        /// <summary>
        /// Most names quoted back when a request finds nothing, so the wording stays useful
        /// without repeating a document full of views.
        /// </summary>
        public const int MaxListed = 20;

        /// <summary>
        /// The single candidate the request names.
        /// </summary>
        public static ViewCandidate Find(IReadOnlyList<ViewCandidate> candidates, string requested)
        {
            // A null request is read as empty, so it meets the same refusal as one made only of
            // spaces.
            var wanted = (requested ?? string.Empty).Trim();
            if (wanted.Length == 0)
            {
                throw new McpInvalidParamsException("Argument 'view' must be the name or the id of a view.");
            }
            // Checked before matching so an empty document gets its own message rather than a
            // not-found listing with nothing in it.
            if (candidates.Count == 0)
            {
                throw new McpInvalidParamsException("The document has no views that can be opened.");
            }

            // Ordinal comparison: "Level 1" and "level 1" are different names at this step, so a
            // request with the right case is never blocked by a view differing only in case.
            ViewCandidate[] exact = candidates.Where(c => string.Equals(c.Name, wanted, StringComparison.Ordinal)).ToArray();
            if (exact.Length == 1)
            {
                return exact[0];
            }

            // Several exact matches skip the case-blind step, which could only add more, and go
            // straight to the refusal below.
            ViewCandidate[] unique = exact.Length > 1
                ? exact
                : candidates.Where(c => string.Equals(c.Name, wanted, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (unique.Length == 1)
            {
                return unique[0];
            }
            if (unique.Length > 1)
            {
                throw new McpInvalidParamsException(
                    "Several views are named '" + wanted + "':" + string.Join(", ", unique.Select(Describe)) +
                    ". Pass the id of the one you need.");
            }

            // The id is tried only after both name steps find nothing, so a view whose name is all
            // digits wins over a view with that id. NumberStyles.Integer allows a leading sign and
            // surrounding spaces; the text is already trimmed.
            if (long.TryParse(wanted, NumberStyles.Integer, CultureInfo.InvariantCulture, out long id))
            {
                // Ids are taken as unique, so the first hit is returned without looking further.
                foreach (ViewCandidate candidate in candidates)
                {
                    if (candidate.Id == id)
                    {
                        return candidate;
                    }
                }
            }

            throw new McpInvalidParamsException(NotFound(candidates, wanted));
        }

        private static string NotFound(IReadOnlyList<ViewCandidate> candidates, string wanted)
        {
            // Containment is case-blind and only shapes the error text; a single view containing
            // the request is still not opened.
            ViewCandidate[] similar = candidates.Where(
                c => c.Name.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
            // With no similar name the whole document is listed instead, so the caller always sees
            // some names to pick from.
            ViewCandidate[] pool = similar.Length > 0 ? similar : candidates.ToArray();
            string heading = similar.Length > 0 ? "Similar views" : "Views";

            string list = string.Join(", ", pool.Take(MaxListed).Select(Describe));
            // Example: 35 similar views list the first 20 followed by "(first 20 of 35)".
            string more = pool.Length > MaxListed
                ? " (first " + MaxListed.ToString(CultureInfo.InvariantCulture) + " of " + pool.Length.ToString(CultureInfo.InvariantCulture) + ")"
                : string.Empty;
            return "View '" + wanted + "' was not found. " + heading + more + ": " + list +
                   ". Use lormetra_list_views to search the views by name or type.";
        }

        private static string Describe(ViewCandidate view)
        {
            string id = view.Id.ToString(CultureInfo.InvariantCulture);
            // An empty view type leaves out the type and its comma rather than printing an empty
            // pair.
            return view.ViewType.Length > 0
                ? view.Name + " (" + view.ViewType + ", id " + id + ")"
                : view.Name + " (id " + id + ")";
        }
    }
}
