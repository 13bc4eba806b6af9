using System;
using JetBrains.Annotations;

namespace Nice3point.Revit.Toolkit.External;

/// <summary>
///     Represents an attribute that can be applied to methods to indicate that the method can be invoked in a direct mode.
/// </summary>
[PublicAPI]
[AttributeUsage(AttributeTargets.Method, Inherited = false)]
public sealed class ExternalEventAttribute : Attribute
{
    /// <summary>
    ///     Applying this attribute to a method implementing <see cref="IExternalEventHandler"/>
    ///     enables execution in immediate mode. For details, see the article "Direct Event".
    /// </summary>
    public bool AllowDirectInvocation { get; set; }
}
