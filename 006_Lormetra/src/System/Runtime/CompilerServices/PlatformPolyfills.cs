#if !NET5_0_OR_GREATER
namespace System.Runtime.CompilerServices
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property
        , AllowMultiple = false, Inherited = false)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    sealed class OverloadResolutionPriorityAttribute(int priority) : Attribute
    {
        public int Priority { get; } = priority;
    }
}

namespace System.Diagnostics.CodeAnalysis
{
#if !NET8_0_OR_GREATER
    [global::System.AttributeUsage(global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    sealed class AllowNullAttribute : Attribute;

    [global::System.AttributeUsage(global::System.AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    sealed class ConstantExpectedAttribute : Attribute
    {
        public object? Min { get; set; }
        public object? Max { get; set; }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Method, Inherited = false)]
    [ExcludeFromCodeCoverage]
    sealed class DoesNotReturnAttribute : Attribute;

    [global::System.AttributeUsage(global::System.AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    sealed class MaybeNullWhenAttribute(bool returnValue) : Attribute
    {
        public bool ReturnValue { get; } = returnValue;
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    sealed class NotNullWhenAttribute(bool returnValue) : Attribute
    {
        public bool ReturnValue { get; } = returnValue;
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage]
    sealed class SetsRequiredMembersAttribute : Attribute;
#endif
}

#endif

#if !NET7_0_OR_GREATER
namespace System.Runtime.CompilerServices
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    sealed class RequiredMemberAttribute : Attribute;
}
#endif

#if NETFRAMEWORK
namespace System.Runtime.CompilerServices
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    sealed class InterpolatedStringHandlerAttribute : Attribute;
}

namespace System.Runtime.CompilerServices
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Method, Inherited = false)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class ModuleInitializerAttribute : Attribute;
}
#endif
