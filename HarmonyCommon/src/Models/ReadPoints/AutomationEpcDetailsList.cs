/*
 * Holds per-EPC read histories for one container pass and derives summary values by splitting each
 * history into time windows around the antenna. RelativeTimestamps are milliseconds from the
 * moment the container came in front of the antenna. The index helpers pick the positions that
 * fall before, in front of, or after the antenna, and the generic selectors apply those positions
 * to any parallel list, such as RSSI values or antenna ids. FromObservations builds the list from
 * raw observations, while the six-argument constructor also sets the window bounds and the
 * conveyor values used by CalculateExpectedSpeed.
 */
using HarmonyCommon.Models.ElectronicProductCode;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HarmonyCommon.Models.ReadPoints
{
    public class AutomationEpcDetailsList : List<AutomationEpcDetails>
    {
        /// <summary>
        /// Caches for MaxReadCount and MaxRssi; once set they are never cleared, even if entries or
        /// timing properties change later.
        /// </summary>
        private float? maxReadCount;
        private double? maxRssi;
        /// <summary>
        /// Overwritten on every MaxAntennaCount read, so it never acts as a cache.
        /// </summary>
        private float? maxAntennaCount;

        /// <summary>
        /// Stays zero when built by either shorter constructor, as do the other two fields below.
        /// </summary>
        private readonly double squaredConveyorSpeed;
        private double squaredDistanceToAntennaMeters;
        /// <summary>
        /// Millisecond offset at which CalculateExpectedSpeed crosses zero.
        /// </summary>
        private readonly int timeShift;

        public AutomationEpcDetailsList() : base()
        {
        }

        public AutomationEpcDetailsList(IEnumerable<AutomationEpcDetails> automationEpcDetails) : base(automationEpcDetails)
        {
        }

        public AutomationEpcDetailsList(
            IEnumerable<AutomationEpcDetails> automationEpcDetails,
            double containerPassedAntennaTimeMilliseconds,
            double? observationsPreAntennaTimeoutMilliseconds,
            double? observationsPostAntennaTimeoutMilliseconds,
            double? conveyorSpeedMeterPerSecond,
            bool? tunnelIsClosed) : base(automationEpcDetails)
        {
            ContainerPassedAntennaTimeMilliseconds = containerPassedAntennaTimeMilliseconds;
            ObservationsPreAntennaTimeoutMilliseconds = observationsPreAntennaTimeoutMilliseconds;
            ObservationsPostAntennaTimeoutMilliseconds = observationsPostAntennaTimeoutMilliseconds;
            ConveyorSpeedMeterPerSecond = conveyorSpeedMeterPerSecond;
            TunnelIsClosed = tunnelIsClosed;

            // Half the pass time truncated toward zero: 1001 ms gives 500. The ?? 0 cannot apply,
            // because the property was just set from a non-null argument.
            timeShift = (int)(ContainerPassedAntennaTimeMilliseconds / 2.0 ?? 0);

            // With no speed given, 0.5 m/s is used, giving 0.25.
            squaredConveyorSpeed = Math.Pow(ConveyorSpeedMeterPerSecond ?? 0.5, 2);
            squaredDistanceToAntennaMeters = 0.16;
        }

        /// <summary>
        /// Null for both shorter constructors, and so for every FromObservations result. Lifted
        /// comparisons against null are false, so the in-front, after and pre/post windows then
        /// select nothing.
        /// </summary>
        public double? ContainerPassedAntennaTimeMilliseconds { get; set; }
        public double? ObservationsPreAntennaTimeoutMilliseconds { get; set; }
        public double? ObservationsPostAntennaTimeoutMilliseconds { get; set; }
        public bool? TunnelIsClosed { get; set; }
        public double? ConveyorSpeedMeterPerSecond { get; set; }

        /// <summary>
        /// Counts entries, which from FromObservations means one per distinct EPC, not the number
        /// of individual reads.
        /// </summary>
        public int EpcReadCount => Count;

        public double? MaxRssi
        {
            get
            {
                if (maxRssi != null)
                {
                    return maxRssi;
                }

                // An RSSI value is kept when the timestamp at the same position lies in the
                // in-front window.
                var inFrontRssis = this.SelectMany(a => GetValuesInFrontOfAntenna(a.RelativeTimestamps, a.RssiValues));
                double[] inFrontRssiValues = inFrontRssis as double[] ?? inFrontRssis.ToArray(); 
                // With no in-front reads, null is returned uncached, so the scan repeats on every
                // get.
                if (!inFrontRssiValues.Any())
                {
                    return null;
                }

                // Example: timestamps [-5, 10, 40], RSSI [-60, -55, -50] and pass time 30 keep
                // only -55.
                maxRssi = inFrontRssiValues.Max();
                return maxRssi.Value;
            }
        }

        public float MaxReadCount
        {
            get
            {
                if (maxReadCount == null)
                {
                    // Largest per-entry count of in-front reads; entries with 3 and 5 such reads
                    // give 5. On an empty list, Enumerable.Max throws InvalidOperationException.
                    maxReadCount = this.Max(a => GetValuesInFrontOfAntenna(a.RelativeTimestamps, a.RssiValues).Count);
                }

                return (float)maxReadCount;
            }
        }

        public float MaxAntennaCount
        {
            get
            {
                // Counts distinct antenna ids across all entries within the pre/post window, so
                // two tags both read on antennas 1 and 2 give 2.
                maxAntennaCount = (float)this.SelectMany(a => GetValuesWithinPrePostTimeout(a.RelativeTimestamps, a.Antennas)).Distinct().Count();
                return (float)maxAntennaCount;
            }
        }

        private List<int> GetIndicesWithinPrePostTimeout(IEnumerable<double> timestamps)
        {
            var pairs = timestamps.Select((t, i) => new { t, i });
            // Both bounds are open. With pre 100, pass 30 and post 50, timestamps -99 through 79
            // qualify, but -100 and 80 do not. A null pre or post timeout removes that bound.
            var relevantIndices = pairs.Where(v => v.t > (-ObservationsPreAntennaTimeoutMilliseconds ?? double.NegativeInfinity) && v.t < (ContainerPassedAntennaTimeMilliseconds + (ObservationsPostAntennaTimeoutMilliseconds ?? double.PositiveInfinity)));
            return relevantIndices.Select(v => v.i).ToList();
        }

        private List<int> GetIndicesBeforeAntenna(IEnumerable<double> timestamps)
        {
            var pairs = timestamps.Select((t, i) => new { t, i });
            // Only strictly negative timestamps; t = 0 belongs to the in-front window instead.
            var relevantIndices = pairs.Where(v => v.t < 0 && v.t > (-ObservationsPreAntennaTimeoutMilliseconds ?? double.NegativeInfinity));
            return relevantIndices.Select(v => v.i).ToList();
        }

        private List<int> GetIndicesAfterAntenna(IEnumerable<double> timestamps)
        {
            var pairs = timestamps.Select((t, i) => new { t, i });
            // Strictly after the pass time, so a read exactly at the pass time stays in front.
            var relevantIndices = pairs.Where(v => v.t > ContainerPassedAntennaTimeMilliseconds && v.t < (ContainerPassedAntennaTimeMilliseconds + (ObservationsPostAntennaTimeoutMilliseconds ?? double.PositiveInfinity)));
            return relevantIndices.Select(v => v.i).ToList();
        }

        private List<int> GetIndicesInFrontOfAntenna(IEnumerable<double> timestamps)
        {
            var pairs = timestamps.Select((t, i) => new { t, i });
            // Inclusive at both ends, so 0 and the pass time itself count as in front.
            var relevantIndices = pairs.Where(v => v.t >= 0 && v.t <= ContainerPassedAntennaTimeMilliseconds);
            return relevantIndices.Select(v => v.i).ToList();
        }

        public List<T> GetValuesWithinPrePostTimeout<T>(IList<double> timestamps, IEnumerable<T> values)
        {
            List<int> relevantIndices = GetIndicesWithinPrePostTimeout(timestamps);
            // Values are matched to timestamps by position, and their order is kept. Values beyond
            // the timestamp count are never selected.
            return values.Where((v, i) => relevantIndices.Contains(i)).ToList();
        }

        public List<T> GetValuesInFrontOfAntenna<T>(IList<double> timestamps, IEnumerable<T> values)
        {
            List<int> relevantIndices = GetIndicesInFrontOfAntenna(timestamps);
            return values.Where((v, i) => relevantIndices.Contains(i)).ToList();
        }

        public List<T> GetValuesNotInFrontOfAntenna<T>(IList<double> timestamps, IEnumerable<T> values)
        {
            // Before and after windows joined; in-front reads and reads beyond the timeouts are
            // both excluded, so this is not the complement of GetValuesInFrontOfAntenna.
            var relevantIndices = GetIndicesBeforeAntenna(timestamps).Concat(GetIndicesAfterAntenna(timestamps));
            return values.Where((v, i) => relevantIndices.Contains(i)).ToList();
        }

        public List<T> GetValuesBeforeAntenna<T>(IList<double> timestamps, IEnumerable<T> values)
        {
            List<int> relevantIndices = GetIndicesBeforeAntenna(timestamps);
            return values.Where((v, i) => relevantIndices.Contains(i)).ToList();
        }

        public List<T> GetValuesAfterAntenna<T>(IList<double> timestamps, IEnumerable<T> values)
        {
            List<int> relevantIndices = GetIndicesAfterAntenna(timestamps);
            return values.Where((v, i) => relevantIndices.Contains(i)).ToList();
        }

        public static AutomationEpcDetailsList FromObservations(IReadOnlyCollection<ReadPointObservation> observations, DateTime containerInFrontOfAntennaStart)
        {
            // Null input yields null, while an empty collection yields an empty list.
            if (observations == null)
            {
                return null;
            }

            if (!observations.Any())
            {
                return new AutomationEpcDetailsList();
            }

            // Each entry's lists hold one element per observation of that EPC, all in the same
            // order, so positions line up across lists.
            var epcDetails = observations.GroupBy(o => o.Epc).Select(g =>
            {
                // A tick is 100 ns, so dividing by 10000.0 gives fractional milliseconds: 25000
                // ticks becomes 2.5. A missing Timestamp becomes DateTime.MinValue and lands far
                // before the start.
                var relativeTimestamps = g.Select(r => (r.Timestamp.GetValueOrDefault() - containerInFrontOfAntennaStart).Ticks / 10000.0).ToList();
                // Missing antenna and RSSI values become 0 rather than being dropped, keeping the
                // lists aligned with the timestamps.
                var antennas = g.Select(r => r.Antenna.GetValueOrDefault()).ToList();
                var rssis = g.Select(r => (double)r.Rssi.GetValueOrDefault()).ToList();
                var speeds = g.Select(r => r.Speed).ToList();
                var frequencies = g.Select(r => r.Frequency).ToList();
                var phases = g.Select(r => r.Phase).ToList();
                // Integer division truncates here, so 25000 ticks gives 2 rather than 2.5; a
                // missing SpeedTimestamp stays null.
                var speedRelativeTimestamps = g.Select(r => r.SpeedTimestamp != null
                    ? ((r.SpeedTimestamp - containerInFrontOfAntennaStart).Value.Ticks / 10000)
                    : new double?()).ToList();
                return new AutomationEpcDetails
                {
                    Epc = g.Key,
                    RelativeTimestamps = relativeTimestamps,
                    RssiValues = rssis,
                    Antennas = antennas,
                    Speeds = speeds,
                    SpeedRelativeTimestamps = speedRelativeTimestamps,
                    Frequencies = frequencies,
                    Phases = phases
                };
            });

            // The base List constructor enumerates the lazy group query once, and the result
            // carries no timing properties.
            return new AutomationEpcDetailsList(epcDetails);
        }

        public double? CalculateExpectedSpeed(double t)
        {
            // With x = (t - timeShift) in seconds, v² = squaredConveyorSpeed and d² =
            // squaredDistanceToAntennaMeters, this returns -x·v²/√(d² + x²v²). The result is
            // positive before timeShift, zero at it and negative after. Example: v² 0.25,
            // timeShift 500, t 0 gives 0.125/√0.2225 ≈ 0.265.
            return -1 * (t - timeShift) / 1000.0
                * squaredConveyorSpeed / Math.Sqrt(squaredDistanceToAntennaMeters
                + Math.Pow((t - timeShift) / 1000.0, 2) * squaredConveyorSpeed);
        }
    }
}
