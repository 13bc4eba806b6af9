/*
 * Adds the WPF view models, the hub view and the hub's supporting services to a Microsoft
 * dependency injection container in one extension call. View models and the view are transient, so
 * each resolution builds a new object. The session registry, action handler, selection transform
 * handler, window settings and cache invalidator are singletons shared by everything resolved from
 * the same root container.
 */
using Lormetra.Segments.UI.ViewModels;
using Lormetra.Segments.UI.ViewModels.Hub;
using App.FaceCorners;
using App.Updates;
using Lormetra.Segments.Infrastructure.Ui;
using Lormetra.Segments.Infrastructure.Ui.Hub;
using Lormetra.Segments.UI.Views;
using Microsoft.Extensions.DependencyInjection;

namespace ServiceRegistration
{
    /// <summary>
    /// Registra a camada WPF no contêiner de serviços compartilhado.
    /// </summary>
    internal static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adiciona views, view models e serviços de orquestração da UI.
        /// </summary>
        public static void RegisterSegmentServices(this IServiceCollection services)
        {
            services.AddTransient<SegmentPropertiesViewModel>();
            services.AddTransient<SegmentTypeEditViewModel>();
            services.AddTransient<SegmentPlateEditViewModel>();
            services.AddTransient<TypeCatalogViewModel>();
            services.AddTransient<CatalogSectionViewModel>();
            services.AddTransient<ScheduleSectionViewModel>();
            services.AddTransient<DisplaySectionViewModel>();
            services.AddTransient<HelpSectionViewModel>();
            services.AddTransient<SegmentsHubViewModel>();
            services.AddTransient<SegmentsHubView>();
            services.AddSingleton<HubSessionRegistry>();
            // The factory runs on first resolution, not at registration, so HubWindowSettings
            // registered below is still found. GetRequiredService throws if any of the five
            // dependencies has no registration at that time.
            services.AddSingleton<SegmentsHubActionHandler>(
                sp => new SegmentsHubActionHandler(
                    sp.GetRequiredService<Lormetra.Segments.Localization.ILocalizationService>(),
                    sp.GetRequiredService<Serilog.ILogger>(),
                    sp.GetRequiredService<HubWindowSettings>(),
                    sp.GetRequiredService<HubRevitServices>(),
                    sp.GetRequiredService<HubSessionRegistry>()));
            services.AddSingleton<SegmentSelectionTransformHandler>();
            services.AddSingleton<HubWindowSettings>();
            services.AddSingleton<CacheInvalidator>();
        }
    }
}
