/*
 * Carries one non-nullable expiration moment, which is DateTime.MinValue when unset.
 */
using System;

namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    public class StreamParameters
    {
        public DateTime Expiration { get; set; }
    }
}
