// Stand-in for the CAD host program: reads .addin manifests and loads each add-in's assembly in its
// own load context. The host's API stand-in (RevitAPI, Nice3point) is shared from the host's
// folder, so add-ins and host agree on its types; every other dependency comes from the add-in's
// folder (its .deps.json when there is one).
using System.Reflection;
using System.Runtime.Loader;
using System.Xml.Linq;

namespace RevitHost;

/// <summary>One &lt;AddIn&gt; entry of a manifest.</summary>
internal sealed record AddInEntry(string Type, string Name, string AssemblyPath, string FullClassName);

internal static class AddInManifest
{
    /// <summary>The standard manifest: &lt;RevitAddIns&gt;&lt;AddIn Type="Application|Command"&gt; with Name, Assembly, FullClassName.</summary>
    public static IReadOnlyList<AddInEntry> Read(string manifestPath)
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(manifestPath))!;
        var root = XDocument.Load(manifestPath).Root ?? throw new InvalidDataException("Empty manifest " + manifestPath);
        return root.Elements("AddIn").Select(e =>
        {
            var assembly = (string?)e.Element("Assembly") ?? throw new InvalidDataException("An AddIn has no Assembly in " + manifestPath);
            assembly = assembly.Replace('\\', Path.DirectorySeparatorChar);
            return new AddInEntry((string?)e.Attribute("Type") ?? "Application", (string?)e.Element("Name") ?? (string?)e.Element("Text") ?? "",
                Path.GetFullPath(Path.Combine(folder, assembly)),
                (string?)e.Element("FullClassName") ?? throw new InvalidDataException("An AddIn has no FullClassName in " + manifestPath));
        }).ToList();
    }
}

internal sealed class AddInLoadContext : AssemblyLoadContext
{
    private readonly string _folder;
    private readonly AssemblyDependencyResolver? _resolver;

    public AddInLoadContext(string assemblyPath) : base(Path.GetFileNameWithoutExtension(assemblyPath))
    {
        _folder = Path.GetDirectoryName(assemblyPath)!;
        if (File.Exists(Path.ChangeExtension(assemblyPath, ".deps.json"))) _resolver = new AssemblyDependencyResolver(assemblyPath);
    }

    protected override Assembly? Load(AssemblyName name)
    {
        // The host's own copies (the API stand-in) win, so types are shared with the host.
        if (File.Exists(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"))) return null;
        var path = _resolver?.ResolveAssemblyToPath(name) ?? Path.Combine(_folder, name.Name + ".dll");
        return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
    }

    protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
    {
        var path = _resolver?.ResolveUnmanagedDllToPath(unmanagedDllName);
        return path is not null ? LoadUnmanagedDllFromPath(path) : IntPtr.Zero;
    }
}
