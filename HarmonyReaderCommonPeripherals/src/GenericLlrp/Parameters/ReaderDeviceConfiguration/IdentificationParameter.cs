/*
 * Decodes a reader identification: an id type, a 16-bit byte count, and that many id bytes. When
 * the type is MacAddress it also builds a colon-separated hex MacAddress string; for any other
 * type MacAddress stays null. There is no encoding override.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using System.Linq;
using System.Text;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceConfiguration
{
	public class IdentificationParameter : TlvParameter
	{
		public override ParameterTypeEnum ParameterType => ParameterTypeEnum.Identification;

		public IdTypeEnum IdType { get; set; }
		public byte[] ReaderId { get; set; }
		public string MacAddress { get; private set; }

		public IdentificationParameter(LlrpListBool parameterValue)
		{
			IdType = parameterValue.ToObject<IdTypeEnum>(ref Cursor);
			ushort readerIdByteCount = parameterValue.ToObject<ushort>(ref Cursor);
            ReaderId = parameterValue.ToObject<byte[]>(ref Cursor, readerIdByteCount);

            // Uses bytes 0, 1, 2, 5, 6 and 7 and skips bytes 3 and 4, so ReaderId needs at least
            // eight bytes or indexing throws IndexOutOfRangeException. Clearing bit 0x02 changes
            // ReaderId itself, not a copy: a first byte of 0x0F is stored and printed as 0D.
            if (IdType == IdTypeEnum.MacAddress)
            {
				StringBuilder sb = new StringBuilder();
                ReaderId[0] &= 0xFD;
				sb.Append(ReaderId[0].ToString("X2"));
				sb.Append(':');
				sb.Append(ReaderId[1].ToString("X2"));
				sb.Append(':');
				sb.Append(ReaderId[2].ToString("X2"));
				sb.Append(':');
				sb.Append(ReaderId[5].ToString("X2"));
				sb.Append(':');
				sb.Append(ReaderId[6].ToString("X2"));
				sb.Append(':');
				sb.Append(ReaderId[7].ToString("X2"));
				MacAddress = sb.ToString();
			}
		}
	}
}
