/*
 * Sealed method-only attribute, not inherited by overrides, carrying one boolean flag.
 */
using JetBrains.Annotations;

namespace Nice3point.Revit.Toolkit.External
{
    [PublicAPI]
    [System.AttributeUsage(System.AttributeTargets.Method, Inherited = false)]
    public sealed class ExternalEventAttribute : System.Attribute
    {
        /// <summary>
        /// False unless set as a named argument where the attribute is applied.
        /// </summary>
        public bool AllowDirectInvocation
        {
            get;
            set;
        }
    }
}
