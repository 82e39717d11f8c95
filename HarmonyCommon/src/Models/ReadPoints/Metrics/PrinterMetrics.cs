/*
 * Reuses every member of PrinterStateParameters under a metrics name, adding no members of its
 * own.
 */
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints.Actions;
using MongoDB.Bson.Serialization.Attributes;
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using HarmonyCommon.Helpers;

namespace HarmonyCommon.Models.ReadPoints.Metrics
{
    public class PrinterMetrics : PrinterStateParameters
    {
    }
}
