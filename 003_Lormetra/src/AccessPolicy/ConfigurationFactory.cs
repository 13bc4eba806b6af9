using System;
using System.Collections.Generic;
using System.Linq;

namespace AccessPolicy;

/// <summary>
/// Provides factory methods for creating default policies and configurations.
/// </summary>
public static class ConfigurationFactory
{
    /// <summary>
    /// Creates a default configuration with standard policies and administrators.
    /// </summary>
    /// <param name="administrator">The username to set as the initial administrator.</param>
    /// <returns>A new configuration with default policies.</returns>
    public static AccessConfiguration CreateConfiguration(string administrator)
    {
        // One timestamp is shared by every field set from it in this configuration.
        var timestamp = DateTime.UtcNow;

        return new AccessConfiguration
        {
            SchemaVersion = 2,
            ConfigurationId = Guid.NewGuid().ToString(),
            Version = 1,
            UpdatedAtUtc = timestamp,
            UpdatedBy = administrator,
            Administrators = new List<string> { administrator },
            Policies = DefaultPolicies(),
            PolicyPresets = new List<PolicyPreset>()
        };
    }

    /// <summary>
    /// Creates the default set of baseline policies with their default settings.
    /// </summary>
    /// <returns>A list of default policies.</returns>
    public static List<PolicyRule> DefaultPolicies()
    {
        // Every default policy starts disabled. Only the last one uses the list settings.
        return new List<PolicyRule>
        {
            new()
            {
                Id = Localization.StringTable.Text103(),
                Mode = PolicyMode.Disabled,
                Parameters = CreateSettings(20)
            },
            new()
            {
                Id = Localization.StringTable.Text104(),
                Mode = PolicyMode.Disabled,
                Parameters = CreateSettings(10)
            },
            new()
            {
                Id = Localization.StringTable.Text105(),
                Mode = PolicyMode.Disabled,
                Parameters = CreateSettings(10)
            },
            new()
            {
                Id = Localization.StringTable.Text106(),
                Mode = PolicyMode.Disabled,
                Parameters = CreateSettings(15)
            },
            new()
            {
                Id = Localization.StringTable.Text107(),
                Mode = PolicyMode.Disabled,
                Parameters = CreateSettings(15)
            },
            new()
            {
                Id = Localization.StringTable.Text108(),
                Mode = PolicyMode.Disabled,
                Parameters = CreateSettings(15)
            },
            new()
            {
                Id = Localization.StringTable.Text109(),
                Mode = PolicyMode.Disabled,
                Parameters = CreateSettings(15)
            },
            new()
            {
                Id = Localization.StringTable.Text110(),
                Mode = PolicyMode.Disabled,
                Parameters = CreateListSettings()
            }
        };
    }

    /// <summary>
    /// Adds any missing default (known) policies to the configuration so newly introduced policies appear.
    /// Existing policies are preserved unchanged.
    /// </summary>
    /// <param name="configuration">The configuration to modify.</param>
    public static void AddMissingDefaults(AccessConfiguration configuration)
    {
        // A fresh default list is built on each call, so an added policy never shares its settings
        // dictionary with another configuration.
        var defaults = DefaultPolicies();
        foreach (var def in defaults)
        {
            // Lookup ignores case, so an existing policy with a differently cased id is kept and
            // no duplicate is added.
            if (configuration.FindPolicy(def.Id) == null)
            {
                configuration.Policies.Add(def);
            }
        }
    }

    /// <summary>
    /// Normalizes a policy list by removing unknown policies (not present as known policies) and ensuring standard default policies exist.
    /// </summary>
    /// <param name="policies">The source collection of policies.</param>
    /// <returns>A new list containing normalized policies.</returns>
    public static List<PolicyRule> FilterKnownPolicies(IEnumerable<PolicyRule> policies)
    {
        // Policies with blank or unknown ids are dropped. Known ones are cloned, so later edits
        // never touch the source objects, and any missing defaults are then appended.
        var known = new HashSet<string>(KnownPolicies.All(), StringComparer.OrdinalIgnoreCase);
        var cfg = new AccessConfiguration
        {
            Policies = policies.Where(p => !string.IsNullOrWhiteSpace(p.Id) && known.Contains(p.Id))
                              .Select(ClonePolicy)
                              .ToList()
        };

        AddMissingDefaults(cfg);
        return cfg.Policies;
    }
    
    /// <summary>
    /// Creates a copy of a policy with its own settings dictionary.
    /// </summary>
    /// <param name="source">The policy to clone.</param>
    /// <returns>A new policy instance with copied values.</returns>
    public static PolicyRule ClonePolicy(PolicyRule source)
    {
        // Only the dictionary itself is copied. Values that are objects, such as the list from the
        // list settings, stay shared with the source.
        return new PolicyRule
        {
            Id = source.Id,
            Mode = source.Mode,
            Parameters = new Dictionary<string, object?>(source.Parameters)
        };
    }

    /// <summary>
    /// The number given is stored as a plain int under the first key. The other two entries are the
    /// same for every default policy.
    /// </summary>
    private static Dictionary<string, object?> CreateSettings(int minJustificationLength)
    {
        return new Dictionary<string, object?>
        {
            [Localization.StringTable.LookupString775()] = minJustificationLength,
            [Localization.StringTable.LookupString776()] = Localization.StringTable.LookupString777(),
            [Localization.StringTable.LookupString778()] = true
        };
    }

    /// <summary>
    /// This is the standard settings with a limit of 15, plus an empty list under one more key.
    /// </summary>
    private static Dictionary<string, object?> CreateListSettings()
    {
        var settings = CreateSettings(15);
        settings[Localization.StringTable.LookupString779()] = new List<string>();
        return settings;
    }

    /// <summary>
    /// Gets the current Windows user name or environment username.
    /// </summary>
    /// <returns>The current user name.</returns>
    public static string CurrentUserName() => System.Security.Principal.WindowsIdentity.GetCurrent()?.Name ?? Environment.UserName;
}
