/*
 * Parameter attribute holding one or more argument-name strings, applied at most once per
 * parameter.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class ArgumentsAttribute : Attribute
{
    /// <summary>
    /// Wraps the single string in a one-element array.
    /// </summary>
    public ArgumentsAttribute(string argument)
    {
        Arguments = new[] { argument };
    }

    public ArgumentsAttribute(params string[] arguments)
    {
        Arguments = arguments;
    }

    public string[] Arguments { get; }
}
