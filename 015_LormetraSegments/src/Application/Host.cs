using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Lormetra.Licensing;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Localization;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Events;

namespace Lormetra.Segments;

/// <summary>
///     Service host of the add-in (Microsoft.Extensions.DependencyInjection).
/// </summary>
public static class Host
{
    /// <summary>Product id under which the licence is kept.</summary>
    public const string ProductId = "lormetra-segments";

    /// <summary>Setting (environment variable) that points the licence client at another server.</summary>
    public const string LicenseServerUrlVariable = "LORMETRA_LICENSE_SERVER_URL";

    private static IServiceProvider? _serviceProvider;

    /// <summary>Initializes services in dependency order. Call once at plugin startup.</summary>
    public static void Start()
    {
        var services = new ServiceCollection();
        services.AddSingleton<ILogger>(new LoggerConfiguration().MinimumLevel.Debug()
            .WriteTo.Debug(restrictedToMinimumLevel: LogEventLevel.Debug).CreateLogger());

        // The stored licence is read at start; with no valid token the state stays unlicensed.
        services.AddSingleton(_ =>
        {
            var manager = new LicenseManager(ProductId, Environment.GetEnvironmentVariable(LicenseServerUrlVariable));
            manager.Initialize();
            return manager;
        });
        services.AddSingleton<IUserSettingsStore>(_ => new DirectShapeImages.UserSettingsStore());
        services.AddSingleton<ILocalizationService, LocalizationService>();
        services.AddSingleton<IUnitService, UnitService>();

        // One context per open document, so the tools share its repositories and plate index.
        var contexts = new ConditionalWeakTable<Document, DocumentContext>();
        services.AddSingleton<Func<Document, DocumentContext>>(sp =>
            document => contexts.GetValue(document, d => new DocumentContext(d, sp.GetRequiredService<ILogger>())));

        _serviceProvider = services.BuildServiceProvider();
    }

    /// <summary>Resolves a required service from the Lormetra.Segments host.</summary>
    public static T GetService<T>() where T : class
    {
        return _serviceProvider?.GetRequiredService<T>()
               ?? throw new InvalidOperationException("Lormetra.Segments host is not started: add-in startup failed.");
    }
}
