namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    /// <summary>
    /// The version is carried as free text.
    /// </summary>
    public class UpdateDeviceFirmwareParameters
    {
        /// <summary>
        /// The version to upgrade or rollback to
        /// </summary>
        public string Version { get; set; }
    }
}
