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
        services.AddSingleton<HiddenReasonCheck, ViewSpecificReasonProvider>();
        // All providers share one contract, so a consumer asking for IEnumerable<HiddenReasonCheck>
        // gets them in registration order; reordering these lines changes that order.
        services.AddSingleton<HiddenReasonCheck, DirectHideReason>();
        services.AddSingleton<HiddenReasonCheck, CategoryHiddenReason>();
        services.AddSingleton<HiddenReasonCheck, RevitLinkHiddenReason>();
        services.AddSingleton<HiddenReasonCheck, ViewFilterHiddenReason>();
        services.AddSingleton<HiddenReasonCheck, ViewRangeReasonProvider>();
        services.AddSingleton<HiddenReasonCheck, SectionBoxHiddenReason>();
        services.AddSingleton<HiddenReasonCheck, PhaseHiddenReason>();
        services.AddSingleton<HiddenReasonCheck, DesignOptionReason>();
        services.AddSingleton<HiddenReasonCheck, WorksetReasonProvider>();
        services.AddSingleton<HiddenReasonCheck, ViewDisciplineHiddenReason>();
        services.AddSingleton<HiddenReasonCheck, CropRegionReason>();
        services.AddSingleton<HiddenReasonCheck, AnnotationCropReason>();
        services.AddSingleton<HiddenReasonCheck, DetailLevelReason>();
        services.AddSingleton<HiddenReasonCheck, OverrideGraphicsReason>();
        services.AddSingleton<HiddenReasonCheck, TemporaryHideHiddenReason>();
        services.AddSingleton<HiddenReasonCheck, ViewTemplateReasonProvider>();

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
