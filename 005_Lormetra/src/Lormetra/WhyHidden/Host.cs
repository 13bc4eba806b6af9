using System;
using HiddenReasons;
using Lormetra.WhyHidden.ViewModels;
using Lormetra.WhyHidden.Views;
using Microsoft.Extensions.DependencyInjection;
using IServiceProvider = System.IServiceProvider;

namespace Lormetra.WhyHidden;

/// <summary>
///     Lightweight service host for the add-in. Uses Microsoft.Extensions.DependencyInjection
///     for explicit, predictable service wiring.
/// </summary>
public static class Host
{
    private static IServiceProvider? _serviceProvider;

    /// <summary>
    ///     Initializes services in dependency order. Call once at plugin startup.
    /// </summary>
    public static void Start()
    {
        // Preferences are loaded before the container is built so they are ready before any
        // service is created.
        UpdatePreferences.LoadSettings();

        var services = new ServiceCollection();

        // Logging is registered first; ILogger is resolved during startup by the agent and update
        // code.
        LoggingServiceExtensions.AddSerilogLogging(services);

        // Hidden-reason providers
        services.AddSingleton<IServiceContract, ViewSpecificReasonProvider>();
        // All providers share one contract, so a consumer asking for IEnumerable<IServiceContract>
        // gets them in registration order; reordering these lines changes that order.
        services.AddSingleton<IServiceContract, DirectHideReason>();
        services.AddSingleton<IServiceContract, CategoryHiddenReason>();
        services.AddSingleton<IServiceContract, RevitLinkHiddenReason>();
        services.AddSingleton<IServiceContract, ViewFilterHiddenReason>();
        services.AddSingleton<IServiceContract, ViewRangeReasonProvider>();
        services.AddSingleton<IServiceContract, SectionBoxHiddenReason>();
        services.AddSingleton<IServiceContract, PhaseHiddenReason>();
        services.AddSingleton<IServiceContract, DesignOptionReason>();
        services.AddSingleton<IServiceContract, WorksetReasonProvider>();
        services.AddSingleton<IServiceContract, ViewDisciplineHiddenReason>();
        services.AddSingleton<IServiceContract, CropRegionReason>();
        services.AddSingleton<IServiceContract, AnnotationCropReason>();
        services.AddSingleton<IServiceContract, DetailLevelReason>();
        services.AddSingleton<IServiceContract, OverrideGraphicsReason>();
        services.AddSingleton<IServiceContract, TemporaryHideHiddenReason>();
        services.AddSingleton<IServiceContract, ViewTemplateReasonProvider>();

        // Diagnosis and fixes
        services.AddSingleton<HiddenReasonAnalyzer>();
        // Both agent tools resolve DiagnosticService separately but get the same singleton
        // instance.
        services.AddSingleton<DiagnosticService, VisibilityDiagnoser>();
        services.AddSingleton<FixService, VisibilityFixer>();

        // ViewModels
        services.AddTransient<WhyHiddenViewModel>();

        // Views
        services.AddTransient<WhyHiddenView>();

        // If anything above throws, the provider stays null and every later GetService call throws
        // InvalidOperationException.
        _serviceProvider = services.BuildServiceProvider();
    }

    /// <summary>
    ///     Resolves a required service from the Lormetra.WhyHidden host.
    /// </summary>
    /// <typeparam name="T">Service type to resolve.</typeparam>
    public static T GetService<T>() where T : class
    {
        // GetRequiredService throws on its own when the host is started but T is not registered;
        // the message only covers the not-started case.
        return _serviceProvider?.GetRequiredService<T>()
               ?? throw new InvalidOperationException("Lormetra.WhyHidden host is not started: add-in startup failed.");
    }
}
