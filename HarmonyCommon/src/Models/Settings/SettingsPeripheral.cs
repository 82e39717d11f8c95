/*
 * Holds the type, address and optional port used to reach a peripheral, with attributes labelling,
 * ordering and marking required fields, and gives value equality over those three properties so
 * matching settings compare and hash alike.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace HarmonyCommon.Models.Settings;

public class SettingsPeripheral : SettingsBase, IEquatable<SettingsPeripheral>
{
	[DisplayName("Type")]
	[Description("Type of the peripheral to connect to")]
	[Display(Order = 1)]
	[Required]
	public PeripheralType PeripheralType { set; get; }

	[DisplayName("IP Address")]
	[Description("IP Address of the peripheral to connect to")]
	[Display(Order = 2)]
	[Required]
	public string? IpAddress { get; set; }

	[DisplayName("Port")]
	[Description("Port of the peripheral to connect to")]
	[Display(Order = 3)]
	public int? Port { get; set; }

	/// <inheritdoc />
	public bool Equals(SettingsPeripheral? other)
	{
		if (other is null)
		{
			return false;
		}

		if (ReferenceEquals(this, other))
		{
			return true;
		}

		// IpAddress compares by string value, and a null Port equals only another null Port.
		return PeripheralType == other.PeripheralType && IpAddress == other.IpAddress && Port == other.Port;
	}

	/// <inheritdoc />
	public override bool Equals(object? obj)
	{
		if (obj is null)
		{
			return false;
		}

		if (ReferenceEquals(this, obj))
		{
			return true;
		}

		// Requires the exact runtime type, so through this overload a derived instance never
		// equals a base one.
		if (obj.GetType() != GetType())
		{
			return false;
		}

		return Equals((SettingsPeripheral)obj);
	}

	/// <inheritdoc />
	public override int GetHashCode()
	{
		return HashCode.Combine((int)PeripheralType, IpAddress, Port);
	}
}
