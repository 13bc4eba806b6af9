/*
 * Checks ApprovedPathMatcher's folder rule and that the English and Russian UI catalogs hold
 * exactly the keys declared on UiStringKeys. Paths are built under the temp folder so they are
 * absolute on any OS.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Localization;

namespace Lormetra.ModelGuard.Tests;

public sealed class RulesTests
{
    private static readonly string Approved = Path.Combine(Path.GetTempPath(), "Families", "Approved");

    /// <summary>
    /// A match ignores case and covers the folder itself and any depth below it. A path whose ..
    /// leaves the folder, a sibling that only shares the name prefix, and a file in the parent
    /// folder do not match.
    /// </summary>
    [Theory]
    [InlineData("Approved/door.rfa", true)]
    [InlineData("Approved/sub/door.rfa", true)]
    [InlineData("APPROVED/Door.RFA", true)]
    [InlineData("Approved", true)]
    [InlineData("Approved/../Other/door.rfa", false)]
    [InlineData("Approved2/door.rfa", false)]
    [InlineData("door.rfa", false)]
    public void Approved_paths_match_the_folder_and_everything_under_it(string relative, bool expected)
    {
        string file = Path.Combine(Path.GetDirectoryName(Approved)!, relative);

        // Blank entries are skipped, and a trailing separator on the approved path makes no
        // difference.
        Assert.Equal(expected, ApprovedPathMatcher.IsUnderApprovedPath(file, [" ", Approved + Path.DirectorySeparatorChar]));
        Assert.Equal(expected, ApprovedPathMatcher.IsUnderApprovedPath(file, [Approved]));
    }

    [Fact]
    public void No_approved_path_matches_nothing()
    {
        string file = Path.Combine(Approved, "door.rfa");

        // A null list, an empty list and a blank file path all give false.
        Assert.False(ApprovedPathMatcher.IsUnderApprovedPath(file, null));
        Assert.False(ApprovedPathMatcher.IsUnderApprovedPath(file, []));
        Assert.False(ApprovedPathMatcher.IsUnderApprovedPath(" ", [Approved]));
    }

    [Fact]
    public void English_and_Russian_catalogs_hold_every_key_with_the_same_placeholders()
    {
        // Every public static field of UiStringKeys is read as a constant string, and both
        // catalogs must hold exactly that key set.
        string[] keys = typeof(UiStringKeys).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (string)f.GetRawConstantValue()!)
            .ToArray();

        Assert.Equal(keys.Order(), UiStringCatalog.English.Keys.Order());
        Assert.Equal(keys.Order(), UiStringCatalog.Russian.Keys.Order());
        foreach (string key in keys)
        {
            Assert.False(string.IsNullOrWhiteSpace(UiStringCatalog.Russian[key]), key);
            // Only the placeholder indices are compared, not their formats or positions in the
            // text.
            Assert.True(Placeholders(UiStringCatalog.English[key]) == Placeholders(UiStringCatalog.Russian[key]), key);
        }
        Assert.NotEqual(UiStringCatalog.English[UiStringKeys.Nav_Rules], UiStringCatalog.Russian[UiStringKeys.Nav_Rules]);
    }

    /// <summary>
    /// Example: "{1} of {0:N0}, {1}" gives "0,1". Duplicates are removed, and the indices are
    /// sorted as strings.
    /// </summary>
    private static string Placeholders(string text) =>
        string.Join(",", Regex.Matches(text, @"\{(\d+)[^}]*\}").Select(m => m.Groups[1].Value).Distinct().Order());
}
