// Stand-in for the CAD host program: reads .addin manifests and loads each add-in's assembly in its
// own load context. The host's API stand-in (RevitAPI, Nice3point) is shared from the host's
// folder, so add-ins and host agree on its types; every other dependency comes from the add-in's
// folder, or, for a build output that does not copy its packages, from the NuGet package folder
// its .deps.json names (as `dotnet run` probes it).
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json.Nodes;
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
    private readonly Dictionary<string, string> _packageAssets = new(StringComparer.OrdinalIgnoreCase);

    public AddInLoadContext(string assemblyPath) : base(Path.GetFileNameWithoutExtension(assemblyPath))
    {
        _folder = Path.GetDirectoryName(assemblyPath)!;
        var deps = Path.ChangeExtension(assemblyPath, ".deps.json");
        if (!File.Exists(deps)) return;
        _resolver = new AssemblyDependencyResolver(assemblyPath);
        ReadPackageAssets(deps);
    }

    protected override Assembly? Load(AssemblyName name)
    {
        // The host's own copies (the API stand-in) win, so types are shared with the host.
        if (File.Exists(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"))) return null;
        var path = _resolver?.ResolveAssemblyToPath(name) ?? Path.Combine(_folder, name.Name + ".dll");
        if (!File.Exists(path)) path = _packageAssets.GetValueOrDefault(name.Name + ".dll") ?? path;
        return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
    }

    protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
    {
        var path = _resolver?.ResolveUnmanagedDllToPath(unmanagedDllName);
        if (path is null || !File.Exists(path))
            path = _packageAssets.Where(p => Path.GetFileNameWithoutExtension(p.Key).TrimStart('l', 'i', 'b') == unmanagedDllName.TrimStart('l', 'i', 'b')
                                             || p.Key == unmanagedDllName).Select(p => p.Value).FirstOrDefault(File.Exists);
        return path is not null ? LoadUnmanagedDllFromPath(path) : IntPtr.Zero;
    }

    /// <summary>Each package's runtime and native assets of this platform, in the NuGet package folder.</summary>
    private void ReadPackageAssets(string depsPath)
    {
        var packages = Environment.GetEnvironmentVariable("NUGET_PACKAGES")
                       ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
        var deps = JsonNode.Parse(File.ReadAllText(depsPath))!;
        var rid = (OperatingSystem.IsWindows() ? "win" : OperatingSystem.IsMacOS() ? "osx" : "linux") + "-"
                  + System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();
        foreach (var target in deps["targets"]?.AsObject() ?? [])
        foreach (var (library, value) in target.Value?.AsObject() ?? [])
        {
            if (deps["libraries"]?[library]?["path"]?.GetValue<string>() is not { } folder) continue;
            foreach (var asset in value?["runtime"]?.AsObject().Select(a => a.Key) ?? [])
                _packageAssets.TryAdd(Path.GetFileName(asset), Path.Combine(packages, folder, asset));
            foreach (var (asset, info) in value?["runtimeTargets"]?.AsObject() ?? [])
                if (info?["rid"]?.GetValue<string>() == rid)
                    _packageAssets.TryAdd(Path.GetFileName(asset), Path.Combine(packages, folder, asset));
        }
    }
}
