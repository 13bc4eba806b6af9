/*
 * Declares internal attributes in the System.Diagnostics.CodeAnalysis namespace that only carry
 * data: value ranges and boolean conditions for parameters, and member names for methods and
 * properties. None of them holds logic. Each is excluded from code coverage and not inherited, so
 * whatever reads them must inspect the exact member that carries them.
 */
using System;

namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class ParameterRangeAttribute : Attribute
    {
        /// <summary>
        /// Min and Max are typed as object with no validation, so any value or null may be stored.
        /// </summary>
        public object Min { get; set; }

        public object Max { get; set; }

        public ParameterRangeAttribute()
        {
        }
    }

    /// <summary>
    /// Takes no arguments; its presence on a method is the only information it carries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class MethodMarkerAttribute : Attribute
    {
        public MethodMarkerAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class ParameterConditionAttribute : Attribute
    {
        /// <summary>
        /// Stores the boolean condition passed at declaration time in the read-only ParameterValue.
        /// </summary>
        public ParameterConditionAttribute(bool parameterValue)
        {
            ParameterValue = parameterValue;
        }

        public bool ParameterValue { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class ReturnConditionAttribute : Attribute
    {
        public ReturnConditionAttribute(bool returnValue)
        {
            ReturnValue = returnValue;
        }

        public bool ReturnValue { get; }
    }

    /// <summary>
    /// AllowMultiple lets one method or property carry several instances, each with its own names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    [ExcludeFromCodeCoverage]
    internal sealed class MemberNamesAttribute : Attribute
    {
        /// <summary>
        /// Wraps the single name in a one-element array, so readers get an array from either
        /// constructor.
        /// </summary>
        public MemberNamesAttribute(string member)
        {
            Members = new string[] { member };
        }

        public MemberNamesAttribute(params string[] members)
        {
            Members = members;
        }

        public string[] Members { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class ReturnGuardAttribute : Attribute
    {
        /// <summary>
        /// Stores the boolean passed at declaration time in the read-only ReturnValue.
        /// </summary>
        public ReturnGuardAttribute(bool returnValue)
        {
            ReturnValue = returnValue;
        }

        public bool ReturnValue { get; }
    }
}
