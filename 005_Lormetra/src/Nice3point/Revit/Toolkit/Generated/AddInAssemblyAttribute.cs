using System;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace Nice3point.Revit.Toolkit.Generated;

[GeneratedCode("Nice3point.Revit.Toolkit.SourceGenerators.AddInAssemblyGenerator", "2024.3.5.0")]
[EditorBrowsable(EditorBrowsableState.Never)]
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class AddInAssemblyAttribute : Attribute
{
    public AddInAssemblyAttribute(string assemblyName) => AssemblyName = assemblyName;

    public string AssemblyName { get; }
}
