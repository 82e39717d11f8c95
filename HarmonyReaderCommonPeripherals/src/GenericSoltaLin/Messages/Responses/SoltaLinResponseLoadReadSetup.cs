/*
 * Decodes the reply to a load-read-setup command. Its payload opens with a 4-byte setup-flags mask
 * and then packs one value for each set flag. For every flag found in the mask, the constructor
 * asks GetOffset where that value lies, then reads and stores it; absent flags leave their
 * property null. GetOffset sizes each preceding value from
 * SoltaLinCommandLoadReadSetup.SetupFlagsLength, so that table must match the reply layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses
{
    public class SoltaLinResponseLoadReadSetup : SoltaLinMessage
    {
        public SoltaLinResponseLoadReadSetup(byte status, List<byte> payload) : base(status)
        {
            // On a non-zero status nothing is parsed and every property, including AntennaMask,
            // stays null.
            if (status == 0)
            {
                // The mask is read as a host-order 32-bit integer. The checks below may run in any
                // order, because each offset is computed from the whole mask and not from a
                // running index.
                var setupFlags = (SetupFlagsEnum) BitConverter.ToInt32(payload.GetRange(0, 4).ToArray(), 0);
                if (setupFlags.HasFlag(SetupFlagsEnum.LinkFrequency))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.LinkFrequency);
                    this.LinkFrequency = BitConverter.ToInt32(payload.GetRange(offset, 4).ToArray(), 0);
                }

                if (setupFlags.HasFlag(SetupFlagsEnum.RxDecoding))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.RxDecoding);
                    var rawValue = payload[offset];
                    // Enum bytes are cast without a range check, so an unknown byte keeps its
                    // numeric value.
                    this.RxDecoding = (RxDecodingEnum) rawValue;
                }

                if (setupFlags.HasFlag(SetupFlagsEnum.TxLevel))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.TxLevel);
                    // The stored level is 27 minus the raw byte, so raw 0 gives 27 and raw 7 gives
                    // 20.
                    this.TxLevel = 27 - payload[offset];
                }

                if (setupFlags.HasFlag(SetupFlagsEnum.TxModulation))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.TxModulation);
                    var rawValue = payload[offset];
                    this.TxModulation = (TxModulationEnum) rawValue;
                }

                if (setupFlags.HasFlag(SetupFlagsEnum.Region))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.Region);
                    var rawValue = payload[offset];
                    this.Region = (SoltaLinRegionEnum) rawValue;
                }

                if (setupFlags.HasFlag(SetupFlagsEnum.InventoryQ))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.InventoryQ);
                    this.InventoryQ = payload[offset];
                }

                if (setupFlags.HasFlag(SetupFlagsEnum.InventorySession))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.InventorySession);
                    this.Session = payload[offset];
                }

                if (setupFlags.HasFlag(SetupFlagsEnum.InventoryRounds))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.InventoryRounds);
                    this.NumberOfInventoryRounds = payload[offset];
                }

                if (setupFlags.HasFlag(SetupFlagsEnum.AntennaMask))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.AntennaMask);
                    var antennas = new List<int>();
                    var rawValue = payload[offset];
                    // The low four bits select antennas by zero-based index; raw 0x05 gives [0,
                    // 2], and bits above bit 3 are ignored.
                    var mask = 1;
                    for (var i = 0; i < 4; i++)
                    {
                        if ((rawValue & mask) > 0)
                            antennas.Add(i);
                        mask <<= 1;
                    }

                    this.AntennaMask = antennas;
                }

                if (setupFlags.HasFlag(SetupFlagsEnum.SingleScanTimeout))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.SingleScanTimeout);
                    // Both timeouts are signed 16-bit host-order values widened to int.
                    this.SingleScanTimeout = BitConverter.ToInt16(payload.GetRange(offset, 2).ToArray(), 0);
                }
                
                if (setupFlags.HasFlag(SetupFlagsEnum.InventoryTimeout))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.InventoryTimeout);
                    this.InventoryTimeout = BitConverter.ToInt16(payload.GetRange(offset, 2).ToArray(), 0);
                }
                
                if (setupFlags.HasFlag(SetupFlagsEnum.SelectedAntenna))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.SelectedAntenna);
                    this.SelectedAntenna = payload[offset];
                }
                
                if (setupFlags.HasFlag(SetupFlagsEnum.OperationFlags))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.OperationFlags);
                    // OperationFlags keeps the raw 32-bit value undecoded.
                    this.OperationFlags = BitConverter.ToInt32(payload.GetRange(offset, 4).ToArray(), 0);
                }
                
                if (setupFlags.HasFlag(SetupFlagsEnum.InventoryTarget))
                {
                    var offset = GetOffset(setupFlags, SetupFlagsEnum.InventoryTarget);
                    var rawValue = payload[offset];
                    this.InventoryTarget = (TargetEnum) rawValue;
                }
            }
        }
        
        
        protected override CommandEnum Command => CommandEnum.CmdLoadReadSetup;
        
        public int? LinkFrequency { get; }
        
        public RxDecodingEnum? RxDecoding { get; }
        
        public int? TxLevel { get; }
        
        public TxModulationEnum? TxModulation { get; }
        
        public SoltaLinRegionEnum? Region { get; }
        
        public int? InventoryQ { get; }
        
        public int? Session { get; }
        
        public int? NumberOfInventoryRounds { get; }
        
        /// <summary>
        /// Holds antenna indices rather than the raw bitmask.
        /// </summary>
        public List<int> AntennaMask { get; }
        
        public int? SingleScanTimeout { get; }
        
        public int? InventoryTimeout { get; }
        
        public int? SelectedAntenna { get; }
        
        public int? OperationFlags { get; }
        
        public TargetEnum? InventoryTarget { get; }

        /// <summary>
        /// Returns the payload index of the flag's value. It starts at 4, just past the mask, then
        /// walks every SetupFlagsEnum value in Enum.GetValues order (sorted by unsigned value). For
        /// each set flag before the target it adds that flag's table length. Example: if two set
        /// flags come before the target with lengths 4 and 1, the value sits at 4 + 4 + 1 = 9.
        /// </summary>
        private int GetOffset(SetupFlagsEnum setupFlags, SetupFlagsEnum flag)
        {
            var flags = (SetupFlagsEnum[]) Enum.GetValues(typeof(SetupFlagsEnum));
            
            var offset = 4;
            foreach (var f in flags)
            {
                // Stopping at the target means flags after it never affect its offset.
                if (f == flag)
                    break;
                if (setupFlags.HasFlag(f))
                {
                    offset += SoltaLinCommandLoadReadSetup.SetupFlagsLength[f];
                }
            }

            return offset;
        }
    }
}
