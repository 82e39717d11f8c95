/*
 * Holds a reader's identifying details, fixed once in the constructor. Blank inputs are swapped
 * for placeholder text, the brand is a constant, and the model string is built from a shortened
 * host name and the port count.
 */
namespace HarmonyReaderCommon.Peripherals.Zebra.FxRfid;

public class ReaderInformation
{
	public string Brand { get; }
	public string Model { get; }
	public string MacAddress { get; }
	public string SerialNumber { get; }
	public string ReaderFirmware { get; }

	public ReaderInformation(string hostName,
		string numPorts,
		string macAddress,
		string serialNumber,
		string readerFirmware)
	{
		Brand = "Zebra";
		MacAddress = string.IsNullOrWhiteSpace(macAddress) ? "Unknown MAC" : macAddress;
		SerialNumber = string.IsNullOrWhiteSpace(serialNumber) ? "Unknown Serial" : serialNumber;
		ReaderFirmware = string.IsNullOrWhiteSpace(readerFirmware) ? "Unknown Firmware" : readerFirmware;
		// Null, empty or whitespace host names become the placeholder; longer names keep only
		// their first six characters, so "ABCDEFGH" becomes "ABCDEF".
		var hostNameString = string.IsNullOrWhiteSpace(hostName) ? "Unknown HostName" : hostName.Length > 6 ? hostName[..6] : hostName;
		var numPortsStr = string.IsNullOrWhiteSpace(numPorts) ? "Unknown Ports" : numPorts + " Ports";
		// Host "ABCDEFGH" with ports "4" gives "ABCDEF 4 Ports"; both blank gives "Unknown
		// HostName Unknown Ports".
		Model = $"{hostNameString} {numPortsStr}";
	}
}
