using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace Lormetra.UpdateManager.Core.Tests;

/// <summary>
/// The update server as plain static files: each plugin's releases.json and package in a temp
/// folder, served from 127.0.0.1 by python3's http.server on a free port, stopped on Dispose.
/// </summary>
public sealed class UpdateServerFixture : IDisposable
{
    public static readonly byte[] WhyHiddenPackage = Encoding.ASCII.GetBytes("WhyHidden 1.2.0 package bytes");
    public static readonly string WhyHiddenSha = Convert.ToHexString(SHA256.HashData(WhyHiddenPackage)).ToLowerInvariant();
    private readonly Process _server;

    public UpdateServerFixture()
    {
        Root = Directory.CreateTempSubdirectory("lormetra-updates-").FullName;
        Serve("Lormetra.WhyHidden", "1.2.0", WhyHiddenSha, WhyHiddenPackage);
        Serve("Lormetra.Segments", "2.0.0", new string('a', 64), Encoding.ASCII.GetBytes("segments"));
        // The manifest names a digest the served bytes don't have.
        Serve("Lormetra.WhatsChanged", "1.0.0", new string('b', 64), Encoding.ASCII.GetBytes("whatschanged"));

        _server = Process.Start(new ProcessStartInfo("python3", $"-u -m http.server 0 --bind 127.0.0.1 --directory \"{Root}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        _server.ErrorDataReceived += (_, _) => { };
        _server.BeginErrorReadLine();
        // "Serving HTTP on 127.0.0.1 port 41234 (http://127.0.0.1:41234/) ..."
        var banner = _server.StandardOutput.ReadLine() ?? throw new InvalidOperationException("http.server did not start");
        BaseUri = new Uri(banner.Substring(banner.IndexOf("(http", StringComparison.Ordinal) + 1).Split(')')[0]);
    }

    public string Root { get; }

    public Uri BaseUri { get; }

    public Uri ManifestUrl(LormetraProduct product) => new(BaseUri, product.PluginName + "/releases.json");

    public void Dispose()
    {
        _server.Kill();
        _server.Dispose();
        Directory.Delete(Root, recursive: true);
    }

    private void Serve(string plugin, string version, string sha256, byte[] package)
    {
        var dir = Directory.CreateDirectory(Path.Combine(Root, plugin)).FullName;
        var fileName = $"{plugin}-v{version}.msi";
        File.WriteAllBytes(Path.Combine(dir, fileName), package);
        File.WriteAllText(Path.Combine(dir, "releases.json"), $$"""
            {
              "schemaVersion": 1,
              "plugin": "{{plugin}}",
              "latest": {
                "version": "{{version}}",
                "releaseDate": "2026-11-02",
                "fileName": "{{fileName}}",
                "downloadUrl": "https://downloads.jaldara.com/{{plugin}}/{{fileName}}",
                "sha256": "{{sha256}}",
                "revitVersions": [2024, 2025, 2026],
                "changelog": ["Fixes"]
              },
              "history": []
            }
            """);
    }
}

/// <summary>
/// Sends the package requests for the vendor's download host to the local server, leaving the
/// request's address as the downloader asked for it, as a hosts-file entry would. With
/// <c>keepAddress</c> false the response shows where it really came from, as after a redirect.
/// </summary>
public sealed class ToLocalServerHandler(Uri server, bool keepAddress = true) : DelegatingHandler(new HttpClientHandler())
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var asked = request.RequestUri!;
        request.RequestUri = new Uri(server, asked.PathAndQuery);
        var response = await base.SendAsync(request, cancellationToken);
        if (keepAddress)
        {
            request.RequestUri = asked;
        }

        return response;
    }
}
