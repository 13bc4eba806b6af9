using System;
using System.Diagnostics.CodeAnalysis;

namespace System.Diagnostics.CodeAnalysis;

/// <summary>
/// Parameter-only and not inherited, its bool is the return value condition the attribute applies
/// to.
/// </summary>
[ExcludeFromCodeCoverage]
[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
internal sealed class ReturnConditionAttribute : Attribute
{
    /// <summary>Initializes the attribute with the specified return value condition.</summary>
    public ReturnConditionAttribute(bool returnValue) => ReturnValue = returnValue;

    /// <summary>Gets the return value condition.</summary>
    public bool ReturnValue { get; }
}
