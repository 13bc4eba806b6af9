namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>Specifies that a method that will never return under any circumstance.</summary>
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ThrowingMethodAttribute : Attribute { }
}
