using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Decides which available ribbon tab the user means from the name or id they sent, as a
    /// pure function so it is fully testable.
    ///
    /// A tab is known by its localized title and by the internal id it is created with, which
    /// reads the same in every language.
    /// </summary>
    internal static class RibbonTabMatcher
    {
        /// <summary>At most this many tabs are listed in a not found error, so it stays readable.</summary>
        public const int MaxListed = 30;

        /// <summary>
        /// Picks the single tab a name identifies.
        /// </summary>
        /// <remarks>
        /// Exact matches run before the case-insensitive ones, and the title before the id,
        /// because the title is what a person reads in the ribbon; the id stays valid when
        /// the interface language changes.
        /// </remarks>
        /// <exception cref="McpInvalidParamsException">No tab, or more than one, matches.</exception>
        public static RibbonTabCandidate Find(IReadOnlyList<RibbonTabCandidate> candidates, string requested)
        {
            // A null request is treated as empty, so it matches only a tab whose title or id is
            // empty and otherwise ends in the not found error.
            string wanted = (requested ?? string.Empty).Trim();
            if (candidates.Count == 0)
            {
                throw new McpInvalidParamsException("Revit has no ribbon tabs to switch to right now.");
            }

            // Four passes, each tried only when the one before found nothing: exact title, exact
            // id, title ignoring case, id ignoring case. A hit in an earlier pass hides any later
            // one.
            RibbonTabCandidate[] exact = candidates.Where(c =>
                string.Equals(c.Title, wanted, StringComparison.Ordinal)).ToArray();

            if (exact.Length == 0)
            {
                exact = candidates.Where(c => string.Equals(c.Id, wanted, StringComparison.Ordinal)).ToArray();
            }

            if (exact.Length == 0)
            {
                exact = candidates.Where(c =>
                    string.Equals(c.Title, wanted, StringComparison.OrdinalIgnoreCase)).ToArray();
            }

            if (exact.Length == 0)
            {
                exact = candidates.Where(c =>
                    string.Equals(c.Id, wanted, StringComparison.OrdinalIgnoreCase)).ToArray();
            }

            // Exactly one match in the first pass that finds any is returned; duplicates within
            // that pass are reported, not resolved.
            if (exact.Length == 1)
            {
                return exact[0];
            }

            if (exact.Length > 1)
            {
                // Each tab is listed with its id where it differs, so the reply shows an id that
                // can be sent back to tell the duplicates apart.
                string[] named = exact.Select(Describe).ToArray();
                throw new McpInvalidParamsException(
                    "Several ribbon tabs are named '" + wanted + "': " + string.Join(", ", named) +
                    ". Pass the id of the one you need.");
            }

            throw new McpInvalidParamsException(NotFound(candidates, wanted));
        }

        /// <summary>
        /// A tab is close when its title contains the request, or the request contains a non-empty
        /// title. An empty request is contained in every title, so then every tab counts as close.
        /// </summary>
        private static string NotFound(IReadOnlyList<RibbonTabCandidate> candidates, string wanted)
        {
            // A near match is offered in front of the full list, because a guessed name is the
            // usual reason this error happens and the user should not have to read every tab
            // just to find the one that was almost right.
            RibbonTabCandidate[] close = candidates.Where(c =>
                c.Title.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (wanted.IndexOf(c.Title, StringComparison.OrdinalIgnoreCase) >= 0 && c.Title.Length > 0)).ToArray();

            RibbonTabCandidate[] shown = close.Length > 0 ? close : candidates.ToArray();
            string lead = close.Length > 0 ? "Similar tabs" : "Tabs";
            // With 45 tabs and no close match the lead reads "Tabs (first 30 of 45)".
            string truncated = shown.Length > MaxListed
                ? " (first " + MaxListed.ToString(CultureInfo.InvariantCulture) + " of " +
                  shown.Length.ToString(CultureInfo.InvariantCulture) + ")"
                : string.Empty;

            return "Ribbon tab '" + wanted + "' was not found. " + lead + truncated + ": " +
                   string.Join(", ", shown.Take(MaxListed).Select(Describe)) + ".";
        }

        private static string Describe(RibbonTabCandidate tab)
        {
            // A tab whose id equals its title is shown once, not as "X (id X)".
            if (string.Equals(tab.Id, tab.Title, StringComparison.Ordinal))
            {
                return tab.Title;
            }

            return tab.Title + " (id " + tab.Id + ")";
        }
    }
}
