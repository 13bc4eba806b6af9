#nullable enable
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// AllowMultiple lets several instances stack on one member. The single-name constructor wraps
    /// the name in a one-element array, so Members is never null through it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    internal sealed class MemberNamesAttribute2 : Attribute
    {
        /// <summary>Initializes the attribute with a field or property member.</summary>
        public MemberNamesAttribute2(string member) => Members = new[] { member };

        /// <summary>Initializes the attribute with the list of field and property members.</summary>
        public MemberNamesAttribute2(params string[] members) => Members = members;

        /// <summary>Gets field or property member names.</summary>
        public string[] Members { get; }
    }
}
