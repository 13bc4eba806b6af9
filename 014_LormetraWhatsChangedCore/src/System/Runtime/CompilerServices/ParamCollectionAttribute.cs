/*
 * Declares the parameter marker that C# looks up by this full name for params collection
 * parameters.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class ParamCollectionAttribute : Attribute
{
    public ParamCollectionAttribute()
    {
    }
}
