/*
 * Builds and carries features for one EPC read within one container. The MlData constructor takes
 * an EPC's raw read history and uses the container's AutomationEpcDetailsList to split timestamps,
 * RSSI and speed into windows: before, in front of, after and not in front of the antenna, or
 * within the pre/post timeout. RSSI and speed series are filled only when the matching flag is
 * set, and the list is kept for later expected-speed lookups. MlInput is a flat row of float
 * features plus a Stray flag, and MlOutput holds a score and a boolean label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyCommon.Models.ReadPoints;

namespace HarmonyCommon.Models.Automation;

public class MlData
{
    public string? Epc { get; set; }
    public string? ContainerId { get; set; }

    public double[] RelativeTimestampsBeforeAntenna { get; set; }
    public double[] RelativeTimestampsAfterAntenna { get; set; }
    public double[] RelativeTimestampsInFrontOfAntenna { get; set; }
    public double[] RelativeTimestampsNotInFrontOfAntenna { get; set; }
    public double[] RelativeTimestamps { get; set; }

    /// <summary>
    /// These tests read only the timestamp arrays, which the constructor always assigns, so they
    /// work whether or not RSSI data was requested.
    /// </summary>
    public bool EpcHasBeenReadBeforeAntenna => RelativeTimestampsBeforeAntenna.Any();
    public bool EpcHasBeenReadInFrontOfAntenna => RelativeTimestampsInFrontOfAntenna.Any();
    public bool EpcHasBeenReadAfterAntenna => RelativeTimestampsAfterAntenna.Any();
    /// <summary>
    /// Derived from the before and after windows, not from RelativeTimestampsNotInFrontOfAntenna.
    /// </summary>
    public bool EpcHasBeenReadNotInFrontOfAntenna => EpcHasBeenReadBeforeAntenna || EpcHasBeenReadAfterAntenna;

    /// <summary>
    /// These stay unassigned, and so null, unless the constructor ran with rssiDataRequired set.
    /// </summary>
    public double[] RssiValuesMicroWattBeforeAntenna { get; set; }
    public double[] RssiValuesMicroWattAfterAntenna { get; set; }
    public double[] RssiValuesMicroWattInFrontOfAntenna { get; set; }
    public double[] RssiMicroWattNotInFrontOfAntenna { get; set; }
    public double[] RssiValuesMicroWatt { get; set; }

    public int[]? Antennas { get; set; }

    /// <summary>
    /// Filled only when speedDataIsRequired is set. ExpectedSpeedValues also needs at least one
    /// speed sample to survive filtering.
    /// </summary>
    public double[]? SpeedRelativeTimestamps { get; set; }
    public double[]? SpeedValues { get; set; }
    public double?[]? ExpectedSpeedValues { get; set; }
    public AutomationEpcDetailsList AutomationEpcDetailsList { get; set; }

    public MlData(AutomationEpcDetails epcDetails, AutomationEpcDetailsList currentContainerEpcDetailsList, string containerId, bool speedDataIsRequired, bool rssiDataRequired)
    {
        AutomationEpcDetailsList = currentContainerEpcDetailsList;
        // RSSI arrives in dBm and is converted to microwatts before any windowing, so every RSSI
        // array holds microwatt values.
        var (epc, relativeTimestamps, rssiValues) = (epcDetails.Epc.Hexadecimal, epcDetails.RelativeTimestamps, epcDetails.RssiValues.Select(DbmToMicroWatt).ToArray());

        Epc = epc;
        ContainerId = containerId;
        // Every helper call passes the read timestamps first and the series to split second, so
        // timestamps, RSSI values, antennas and speeds are all split against the same read
        // timestamps.
        RelativeTimestampsBeforeAntenna = currentContainerEpcDetailsList.GetValuesBeforeAntenna(relativeTimestamps, relativeTimestamps).ToArray();
        RelativeTimestampsAfterAntenna = currentContainerEpcDetailsList.GetValuesAfterAntenna(relativeTimestamps, relativeTimestamps).ToArray();
        RelativeTimestampsInFrontOfAntenna = currentContainerEpcDetailsList.GetValuesInFrontOfAntenna(relativeTimestamps, relativeTimestamps).ToArray();
        RelativeTimestampsNotInFrontOfAntenna = currentContainerEpcDetailsList.GetValuesNotInFrontOfAntenna(relativeTimestamps, relativeTimestamps).ToArray();
        RelativeTimestamps = currentContainerEpcDetailsList.GetValuesWithinPrePostTimeout(relativeTimestamps, relativeTimestamps).ToArray();
        // Antennas use the same pre/post timeout call as RelativeTimestamps above.
        Antennas = currentContainerEpcDetailsList.GetValuesWithinPrePostTimeout(relativeTimestamps, epcDetails.Antennas).ToArray();
        if (rssiDataRequired) { ProcessRssiData(currentContainerEpcDetailsList, relativeTimestamps, rssiValues); }
        if (speedDataIsRequired) { ProcessSpeedData(epcDetails, currentContainerEpcDetailsList, relativeTimestamps); }
    }

    private void ProcessRssiData(AutomationEpcDetailsList currentContainerEpcDetailsList, List<double> relativeTimestamps, double[] rssiValuesMicroWatt)
    {
        RssiValuesMicroWattBeforeAntenna = currentContainerEpcDetailsList.GetValuesBeforeAntenna(relativeTimestamps, rssiValuesMicroWatt).ToArray();
        RssiValuesMicroWattInFrontOfAntenna = currentContainerEpcDetailsList.GetValuesInFrontOfAntenna(relativeTimestamps, rssiValuesMicroWatt).ToArray();
        RssiValuesMicroWattAfterAntenna = currentContainerEpcDetailsList.GetValuesAfterAntenna(relativeTimestamps, rssiValuesMicroWatt).ToArray();
        RssiMicroWattNotInFrontOfAntenna = currentContainerEpcDetailsList.GetValuesNotInFrontOfAntenna(relativeTimestamps, rssiValuesMicroWatt).ToArray();
        RssiValuesMicroWatt = currentContainerEpcDetailsList.GetValuesWithinPrePostTimeout(relativeTimestamps, rssiValuesMicroWatt).ToArray();
    }

    private void ProcessSpeedData(AutomationEpcDetails epcDetails, AutomationEpcDetailsList currentContainerEpcDetailsList, List<double> relativeTimestamps)
    {
        var speedRelativeTimestamps = currentContainerEpcDetailsList.GetValuesWithinPrePostTimeout(relativeTimestamps, epcDetails.SpeedRelativeTimestamps).ToArray();
        var speeds = currentContainerEpcDetailsList.GetValuesWithinPrePostTimeout(relativeTimestamps, epcDetails.Speeds).ToArray();

        // Speeds at or above twice the conveyor speed are dropped as noise. With no conveyor
        // speed, the 0.5 m/s default gives a cutoff of 1.0, and a 0.8 m/s conveyor gives 1.6.
        var speedMeterPerSecondNoiseThreshold = (currentContainerEpcDetailsList.ConveyorSpeedMeterPerSecond ?? .5) * 2;
        // Speeds are paired with timestamps by position, so the filtered timestamp array must be
        // at least as long as the speed array. Pairs with a null speed, a null timestamp or an
        // over-threshold magnitude are dropped.
        var speedsWhereRelativeTimestampIsNotNull = speeds
            .Select((speed, index) => new { Speed = speed, Timestamp = speedRelativeTimestamps[index] })
            .Where(x => x.Speed != null && x.Timestamp != null && Math.Abs(x.Speed.Value) < speedMeterPerSecondNoiseThreshold)
            .ToArray();

        // Both arrays come from the same surviving pairs, so they keep the same length and order.
        SpeedRelativeTimestamps = speedsWhereRelativeTimestampIsNotNull.Select(x => x.Timestamp).Where(t => t != null).Select(t => t!.Value).ToArray();
        SpeedValues = speedsWhereRelativeTimestampIsNotNull.Select(x => x.Speed).Where(s => s != null).Select(s => s!.Value).ToArray();

        // With no surviving samples, ExpectedSpeedValues stays null rather than empty.
        if (SpeedRelativeTimestamps.Any())
        {
            // CalculateExpectedSpeed on the stored list gives one nullable expected speed per kept
            // timestamp.
            ExpectedSpeedValues = SpeedRelativeTimestamps.Select(AutomationEpcDetailsList.CalculateExpectedSpeed).ToArray();
        }
    }
    /// <summary>
    /// dBm converts to milliwatts as 10^(dBm/10), and multiplying by 1000 gives microwatts, so -30
    /// dBm is 0.001 mW, or 1 µW.
    /// </summary>
    private static double DbmToMicroWatt(double dBm) => Math.Pow(10, dBm / 10) * 1000;
}

public class MlInput
{
    public required string Epc { get; set; }
    public required string ContainerId { get; set; }
    public float EpcReadCountForContainer { get; set; }
    public float MaxRssi { get; set; }
    public float MaxRssiInFrontOfAntenna { get; set; }
    public float MaxRssiRelative { get; set; }
    public float RssiVariance { get; set; }
    public float MaxRssiVarianceAcrossAntennas { get; set; }
    public float AvgRssiVarianceAcrossAntennas { get; set; }
    public float AvgMaxRelativeRssiAcrossAntennas { get; set; }
    public float SumRelativeRssiValuesAcrossAntennas { get; set; }
    public float AvgRssiPostInFrontRatio { get; set; }
    public float AvgRssiPreInFrontRatio { get; set; }
    public float ReadCountPostInFrontRatio { get; set; }
    public float ReadCountPreInFrontRatio { get; set; }
    public float ReadCountInFrontOfAntenna { get; set; }
    public float ReadCountNotInFrontOfAntenna { get; set; }
    public float ReadRateInFrontOfAntenna { get; set; }
    public float ReadRateRelationInFrontOfAntenna { get; set; }
    public float RssiRelationInFrontOfAntenna { get; set; }
    public float ReadCountRelative { get; set; }
    public float SpeedSumSquaredError { get; set; }
    public float SpeedSumAbsoluteError { get; set; }
    public float SpeedMeanSquaredError { get; set; }
    public float SpeedMeanAbsoluteError { get; set; }
    public float SpeedVariance { get; set; }
    public float MedianRelativeTimestampScaled { get; set; }
    public float MaxRssiRelativeTimestampScaled { get; set; }
    public float AntennaEntropy { get; set; }
    public float UniqueAntennaCountRelative { get; set; }
    public bool Stray { get; set; }
}

public class MlOutput
{
    public float Score { get; set; }
    public bool PredictedLabel { get; set; }
}
