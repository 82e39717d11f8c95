/*
 * Drives a Zebra RFID reader through its local HTTPS REST endpoints under /cloud, while tag reads
 * and heartbeats arrive as a character stream on the base class's transport. Connect logs in to
 * the REST interface and fetches capabilities, version, network, region and the supported
 * standards to fill RfidCapabilities and GpioCapabilities. It then starts a background loop that
 * rebuilds JSON objects from the transport channel and turns them into observation, antenna-status
 * and GPI-change events. Commands such as start, stop, mode, region, GPO, reboot and firmware
 * update are PUT requests; queries are GET requests. All requests share one HttpClient whose
 * Authorization header is set at login, and each request retries once after a 401 by logging in
 * again.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using AsyncAwaitBestPractices;
using HarmonyCommon.Enums;
using HarmonyCommon.Extensions;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using HarmonyReaderCommon.Peripherals.Zebra.FxrRfid.Communication;
using HarmonyReaderCommon.Transport;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.Zebra.FxrRfid;

/// <summary>
/// Implements the RFID, reboot, GPIO, firmware-update and firmware-version interfaces on top of
/// GenericPeripheralService, whose Transport, ConnectionState, Settings, HardwareInformation and
/// RunsOnReader members are used throughout.
/// </summary>
public class ZebraIotConnectorPeripheralService : GenericPeripheralService, IPeripheralRfidInterface, IPeripheralRebootInterface, IPeripheralGpioInterface, IPeripheralUpdateDeviceFirmwareInterface, IPeripheralFirmwareVersionInterface
{
    /// <summary>
    /// Reading goes on until RfidStopReading sends /cloud/stop; nothing here ends it on its own.
    /// </summary>
    public bool SupportsAutomaticStop => false;
    /// <summary>
    /// Set only when the reader answers start or stop with code 0, and checked so that a repeated
    /// start or stop request returns early.
    /// </summary>
    public bool RfidEnabled { get; private set; } = false;
    
    public event Action<DateTime, RfidEnabledParameters>? OnRfidEnabledChanged;
    public event Action<AntennaConnectionStatus>? OnAntennaConnectionStatusChange;
    public event Action<List<ReadPointObservation>>? OnObservations;
    /// <summary>
    /// The accessors drop every handler, so this event is never raised; RfidAccess below does
    /// nothing either.
    /// </summary>
    public event Action<DateTime, string, RfidAccessResultParameters>? OnRfidAccessResult
    {
        add { }
        remove { }
    }

    /// <summary>
    /// Handlers added here are discarded, so this event never fires.
    /// </summary>
    public event Action<DateTime, RfidStartReadingResultParameters>? OnCannotStartReadingBecauseCharging
    {
        add { }
        remove { }
    }

    public event Action<List<GpioState>>? OnGpiChange;
    /// <summary>
    /// The 'new' modifier hides the base member of the same name, so code that reaches this object
    /// through a base-class reference reads the base property, not the values Connect fills in
    /// here.
    /// </summary>
    public new RfidCapabilities RfidCapabilities { get; } = new();
    public new GpioCapabilities GpioCapabilities { get; } = new()
    {
        ReaderCanBeDirectlyControlledByGpi = false
    };

    /// <summary>
    /// Filled by RetrieveSupportedRegulations with one entry per recognised reader standard;
    /// several entries can hold the same enum, and ApplySettings takes the first match through
    /// Find.
    /// </summary>
    private readonly List<Tuple<FrequencyRegulationEnum, ZebraCloudRegionStandardModel>> regulationEnumToZebraStandard = new();

    private static readonly ILogger Log = Serilog.Log.ForContext<ZebraIotConnectorPeripheralService>();
    
    /// <summary>
    /// Host part of every REST URL; set only when the transport parameters are WebSocket
    /// parameters.
    /// </summary>
    private readonly string? ipAddress;
    /// <summary>
    /// Read from /cloud/network during Connect and passed on to HardwareInformation.
    /// </summary>
    private string? macAddress;

    /// <summary>
    /// Created by ConnectRestInterface; a new client replaces it on every login, including the
    /// re-login after a 401.
    /// </summary>
    private HttpClient? httpClient;
    
    private Task? backgroundReceiverTask;
    private CancellationTokenSource? backgroundReceivingCancellationTokenSource;
    
    /// <summary>
    /// GPI snapshot from the previous heartbeat; it stays null until the first heartbeat, so that
    /// heartbeat only stores states and raises no OnGpiChange.
    /// </summary>
    private List<GpioState>? lastGpiStates = null;
    
    /// <summary>
    /// Maps reader standard names to regulation enums; lookups upper-case the reported name first,
    /// so the keys must stay upper-case. Several names share one enum, and names missing here are
    /// logged and skipped while connecting.
    /// </summary>
    private readonly Dictionary<string, FrequencyRegulationEnum> zebraStandardToRegulationEnum = new()
    {
        { "ETSI_302_208", FrequencyRegulationEnum.Etsi302208_865 },
        { "EGYPT", FrequencyRegulationEnum.Etsi302208_865 },
        { "CAMBODIA", FrequencyRegulationEnum.Etsi302208_865 },
        { "HONG_KONG_1", FrequencyRegulationEnum.Etsi302208_865 },
        { "JORDAN", FrequencyRegulationEnum.Etsi302208_865 },
        { "NEW_ZEALAND", FrequencyRegulationEnum.Etsi302208_865 },
        { "LAOS-A", FrequencyRegulationEnum.Etsi302208_865 },
        { "NIGERIA", FrequencyRegulationEnum.Etsi302208_865 },
        { "TURKEY", FrequencyRegulationEnum.Etsi302208_865 },
        { "KAZAKHSTAN_ETSI", FrequencyRegulationEnum.Etsi302208_865 },
        { "SAUDI_ARABIA", FrequencyRegulationEnum.Etsi302208_865 },
        { "SOUTH_AFRICA_1", FrequencyRegulationEnum.Etsi302208_865 },
        { "UAE", FrequencyRegulationEnum.Etsi302208_865 },
        { "SANS/EN 302.208", FrequencyRegulationEnum.Etsi302208_865 },
        { "UKRAINE", FrequencyRegulationEnum.Etsi302208_865 },
        
        { "ARGENTINA", FrequencyRegulationEnum.FccSection15_247_B },
        { "CANADA_FCC_15", FrequencyRegulationEnum.FccSection15_247_B },
        { "COSTA RICA", FrequencyRegulationEnum.FccSection15_247_B },
        { "MEXICO", FrequencyRegulationEnum.FccSection15_247_B },
        { "US FCC 15", FrequencyRegulationEnum.FccSection15_247_B },
        
        { "AUSTRALIA", FrequencyRegulationEnum.Australia_920_HighPower },
        { "BANGLADESH", FrequencyRegulationEnum.Bangladesh_925 },
        { "BRAZIL", FrequencyRegulationEnum.Brazil_902 },
        { "CHILE", FrequencyRegulationEnum.Chile_913_HighPower },
        { "CHINA_FHSS", FrequencyRegulationEnum.China_920 },
        { "COLOMBIA_FCC_15", FrequencyRegulationEnum.Colombia_915 },
        { "ETSI_EU_800M_900M_2_CHANNEL", FrequencyRegulationEnum.Etsi302208_916_2Channel },
        { "ETSI_EU_800M_900M_3_CHANNEL", FrequencyRegulationEnum.Etsi302208_916_3Channel },
        { "GHANA-A", FrequencyRegulationEnum.Ghana_866 },
        { "GHANA_FCC", FrequencyRegulationEnum.Ghana_920 },
        { "HONG_KONG_2", FrequencyRegulationEnum.HongKong_920 },
        { "INDIA", FrequencyRegulationEnum.India_865_3Channels_Zebra },
        { "ETSI_NORWAY_800M_900M_4_CHANNEL", FrequencyRegulationEnum.Etsi302208_916_4Channel },
        { "KOREA_KCC_2008_137", FrequencyRegulationEnum.Korea_923_HighPower },
        { "LAOS-B", FrequencyRegulationEnum.Laos_923 },
        { "MALAYSIA", FrequencyRegulationEnum.Malaysia_919 },
        { "MOROCCO", FrequencyRegulationEnum.Morocco_865_HighPower },
        { "NEW_ZEALAND_2", FrequencyRegulationEnum.NewZealand_920 },
        { "PHILIPPINES", FrequencyRegulationEnum.Philippines_918 },
        { "SINGAPORE", FrequencyRegulationEnum.Singapore_920_HighPower },
        { "SOUTH_AFRICA_2", FrequencyRegulationEnum.SouthAfrica_916 },
        { "TAIWAN", FrequencyRegulationEnum.Taiwan_922 },
        { "VENEZUELA", FrequencyRegulationEnum.Venezuela_922 },
        { "VIETNAM", FrequencyRegulationEnum.Vietnam_918 },
        { "VIETNAM-B", FrequencyRegulationEnum.Vietnam_920 },
        { "INDONESIA", FrequencyRegulationEnum.Indonesia_923 },
        { "PERU_FCC_15", FrequencyRegulationEnum.Peru_915 },
        { "EU 302.208", FrequencyRegulationEnum.Etsi302208_865 },
        { "EU PLUS 900M 2 CHANNELS", FrequencyRegulationEnum.Etsi302208_916_2Channel },
        { "EU PLUS 900M 3 CHANNELS", FrequencyRegulationEnum.Etsi302208_916_3Channel },
        { "CHINA", FrequencyRegulationEnum.China_920 },
        { "COLOMBIA", FrequencyRegulationEnum.Colombia_915 },
        { "FCC15 FHSS", FrequencyRegulationEnum.FccSection15_247_B },
        { "GHANA-B", FrequencyRegulationEnum.Ghana_920 },
        { "HONG KONG-A", FrequencyRegulationEnum.Etsi302208_865 },
        { "HONG KONG-B", FrequencyRegulationEnum.HongKong_920 },
        { "KOREA", FrequencyRegulationEnum.Korea_923_HighPower },
        { "NEW ZEALAND", FrequencyRegulationEnum.Etsi302208_865 },
        { "NEW ZEALAND-B", FrequencyRegulationEnum.NewZealand_920 },
        { "PERU", FrequencyRegulationEnum.Peru_915 },
        { "SAUDI ARABIA", FrequencyRegulationEnum.Etsi302208_865 },
        { "CANADA", FrequencyRegulationEnum.FccSection15_247_B },
        { "SOUTH AFRICA", FrequencyRegulationEnum.Etsi302208_865 }
    };


    public ZebraIotConnectorPeripheralService(ITransport transport)
        : base(transport)
    {
        // Only WebSocket transport parameters carry the address; with any other kind, ipAddress
        // stays null.
        if (Transport.TransportParameters is WebSocketTransportParameters webSocketTransportParameters)
        {
            ipAddress = webSocketTransportParameters.Address;
        }
    }

    /// <summary>
    /// Returns true only when login, the four model requests, the regulation list and base.Connect
    /// all succeed; any failure runs Disconnect and returns false.
    /// </summary>
    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        // Created before any request so that Disconnect, which also runs after a failed connect,
        // has a token source to cancel.
        backgroundReceivingCancellationTokenSource = new CancellationTokenSource();

        if (!await ConnectRestInterface())
        {
            return false;
        }

        // Each request returns null on a transport error, a non-JSON body or a reader error
        // message, and any null fails the whole connect.
        var readerCapabilities = await TryRetrieveModelFromUrl<ZebraCloudReaderCapabilitiesModel>("/cloud/readerCapabilities");
        var readerVersion = await TryRetrieveModelFromUrl<ZebraCloudVersionModel>("/cloud/version");
        var readerNetwork = await TryRetrieveModelFromUrl<ZebraCloudNetworkModel>("/cloud/network");
        var readerRegion = await TryRetrieveModelFromUrl<ZebraCloudRegionModel>("/cloud/region");
        
        // Fills the regulation lookup and SupportedFrequencyRegulations; it returns false only
        // when the region list itself cannot be read.
        var connectionResult = await RetrieveSupportedRegulations();
        
        if (connectionResult && readerCapabilities is not null && readerNetwork is not null && readerVersion is not null && readerRegion is not null)
        {
            RfidCapabilities.AntennaCount = readerCapabilities.Capabilities.Antennas.Count;
            // The region reports power in tenths of a dBm; for example a reported 300 becomes 30.0
            // dBm and 100 becomes 10.0 dBm.
            RfidCapabilities.MaximumOutputPowerInDbm = readerRegion.MaxOutputPower / 10m;
            RfidCapabilities.MinimumOutputPowerInDbm = readerRegion.MinOutputPower / 10m;

            // The heartbeat GPI comparison loops up to GpiCount, so this is set before the
            // background receiver starts.
            GpioCapabilities.GpiCount = readerCapabilities.Capabilities.GpiCount;
            GpioCapabilities.GpoCount = readerCapabilities.Capabilities.GpoCount;
                
            Log.Information("Received version: {Version}", readerVersion);
            Log.Information("Received network: {Network}", readerNetwork);
            Log.Information("Received region: {RegionName} : {Standard} : {@Channels}", readerRegion.RegionName, readerRegion.StandardName, readerRegion.SupportedFrequenciesKhz);

            // Subscribers get the firmware version on each successful capability fetch, before
            // base.Connect runs.
            OnFirmwareVersionChanged?.Invoke(readerVersion.FirmwareVersion);

            macAddress = readerNetwork.MacAddress;
            HardwareInformation.SetHardwareInformation("Zebra", readerVersion.Model, readerVersion.Serial, macAddress, null);
            
            // Runs until its token is cancelled; SafeFireAndForget logs a fault instead of leaving
            // the task unobserved.
            backgroundReceiverTask = ReceiveDataInBackground(backgroundReceivingCancellationTokenSource.Token);
            backgroundReceiverTask.SafeFireAndForget(exception =>
            {
                Log.Error(exception, "Exception in ReceivedDataInBackground");
            });

            
            // The base connect runs last, after the receiver is already running; if it fails, the
            // block below tears everything down.
            connectionResult = connectionResult && await base.Connect(cancellationToken);
        }

        if (!connectionResult)
        {
            await Disconnect(cancellationToken);
        }
        
        return connectionResult;
    }

    /// <summary>
    /// Stops reading first, since RfidStopReading needs the Connected state. It then cancels and
    /// awaits the receiver so it ends before the base disconnect, and no events are raised after
    /// that.
    /// </summary>
    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        await RfidStopReading();

        backgroundReceivingCancellationTokenSource?.Cancel();

        if (backgroundReceiverTask is not null)
        {
            await backgroundReceiverTask;
        }
        
        await base.Disconnect(cancellationToken);
    }

    /// <summary>
    /// Does nothing when not connected or already reading; RfidEnabled and OnRfidEnabledChanged
    /// change only on a reply code of 0.
    /// </summary>
    public async Task RfidStartReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected || RfidEnabled)
        {
            return;
        }

        var startResult = await TrySendModelToUrl("/cloud/start");
        
        if (startResult?.Code == 0)
        {
            RfidEnabled = true;
            OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters
            {
                Enabled = true
            });
        }
        else if (startResult?.Code == 3)
        {
            // On reply code 3 a stop is sent and the start is retried once; the stop reply is not
            // checked, and only the second start's code decides RfidEnabled.
            var stopResult = await TrySendModelToUrl("/cloud/stop");
            startResult = await TrySendModelToUrl("/cloud/start");
            
            if (startResult?.Code == 0)
            {
                RfidEnabled = true;
                OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters
                {
                    Enabled = true
                });   
            }
        }

        // Covers three cases: no response, a first reply code other than 0 or 3, and a failed
        // retry after code 3.
        if (startResult is null or { Code: not 0 })
        {
            Log.Warning("Start reading failed, Code: {Code}, Message: {Message}", startResult?.Code, startResult?.Message);
        }
    }

    /// <summary>
    /// Does nothing when not connected or not reading; RfidEnabled stays true on failure, so a
    /// later call sends the stop again.
    /// </summary>
    public async Task RfidStopReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected || !RfidEnabled)
        {
            return;
        }

        var result = await TrySendModelToUrl("/cloud/stop");
        
        if(result is { Code: 0 })
        {
            RfidEnabled = false;
            OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters
            {
                Enabled = false
            });
        }
        else
        {
            Log.Warning("Stop reading failed, Code: {Code}, Message: {Message}", result?.Code, result?.Message);
        }
    }

    /// <summary>
    /// No access operation is sent to the reader; the returned task is already complete.
    /// </summary>
    public Task RfidAccess(string triggerId, RfidAccessParameters rfidAccessParameters)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Three independent steps run in order: a CUSTOM operating mode to /cloud/mode, the frequency
    /// regulation to /cloud/region, then the default GPO levels. A failure in one step is logged
    /// and the next step still runs.
    /// </summary>
    public override async Task ApplySettings(SettingsRoot? settings)
    {
        var rfidSettings = settings?.Rfid;
        
        if (ConnectionState != ConnectionStateEnum.Connected || rfidSettings is null)
        {
            return;
        }

        // TagMetaData asks the reader to report RSSI, PHASE and ANTENNA; ProcessJsonArrayToActions
        // copies these into each observation.
        var resultOperatingMode = new ZebraCloudOperatingModeModel
        {
            Type = "CUSTOM",
            Environment = "DEMO",
            DelayBetweenAntennaCycles = new DelayBetweenAntennaCycles
            {
                Type = "DISABLED",
                Duration = 0
            },
            ReportFilter = new ReportFilter
            {
                Type = "PER_ANTENNA",
                Duration = 0
            },
            Antennas = new List<int>(),
            TransmitPower = new List<decimal>(),
            AntennaStopCondition = new List<AntennaStopCondition>(),
            Query = new List<OperatingModeQuery>(),
            TagMetaData = new List<string> { "RSSI", "PHASE", "ANTENNA", "CHANNEL" }
        };

        // Only the presence of the setting matters here; the TID range requested is fixed,
        // whatever the setting holds.
        if (rfidSettings.IncludeTidMemory is not null)
        {
            resultOperatingMode.TagMetaData.Add("TID[0-6]");
        }

        // The USER bank is requested whole; the word pointer from the same setting is applied only
        // when the observation is built.
        if (rfidSettings.IncludeUserMemory is not null)
        {
            resultOperatingMode.TagMetaData.Add("USER");
        }

        // One stop-condition instance is shared by every antenna entry added below.
        var stopCondition = new AntennaStopCondition
        {
            Type = "SINGLE_INVENTORY_LIMITED_DURATION",
            Value = 100
        };
        
        // Falls back to 20 when no output power is set, and the same validated value goes to every
        // antenna.
        var validatedPower = ValidateOutputPower(RfidCapabilities, rfidSettings.OutputPower ?? 20);

        // Antennas whose Enabled is null or false are left out; a null Antennae list gives null
        // here.
        var activeAntennae = rfidSettings.Antennae?.Where(a => a.Enabled.GetValueOrDefault(false)).ToList();
        // Defaults apply when Session or Target is unset; one query instance is shared by every
        // antenna entry.
        var query = new OperatingModeQuery
        {
            Session = "S0",
            Target = "AB",
            Sel = "ALL"
        };

        if (rfidSettings.Session is { } session)
        {
            // Any session value outside the four named ones falls back to "S0".
            query.Session = session switch
            {
                Session.Session0 => "S0",
                Session.Session1 => "S1",
                Session.Session2 => "S2",
                Session.Session3 => "S3",
                _ => "S0"
            };
        }

        if (rfidSettings.Target is { } target)
        {
            // Any target value outside A, B and Ab falls back to "AB".
            query.Target = target switch
            {
                Target.A => "A",
                Target.B => "B",
                Target.Ab => "AB",
                _ => "AB"
            };
        }

        // Add all active antennae
        if (activeAntennae is not null && activeAntennae.Count > 0)
        {
            // The four lists are parallel, with index i of each belonging to Antennas[i]; for
            // example, enabled antennas 1 and 3 give Antennas [1,3] and TransmitPower [p,p].
            activeAntennae.ForEach(a =>
            {
                resultOperatingMode.Antennas.Add(a.AntennaId);
                resultOperatingMode.TransmitPower.Add(validatedPower);
                resultOperatingMode.Query.Add(query);
                resultOperatingMode.AntennaStopCondition.Add(stopCondition);
            });
        }
        else
        {
            // Iterate over all antenna's
            for (var i = 0; i < RfidCapabilities.AntennaCount; i++)
            {
                // With no enabled antennas, every antenna from 1 to AntennaCount is used; for
                // example an AntennaCount of 4 gives Antennas [1,2,3,4] with the same power, query
                // and stop condition each.
                resultOperatingMode.TransmitPower.Add(validatedPower);
                resultOperatingMode.Antennas.Add(i + 1);
                resultOperatingMode.Query.Add(query);
                resultOperatingMode.AntennaStopCondition.Add(stopCondition);
            }
        }

        var result = await TrySendModelToUrl("/cloud/mode", resultOperatingMode);
        // Only a reply with a non-zero code is logged as a failure; a null result goes to the else
        // branch.
        if (result is not null && result.Code != 0)
        {
            Log.Warning("Unable to apply settings: {Result}", result);
        }
        else
        {
            Log.Information("Applied settings: {Settings}", resultOperatingMode);
        }

        var regulationSettings = rfidSettings.RegulationAndFrequencies;

        if (regulationSettings is not null)
        {
            // Takes the first standard the reader reported for the requested enum; if the reader
            // reported none, the regulation step is skipped without a log entry.
            var requestedStandard = regulationEnumToZebraStandard.Find(r => r.Item1 == regulationSettings.FrequencyRegulation)?.Item2;

            if (requestedStandard is not null)
            {
                var activeFrequencies = regulationSettings.ActiveFrequencies ?? new List<decimal>();
                // Frequencies are multiplied by 1000 and truncated; for example 865.7 becomes
                // 865700 kHz. The assignment changes the stored lookup entry itself, so a later
                // call with no active frequencies sends the list set here.
                if (activeFrequencies.Count > 0)
                {
                    // Convert frequencies to khz
                    requestedStandard.SupportedFrequenciesKhz = activeFrequencies.Select(f => (int)(f * 1000)).ToList();
                }

                var regulationResult = await TrySendModelToUrl("/cloud/region", requestedStandard.AsCommandModel());
                if (regulationResult is not null)
                {
                    if (regulationResult.Code != 0)
                    {
                        Log.Warning("Unable to set frequency regulation: {Result}", regulationResult);
                    }
                    else
                    {
                        Log.Information("Applied regulation region: {Regulation}", requestedStandard);
                    }
                }
                else 
                {
                    Log.Warning("Unable to set frequency regulation, no response received {Regulation}", requestedStandard);
                }
            }
        }

        // settings is not null here, because rfidSettings came from it and the null case already
        // returned above.
        var gpoSettings = settings.GpioBehaviour?.DefaultGpoState;
        if (gpoSettings is not null)
        {
            await GpoChange(gpoSettings.Select(s => new GpioState
            {
                PortNumber = s.PortNumber,
                Level = s.Level
            }).ToList());
        }
    }

    /// <summary>
    /// Sends /cloud/reboot without checking ConnectionState; any reply, whatever its code, is
    /// logged as success along with its message.
    /// </summary>
    public async Task Reboot()
    {
        var rebootResult = await TrySendModelToUrl("/cloud/reboot");

        if (rebootResult is not null)
        {
            Log.Information("Rebooting, status can be found at: {Message}", rebootResult.Message);
        }
        else
        {
            Log.Warning("Something went wrong when trying to reboot the reader");
        }
    }

    /// <summary>
    /// Sends one PUT per port in list order; a failed port does not stop the rest. Only a missing
    /// response is logged, not a non-zero reply code.
    /// </summary>
    public async Task GpoChange(List<GpioState> gpoStatusList)
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        foreach (var gpoState in gpoStatusList)
        {
            var gpoStateModel = new ZebraCloudGpoStateModel
            {
                PortNumber = gpoState.PortNumber,
                State = gpoState.Level
            };
            var result = await TrySendModelToUrl("/cloud/gpo", gpoStateModel);

            if (result is null)
            {
                Log.Warning("Unable to set GPO {Gpo}", gpoState.ToString());
            }
        }
    }

    /// <summary>
    /// The reader answers with a JSON object keyed by port number; "HIGH" maps to true and any
    /// other text to false. For example {"1":"HIGH","2":"LOW"} gives port 1 high and port 2 low.
    /// Returns null when not connected, when the request fails or when the body cannot be parsed.
    /// </summary>
    public async Task<List<GpioState>?> GetCurrentGpiStateList()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return null;
        }

        var result = await TryRetrieveStringFromUrl("/cloud/gpi");

        if (result is not null)
        {
            var jsonResult = DeserializeNoExcept<Dictionary<ushort, string>>(result);
            return jsonResult?.Select(pinState => new GpioState
            {
                PortNumber = pinState.Key, Level = pinState.Value.Equals("HIGH")
            }).ToList();
        }

        return null;
    }

    /// <summary>
    /// Builds a new HttpClient, then returns true right away when running on the reader itself,
    /// without setting an Authorization header. Otherwise it logs in with Basic auth and swaps in
    /// the Bearer token from the reply.
    /// </summary>
    private async Task<bool> ConnectRestInterface()
    {
        var handler = new HttpClientHandler
        {
            ClientCertificateOptions = ClientCertificateOption.Manual,
            ServerCertificateCustomValidationCallback =
                (httpRequestMessage, cert, chain, policyErrors) => { return true; }
        };

        httpClient = new HttpClient(handler);

        if (RunsOnReader)
        {
            return true;
        }

        // We need colon as separator in base64 encoding
        var credentials = ":";

        var auth = Convert.ToBase64String(Encoding.ASCII.GetBytes(credentials));
        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", auth);

        // isRetry is true so that a 401 on the login request does not call back into this method
        // and loop.
        var tokenResult = await TryRetrieveModelFromUrl<ZebraCloudMessageModel>("/cloud/localRestLogin", null, true);

        if (tokenResult?.Message is not null)
        {
            // The token is the last colon-separated part of the message; for example "...:abc"
            // gives "abc", and a message with no colon is used whole.
            var args = tokenResult.Message.Split(':');
            var token = args[args.Length - 1];

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            Log.Information("Connected to REST interface with Bearer token");
            
            return true;
        }

        Log.Warning("Unable to login to the local REST interface");
        return false;
    }

    /// <summary>
    /// Sends one GET for the region list plus one per region. A region whose standard list fails is
    /// skipped, and false is returned only when the region list itself fails.
    /// </summary>
    private async Task<bool> RetrieveSupportedRegulations()
    {
        var regions = await TryRetrieveModelFromUrl<ZebraCloudRegionListModel>("/cloud/supportedRegionList");
        
        if (regions is null)
        {
            return false;
        }

        // Replaced on each call; AddIfNotExists below keeps each enum once even when several
        // standards map to it.
        RfidCapabilities.SupportedFrequencyRegulations = new List<FrequencyRegulationEnum>();

        foreach (var region in regions.SupportedRegions)
        {
            var standards = await TryRetrieveModelFromUrl<ZebraCloudSupportedStandardListModel>($"/cloud/supportedStandardList?region={region}");
            
            if (standards?.SupportedStandards is null)
            {
                continue;
            }
            
            foreach (var standard in standards.SupportedStandards)
            {
                // Standards that arrive without a region name get the region they were requested
                // for, so ApplySettings sends a complete model later.
                standard.RegionName ??= region;

                if (zebraStandardToRegulationEnum.TryGetValue(standard.StandardName.ToUpper(), out var regulationEnum))
                {
                    regulationEnumToZebraStandard.Add(new Tuple<FrequencyRegulationEnum, ZebraCloudRegionStandardModel>(regulationEnum, standard));
                    RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(regulationEnum);
                }
                else
                {
                    Log.Warning("Unknown supported standard: {Standard}", standard);
                }
            }
        }
        return true;
        
    }

    /// <summary>
    /// The reader pushes JSON objects back to back, so each message is wrapped in '[' and ']' with
    /// a comma between "}{", and parsed as one array. For example the characters {"a":1}{"b":2}
    /// become [{"a":1},{"b":2}]. The loop runs until cancellation, and each failed message is
    /// logged with its buffer cleared.
    /// </summary>
    private async Task ReceiveDataInBackground(CancellationToken cancellationToken)
    {
        var resultBuffer = new StringBuilder();
        
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                var endOfMessage = false;
                resultBuffer.Append('[');
                
                while (!endOfMessage)
                {
                    await Transport.ReceiveChannelReader.WaitToReadAsync(cancellationToken);

                    // Peeking before reading lets a '{' that follows a '}' receive its separating
                    // comma before it is appended.
                    if (Transport.ReceiveChannelReader.TryPeek(out var res))
                    {
                        if ((char)res == '{' && resultBuffer.Length > 0)
                        {
                            if (resultBuffer[^1].Equals('}'))
                            {
                                var thisChar = (char)await Transport.ReceiveChannelReader.ReadAsync(cancellationToken);
                                resultBuffer.Append(',');
                                resultBuffer.Append(thisChar);
                                continue;
                            }
                        }
                        
                        var nextChar = (char)await Transport.ReceiveChannelReader.ReadAsync(cancellationToken);
                        resultBuffer.Append(nextChar);

                        // A message ends at a '}' or ']' only when the channel is empty at that
                        // moment; if the rest has not yet arrived, the partial text fails to parse
                        // and is dropped by the catch below.
                        if (nextChar.Equals('}') || nextChar.Equals(']'))
                        {
                            // Check whether we can find the end of the message
                            if (Transport.ReceiveChannelReader.Count == 0)
                            {
                                endOfMessage = true;
                            }
                        }
                    }
                }

                resultBuffer.Append(']');

                // The buffer is cleared only after a successful parse; the catch blocks clear it
                // too, so the next message starts fresh.
                var jsonArray = JArray.Parse(resultBuffer.ToString());
                resultBuffer.Clear();

                ProcessJsonArrayToActions(jsonArray);
            }
            catch (OperationCanceledException e)
            {
                // After cancellation the outer while condition fails and the loop ends.
                Log.Information(e, "Operation canceled");
                resultBuffer.Clear();
            }
            catch (ObjectDisposedException e)
            {
                Log.Information(e, "Connection disposed");
                resultBuffer.Clear();
            }
            catch (Exception e)
            {
                // Any other failure, including a parse error or a bad element in
                // ProcessJsonArrayToActions, drops the current message and the loop keeps
                // receiving.
                Log.Warning(e, "Exception in BackgroundReceiver");
                resultBuffer.Clear();
            }
        }
    }

    /// <summary>
    /// Splits one received batch by its "type" field. CUSTOM objects become tag observations raised
    /// together as one event, heartbeat objects drive antenna-status and GPI-change events, and
    /// other types are logged. Any element that is not a JSON object makes the cast throw, and the
    /// whole batch is lost in the caller's catch.
    /// </summary>
    private void ProcessJsonArrayToActions(JArray jsonArray)
    {
        var epcMessages = new List<ZebraCloudEpcMessage>();
        foreach (var jsonObject in jsonArray.Select(jToken => (JObject)jToken))
        {
            var messageType = jsonObject.GetValue("type")?.Value<string>();

            if (messageType == "CUSTOM")
            {
                var result = DeserializeNoExcept<ZebraCloudEpcMessage>(jsonObject.ToString());
                
                if (result is not null)
                {
                    epcMessages.Add(result);
                }
            }
            else if (messageType == "heartbeat")
            {
                // The heartbeat payload sits under "data"; if it is missing or does not parse, the
                // heartbeat is ignored.
                var heartbeatMessage = DeserializeNoExcept<ZebraCloudSystemMessage>(jsonObject.GetValue("data")?.ToString());

                if (heartbeatMessage is not null)
                {
                    // Each reported antenna status is raised as its own event, whether or not it
                    // changed.
                    foreach (var status in heartbeatMessage.AntennaStatuses)
                    {
                        OnAntennaConnectionStatusChange?.Invoke(status);
                    }

                    var newGpiStates = heartbeatMessage.GetGpiStates();

                    if (newGpiStates is not null)
                    {
                        if (lastGpiStates is not null)
                        {
                            // See if we can find any difference in the state and send an event
                            var gpiChanges = new List<GpioState>();
                            // Compares by list index for the first GpiCount entries, so both
                            // snapshots must hold at least that many states in the same order. For
                            // example, levels [low,high] followed by [high,high] report only the
                            // first entry.
                            for (var i = 0; i < GpioCapabilities.GpiCount; i++)
                            {
                                if (newGpiStates[i].Level != lastGpiStates[i].Level)
                                {
                                    gpiChanges.Add(newGpiStates[i]);
                                }
                            }

                            if (gpiChanges.Count > 0)
                            {
                                OnGpiChange?.Invoke(gpiChanges);
                            }
                        }

                        // The snapshot is replaced even when nothing changed, so the next
                        // heartbeat is compared with this one.
                        lastGpiStates = newGpiStates;
                    }
                }
            }
            else
            {
                Log.Information("Received other message: {Message}", jsonArray.ToString(Newtonsoft.Json.Formatting.None));
            }
        }
            
        // Every observation in the batch gets the same processing time, not a time from the
        // reader. TID and user memory are kept only when they are lowercase hex, so "e280" is
        // accepted while "E280" becomes null. User memory takes its word pointer from the current
        // settings, or 0 when none is set.
        var observations = epcMessages.Select(o => new ReadPointObservation
        {
            Antenna = o.Data.Antenna,
            Rssi = o.Data.Rssi,
            Phase = o.Data.Phase,
            Epc = new Epc(o.Data.Hex),
            Timestamp = DateTime.UtcNow,
            Tid = o.Data?.Tid is not null && o.Data.Tid.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f')) ? new Tid(o.Data.Tid, 0) : null,
            UserMemory = o.Data?.User is not null && o.Data.User.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f')) ? new UserMemory(o.Data.User, Settings.Rfid?.IncludeUserMemory?.WordPointer ?? 0) : null
        }).ToList();

        // Batches with no CUSTOM reads raise no observation event.
        if (observations.Count > 0)
        {
            OnObservations?.Invoke(observations);
        }
    }

    /// <summary>
    /// PUTs the model as JSON to the reader. On 200 or 202 it returns the parsed reply, with an
    /// empty body treated as code 0 "OK". On the first 401 it logs in again and retries once; other
    /// statuses return whatever parsed, possibly null. Exceptions give null. Callers treat null as
    /// no response and code 0 as success.
    /// </summary>
    protected async Task<ZebraCloudMessageModel?> TrySendModelToUrl(string url, ZebraCloudModel? model = null, bool isRetry = false)
    {
        try
        {
            // Without a model the PUT has no body; start, stop and reboot are sent this way.
            var requestBody = model is not null ? new StringContent(model.ToString(), Encoding.UTF8, "application/json") : null;

            var sw = new Stopwatch();
            sw.Start();

            var response = await httpClient!.PutAsync($"https://{ipAddress}{url}", requestBody);
            var responseContent = await response.Content.ReadAsStringAsync();

            sw.Stop();
            var jsonResult = DeserializeNoExcept<ZebraCloudMessageModel>(responseContent);

            if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Accepted)
            {
                // http code 200
                if (jsonResult is null && string.IsNullOrEmpty(responseContent))
                {
                    // In some exceptions, an empty string is handled as okay.
                    jsonResult = new ZebraCloudMessageModel
                    {
                        Code = 0,
                        Message = "OK"
                    };
                }

                Log.Information("Response from PUT on {Url} is {Code}, {Message}, duration: {Duration} milliseconds", url, jsonResult?.Code, jsonResult?.Message, sw.ElapsedMilliseconds);
                return jsonResult;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                // http code 401
                Log.Information("Received Unauthorized response, restoring session login. Request: {Request}, Response: {Response}", JsonConvert.SerializeObject(response.RequestMessage, Newtonsoft.Json.Formatting.None), JsonConvert.SerializeObject(response, Newtonsoft.Json.Formatting.None));
                // The re-login result is ignored; the retry runs with isRetry set, so a second 401
                // falls to the else branch instead of looping.
                await ConnectRestInterface();
                return await TrySendModelToUrl(url, model, isRetry: true);
            }
            else
            {
                Log.Warning("Status code from URL {Url}, Response: {Response}", url, response);
                return jsonResult;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error retrieving data from REST API");
        }

        return null;
    }

    /// <summary>
    /// GETs with a string body, which is empty when none is given. The raw body is returned for
    /// every status except a first 401, which triggers one re-login and retry; null is returned
    /// only when an exception occurs.
    /// </summary>
    private async Task<string?> TryRetrieveStringFromUrl(string url, string? requestBody = null, bool isRetry = false)
    {
        try
        {
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri($"https://{ipAddress}{url}"),
                Content = new StringContent(requestBody ?? "")
            };

            var response = await httpClient!.SendAsync(request);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                // http 401 code
                Log.Information("Received Unauthorized response, restoring session login. Request: {Request}, Response: {Response}", JsonConvert.SerializeObject(response.RequestMessage, Newtonsoft.Json.Formatting.None), JsonConvert.SerializeObject(response, Newtonsoft.Json.Formatting.None));
                await ConnectRestInterface();
                return await TryRetrieveStringFromUrl(url, requestBody, isRetry: true);
            }

            return responseContent;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error retrieving data from REST API");
        }

        return null;
    }

    /// <summary>
    /// Works like TryRetrieveStringFromUrl, then deserializes the body to T. If that fails, it
    /// tries the reader's message model only to log its code and message, and returns null either
    /// way.
    /// </summary>
    private async Task<T?> TryRetrieveModelFromUrl<T>(string url, string? requestBody = null, bool isRetry = false)
        where T : ZebraCloudModel
    {
        // Declared outside the try so the body can be deserialized after it; the catch returns
        // early, so it is always assigned by then.
        string? responseContent;

        try
        {
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri($"https://{ipAddress}{url}"),
                Content = new StringContent(requestBody ?? "")
            };

            var response = await httpClient!.SendAsync(request);
            responseContent = await response.Content.ReadAsStringAsync();

            if (response.StatusCode.Equals(HttpStatusCode.Unauthorized) && !isRetry)
            {
                // http 401 code
                Log.Information("Received Unauthorized response, restoring session login. Request: {Request}, Response: {Response}", JsonConvert.SerializeObject(response.RequestMessage, Newtonsoft.Json.Formatting.None), JsonConvert.SerializeObject(response, Newtonsoft.Json.Formatting.None));
                await ConnectRestInterface();
                return await TryRetrieveModelFromUrl<T>(url, requestBody, isRetry: true);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error retrieving data from REST API");
            return null;
        }

        var result = DeserializeNoExcept<T>(responseContent);
        if (result is not null)
        {
            return result;
        }

        var errorResult = DeserializeNoExcept<ZebraCloudMessageModel>(responseContent);
        if (errorResult is not null)
        {
            Log.Warning("Received error message with code {Code} and message {Message}", errorResult.Code, errorResult.Message);
        }

        return null;
    }

    /// <summary>
    /// Turns every deserialization exception into null after logging it, so callers only check for
    /// null. Schema errors are logged with the target type; other errors, such as malformed text,
    /// are logged with the body.
    /// </summary>
    private static T? DeserializeNoExcept<T>(string? json) where T: class
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(json!) ; // Conversion to T?
        }
        catch (JsonSerializationException e)
        {
            Log.Warning(e, "Invalid JSON {Json} received for type {Type}", json, typeof(T).ToString());
            return null;
        }
        catch (Exception e)
        {
            Log.Warning(e, "JSON deserialize failed on body: {Body}", json);
            return null;
        }
    }

    /// <summary>
    /// Disposes the client, waits for the receiver task, then disposes the token source last, since
    /// that task holds one of its tokens.
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        httpClient?.Dispose();
        
        if(backgroundReceiverTask is not null)
        {
            await backgroundReceiverTask;
        }
        
        backgroundReceivingCancellationTokenSource?.Dispose();
    }

    /// <summary>
    /// Asks the reader through /cloud/os to fetch firmware for the requested version from the built
    /// URL. The reply is only logged and not returned, so callers cannot see whether the request
    /// was accepted.
    /// </summary>
    public async Task UpdateDeviceFirmware(UpdateDeviceFirmwareParameters updateDeviceFirmwareParameters)
    {
        var parameters = new ZebraCloudFirmwareUpdateModel
        {
            Url = $"ftps://device-fw-update.example/ZebraFxr/{updateDeviceFirmwareParameters.Version}",
            AuthenticationType = "NONE",
            Options = new FirmwareUpdateOptions
            {
                Username = "harmony",
                Password = "<FIRMWARE_SERVER_PASSWORD>"
            }
        };

        var result = await TrySendModelToUrl("/cloud/os", parameters);
        Log.Information("Send UpdateFirmware request with result: {Message}", result?.Message);
    }

    /// <summary>
    /// Raised in Connect with the firmware version read from /cloud/version.
    /// </summary>
    public event Action<string>? OnFirmwareVersionChanged;
}
