/*
 * Turns the peripheral list from settings into PeripheralGroup entries, each an Ethernet group
 * with one Peripheral that names a service type and its TCP or WebSocket transport parameters. The
 * constructor builds the first list from the current settings and subscribes to OnNewSettings.
 * Each later settings update rebuilds the list and compares it with the stored one. It raises
 * OnDetached for groups that are gone, then OnAttached for new ones, and finally stores the new
 * list. ListPeripheralGroups returns whichever list is stored at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Peripherals.Chainway;
using HarmonyReaderCommon.Peripherals.Impinj;
using HarmonyReaderCommon.Peripherals.Jadak;
using HarmonyReaderCommon.Peripherals.Kathrein;
using HarmonyReaderCommon.Peripherals.Keyence;
using HarmonyReaderCommon.Peripherals.SoltaLinFr;
using HarmonyReaderCommon.Peripherals.SoltaLinSampo;
using HarmonyReaderCommon.Peripherals.Obrovan;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using HarmonyReaderCommon.Peripherals.Zebra.FsBarcode;
using HarmonyReaderCommon.Peripherals.Zebra.FxRfid;
using HarmonyReaderCommon.Peripherals.Zebra.FxrRfid;
using HarmonyReaderCommon.Transport;
using Serilog;

namespace HarmonyReaderCommon.ConnectionManagers;

public class SettingsConnectionManager : IConnectionManager
{
    /// <summary>
    /// Raised only from the settings update handler; the initial list built in the constructor
    /// raises neither event.
    /// </summary>
    public event Action<PeripheralGroup> OnDetached;
    public event Action<PeripheralGroup> OnAttached;
    
    /// <summary>
    /// Replaced as a whole on each settings update rather than edited in place.
    /// </summary>
    private List<PeripheralGroup> currentPeripheralGroups;
    public SettingsConnectionManager(ISettingsInterface settings)
    {
        settings.OnNewSettings += SettingsOnOnNewSettings;
        // A null Settings object yields an empty starting list rather than an exception.
        currentPeripheralGroups = SettingsToPeripheralGroups(settings.Settings?.Peripherals);
    }

    /// <summary>
    /// Returns an empty list for null input. Entries that are filtered out or of an unhandled type
    /// are dropped, so the result can be shorter than the input.
    /// </summary>
    private List<PeripheralGroup> SettingsToPeripheralGroups(List<SettingsPeripheral> settingsPeripherals)
    {
        var peripheralGroups = new List<PeripheralGroup>();
        
        if (settingsPeripherals == null) return peripheralGroups;
        
        foreach (var settingsPeripheral in settingsPeripherals)
        {
            var inputPort = settingsPeripheral.Port;
            var inputAddress = settingsPeripheral.IpAddress;
            
            Type peripheralService;
            ITransportParameters transportParameters;
            
            // The id is only the type's name, so two entries of the same type produce groups with
            // the same id.
            var uniqueId = $"{settingsPeripheral.PeripheralType}";

            // When HardwareInformation.App is false, these six types are skipped without a log
            // entry. The Impinj transition types, Kathrein, Keyence, ZebraFs, Chainway and Obrovan
            // still go through.
            if (!HardwareInformation.App &&
                settingsPeripheral.PeripheralType is PeripheralType.Impinj
                    or PeripheralType.Zebra or PeripheralType.ZebraFxr
                    or PeripheralType.SoltaLin or PeripheralType.SoltaLinFr or PeripheralType.Jadak)
                continue;
            
            switch (settingsPeripheral.PeripheralType)
            {
                case PeripheralType.Impinj:
                    peripheralService = typeof(ImpinjPeripheralService);
                    // The ??= writes the default back into inputPort, so the group description
                    // built below shows the port actually used rather than an empty value.
                    var impinjPort = inputPort ??= 5084;
                    transportParameters = new EthernetTcpTransportParameters()
                    {
                        Address = inputAddress,
                        Port = impinjPort
                    };
                    break;

                case PeripheralType.ImpinjTransitionSales:
                    peripheralService = typeof(ImpinjTransitionSalesPeripheralService);
                    var transitionSalesPort = inputPort ??= 5084;
                    transportParameters = new EthernetTcpTransportParameters()
                    {
                        Address = inputAddress,
                        Port = transitionSalesPort
                    };
                    break;

                case PeripheralType.ImpinjTransitionStock:
                    peripheralService = typeof(ImpinjTransitionStockPeripheralService);
                    var transitionStockPort = inputPort ??= 5084;
                    transportParameters = new EthernetTcpTransportParameters()
                    {
                        Address = inputAddress,
                        Port = transitionStockPort
                    };
                    break;
                case PeripheralType.Zebra:
                    peripheralService = typeof(ZebraFxPeripheralService);
                    var zebraFxPort = inputPort ??= 5084;
                    transportParameters = new EthernetTcpTransportParameters()
                    {
                        Address = inputAddress,
                        Port = zebraFxPort
                    };
                    break;

                case PeripheralType.SoltaLin:
                    peripheralService = typeof(SoltaLinSampoPeripheralService);
                    // The SoltaLin types default to 4333, not the 5084 shared by the Impinj,
                    // Zebra FX and Jadak types.
                    const int soltaLinSampoDefaultPort = 4333;
                    var soltaLinSampoPort = inputPort ??= soltaLinSampoDefaultPort;
                    transportParameters = new EthernetTcpTransportParameters
                    {
                        Address = inputAddress,
                        Port = soltaLinSampoPort
                    };
                    break;
                case PeripheralType.SoltaLinFr:
                    peripheralService = typeof(SoltaLinFrPeripheralService);
                    var soltaLinFrPort = inputPort ??= 4333;
                    transportParameters = new EthernetTcpTransportParameters()
                    {
                        Address = inputAddress,
                        Port = soltaLinFrPort
                    };
                    break;
                case PeripheralType.Jadak:
                    peripheralService = typeof(JadakPeripheralService);
                    var jadakPort = inputPort ??= 5084;
                    transportParameters = new EthernetTcpTransportParameters()
                    {
                        Address = inputAddress,
                        Port = jadakPort
                    };
                    break;
                case PeripheralType.Kathrein:
                    peripheralService = typeof(KathreinPeripheralService);
                    const int kathreinDefaultPort = 4007;
                    // For example, a Kathrein entry with no port sets inputPort to 4007, and its
                    // description reads "<address> @ 4007".
                    var kathreinPort = inputPort ??= kathreinDefaultPort;
                    transportParameters = new EthernetTcpTransportParameters()
                    {
                        Address = inputAddress,
                        Port = kathreinPort
                    };
                    break;
                case PeripheralType.KeyenceBl:
                    peripheralService = typeof(KeyenceBlPeripheralService);
                    var keyencePort = inputPort ??= 9004;
                    transportParameters = new EthernetTcpTransportParameters()
                    {
                        Address = inputAddress,
                        Port = keyencePort
                    };
                    break;
                case PeripheralType.ZebraFs:
                    peripheralService = typeof(ZebraFsPeripheralService);
                    var zebraFsPort = inputPort ??= 107;
                    transportParameters = new EthernetTcpTransportParameters()
                    {
                        Address = inputAddress,
                        Port = zebraFsPort
                    };
                    break;
                case PeripheralType.Chainway:
                    peripheralService = typeof(ChainwayPeripheralService);
                    var chainwayPort = inputPort ??= 9160;
                    transportParameters = new EthernetTcpTransportParameters()
                    {
                        Address = inputAddress,
                        Port = chainwayPort
                    };
                    break;
                case PeripheralType.ZebraFxr:
                    peripheralService = typeof(ZebraIotConnectorPeripheralService);
                    var zebraFxrPort = inputPort ??= 443;
                    // ZebraFxr is the only case with Secure set to true, defaulting to port 443
                    // with the "ws" postfix. Like every other case, its group is still created
                    // with the Ethernet connection type.
                    transportParameters = new WebSocketTransportParameters()
                    {
                        Address = inputAddress,
                        Port = zebraFxrPort,
                        Secure = true,
                        PostFix = "ws"
                    };
                    break;
                case PeripheralType.ObrovanIdPos2:
                    peripheralService = typeof(ObrovanIdPos2PeripheralService);
                    // Obrovan uses a plain WebSocket on 10921 and sends a newline with every
                    // message.
                    var obrovanPort = inputPort ??= 10921;
                    transportParameters = new WebSocketTransportParameters()
                    {
                        Address = inputAddress,
                        Port = obrovanPort,
                        Secure = false,
                        IncludeNewlineOnMessage = true
                    };
                    break;
                default:
                    // Unhandled types are logged and skipped, unlike the entries filtered out
                    // earlier, which are skipped silently.
                    Log.Warning("Peripheral type {PeripheralType} is not supported", settingsPeripheral.PeripheralType);
                    continue;
            }
            
            // The description uses inputPort after any default was written into it, so it never
            // shows a blank port for the handled types.
            var peripheralGroup = new PeripheralGroup(uniqueId, $"{inputAddress} @ {inputPort}", 200, PeripheralConnectionTypeEnum.Ethernet)
            {
                Peripherals = new List<Peripheral>
                {
                    new()
                    {
                        PeripheralType = peripheralService,
                        TransportParameters = transportParameters,
                    }
                }
            };
            peripheralGroups.Add(peripheralGroup);
        }
        
        return peripheralGroups;
    }

    private void SettingsOnOnNewSettings(SettingsRoot settingsRoot)
    {
        // A null settings root yields an empty list, which detaches every current group and
        // attaches nothing.
        var newPeripheralGroups = SettingsToPeripheralGroups(settingsRoot?.Peripherals);

        // Both queries are lazy and use List.Contains, so membership depends on PeripheralGroup's
        // equality and is only evaluated while the loops below run. They must finish before
        // currentPeripheralGroups is replaced; otherwise both would compare against the new list
        // and yield nothing.
        var peripheralGroupsToDetach = currentPeripheralGroups.Where(c => !newPeripheralGroups.Contains(c));
        var peripheralGroupsToAttach = newPeripheralGroups.Where(c => !currentPeripheralGroups.Contains(c));

        // Detaches are raised before attaches, so an entry whose settings changed enough to no
        // longer compare equal is removed before its replacement is added.
        foreach (var peripheralGroup in peripheralGroupsToDetach)
        {
            OnDetached?.Invoke(peripheralGroup);
        }

        foreach (var peripheralGroup in peripheralGroupsToAttach)
        {
            OnAttached?.Invoke(peripheralGroup);
        }

        // Stored last, so handlers of either event still get the old list from
        // ListPeripheralGroups.
        currentPeripheralGroups = newPeripheralGroups;
    }

    public List<PeripheralGroup> ListPeripheralGroups()
    {
        // Returns the stored list itself, not a copy. A caller that keeps it still holds the old
        // list after the next update, because updates replace the field instead of editing the
        // list.
        return currentPeripheralGroups;
    }
}
