/*
 * Records one parameter-name string on a parameter, at most once per parameter and not inherited.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class ParameterNameAttribute : Attribute
{
    public ParameterNameAttribute(string parameterName)
    {
        ParameterName = parameterName;
    }

    /// <summary>
    /// Read-only; set only by the constructor.
    /// </summary>
    public string ParameterName { get; }
}
