/*
 * Attaches one integer priority to a constructor, method or property, at most once per member and
 * not inherited.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class PriorityAttribute3 : Attribute
{
    public PriorityAttribute3(int priority)
    {
        Priority = priority;
    }

    /// <summary>
    /// Fixed at construction.
    /// </summary>
    public int Priority { get; }
}
