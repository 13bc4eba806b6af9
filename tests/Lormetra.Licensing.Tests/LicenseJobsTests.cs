/*
 * Runs LicenseManager's trial, activation, validation and deactivation against an in-process
 * server that refuses them. Each test checks the error code, the Russian text MapErrorMessage
 * gives by default, and that the state ends not activated and not busy. xUnit builds a new
 * instance per test, so each test gets its own server on a free port and its own product id, and
 * Dispose stops both.
 */
using System.Net;
using System.Net.Sockets;
using Lormetra.Licensing;
using Lormetra.Stubs.LicenseServer;

namespace Lormetra.Licensing.Tests;

/// <summary>The manager's jobs against the refusing licence-server stand-in, started in-process.</summary>
public sealed class LicenseJobsTests : IDisposable
{
    /// <summary>
    /// The port comes from FreePort before the server is built.
    /// </summary>
    private readonly RefusingLicenseServer _server = new(FreePort());
    // A product id of its own: nothing is stored by refused calls, and DeactivateAsync's token
    // deletion only ever touches this id's folder under the user profile.
    private readonly LicenseManager _manager;

    public LicenseJobsTests()
    {
        _server.Start();
        // A fresh GUID in the product id means no stored token is found, so Initialize starts from
        // NotActivated.
        _manager = new LicenseManager("lormetra-tests-" + Guid.NewGuid().ToString("N"), _server.BaseUrl);
        _manager.Initialize();
    }

    [Fact]
    public void Initialize_without_a_stored_token_is_not_activated()
    {
        Assert.Equal(LicenseStatus.NotActivated, _manager.State.Status);
        Assert.False(_manager.State.IsLicensed);
        Assert.False(_manager.State.IsBusy);
    }

    [Fact]
    public async Task Start_trial_is_refused()
    {
        Assert.False(await _manager.StartTrialAsync());
        AssertRefused("SERVER_MISCONFIGURED", "Криптографический ключ сервера не настроен.");
    }

    [Fact]
    public async Task Activate_is_refused_and_an_empty_key_never_leaves_the_client()
    {
        // Surrounding spaces don't make the key empty, so it reaches the server, which answers
        // LICENSE_NOT_FOUND.
        Assert.False(await _manager.ActivateAsync(" ab-12 "));
        AssertRefused("LICENSE_NOT_FOUND", "Лицензионный ключ не найден. Проверьте правильность ввода.");

        // A blank key is refused locally with EMPTY_KEY and no message, and its text comes from
        // the code alone.
        Assert.False(await _manager.ActivateAsync("   "));
        Assert.Equal("EMPTY_KEY", _manager.State.ErrorCode);
        Assert.Null(_manager.State.ErrorMessage);
        Assert.Equal("Enter a license key", LicenseManager.MapErrorMessage("EMPTY_KEY", null, useRussian: false));
    }

    [Fact]
    public async Task Validate_and_deactivate_are_refused()
    {
        // Without a key neither call reaches the server.
        Assert.False(await _manager.ValidateInBackgroundAsync());
        Assert.False(await _manager.DeactivateAsync());
        Assert.Equal("DEACTIVATE_NO_LICENSE", _manager.State.ErrorCode);

        // With a key they do; validation keeps the offline state, deactivation ends not activated.
        _manager.State.LicenseKey = "KEY-1";
        // The refused validation changes neither the status nor the stored key.
        Assert.False(await _manager.ValidateInBackgroundAsync());
        Assert.Equal(LicenseStatus.NotActivated, _manager.State.Status);
        Assert.Equal("KEY-1", _manager.State.LicenseKey);

        Assert.False(await _manager.DeactivateAsync());
        AssertRefused("LICENSE_NOT_FOUND", "Лицензионный ключ не найден. Проверьте правильность ввода.");
        // Deactivation clears the key even though the server refused it.
        Assert.Null(_manager.State.LicenseKey);
    }

    [Fact]
    public async Task A_stopped_server_gives_the_network_error()
    {
        // With the server gone the connection fails, giving NETWORK_ERROR. The mapped text keeps
        // the message's detail after a Russian prefix.
        _server.Dispose();
        Assert.False(await _manager.ActivateAsync("KEY-1"));
        Assert.Equal("NETWORK_ERROR", _manager.State.ErrorCode);
        Assert.Equal(LicenseStatus.NotActivated, _manager.State.Status);
        Assert.StartsWith("Нет связи с сервером: ",
            LicenseManager.MapErrorMessage(_manager.State.ErrorCode, _manager.State.ErrorMessage));
    }

    private void AssertRefused(string code, string russianText)
    {
        var state = _manager.State;
        Assert.Equal(code, state.ErrorCode);
        Assert.False(string.IsNullOrEmpty(state.ErrorMessage));
        Assert.Equal(LicenseStatus.NotActivated, state.Status);
        Assert.False(state.IsLicensed);
        Assert.False(state.IsBusy);
        Assert.Equal(russianText, LicenseManager.MapErrorMessage(state.ErrorCode, state.ErrorMessage));
    }

    /// <summary>
    /// Binding port 0 lets the OS pick a free loopback port, which is read and then released for
    /// the server.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // The manager is disposed first, while the server it talks to is still running.
        _manager.Dispose();
        _server.Dispose();
    }
}
