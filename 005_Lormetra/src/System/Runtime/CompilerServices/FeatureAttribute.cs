/*
 * Attribute naming a feature. It can be applied to any target, more than once, and offers two name
 * constants; IsOptional is set through a named argument.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class FeatureAttribute : Attribute
{
    public const string RefStructs = "RefStructs";

    public const string RequiredMembers = "RequiredMembers";

    public FeatureAttribute(string featureName)
    {
        FeatureName = featureName;
    }

    public string FeatureName { get; }

    /// <summary>
    /// Defaults to false.
    /// </summary>
    public bool IsOptional { get; set; }
}
