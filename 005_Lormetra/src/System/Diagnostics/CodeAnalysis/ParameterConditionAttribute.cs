namespace System.Diagnostics.CodeAnalysis;

/// <summary>
/// Parameter-only and not inherited, it carries just the boolean passed to the constructor.
/// </summary>
[ExcludeFromCodeCoverage]
[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
internal sealed class ParameterConditionAttribute : Attribute
{
    /// <summary>Initializes the attribute with the specified parameter value.</summary>
    public ParameterConditionAttribute(bool parameterValue) => ParameterValue = parameterValue;

    /// <summary>Gets the condition parameter value.</summary>
    public bool ParameterValue { get; }
}
