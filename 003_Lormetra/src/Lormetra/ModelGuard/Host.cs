using System;
using AccessPolicy;
using App.Updates;
using Enforcement;
using Lormetra.Licensing;
using Lormetra.ModelGuard.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using IServiceProvider = System.IServiceProvider;

namespace Lormetra.ModelGuard;

/// <summary>
///     Service host of the add-in: the configuration services of ModelGuard.Core, the guards and
///     policy watchers, the hub and the licence manager.
/// </summary>
public static class Host
{
    /// <summary>Licence server base URL for this machine; unset, the licence manager uses its default server.</summary>
    public const string LicenseServerUrlVariable = "LORMETRA_LICENSE_SERVER_URL";

    private const string ProductId = "Lormetra.ModelGuard";

    private static IServiceProvider? _serviceProvider;

    /// <summary>The host's version number, captured at startup.</summary>
    public static string RevitVersion { get; private set; } = string.Empty;

    /// <summary>
    ///     Initializes services. Call once at plugin startup.
    /// </summary>
    public static void Start(string revitVersion)
    {
        RevitVersion = revitVersion;
        var services = new ServiceCollection();

        // Configuration (ModelGuard.Core)
        services.AddSingleton<IFileStorageService, FileStorageService>();
        services.AddSingleton<IConnectionService, ConnectionService>();
        services.AddSingleton(p => (ConnectionService)p.GetRequiredService<IConnectionService>());
        services.AddSingleton<ConfigurationService>();
        services.AddSingleton<IAuthorizationService, AuthorizationService>();
        services.AddSingleton<IClientIdentityService, ClientIdentityService>();
        services.AddSingleton<ConfigurationApplier, PolicyStateModel>();
        services.AddSingleton<ILocalizationService, LocalizationManager>();
        services.AddSingleton<IEventLog, CsvEventLogStore>();

        // Licence: the server URL comes from the machine's setting, else the library's default.
        services.AddSingleton(_ =>
        {
            var manager = new LicenseManager(ProductId, Environment.GetEnvironmentVariable(LicenseServerUrlVariable));
            manager.Initialize();
            return manager;
        });

        // Enforcement
        services.AddSingleton<DialogBase, JustificationPrompt>();
        services.AddSingleton<DocumentGuard>();
        services.AddSingleton<DocumentGuardBase>(p => p.GetRequiredService<DocumentGuard>());
        // Watchers attach to the guard in this order.
        services.AddSingleton<PluginBase, ImportInstanceWatcher>();
        services.AddSingleton<PluginBase, SharedParameterSync>();
        services.AddSingleton<PluginBase, InPlaceFamilyWatcher>();
        services.AddSingleton<PluginBase, DimensionTextService>();
        services.AddSingleton<PluginBase, DeletedElementWatcher>();
        services.AddSingleton<PluginBase, LinkedModelWatcher>();
        services.AddSingleton<PluginBase, ImportAddWarner>();
        services.AddSingleton<PluginBase, ModelGuardSettings>();
        services.AddSingleton<PolicyGuard>();
        services.AddSingleton<IRefreshable>(p => p.GetRequiredService<PolicyGuard>());
        services.AddSingleton<ClientStatePublisher>();
        services.AddSingleton<ConfigurationPoller>();
        services.AddSingleton<AddInApplication>();
        services.AddSingleton<ConnectionStatusButton>();

        // Hub
        services.AddSingleton<ClientStateReader>();
        services.AddSingleton<AccountSearcher>();
        services.AddTransient(p => new MainViewModel(
            p.GetRequiredService<ConfigurationService>(),
            p.GetRequiredService<ConnectionService>(),
            p.GetRequiredService<IAuthorizationService>(),
            p.GetRequiredService<ConfigurationApplier>(),
            p.GetRequiredService<IEventLog>(),
            p.GetRequiredService<ClientStateReader>(),
            p.GetRequiredService<AccountSearcher>(),
            p.GetRequiredService<ILocalizationService>(),
            p.GetRequiredService<LicenseManager>()));

        _serviceProvider = services.BuildServiceProvider();
    }

    /// <summary>
    ///     Resolves a service from the Lormetra.ModelGuard host. The views (MainWindow, JustifyWindow)
    ///     are not registered: each request creates a new one with its constructor's services, so
    ///     starting the add-in loads no window type.
    /// </summary>
    public static T GetService<T>() where T : class
    {
        var provider = _serviceProvider
                       ?? throw new InvalidOperationException("Lormetra.ModelGuard host is not started: add-in startup failed.");
        return provider.GetService<T>() ?? ActivatorUtilities.CreateInstance<T>(provider);
    }
}
