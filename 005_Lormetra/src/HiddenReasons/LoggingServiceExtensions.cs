/*
 * Sets up logging: AddSerilogLogging builds a Serilog logger that writes Debug-level and higher
 * events to the debug output in LogTemplate's format, registers it as the singleton ILogger, and
 * hooks the app domain's unhandled-exception event. The crash handler resolves ILogger through
 * Host, not from the instance built here, so Host must be able to supply it before such an
 * exception is raised.
 */
using System;
using System.Reflection;
using Lormetra.WhyHidden;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace HiddenReasons;

public static class LoggingServiceExtensions
{
    private const string LogTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level:u3}]: {Message:lj}{NewLine}{Exception}";

    public static void AddSerilogLogging(this IServiceCollection services)
    {
        var logger = GetLogger();
        services.AddSingleton<ILogger>(logger);

        AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainOnUnhandledException;
    }

    private static Logger GetLogger()
    {
        var config = new LoggerConfiguration().WriteTo.Debug(restrictedToMinimumLevel: LogEventLevel.Debug,
            outputTemplate: LogTemplate);

        return config.MinimumLevel.Debug().CreateLogger();
    }

    private static void OnCurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        var ex = (Exception)e.ExceptionObject;
        // The message text is the executing assembly's full name, logged together with the
        // exception.
        Host.GetService<ILogger>().Fatal(ex, Assembly.GetExecutingAssembly().FullName);
    }
}
