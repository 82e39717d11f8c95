/*
 * Builds the MAUI app: it sets a process-wide flag, creates a Serilog logger whose level a shared
 * switch controls, registers the web view handler, reads Auth0 options from an embedded
 * appsettings.json, and registers the reader services, nearly all as singletons. StandInBackend is
 * registered once and then exposed again as IBackendInterface, so both resolve to the same
 * instance. Several connection managers share the IConnectionManager service type, with one more
 * added only on certain Zebra models.
 */
using System.Reflection;
using Backend;
using HarmonyApp.Models;
using HarmonyApp.Peripherals;
using HarmonyApp.Platforms.Android;
using HarmonyApp.Platforms.Android.ConnectionManagers;
using HarmonyApp.Platforms.Android.Views;
using HarmonyApp.Views;
using HarmonyReaderCommon;
using HarmonyReaderCommon.ActionProcessor;
using HarmonyReaderCommon.Cancellation;
using HarmonyReaderCommon.ConnectionManagers;
using HarmonyReaderCommon.GpiProcessor;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Metrics;
using HarmonyReaderCommon.Models;
using HarmonyReaderCommon.ObservationFilter;
using HarmonyReaderCommon.Settings;
using HarmonyReaderCommon.TriggerProcessor;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Maui.Controls.Hosting;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace HarmonyApp;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // Read by the services' constructors (settings file location, metrics, allowed readers).
        HardwareInformation.App = true;

        // The same switch goes into DeviceOptions below, so code that gets DeviceOptions can
        // change this logger's minimum level while the app runs.
        var levelSwitch = new LoggingLevelSwitch();
        // With standardErrorFromLevel at Verbose, events of every level go to standard error, not
        // standard output.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(levelSwitch)
            .WriteTo.Console(standardErrorFromLevel: LogEventLevel.Verbose)
            .CreateLogger();

        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureMauiHandlers(handlers => handlers.AddHandler<HarmonyWebView, HarmonyWebViewHandler>());

        using var appSettings = Assembly.GetExecutingAssembly().GetManifestResourceStream("HarmonyApp.appsettings.json");
        builder.Configuration.AddJsonStream(appSettings!);
        var auth0Options = new Auth0Options();
        // Binds the "Auth0" section into a single instance; MainPage takes that instance for its
        // web view source.
        builder.Configuration.GetSection("Auth0").Bind(auth0Options);
        builder.Services.AddSingleton(auth0Options);

        builder.Services.AddSingleton(Options.Create(new DeviceOptions { LevelSwitch = levelSwitch }));
        builder.Services.AddSingleton<ICancellationInterface, CancellationService>();
        builder.Services.AddSingleton<ISettingsInterface, SettingsService>();
        builder.Services.AddSingleton<ITriggerProcessorInterface, TriggerProcessorService>();
        builder.Services.AddSingleton<IActionProcessorInterface, ActionProcessorService>();
        // The factory builds the backend with its settings, trigger and action processor services,
        // and the registration keeps one instance for the app's life.
        builder.Services.AddSingleton(services => new StandInBackend(services.GetRequiredService<ISettingsInterface>(),
            services.GetRequiredService<ITriggerProcessorInterface>(), services.GetRequiredService<IActionProcessorInterface>()));
        // This forwards to the StandInBackend singleton rather than registering a second instance.
        builder.Services.AddSingleton<IBackendInterface>(services => services.GetRequiredService<StandInBackend>());
        builder.Services.AddSingleton<IMetricsInterface, MetricsService>();
        builder.Services.AddSingleton<IObservationFilterInterface, ObservationFilterService>();
        builder.Services.AddSingleton<IGpiProcessorInterface, GpiProcessorService>();
        // Resolving IEnumerable<IConnectionManager> yields all of these in registration order,
        // while a single IConnectionManager resolve yields the last one registered.
        builder.Services.AddSingleton<IConnectionManager, SettingsConnectionManager>();
        builder.Services.AddSingleton<IConnectionManager, AndroidZebraDataWedgeConnectionManager>();
        builder.Services.AddSingleton<IConnectionManager, AndroidBluetoothConnectionManager>();
        builder.Services.AddSingleton<IConnectionManager, AndroidBluetoothLowEnergyConnectionManager>();
        builder.Services.AddSingleton<IConnectionManager, AndroidUsbConnectionManager>();
        // Only these devices have the Zebra RFID service.
        if (DeviceInformation.ZebraModel is ZebraModel.Tc20 or ZebraModel.Mc33)
        {
            builder.Services.AddSingleton<IConnectionManager, AndroidZebraRfidServiceConnectionManager>();
        }
        builder.Services.AddSingleton<ScanningPeripheralManager>();

        // Transient, so each resolve creates a new web view; the singleton MainPage gets exactly
        // one.
        builder.Services.AddTransient<HarmonyWebView>();
        builder.Services.AddSingleton<MainPage>();

        return builder.Build();
    }
}
