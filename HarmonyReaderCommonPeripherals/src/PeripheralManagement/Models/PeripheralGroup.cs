/*
 * Models a group of peripherals identified by description, serial and connection type, which also
 * carries a priority, an optional active flag and its peripheral list. Equality, hashing and Id
 * all use only those three identifying values, so groups that differ only in priority, activity or
 * peripherals compare equal. Stop shuts the peripherals down one at a time, and HasCapability
 * checks them for a type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models
{
    public class PeripheralGroup : IEquatable<PeripheralGroup>
    {
        /// <summary>
        /// Built from the same three values as equality, but System.HashCode is seeded per process,
        /// so the same group gets a different Id in another run.
        /// </summary>
        public int Id => HashCode.Combine(Description?.GetHashCode() ?? 0, Serial?.GetHashCode() ?? 0,
            ConnectionType.GetHashCode());

        public bool? Active { get; set; }
        public string Description { get; }
        public string Serial { get; }
        public int Priority { get; }
        public PeripheralConnectionTypeEnum ConnectionType { get; }
        public List<Peripheral> Peripherals { get; set; }

        public PeripheralGroup(string description, string serial, int priority,
            PeripheralConnectionTypeEnum connectionType)
        {
            this.Description = description;
            this.Serial = serial;
            this.Priority = priority;
            this.ConnectionType = connectionType;
        }

        public override string ToString()
        {
            return
                $"{this.Description} with serial {this.Serial} (Active: {this.Active}) with connection {this.ConnectionType} and {this.Peripherals?.Count ?? 0} peripherals";
        }

        public async Task Stop()
        {
            // A null list means there is nothing to stop; each peripheral is awaited before the
            // next, and an exception ends the loop with later peripherals left unstopped.
            if (this.Peripherals is not null)
            {
                foreach (Peripheral peripheral in this.Peripherals)
                {
                    await peripheral.Stop();
                }
            }
        }

        /// <summary>
        /// True when any peripheral's type is T or derives from or implements it; an empty list
        /// gives false and a null list throws.
        /// </summary>
        public bool HasCapability<T>() => Peripherals.Any(p => typeof(T).IsAssignableFrom(p.PeripheralType));

        public bool Equals(PeripheralGroup? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Compare the properties that define equality as per the Id property
            return string.Equals(this.Description, other.Description) &&
                   string.Equals(this.Serial, other.Serial) &&
                   this.ConnectionType == other.ConnectionType;
        }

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

            // Requires an exact type match, so an instance of a derived type never equals this one
            // through this overload.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((PeripheralGroup)obj);
        }

        public override int GetHashCode() =>
            HashCode.Combine(this.Description, this.Serial, (int)this.ConnectionType);
    }
}
