/*
 * Parameter-only attribute carrying untyped Min and Max bounds, set through named arguments.
 */
namespace System.Diagnostics.CodeAnalysis;

[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class ValueRangeAttribute3 : Attribute
{
    public object Min { get; set; }

    public object Max { get; set; }
}
