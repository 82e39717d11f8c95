/*
 * Maps the status byte of a write reply, plus the payload bytes some statuses carry, to an
 * RfidAccessResultType and an optional count of words written. Status 0 is success, and 0x05 is a
 * command error logged with its description. Statuses 0x41 and 0x42 carry tag-side details, and
 * any status not listed falls back to ReaderNonSpecificError.
 */
using System.Collections.Generic;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses
{
    public class SoltaLinResponseWrite : SoltaLinMessage
    {
        public SoltaLinResponseWrite(byte status, List<byte> payload) : base(status)
        {
            switch (this.Status)
            {
                // Success may come without a payload, and WordsWritten is then left null.
                case 0:
                {
                    this.Result = RfidAccessResultType.Success;
                    if (payload.Count > 0)
                    {
                        this.WordsWritten = payload[0];
                    }

                    break;
                }
                
                case 0x05: // Command error
                {
                    // payload[0] is read without a length check, so an empty payload throws here.
                    byte errorCode = payload[0];
                                        
                    // Codes outside 0x01 to 0x0a hit the discard arm, which throws
                    // ArgumentOutOfRangeException, so building the message fails instead of
                    // yielding ReaderNonSpecificError.
                    string errorDescription = errorCode switch
                    {
                        0x01 => "Singulation block not present or invalid (SBP='1')",
                        0x02 => "Singulation mask data not present or invalid",
                        0x03 => "Singulation data bank is 0 or greater than 3",
                        0x04 => "Read, write or lock bank error",
                        0x05 => "Read information block size error",
                        0x06 => "Write information block size error",
                        0x07 => "Read length is 0",
                        0x08 => "Write length is 0 or data length and word count mismatch",
                        0x09 => "Lock parameter or information block error",
                        0x0a => "Not supported; command was recognized but not currently supported",
                        _ => throw new System.ArgumentOutOfRangeException()
                    };
                    // Logs the description as the CodeDescription structured property.
                    Log.Warning("Write error {CodeDescription}", errorDescription);
                    // Every recognised command error ends in the same result; the specific code
                    // survives only in the log.
                    this.Result = RfidAccessResultType.ReaderNonSpecificError;
                    break;
                } 
                    
                case 0x22: // Memory overrun
                    this.Result = RfidAccessResultType.TagMemoryOverrunError;
                    break;
                
                case 0x24: // Missing RN16
                    this.Result = RfidAccessResultType.ReaderNoResponseFromTagError;
                    break;
                
                // Status 0x42 carries a tag error code in the first byte; unknown codes fall back
                // to TagMemoryLockedError, as code 0 does.
                case 0x42:
                {
                    // An empty payload makes this read throw.
                    var errorCode = payload[0];
                    // The word count is taken from the byte after the error code, and only
                    // when more than one byte is present.
                    if (payload.Count > 1)
                    {
                        this.WordsWritten = payload[1];
                    }
                    // Codes 1–3 map to TagOtherError, 4 and 8 to TagNonSpecificError, and 6 and
                    // 0x0a to ReaderIncorrectPasswordError; code 0x07, for example, yields
                    // TagInsufficientPowerError.
                    switch (errorCode)
                    {
                        case 0x00:
                            this.Result = RfidAccessResultType.TagMemoryLockedError;
                            break;
                        case 0x01:
                            this.Result = RfidAccessResultType.TagOtherError;
                            break;
                        case 0x02:
                            this.Result = RfidAccessResultType.TagOtherError;
                            break;
                        case 0x03:
                            this.Result = RfidAccessResultType.TagOtherError;
                            break;
                        case 0x04:
                            this.Result = RfidAccessResultType.TagNonSpecificError;
                            break;
                        case 0x05:
                            this.Result = RfidAccessResultType.TagNotSupportedError;
                            break;
                        case 0x06:
                            this.Result = RfidAccessResultType.ReaderIncorrectPasswordError;
                            break;
                        case 0x07:
                            this.Result = RfidAccessResultType.TagInsufficientPowerError;
                            break;
                        case 0x08:
                            this.Result = RfidAccessResultType.TagNonSpecificError;
                            break;
                        case 0x09:
                            this.Result = RfidAccessResultType.ReaderNoResponseFromTagError;
                            break;
                        case 0x0a:
                            this.Result = RfidAccessResultType.ReaderIncorrectPasswordError;
                            break;
                        default:
                            this.Result = RfidAccessResultType.TagMemoryLockedError;
                            break;
                    }

                    break;
                }

                case 0x41: // Tag lock violation
                {
                    // A lock violation is reported as ReaderIncorrectPasswordError. Unlike status
                    // 0, the word count in byte 0 is read without a length check, so an empty
                    // payload throws.
                    this.Result = RfidAccessResultType.ReaderIncorrectPasswordError;
                    this.WordsWritten = payload[0];
                    break;
                }

                // Statuses not handled above all report ReaderNonSpecificError without reading the
                // payload.
                default:
                    this.Result = RfidAccessResultType.ReaderNonSpecificError;
                    break;
            }
        }
        
        
        protected override CommandEnum Command => CommandEnum.CmdWrite;
        
        /// <summary>
        /// Null when the reply carried no word count; it is set for status 0 with a payload, for
        /// 0x41, and for 0x42 with at least two bytes.
        /// </summary>
        public byte? WordsWritten { get; set; }
        
        /// <summary>
        /// Always assigned by the constructor, since every branch of the status switch sets it or
        /// throws.
        /// </summary>
        public RfidAccessResultType Result { get; set; }
    }
}
