using HarmonyApp.Platforms.Android.Peripherals.ZebraDataWedge;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using Serilog;

namespace HarmonyApp.Platforms.Android.ConnectionManagers;

public class AndroidZebraDataWedgeConnectionManager : IConnectionManager
{
    private static readonly ILogger Log = Serilog.Log.ForContext<AndroidZebraDataWedgeConnectionManager>();

    /// <summary>
    /// Return a list of all peripheral groups the service currently knows about in the "native" environment.
    /// </summary>
    public List<PeripheralGroup> ListPeripheralGroups()
    {
        // The list is empty on any device whose brand is not exactly "Zebra", so callers must cope
        // with no groups.
        List<PeripheralGroup> returnValue = new();
        var brand = DeviceInformation.Brand;
        Log.Information("AndroidZebraBarcodeScannerConnectionManager for brand {Brand}", brand);
        // Ordinal, case-sensitive match: "zebra" or "ZEBRA" would not offer the scanner group.
        if (brand.Equals("Zebra", StringComparison.InvariantCulture))
            returnValue.Add(new PeripheralGroup("Zebra DataWedge Barcode", null, 100, default)
            {
                Peripherals = new List<Peripheral>
                {
                    new()
                    {
                        // Only the service type is set here; the peripheral instance is created
                        // elsewhere from this type.
                        PeripheralType = typeof(ZebraDataWedgePeripheralService)
                    }
                }
            });

        return returnValue;
    }

    /// <summary>
    /// Subscribe to event raised when a peripheral group might have gone away (OnDetached) or might have
    /// become available (OnAttached).
    /// </summary>
    public event Action<PeripheralGroup> OnDetached = _ =>
    {
    };

    /// <summary>
    /// Both events start with an empty handler so raising them never needs a null check; this
    /// manager never raises them itself.
    /// </summary>
    public event Action<PeripheralGroup> OnAttached = _ =>
    {
    };
}
