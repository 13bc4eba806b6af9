/*
 * Builds a Serilog logger that writes to the debug output and to daily files under a per-user
 * local application data folder. It registers the logger as the ILogger singleton and logs
 * unhandled exceptions to it as fatal entries.
 */
namespace AccessPolicy;

using System;
using System.IO;
using Lormetra.ModelGuard;
using Localization;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;

public static class LoggingSetup
{
    private static readonly string logDirectory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        StringTable.Text7(),
        StringTable.Text135(),
        StringTable.LookupString799());
    private const string LogTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level:u3}]: {Message:lj}{NewLine}{Exception}";
    private const string FileTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}";

    public static string LogDirectory => logDirectory;

    public static IServiceCollection AddSerilogLogging(this IServiceCollection services)
    {
        var logger = GetLogger();

        services.AddSingleton<ILogger>(logger);

        // The handler resolves ILogger through Host when the exception occurs instead of using the
        // local logger, so Host must be able to supply it by then. Each call adds another handler.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            var ex = (Exception)e.ExceptionObject;
            Host.GetService<ILogger>().Fatal(ex, StringTable.LookupString798());
        };

        return services;
    }

    private static Logger GetLogger()
    {
        // The global Debug minimum lets debug events reach the debug sink, while the file sink
        // keeps only Information and above. Each file is capped at 1 GiB (1024 × 1024 × 1024
        // bytes), shared lets several processes write to it, and only the newest 14 files are
        // kept.
        return new LoggerConfiguration()
            .WriteTo.Debug(Serilog.Events.LogEventLevel.Debug, StringTable.LookupString795())
            .WriteTo.File(
                Path.Combine(LogDirectory, StringTable.LookupString796()),
                Serilog.Events.LogEventLevel.Information,
                StringTable.LookupString797(),
                fileSizeLimitBytes: 1024 * 1024 * 1024,
                shared: true,
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 14)
            .MinimumLevel.Debug()
            .CreateLogger();
    }
}
