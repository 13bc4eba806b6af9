using System;
using System.Collections.Generic;
using System.Linq;

namespace Lormetra.ModelGuard.Core.Configuration;

public static class AdministratorRules
{
    private static readonly char[] NotInName = new[]
    {
        '"', '/', '[', ']', ':', ';', '|', '=', ',', '+', '*', '?', '<', '>', '@'
    };

    /// <summary>
    /// Parses user input into a trimmed DOMAIN\\account name.
    /// Returns false when the value is not a valid Domain\\account pair.
    /// </summary>
    public static bool TryNormalizeAccountName(string text, out string account)
    {
        account = string.Empty;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var value = text.Trim();
        var slashIndex = value.IndexOf('\\');
        // There must be exactly one backslash, and it cannot come first.
        if (slashIndex <= 0 || slashIndex != value.LastIndexOf('\\'))
        {
            return false;
        }

        var domain = value.Substring(0, slashIndex).Trim();
        var sam = value.Substring(slashIndex + 1).Trim();

        if (domain.Length == 0 || sam.Length == 0)
        {
            return false;
        }
        if (domain.IndexOfAny(NotInName) >= 0 || sam.IndexOfAny(NotInName) >= 0)
        {
            return false;
        }
        if (domain.Any(char.IsWhiteSpace))
        {
            return false;
        }

        account = domain + "\\" + sam;
        return true;
    }

    /// <summary>True when another administrator would still remain if account were removed.</summary>
    public static bool CanRemove(IEnumerable<string> administrators, string account) =>
        administrators.Any(administrator => !string.Equals(administrator, account, StringComparison.OrdinalIgnoreCase));
}
