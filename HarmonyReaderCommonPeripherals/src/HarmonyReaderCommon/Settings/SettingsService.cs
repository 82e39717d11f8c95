/*
 * Loads device settings from a JSON file when constructed, holds them in memory, and on each
 * assignment to Settings sets the shared Serilog level switch, writes the settings back to that
 * file and raises OnNewSettings. The folder is the user's documents folder when
 * HardwareInformation.App is true, otherwise HardwareInformation.LocationPath. The two Override
 * methods build a deep copy with trigger parameters laid over it, leaving the stored settings and
 * the file unchanged.
 */
using System;
using System.IO;
using Force.DeepCloner;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Models;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog.Core;
using Serilog.Events;
using ILogger = Serilog.ILogger;

namespace HarmonyReaderCommon.Settings
{
    public class SettingsService : ISettingsInterface, IDisposable
    {
        private SettingsRoot settingsRoot;
        private readonly LoggingLevelSwitch levelSwitch;

        private static readonly ILogger Log = Serilog.Log.ForContext<SettingsService>();

        // ReSharper disable once StringLiteralTypo
        private const string SettingsFileName = "settings.json";
        private readonly string settingsPath;

        // ReSharper disable once SuggestBaseTypeForParameter
        public SettingsService(IOptions<DeviceOptions> options)
        {
            settingsPath = HardwareInformation.App ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) : HardwareInformation.LocationPath;

            // A null folder falls back to the current directory, so Path.Combine below always gets
            // a non-null path.
            settingsPath ??= ".";

            var fileName = Path.Combine(settingsPath, SettingsFileName);

            // If reading or parsing throws, the error is only logged and settingsRoot stays null.
            // Settings can then return null, which the Override methods handle by starting from a
            // new SettingsRoot.
            try
            {
                if (File.Exists(fileName))
                {
                    var fileContent = File.ReadAllText(fileName);
                    settingsRoot = JsonConvert.DeserializeObject<SettingsRoot>(fileContent);
                    Log.Information("Read settings from file");
                }
                else
                {
                    settingsRoot = new SettingsRoot();
                    Log.Information("Settings file not existing; creating empty settings");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in reading settings");
            }

            // The setter writes to this switch on every assignment, so a missing switch stops
            // construction here rather than failing later.
            levelSwitch = options.Value.LevelSwitch;
            if (levelSwitch == null)
            {
                throw new Exception("LevelSwitch should not be null");
            }

            Log.Information("Service started");
        }

        public event Action<SettingsRoot> OnNewSettings;

        public SettingsRoot Settings
        {
            get => settingsRoot;
            // A null value is accepted: the level falls back to Information and the JSON literal
            // null is written. Reading that file at the next start leaves settingsRoot null.
            set
            {
                settingsRoot = value;

                if (settingsRoot != null)
                {
                    Log.Information("Received settings: {@Settings}", settingsRoot);
                }
                else
                {
                    Log.Information("Received EMPTY settings");
                }

                // Set log level
                if (settingsRoot?.Logging?.BackendLogLevel != null)
                {
                    // A Debug setting, for example, lowers the minimum level to Debug. Any enum
                    // value not listed here maps to Information.
                    levelSwitch.MinimumLevel = settingsRoot.Logging.BackendLogLevel switch
                    {
                        HarmonyLogLevel.Information => LogEventLevel.Information,
                        HarmonyLogLevel.Debug => LogEventLevel.Debug,
                        HarmonyLogLevel.Verbose => LogEventLevel.Verbose,
                        _ => LogEventLevel.Information
                    };
                }
                else
                {
                    levelSwitch.MinimumLevel = LogEventLevel.Information;
                }

                // Try to write settings; log an error if unable to do so
                try
                {
                    // The directory is created first so the first save on a fresh device does not
                    // fail.
                    if (!Directory.Exists(settingsPath))
                    {
                        Directory.CreateDirectory(settingsPath);
                    }

                    File.WriteAllText(Path.Combine(settingsPath, SettingsFileName), JsonConvert.SerializeObject(settingsRoot));
                    Log.Information("Wrote settings to file");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Exception in writing settings to file");
                }

                // Listeners are notified even when the write failed, and after the log level has
                // already changed.
                OnNewSettingsInvokeWithExceptionHandler(settingsRoot);
            }
        }

        /// <summary>
        /// An exception from a handler is logged as a warning and not passed on to the caller of
        /// the setter. In a multicast event, handlers after the throwing one are not called.
        /// </summary>
        private void OnNewSettingsInvokeWithExceptionHandler(SettingsRoot newSettings)
        {
            Log.Information("OnNewSettingsInvokeWithExceptionHandler");

            try
            {
                OnNewSettings?.Invoke(newSettings);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Exception in invoking OnNewSettings");
            }
        }

        public void Dispose()
        {
            Log.Information("Service disposed");
        }

        public SettingsRoot OverrideWithRfidTriggerParameters(RfidTriggerParameters rfidTriggerParameters)
        {
            // The deep clone keeps the overrides out of the stored settings. Only non-null trigger
            // values replace stored ones. For example, OutputPower set with AutomaticallyStop null
            // changes the power and keeps the stored AutomaticallyStop.
            var localSettingsRoot = Settings?.DeepClone();
            localSettingsRoot ??= new SettingsRoot();

            if (rfidTriggerParameters != null)
            {
                localSettingsRoot.Rfid ??= new SettingsRfid();
                if (rfidTriggerParameters.OutputPower != null)
                {
                    localSettingsRoot.Rfid.OutputPower = rfidTriggerParameters.OutputPower;
                }

                if (rfidTriggerParameters.AutomaticallyStop != null)
                {
                    localSettingsRoot.Rfid.AutomaticallyStop = rfidTriggerParameters.AutomaticallyStop;
                }

                if (rfidTriggerParameters.IncludeTidMemory != null)
                {
                    localSettingsRoot.Rfid.IncludeTidMemory = rfidTriggerParameters.IncludeTidMemory;
                }

                if (rfidTriggerParameters.IncludeUserMemory != null)
                {
                    localSettingsRoot.Rfid.IncludeUserMemory = rfidTriggerParameters.IncludeUserMemory;
                }

                if (rfidTriggerParameters.IncludeReservedMemory != null)
                {
                    localSettingsRoot.Rfid.IncludeReservedMemory = rfidTriggerParameters.IncludeReservedMemory;
                }
            }

            return localSettingsRoot;
        }
        /// <summary>
        /// Works like the RFID override. Only a non-null Types replaces the stored barcode types.
        /// </summary>
        public SettingsRoot OverrideWithBarcodeTriggerParameters(BarcodeTriggerParameters barcodeTriggerParameters)
        {
            var localSettingsRoot = Settings?.DeepClone();
            localSettingsRoot ??= new SettingsRoot();

            if (barcodeTriggerParameters != null)
            {
                localSettingsRoot.Barcode ??= new SettingsBarcode();
                if (barcodeTriggerParameters.Types != null)
                {
                    localSettingsRoot.Barcode.Types = barcodeTriggerParameters.Types;
                }
            }

            return localSettingsRoot;
        }
    }
}
