/*
 * Groups the target tag identifiers, the passwords and one optional parameter object per access
 * operation (read, write, kill, authenticate), with no logic of its own.
 */
using HarmonyCommon.Models.ElectronicProductCode;
using MongoDB.Bson.Serialization.Attributes;
using MessagePack;

namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    public class RfidAccessParameters
    {
        public Epc TargetEpc { get; set; }
        public Tid TargetTid { get; set; }
        public RfidReadParameters Read { get; set; }
        public RfidWriteParameters Write { get; set; }
        public RfidKillParameters Kill { get; set; }
        /// <summary>
        /// Both passwords are plain strings, and this class applies no format check to them.
        /// </summary>
        public string AccessPassword { get; set; }
        public string KillPassword { get; set; }
        public RfidAuthenticateParameters Authenticate { get; set; }
    }
}
