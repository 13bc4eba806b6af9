using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Services;

namespace Lormetra.ModelGuard.Tests;

/// <summary>
/// A try's file system: a shared configuration folder with a settings file, and the machine's
/// install root (connection.json) and the per-user root (cached settings) moved into this sandbox
/// through the real FileStorageService. Code that writes the per-user root itself (the UI
/// preferences) gets a temp $XDG_DATA_HOME for the whole test run.
/// </summary>
internal sealed class Sandbox : IFileStorageService, IDisposable
{
    private readonly FileStorageService _files = new();

    [ModuleInitializer]
    internal static void MoveUserDataRoot() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "lormetra-modelguard-user-" + Guid.NewGuid().ToString("N")));

    public Sandbox(string settingsJson = DefaultSettings)
    {
        Directory.CreateDirectory(PathConstants.GetReadOnlyConfigFolderPath(Share));
        File.WriteAllText(SettingsPath, settingsJson);
        Connection = new ConnectionService(this);
        Connection.SaveConfigurationPath(SettingsPath);
        Configuration = new ConfigurationService(this, Connection);
    }

    public const string DefaultSettings = """
        {"schemaVersion":2,"configurationId":"5d0f3c1e-8a44-4a61-9a3e-0c6f1b2a7e10","version":3,
         "updatedAtUtc":"2026-12-01T10:00:00Z","administrators":["OFFICE\\bim.manager"],
         "policies":[{"id":"explode-cad","mode":"StrictBlock"},{"id":"import-cad","mode":"Justify","parameters":{"minJustificationLength":15}}]}
        """;

    public string Root { get; } = Path.Combine(Path.GetTempPath(), "lormetra-modelguard-" + Guid.NewGuid().ToString("N"));
    public string Share => Path.Combine(Root, "share");
    public string SettingsPath => PathConstants.GetSettingsFilePath(Share);
    public ConnectionService Connection { get; }
    public ConfigurationService Configuration { get; }

    private string Map(string path)
    {
        foreach ((string real, string name) in new[] { (PathConstants.InstallRoot, "machine"), (PathConstants.UserDataRoot, "user") })
        {
            if (path.StartsWith(real, StringComparison.Ordinal))
                return Path.Combine(Root, name) + path[real.Length..];
        }
        return path;
    }

    public bool FileExists(string path) => _files.FileExists(Map(path));
    public bool DirectoryExists(string path) => _files.DirectoryExists(Map(path));
    public void EnsureDirectory(string path) => _files.EnsureDirectory(Map(path));
    public string ReadAllText(string path) => _files.ReadAllText(Map(path));
    public void WriteAllTextAtomic(string path, string content) => _files.WriteAllTextAtomic(Map(path), content);
    public void WriteAllText(string path, string content) => _files.WriteAllText(Map(path), content);
    public bool TryCreateNew(string path, string content) => _files.TryCreateNew(Map(path), content);
    public void DeleteFile(string path) => _files.DeleteFile(Map(path));
    public IReadOnlyList<string> GetFiles(string directoryPath, string searchPattern) => _files.GetFiles(Map(directoryPath), searchPattern);

    public void Dispose()
    {
        if (Directory.Exists(Root)) Directory.Delete(Root, true);
    }
}

/// <summary>The administrator check with the user name given (WindowsIdentity does not run here).</summary>
internal sealed class NamedUser(string name) : IAuthorizationService
{
    public string CurrentUserName => name;
    public bool IsAdministrator(IReadOnlyList<string> administrators) =>
        administrators.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
}

/// <summary>A client on the add-in's pipe: one JSON message per line each way.</summary>
internal sealed class PipeClient : IDisposable
{
    private readonly NamedPipeClientStream _pipe;
    private readonly StreamReader _reader;
    private readonly StreamWriter _writer;
    private int _nextId;

    public PipeClient(string pipeName)
    {
        _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        _pipe.Connect(5000);
        _reader = new StreamReader(_pipe, new UTF8Encoding(false));
        _writer = new StreamWriter(_pipe, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        Call("lormetra/hello", new { protocolVersions = new[] { 1 }, client = new { name = "tests", version = "1" } });
    }

    private JsonElement Call(string method, object parameters)
    {
        _writer.WriteLine(JsonSerializer.Serialize(new { jsonrpc = "2.0", id = ++_nextId, method, @params = parameters }));
        var line = _reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(20)).GetAwaiter().GetResult();
        return JsonDocument.Parse(line!).RootElement;
    }

    /// <summary>tools/call: the tool result (content, isError, structuredContent).</summary>
    public JsonElement CallTool(string name, object arguments) => Call("tools/call", new { name, arguments }).GetProperty("result");

    public void Dispose() => _pipe.Dispose();
}
