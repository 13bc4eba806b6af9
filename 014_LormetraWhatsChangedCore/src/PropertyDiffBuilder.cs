/*
 * Turns one ChangeRecord into display rows of property name, old value, new value and tag.
 * Aggregated records give a single link-replaced row, Added records give new-value-only rows, and
 * Deleted records give old-value-only rows. Every other record has its ChangeDetails split on "; "
 * and each piece is matched in turn against the arrow form "Name: old → new", the location and
 * geometry phrases, the single form "Name: value", and finally a plain localized Details row.
 * LocalizePropertyName and ResolveTag share one name check so that a row's label and its tag
 * agree.
 */
using System.Text.RegularExpressions;

using Lormetra.WhatsChanged.Core.Localization;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

public static class PropertyDiffBuilder
{
    public static IReadOnlyList<PropertyDiffItem> Build(ChangeRecord record, IPluginStrings strings)
    {
        var items = new List<PropertyDiffItem>();

        // Aggregated records get a single old/new row under the link-replaced label.
        if (record.IsAggregated)
        {
            // Checked before PrimaryType, so an aggregated record never reaches the Added, Deleted
            // or modified branches. Blank or whitespace values show as "—".
            items.Add(new PropertyDiffItem
            {
                PropertyName = strings.ChangeTypeLinkReplaced,
                OldValue = string.IsNullOrWhiteSpace(record.OldValue) ? "—" : record.OldValue,
                NewValue = string.IsNullOrWhiteSpace(record.NewValue) ? "—" : record.NewValue,
                Tag = null,
            });
            return items;
        }

        // Added: parameter := new value. No "before" column — the element did not exist.
        if (record.PrimaryType == PrimaryChangeType.Added)
        {
            if (!string.IsNullOrWhiteSpace(record.Category))
            {
                items.Add(new PropertyDiffItem
                {
                    PropertyName = strings.ColumnCategory,
                    OldValue = null,
                    NewValue = record.Category,
                    Tag = null,
                });
            }

            if (!string.IsNullOrWhiteSpace(record.ElementName))
            {
                items.Add(new PropertyDiffItem
                {
                    PropertyName = strings.ColumnElement,
                    OldValue = null,
                    NewValue = record.ElementName,
                    Tag = null,
                });
            }

            string? details = record.ChangeDetails;
            if (!string.IsNullOrWhiteSpace(details))
            {
                // Splits only on semicolon plus space, so "Mark: A1; Comments: x" gives two parts,
                // while "Mark: A1;Comments: x" stays one. RemoveEmptyEntries drops empty pieces
                // such as the one after a trailing "; ".
                string[] parts = details.Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string part in parts)
                {
                    string trimmed = part.Trim();
                    // The lazy first group stops at the first colon, so "Mark: A-1: x" gives the
                    // name "Mark" and the value "A-1: x".
                    Match sm = SinglePattern.Match(trimmed);
                    if (sm.Success)
                    {
                        string propName = sm.Groups[1].Value.Trim();
                        string newVal = sm.Groups[2].Value.Trim();
                        items.Add(new PropertyDiffItem
                        {
                            PropertyName = LocalizePropertyName(propName, strings),
                            OldValue = null,
                            NewValue = newVal,
                            Tag = ResolveTag(propName),
                        });
                    }
                    else
                    {
                        // A part with no "Name:" form keeps its text, which is localized as a
                        // whole, under the Details label.
                        items.Add(new PropertyDiffItem
                        {
                            PropertyName = strings.ColumnDetails,
                            OldValue = null,
                            NewValue = ChangeDetailsLocalizer.Localize(trimmed, strings),
                            Tag = null,
                        });
                    }
                }
            }

            return items;
        }

        // Deleted: old values only, no new column (the element no longer exists).
        if (record.PrimaryType == PrimaryChangeType.Deleted)
        {
            if (!string.IsNullOrWhiteSpace(record.Category))
            {
                items.Add(new PropertyDiffItem
                {
                    PropertyName = strings.ColumnCategory,
                    OldValue = record.Category,
                    NewValue = null,
                    Tag = null,
                });
            }

            if (!string.IsNullOrWhiteSpace(record.ElementName))
            {
                items.Add(new PropertyDiffItem
                {
                    PropertyName = strings.ColumnElement,
                    OldValue = record.ElementName,
                    NewValue = null,
                    Tag = null,
                });
            }

            // Deleted details are not split into parts; the whole string becomes one localized
            // old-value row.
            if (!string.IsNullOrWhiteSpace(record.ChangeDetails))
            {
                items.Add(new PropertyDiffItem
                {
                    PropertyName = strings.ColumnDetails,
                    OldValue = ChangeDetailsLocalizer.Localize(record.ChangeDetails!, strings),
                    NewValue = null,
                    Tag = null,
                });
            }

            return items;
        }

        // Reached for any other PrimaryType, including null. The old column uses "—" rather than
        // null because the element existed both before and after.
        string? changeDetails = record.ChangeDetails;
        if (!string.IsNullOrWhiteSpace(changeDetails))
        {
            string[] parts = changeDetails.Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                string trimmed = part.Trim();
                if (string.IsNullOrWhiteSpace(trimmed))
                {
                    continue;
                }

                // The arrow form is tried before the single form because "Level: L1 → L2" would
                // also match SinglePattern and lose its old value. The lazy groups split at the
                // first colon and the first arrow, so "Comments: a → b → c" gives old "a" and new
                // "b → c".
                Match m = ArrowPattern.Match(trimmed);
                if (m.Success)
                {
                    string propName = m.Groups[1].Value.Trim();
                    string oldVal = m.Groups[2].Value.Trim();
                    string newVal = m.Groups[3].Value.Trim();
                    items.Add(new PropertyDiffItem
                    {
                        PropertyName = LocalizePropertyName(propName, strings),
                        OldValue = oldVal,
                        NewValue = newVal,
                        Tag = ResolveTag(propName),
                    });
                }
                else if (trimmed.StartsWith("Moved:", StringComparison.OrdinalIgnoreCase)
                         || trimmed.StartsWith("ΔX", StringComparison.OrdinalIgnoreCase)
                         || trimmed.StartsWith("Location changed", StringComparison.OrdinalIgnoreCase))
                {
                    // These prefixes are tested before SinglePattern, which would otherwise read
                    // "Moved: 120 mm" as a property named "Moved" with a Parameters tag. The
                    // prefix match ignores case.
                    items.Add(new PropertyDiffItem
                    {
                        PropertyName = strings.TagLocation,
                        OldValue = "—",
                        NewValue = ChangeDetailsLocalizer.Localize(trimmed, strings),
                        Tag = ChangeTag.Location,
                    });
                }
                else if (string.Equals(trimmed, "Geometry changed", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the exact phrase, ignoring case, matches. Its text is replaced by the
                    // localized geometry description rather than passed through Localize.
                    items.Add(new PropertyDiffItem
                    {
                        PropertyName = strings.TagGeometry,
                        OldValue = "—",
                        NewValue = strings.DescriptionGeometryChanged,
                        Tag = ChangeTag.Geometry,
                    });
                }
                else
                {
                    // A "Name: value" part with no arrow, such as "Mark: B2", gets "—" as its old
                    // value and "B2" as its new value.
                    Match sm = SinglePattern.Match(trimmed);
                    if (sm.Success)
                    {
                        string propName = sm.Groups[1].Value.Trim();
                        string val = sm.Groups[2].Value.Trim();
                        items.Add(new PropertyDiffItem
                        {
                            PropertyName = LocalizePropertyName(propName, strings),
                            OldValue = "—",
                            NewValue = val,
                            Tag = ResolveTag(propName),
                        });
                    }
                    else
                    {
                        // The fallback for free text such as "Geometry changed slightly". It does
                        // not equal the geometry phrase exactly, so it lands here.
                        items.Add(new PropertyDiffItem
                        {
                            PropertyName = strings.ColumnDetails,
                            OldValue = "—",
                            NewValue = ChangeDetailsLocalizer.Localize(trimmed, strings),
                            Tag = null,
                        });
                    }
                }
            }
        }

        return items;
    }

    /// <summary>
    /// ArrowPattern captures the name, old value and new value, and SinglePattern captures the name
    /// and value. Both are anchored to the whole part, and both group-1 captures end at the first
    /// colon.
    /// </summary>
    private static readonly Regex ArrowPattern = new(@"^(.+?):\s*(.+?)\s*→\s*(.+)$", RegexOptions.Compiled);
    private static readonly Regex SinglePattern = new(@"^(.+?):\s*(.+)$", RegexOptions.Compiled);

    /// <summary>
    /// Only Type, Level and Phase get a localized label, matched ignoring case. Every other name is
    /// returned as written, including "Location", which still gets its own tag in ResolveTag.
    /// </summary>
    private static string LocalizePropertyName(string propName, IPluginStrings strings)
    {
        if (string.Equals(propName, "Type", StringComparison.OrdinalIgnoreCase))
        {
            return strings.TagType;
        }

        if (string.Equals(propName, "Level", StringComparison.OrdinalIgnoreCase))
        {
            return strings.TagLevel;
        }

        if (string.Equals(propName, "Phase", StringComparison.OrdinalIgnoreCase))
        {
            return strings.TagPhase;
        }

        return propName;
    }

    /// <summary>
    /// Checks run from fixed names to classifier to fallback, so a name such as "Level" is tagged
    /// Level even if the dimension classifier would also accept it.
    /// </summary>
    private static ChangeTag ResolveTag(string propName)
    {
        if (string.Equals(propName, "Type", StringComparison.OrdinalIgnoreCase))
        {
            return ChangeTag.Type;
        }

        if (string.Equals(propName, "Level", StringComparison.OrdinalIgnoreCase))
        {
            return ChangeTag.Level;
        }

        if (string.Equals(propName, "Phase", StringComparison.OrdinalIgnoreCase))
        {
            return ChangeTag.Phase;
        }

        if (string.Equals(propName, "Location", StringComparison.OrdinalIgnoreCase))
        {
            return ChangeTag.Location;
        }

        // Dimension values are Dimensions, not Parameters.
        if (DimensionParameterClassifier.IsDimensionParameter(propName))
        {
            return ChangeTag.Dimensions;
        }

        // Any name that is neither one of the fixed four nor a dimension counts as an ordinary
        // parameter.
        return ChangeTag.Parameters;
    }
}
