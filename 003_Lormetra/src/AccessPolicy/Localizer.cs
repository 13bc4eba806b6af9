/*
 * Turns keys and policy ids into display text. Translate looks a key up in the English UI string
 * catalog. The two policy-name methods map each of eight known policy ids to its own resource key
 * and pass that key to the caller's localize function. GetModeLabel picks a label for a policy
 * mode the same way.
 */
using Localization;
using Lormetra.ModelGuard.Core.Localization;
using System;

namespace AccessPolicy
{
    public static class Localizer
    {
        /// <summary>
        /// A key that is missing from the English catalog comes back unchanged, so the caller
        /// always gets a non-null string to show.
        /// </summary>
        public static string Translate(string key)
        {
            if (!UiStringCatalog.English.TryGetValue(key, out var value))
            {
                return key;
            }

            return value;
        }

        /// <summary>
        /// An id that matches none of the eight known ids is returned as it is, so the caller still
        /// shows the raw id rather than nothing.
        /// </summary>
        public static string TranslatePolicyName(string policyId, Func<string, string> localize)
        {
            string? resourceKey = null;
            if (policyId == StringTable.Text103())
                resourceKey = StringTable.Text111();
            else if (policyId == StringTable.Text104())
                resourceKey = StringTable.Text112();
            else if (policyId == StringTable.Text105())
                resourceKey = StringTable.Text113();
            else if (policyId == StringTable.Text106())
                resourceKey = StringTable.Text114();
            else if (policyId == StringTable.Text107())
                resourceKey = StringTable.Text115();
            else if (policyId == StringTable.Text108())
                resourceKey = StringTable.Text116();
            else if (policyId == StringTable.Text109())
                resourceKey = StringTable.Text117();
            else if (policyId == StringTable.Text110())
                resourceKey = StringTable.Text118();

            return resourceKey != null ? localize(resourceKey) : policyId;
        }

        /// <summary>
        /// Matches the same eight ids as TranslatePolicyName but maps them to a second set of
        /// resource keys. An unknown id gives an empty string instead of the id.
        /// </summary>
        public static string TranslatePolicyNameOrEmpty(string policyId, Func<string, string> localize)
        {
            string? resourceKey = null;
            if (policyId == StringTable.Text103())
                resourceKey = StringTable.Text119();
            else if (policyId == StringTable.Text104())
                resourceKey = StringTable.Text120();
            else if (policyId == StringTable.Text105())
                resourceKey = StringTable.Text121();
            else if (policyId == StringTable.Text106())
                resourceKey = StringTable.Text122();
            else if (policyId == StringTable.Text107())
                resourceKey = StringTable.Text123();
            else if (policyId == StringTable.Text108())
                resourceKey = StringTable.Text124();
            else if (policyId == StringTable.Text109())
                resourceKey = StringTable.Text125();
            else if (policyId == StringTable.Text110())
                resourceKey = StringTable.Text126();

            return resourceKey != null ? localize(resourceKey) : string.Empty;
        }

        /// <summary>
        /// Justify mode has two labels, chosen by reasonRequired. Disabled and StrictBlock each
        /// have one label, and any other enum value gives an empty string.
        /// </summary>
        public static string GetModeLabel(PolicyMode mode, bool reasonRequired, Func<string, string> localize)
        {
            return mode switch
            {
                PolicyMode.Disabled => localize(StringTable.Text127()),
                PolicyMode.Justify => reasonRequired
                    ? localize(StringTable.Text129())
                    : localize(StringTable.Text128()),
                PolicyMode.StrictBlock => localize(StringTable.Text130()),
                _ => string.Empty,
            };
        }
    }
}
