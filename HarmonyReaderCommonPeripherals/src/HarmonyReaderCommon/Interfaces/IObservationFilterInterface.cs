/*
 * Takes lists of observations in and builds an RFID summary for a trigger id over a start and stop
 * time.
 */
using HarmonyCommon.Models.ReadPoints;

namespace HarmonyReaderCommon.Interfaces;

public interface IObservationFilterInterface
{
    public void AddObservations(List<ReadPointObservation> observations);
    public void CreateRfidSummary(DateTime start, DateTime stop, string triggerId);
}
