/*
 * Declares the attribute that C# looks up by this full name to rank overloads. Priority holds the
 * rank, and the attribute can be applied once to a constructor, method or property.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(
    AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property,
    Inherited = false,
    AllowMultiple = false)]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class OverloadResolutionPriorityAttribute : Attribute
{
    public OverloadResolutionPriorityAttribute(int priority)
        => Priority = priority;

    public int Priority { get; }
}
