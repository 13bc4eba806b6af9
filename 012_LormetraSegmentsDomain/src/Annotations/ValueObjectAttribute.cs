using System;

namespace Annotations;

/// <summary>Marks a type as an immutable value object, compared by value.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public sealed class ValueObjectAttribute : Attribute
{
}
