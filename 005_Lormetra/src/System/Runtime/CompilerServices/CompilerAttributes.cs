/*
 * Declares internal sealed attribute types in the System.Runtime.CompilerServices and
 * System.Diagnostics.CodeAnalysis namespaces, each marked ExcludeFromCodeCoverage and declared
 * with Inherited = false. None has behaviour beyond storing its constructor arguments or
 * named-argument values in properties, and nothing in this file reads them. The AttributeUsage
 * flags on each type limit which targets it may be placed on and whether it can repeat there.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class ParameterNameHintAttribute : Attribute
    {
        public ParameterNameHintAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }

    /// <summary>
    /// AttributeTargets.All with AllowMultiple = true lets one target carry several instances, one
    /// per feature name.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class FeatureRequirementAttribute2 : Attribute
    {
        /// <summary>
        /// These two constants are ready-made values for featureName; the constructor accepts any
        /// string and does not check it against them.
        /// </summary>
        public const string RefStructs = "RefStructs";
        public const string RequiredMembers = "RequiredMembers";

        public FeatureRequirementAttribute2(string featureName)
        {
            FeatureName = featureName;
        }

        public string FeatureName { get; }

        /// <summary>
        /// Set only through a named argument in the attribute usage, so it stays false unless
        /// written explicitly.
        /// </summary>
        public bool IsOptional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class StringArgumentsAttribute2 : Attribute
    {
        /// <summary>
        /// A single string binds to this overload rather than the params one and is wrapped in a
        /// one-element array, so Arguments is an array either way.
        /// </summary>
        public StringArgumentsAttribute2(string argument)
        {
            Arguments = new[] { argument };
        }

        /// <summary>
        /// Stores the caller's array as given; a usage with no arguments yields an empty array.
        /// </summary>
        public StringArgumentsAttribute2(params string[] arguments)
        {
            Arguments = arguments;
        }

        public string[] Arguments { get; }
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class PriorityAttribute2 : Attribute
    {
        public PriorityAttribute2(int priority)
        {
            Priority = priority;
        }

        public int Priority { get; }
    }
}

namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Min and Max are object-typed and set only as named arguments; neither is required, and
    /// nothing relates one to the other.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class ValueRangeAttribute2 : Attribute
    {
        public object? Min { get; set; }

        public object? Max { get; set; }
    }

    /// <summary>
    /// Carries no data, so its presence on a method is all it records.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class NoReturnAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class ParameterValueAttribute : Attribute
    {
        public ParameterValueAttribute(bool parameterValue)
        {
            ParameterValue = parameterValue;
        }

        public bool ParameterValue { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class ReturnValueAttribute : Attribute
    {
        public ReturnValueAttribute(bool returnValue)
        {
            ReturnValue = returnValue;
        }

        public bool ReturnValue { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    [ExcludeFromCodeCoverage]
    internal sealed class DependsOnMembersAttribute : Attribute
    {
        public DependsOnMembersAttribute(string member)
        {
            Members = new[] { member };
        }

        public DependsOnMembersAttribute(params string[] members)
        {
            Members = members;
        }

        public string[] Members { get; }
    }

    /// <summary>
    /// Same shape as ReturnValueAttribute but a distinct type, so a lookup for one never matches
    /// the other.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class ReturnValueFlagAttribute : Attribute
    {
        public ReturnValueFlagAttribute(bool returnValue)
        {
            ReturnValue = returnValue;
        }

        public bool ReturnValue { get; }
    }
}
