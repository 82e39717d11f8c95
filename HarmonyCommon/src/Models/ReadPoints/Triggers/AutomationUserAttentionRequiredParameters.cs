using HarmonyCommon.Models.ElectronicProductCode;

namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    /// <summary>
    /// An <c>ReadPointTrigger.Type = ReadPointTriggerType.AutomationUserAttentionRequired</c>'s AdditionalParameters.
    /// </summary>
    public class AutomationUserAttentionRequiredParameters
    {
        /// <summary>
        /// Whether or not to turn on the Attention LED
        /// </summary>
        public bool Enable { get; set; }
        /// <summary>
        /// Whether or not to blink the Attention LED. If this is true, but <c>Enable</c> is false, then this will have no effect.
        /// </summary>
        public bool Blink { get; set; }
    }
}
