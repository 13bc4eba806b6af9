/*
 * Registers the application layer with the Microsoft dependency injection container, every service
 * here as a singleton, through one extension method on IServiceCollection. Three services are
 * built by factory lambdas that resolve their dependencies from the provider on first request, so
 * a missing registration only surfaces then. Per-document dependencies are passed as
 * Func<Document, T> delegates, which produce document-specific objects on demand instead of fixed
 * instances.
 */
using App.FaceCorners;
using App.Updates;
using Autodesk.Revit.UI;
using Contracts;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Infrastructure.Ui;
using Lormetra.Segments.Infrastructure.Ui.Hub;
using Microsoft.Extensions.DependencyInjection;
using Model;

namespace ServiceRegistration
{
    internal static class ApplicationServiceRegistration
    {
        /// <summary>
        /// Регистрирует singleton'ы прикладного слоя (часть из них через фабрики).
        /// </summary>
        public static void AddApplicationServices(this IServiceCollection services)
        {
            // One SharedState instance per provider; the PrimaryService factory below receives
            // this same object.
            services.AddSingleton<SharedState>();
            services.AddSingleton<ActionDispatcher>();
            // Each argument uses GetRequiredService, so an unregistered dependency throws
            // InvalidOperationException when PrimaryService is first resolved, not while
            // registering.
            services.AddSingleton<PrimaryService>(x => new PrimaryService(
                x.GetRequiredService<Serilog.ILogger>(),
                x.GetRequiredService<System.Func<Autodesk.Revit.DB.Document, IElementResolver>>(),
                x.GetRequiredService<System.Func<Autodesk.Revit.DB.Document, ISegmentSnapshots>>(),
                x.GetRequiredService<System.Func<Autodesk.Revit.DB.Document, ISegmentPlacer>>(),
                x.GetRequiredService<System.Func<Autodesk.Revit.DB.Document, ISegmentColorChanger>>(),
                x.GetRequiredService<System.Func<Autodesk.Revit.DB.Document, IItemRepository>>(),
                x.GetRequiredService<System.Func<Autodesk.Revit.DB.Document, IMarkerRepository>>(),
                x.GetRequiredService<System.Func<Autodesk.Revit.DB.Document, PlateIndex>>(),
                x.GetRequiredService<SharedState>(),
                x.GetRequiredService<Lormetra.Segments.Localization.ILocalizationService>(),
                x.GetRequiredService<SegmentWriter>(),
                x.GetRequiredService<HubSessionRegistry>()));
            services.AddSingleton<StatusTracker>();
            services.AddSingleton<SessionStore>();
            services.AddSingleton<HubActionService>(x => new HubActionService(
                x.GetRequiredService<System.Func<Autodesk.Revit.DB.Document, DocumentContext>>(),
                x.GetRequiredService<SegmentsHubActionHandler>(),
                x.GetRequiredService<Serilog.ILogger>()));
            // CacheInvalidator is taken with GetService, making it optional: if it is not
            // registered, the builder receives null instead of failing like the other arguments.
            services.AddSingleton<ScheduleWorkbookBuilder>(x => new ScheduleWorkbookBuilder(
                x.GetRequiredService<System.Func<Autodesk.Revit.DB.Document, DocumentContext>>(),
                x.GetRequiredService<ElementLinker>(),
                x.GetRequiredService<SegmentsHubActionHandler>(),
                x.GetRequiredService<Serilog.ILogger>(),
                x.GetService<CacheInvalidator>()));
        }
    }
}
