using TagDataTranslationV2.Enums;
using TagDataTranslationV2.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TagDataTranslationV2.Tdt
{
    /// <summary>
    /// A processor for grammar field entries in a BINARY option.
    /// </summary>
    static class BinaryProcessor
    {
        /// <summary>
        /// Decodes a scanned binary entry per the provided Field object.
        /// </summary>
        /// <param name="inputOptionMatch">The selected option from the input schema</param>
        /// <param name="binaryField">The selected scanned binary entry Field object</param>
        /// <param name="binaryString">The entry string</param>
        /// <param name="binaryFieldIndex">The index of the scanned binary entry</param>
        /// <returns>The d2L representation of the scanned binary entry</returns>
        public static TdtResult<string> DecodeBinaryField(OptionMatch inputOptionMatch, Field binaryField, string binaryString, int binaryFieldIndex)
        {
            // Decoding comes before the PadChar conflict check, so a malformed binary string
            // throws here even when the field definitions would also be rejected.
            string resultValue = DecodeBinaryFieldValue(binaryField, binaryString);

            Field? tagEncodingField = GetTagEncodingField(inputOptionMatch, binaryFieldIndex);
            // PadChar may be set at only one level, BINARY or TAG_ENCODING, because the two levels
            // give opposite operations (trim versus pad) and having both would be ambiguous.
            if (binaryField.HasPadChar && tagEncodingField != null && tagEncodingField.HasPadChar)
            {
                return TdtResult<string>.Failure("PadChar is defined in both the BINARY and TAG_ENCODING level");
            }

            // Trimming and padding happen only after decoding, so they act on the readable text
            // and not on the bits.
            resultValue = PadOrTrimBinaryString(resultValue, binaryField, tagEncodingField);

            return TdtResult<string>.Ok(resultValue);
        }

        /// <summary>
        /// Encodes the grammar value per the Field object.
        /// </summary>
        /// <param name="grammarEntry">The named grammar entry</param>
        /// <param name="grammarValue">The grammar entry value</param>
        /// <param name="outputOptionMatch">The selected option from the GRAMMAR to BINARY scheme</param>
        /// <returns>The encoded grammar entry</returns>
        public static TdtResult<string> EncodeGrammarEntry(string grammarEntry, string grammarValue, OptionMatch outputOptionMatch)
        {
            // The index is found by name in the BINARY option and then reused to reach the
            // TAG_ENCODING field, so both options must list their fields in the same order.
            int fieldIndex = outputOptionMatch.Option.Fields.FindIndex(field => field.Name.Equals(grammarEntry));
            Field? binaryField = fieldIndex != -1 ? outputOptionMatch.Option.Fields[fieldIndex] : null;
            if (binaryField == null)
            {
                return TdtResult<string>.Failure(
                    $"Unable to find field for grammar entry {grammarEntry} in BINARY option.",
                    TDTTranslationExceptions.TDTUndefinedField
                );
            }
            
            // This goes through the shared index, so a TAG_ENCODING option with fewer fields
            // throws out of range instead of returning null.
            Field? tagEncodingField = GetTagEncodingField(outputOptionMatch, fieldIndex);
            if (binaryField.HasPadChar && tagEncodingField != null && tagEncodingField.HasPadChar)
            {
                return TdtResult<string>.Failure("PadChar is defined in both the BINARY and TAG_ENCODING level");
            }

            // Padding or trimming runs on the text before it is turned into bits, so a pad
            // character ends up encoded along with the value.
            grammarValue = PadEncodedGrammarValue(grammarValue, binaryField, tagEncodingField);

            if (binaryField.HasCompaction)
            {
                int compaction = (int)binaryField.Compaction.Value;
                grammarValue = EncodeFieldWithCompaction(grammarValue, compaction);
            }
            else
            {
                // A value that is not an unsigned integer silently becomes an empty bit string.
                // Values above long.MaxValue are cast to a negative long and come out as a 64-bit
                // two's-complement string.
                grammarValue = !UInt64.TryParse(grammarValue, out UInt64 uintGrammarValue) ?
                    String.Empty :
                    Convert.ToString((long)uintGrammarValue, 2);
            }

            // Zero-fill to the declared bit length. A longer bit string is left as it is and is
            // not cut. For example, "101" with BitLength 8 and LEFT gives "00000101".
            if (binaryField.HasBitPadDir)
            {
                grammarValue = binaryField.BitPadDir.Equals(PadDirection.LEFT) ?
                    grammarValue.PadLeft(Int32.Parse(binaryField.BitLength!), '0') :
                    grammarValue.PadRight(Int32.Parse(binaryField.BitLength!), '0');
            }

            return TdtResult<string>.Ok(grammarValue);
        }

        /// <summary>
        /// Handles whether a grammar entry is left or right padded per the Field objects.
        /// </summary>
        /// <param name="value">The decoded or grammar entry value</param>
        /// <param name="binaryField">The scanned binary entry Field object</param>
        /// <param name="tagEncodingField">The corresponding tag encoding Field object</param>
        /// <returns>value - The padded or non-padded entry value</returns>
        /// <remarks>
        /// This function either performs triming or padding, never both, because the field can either
        /// have padding specfied at the BINARY option level or the TAG_ENCODING option level, but never both.
        /// </remarks>
        private static string PadOrTrimBinaryString(string value, Field binaryField, Field? tagEncodingField)
        {
            if (binaryField.HasPadChar)
            {
                value = Trim(value, binaryField);
            }

            if (tagEncodingField != null && tagEncodingField.HasPadChar)
            {
                value = Pad(value, tagEncodingField);

                // A TAG_ENCODING length of zero clears the value after padding, so that field
                // contributes nothing to the output.
                if (tagEncodingField.Length == 0)
                {
                    value = "";
                }
            }

            return value;
        }

        /// <summary>
        /// Performs right or left padding on the value per the Field object.
        /// </summary>
        /// <param name="value">The grammar entry value</param>
        /// <param name="field">The Field object</param>
        /// <returns>value - The padded value string</returns>
        private static string Pad(string value, Field field)
        {
            // char.Parse throws unless PadChar is exactly one character.
            char padChar = char.Parse(field.PadChar!);
            int length = field.Length;

            // Any direction other than LEFT, including none, pads on the right.
            if (field.PadDir != PadDirection.LEFT)
            {
                // PadRight never shortens, so a value longer than Length is returned whole.
                return value.PadRight(length, padChar);
            }
            else
            {
                return value.PadLeft(length, padChar);
            }
        }

        /// <summary>
        /// Performs right or left trimming on the value per the Field object.
        /// </summary>
        /// <param name="value">The scanned entry value</param>
        /// <param name="field">The Field object</param>
        /// <returns>value - The trimmed value string</returns>
        private static string Trim(string value, Field field)
        {
            char padChar = char.Parse(field.PadChar!);

            // As in Pad, any direction other than LEFT counts as right, so trailing pad characters
            // are removed.
            if (field.PadDir != PadDirection.LEFT)
            {
                return value.TrimEnd(padChar);
            }
            else
            {
                return value.TrimStart(padChar);
            }
        }

        /// <summary>
        /// Decodes a scanned binary entry.
        /// </summary>
        /// <param name="binaryField">The scanned binary entry Field object</param>
        /// <param name="binaryString">The scanned binary entry value string</param>
        /// <returns>The decoded binary entry value</returns>
        /// <remarks>
        /// The decoding process varies depending on whether the binary entry is 
        /// subject to compaction and bit stripping, just one, or neither, hence this three-way if-else.
        ///
        /// If a string needs to be decoded from binary, the first step is determining if the string is of fixed- or variable-length. 
        /// Fixed length strings: The AI Encodable Character Set, Code 82, and Code 128 are considered fixed-length strings.
        /// The 2BCD (binary coded decimal), and the Full ASCII Character Sets, Code11, and Code128 are considered variable-length strings.
        /// That said, they still have a fixed length and can be declared as such in the TDS. The difference is that the variable length strings
        /// have padding (often left padding) and often require a Pad Character Grammar field to be set.
        /// For decoding a "variable length" string, first remove any padding bits based on the bitPadDir rule, if needed.
        /// This involves popping off (left-padded) or shifting off (right-padded) the zero bits from the binary.
        /// The second step is decoding the value. This involves reading the bytes of the binary representation 8 at a time converting
        /// each byte into a character using the decimal number as the code point.
        ///
        /// If the field has a compaction rule in the TDS defined, this triggers some special handling for popping off or shifting off the zero bits.
        /// The bitPadDir rule is the direction in which the binary or hex message has been left or right padded to the nearest byte.
        /// The compaction bit length is the length of the packed bit representation from which those final characters were derived.
        /// To determine how many padding bits to remove calculate (pad) mod (clength). If this number equals zero 
        /// (or the compaction attribute does not exist), do nothing else remove it.
        /// </remarks>
        private static String DecodeBinaryFieldValue(Field binaryField, string binaryString)
        {
            if (binaryField.HasCompaction)
            {
                // With compaction, only the leftover bits past a whole number of characters are
                // dropped. Trimming every zero would also eat zero bits that belong to real
                // characters.
                if (binaryField.HasBitPadDir)
                {
                    binaryString = StripBitsWithCompaction(binaryString, binaryField.Compaction, binaryField.BitPadDir);
                }
                return ConvertCompactedBinaryStringToCharacters(binaryString, binaryField.Compaction);
            }
            else if (binaryField.HasBitPadDir)
            {
                // Every zero on the padded side is stripped. For a LEFT pad this leaves the
                // numeric value unchanged. For a RIGHT pad it divides the value by a power of two.
                binaryString = StripBits(binaryString, binaryField.BitPadDir);
            }

            // An input of all zeros strips to empty and decodes as "0". More than 64 bits
            // overflows ToUInt64.
            return binaryString != String.Empty ? Convert.ToUInt64(binaryString, 2).ToString() : "0";
        }

        /// <summary>
        /// Returns the tag encoding option.
        /// </summary>
        /// <param name="optionMatch">The optionMatch from the scheme</param>
        /// <returns>option - The tag encoding option</returns>
        private static Option? GetTagEncodingOption(OptionMatch optionMatch)
        {
            // The TAG_ENCODING option is matched on the same OptionKey as the selected option. If
            // there is no such level or key, the result is null.
            return optionMatch.Scheme.Levels.Where(level => level.Type.Equals(LevelType.TAG_ENCODING))
                .SelectMany(level => level.Options).FirstOrDefault(option => option.OptionKey.Equals(optionMatch.Option.OptionKey));
        }

        /// <summary>
        /// Returns the corresponding tag encoding Field object.
        /// </summary>
        /// <param name="inputOptionMatch">The option selected from the scheme</param>
        /// <param name="binaryFieldIndex">The index of the scanned binary entry Field object</param>
        /// <returns>field - The corresponding tag encoding Field object</returns>
        private static Field? GetTagEncodingField(OptionMatch inputOptionMatch, int binaryFieldIndex)
        {
            return GetTagEncodingOption(inputOptionMatch)?.Fields[binaryFieldIndex];
        }

        /// <summary>
        /// Shifts off the necessary number of zero bits per the Field object.
        /// </summary>
        /// <param name="binaryString">The scanned binary entry value string</param>
        /// <param name="bitPadDir">The binary entry bit padding defined in the Field object</param>
        /// <returns>binaryString - The shifted binary entry value string</returns>
        private static string StripBits(string binaryString, PadDirection? bitPadDir)
        {
            return bitPadDir switch
            {
                PadDirection.LEFT => binaryString.TrimStart('0'),
                PadDirection.RIGHT => binaryString.TrimEnd('0'),
                _ => binaryString
            };
        }
        
        /// <summary>
        /// Shifts off the necessary number of zero bits per the Field object.
        /// </summary>
        /// <param name="binaryString">The scanned binary entry value string</param>
        /// <param name="compaction">The Field object bit compaction</param>
        /// <param name="bitPadDir">The binary entry bit padding defined in the Field object</param>
        /// <returns>binaryString - The shifted binary entry value string</returns>
        private static string StripBitsWithCompaction(string binaryString, Compaction? compaction, PadDirection? bitPadDir)
        {
            int payloadSize = binaryString.Length;
            // Only the remainder modulo the character width is treated as padding. For example, 26
            // bits with 6-bit compaction gives 26 % 6 = 2, so two bits are removed.
            int paddingBitCount = payloadSize % (int)compaction!.Value;
            if (paddingBitCount == 0)
            {
                return binaryString;
            }
            
            return bitPadDir switch
            {
                PadDirection.LEFT => binaryString[paddingBitCount..],
                PadDirection.RIGHT => binaryString[..(payloadSize - paddingBitCount)],
                _ => binaryString
            };
        }

        /// <summary>
        /// Applies the necessary decoding logic for fields that are compacted as defined in the Field object.
        /// </summary>
        /// <param name="binaryString">The scanned binary entry value string</param>
        /// <param name="compaction">The Field object compaction</param>
        /// <returns>The decoded Field object binary entry value</returns>
        /// <remarks>
        /// The string is read in groups of bits of the compaction length.
        /// The bits are then decoded as follows:
        /// 1) For 5-bit compaction, 010 is padded on the left-hand side to encode character.
        /// 2) For 6-bit compaction, if the group's first bit is 1, the value is padded with 00. 
        ///    Otherwise, 01.
        /// 3) 7- and 8-bit compactions are unchanged.
        /// </remarks>
        private static string ConvertCompactedBinaryStringToCharacters(string binaryString, Compaction? compaction)
        {
            int numBitsPerCharacter = (int)compaction!.Value;

            List<byte> bytes = [];
            // The loop reads whole groups only, so leftover bits shorter than one character are
            // ignored.
            for (int i = 0; i <= binaryString.Length - numBitsPerCharacter; i += numBitsPerCharacter)
            {
                string characterBits = binaryString.Substring(i, numBitsPerCharacter);

                string toParse = numBitsPerCharacter switch
                {
                    5 => "010" + characterBits,
                    6 => characterBits[0] == '1' ? "00" + characterBits : "01" + characterBits,
                    _ => characterBits
                };

                bytes.Add(Convert.ToByte(toParse, 2));
            }

            // An all-zero group decodes to NUL, and trailing NULs are removed, so zero-filled tail
            // groups count as padding.
            return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\0');
        }

        /// <summary>
        /// Encodes the grammar fields with compaction.
        /// </summary>
        /// <param name="fieldValue">The grammar entry value</param>
        /// <param name="compaction">The compaction level (bit length)</param>
        /// <returns>binaryString - The compacted grammar entry value</returns>
        private static string EncodeFieldWithCompaction(string fieldValue, int compaction)
        {
            StringBuilder binaryString = new();

            // Non-ASCII characters turn into '?' here before they are compacted.
            foreach (byte b in Encoding.ASCII.GetBytes(fieldValue))
            {
                string byteString = Convert.ToString(b, 2);
                if (byteString.Length > compaction)
                {
                    // Only the low `compaction` bits are kept, which drops the high bits that
                    // decoding adds back. For example, 'A' is 1000001, which becomes 00001 for
                    // 5-bit compaction.
                    byteString = byteString[(byteString.Length - compaction)..];
                }
                else if (byteString.Length < compaction)
                {
                    byteString = byteString.PadLeft(compaction, '0');
                }
                
                binaryString.Append(byteString);
            }

            return binaryString.ToString();
        }

        /// <summary>
        /// Pads the encoded grammar entry value per the Field objects.
        /// </summary>
        /// <param name="value">The encoded grammar entry value</param>
        /// <param name="binaryField">The BINARY field object</param>
        /// <param name="tagEncodingField">The TAG ENCODING field object</param>
        /// <returns>value - The encoded and padded value</returns>
        /// <remarks>
        /// This function either performs triming or padding, never both, because the field can either
        /// have padding specfied at the BINARY option level or the TAG_ENCODING option level, but never both.
        /// </remarks>
        private static string PadEncodedGrammarValue(string value, Field binaryField, Field? tagEncodingField)
        {
            // For encoding, the roles are the reverse of decoding: a TAG_ENCODING pad is trimmed
            // off, and a BINARY pad is added.
            if (tagEncodingField != null && tagEncodingField.HasPadChar)
            {
                value = Trim(value, tagEncodingField);
            }
            else if (binaryField.HasPadChar)
            {
                value = Pad(value, binaryField);
            }

            return value;
        }
    }
}
