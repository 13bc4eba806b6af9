using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using App.FaceCorners;
using Lormetra.Licensing;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Infrastructure.Ui;
using Lormetra.Segments.Infrastructure.Ui.Hub;
using Lormetra.Segments.Localization;
using Lormetra.Segments.Storage;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Events;
using App.Updates;
using ServiceRegistration;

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
        var logger = new LoggerConfiguration().MinimumLevel.Debug()
            .WriteTo.Debug(restrictedToMinimumLevel: LogEventLevel.Debug).CreateLogger();
        services.AddSingleton<ILogger>(logger);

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

        services.AddSingleton<ElementLinker>();
        services.AddSingleton<SegmentWriter>();
        services.AddSingleton<SharedParameterBinder>();
        services.AddSingleton<ParameterChecker>();

        // One context per open document, so the commands and tools share its repositories, renderer
        // and plate index; the document-bound services are reached through it.
        var contexts = new ConditionalWeakTable<Document, DocumentContext>();
        services.AddSingleton<Func<Document, DocumentContext>>(sp =>
            document => contexts.GetValue(document, d => new DocumentContext(d, sp.GetRequiredService<ILogger>())));
        AddDocumentService(services, c => c.GetSegmentStore());
        AddDocumentService(services, c => c.GetProfileStore());
        AddDocumentService(services, c => c.GetPlateIndex());
        AddDocumentService(services, c => c.GetRepository());
        AddDocumentService(services, c => c.DefinitionEdits());
        AddDocumentService(services, c => c.Images());
        AddDocumentService(services, c => c.LengthEdits());
        AddDocumentService(services, c => c.ColorEdits());
        AddDocumentService(services, c => c.TypeChanges());
        AddDocumentService(services, c => c.Creation());
        AddDocumentService(services, c => c.PlacementEdits());
        services.AddSingleton<Func<Document, ViewDisplay>>(_ => document => new ViewDisplay(document, document.ActiveView));
        services.AddSingleton<Func<Document, PlateScheduleBuilder>>(sp => document =>
        {
            var context = sp.GetRequiredService<Func<Document, DocumentContext>>()(document);
            return new PlateScheduleBuilder(document, context.GetRepository(), context.GetSegmentStore(), context.GetProfileStore(),
                context.GetPlateIndex(), sp.GetRequiredService<ElementLinker>(), sp.GetRequiredService<SegmentWriter>());
        });
        services.AddSingleton<HubRevitServices>(sp => new HubRevitServices(
            sp.GetRequiredService<Func<Document, ISegmentDefinitionCatalogService>>(),
            sp.GetRequiredService<Func<Document, PlateScheduleBuilder>>(),
            sp.GetRequiredService<Func<Document, ISegmentDefinitionRepository>>(),
            sp.GetRequiredService<Func<Document, ViewDisplay>>(),
            sp.GetRequiredService<Func<Document, PlateIndex>>(),
            sp.GetRequiredService<ViewStateStorage>(),
            sp.GetRequiredService<ElementLinker>(),
            sp.GetRequiredService<ActionDispatcher>()));
        services.AddSingleton<ActionDispatcher>();
        services.AddSingleton<SegmentStoreInitializer>();
        services.AddSingleton<SegmentSchemaUpdater>();
        services.AddSingleton<SegmentIndexBuilder>();
        services.AddCoreSingletons();
        services.AddSingleton<UI.Abstractions.IHubWindowSettings>(sp => sp.GetRequiredService<HubWindowSettings>());
        try
        {
            services.RegisterSegmentServices();
        }
        catch (System.IO.FileNotFoundException ex)
        {
            // Where WPF is absent (the host stand-in on Linux) the hub's views can't be registered, so no hub
            // opens; the hub's services that need no view are registered alone, and the action handler then
            // only takes the tools' refresh requests, which wait for a hub.
            logger.Warning(ex, "Lormetra.Segments: the hub is not available without WPF.");
            services.AddSingleton<HubSessionRegistry>();
            services.AddSingleton<CacheInvalidator>();
            services.AddSingleton<SegmentSelectionTransformHandler>();
            services.AddSingleton(sp => new SegmentsHubActionHandler(null, sp.GetRequiredService<ILogger>(), null,
                sp.GetRequiredService<HubRevitServices>(), sp.GetRequiredService<HubSessionRegistry>()));
        }

        _serviceProvider = services.BuildServiceProvider();
    }

    private static void AddDocumentService<T>(ServiceCollection services, Func<DocumentContext, T> select) where T : class =>
        services.AddSingleton<Func<Document, T>>(sp =>
        {
            var contexts = sp.GetRequiredService<Func<Document, DocumentContext>>();
            return document => select(contexts(document));
        });

    /// <summary>Resolves a required service from the Lormetra.Segments host.</summary>
    public static T GetService<T>() where T : class
    {
        return _serviceProvider?.GetRequiredService<T>()
               ?? throw new InvalidOperationException("Lormetra.Segments host is not started: add-in startup failed.");
    }
}
