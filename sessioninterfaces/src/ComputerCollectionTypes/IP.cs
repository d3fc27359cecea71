/*
 * Holds an IPv4 address as one unsigned 32-bit number with the first octet in the top byte, so
 * addresses sort and compare numerically. Conversions go to and from four-byte arrays, IPAddress
 * and dotted text, and all comparison operators go through CompareTo.
 */
using System;
using System.Net;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// Represents IP address (simplified version of IPAddress).
    /// </summary>
    public class IP : IComparable<IP>, IEquatable<IP>, ICloneable
    {
        public IP()
        {
        }

        public IP(uint ip)
        {
            _ip = ip;
        }

        /// <summary>
        /// Only four-byte input is accepted; an IPv6 address passed through the IPAddress
        /// constructor has 16 bytes and throws ArgumentOutOfRangeException.
        /// </summary>
        public IP(byte[] bytes)
        {
            if (bytes.Length != 4)
                throw new ArgumentOutOfRangeException();
            _ip = BytesToUInt(bytes);
        }

        public IP(IPAddress address)
            : this(address.GetAddressBytes())
        {
        }

        /// <summary>
        /// Converts IP to unsigned int.
        /// </summary>
        public uint UInt
        {
            get { return _ip; }
        }

        /// <summary>
        /// Converts IP to array of bytes	.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] bytes = new byte[4];
            bytes[0] = (byte)(_ip >> 24);
            bytes[1] = (byte)(_ip >> 16);
            bytes[2] = (byte)(_ip >> 8);
            bytes[3] = (byte)_ip;
            return bytes;
        }

        /// <summary>
        /// Converts IP to IPAddress
        /// </summary>
        public IPAddress ToIPAddress()
        {
            return new IPAddress(this.ToBytes());
        }

        public override string ToString()
        {
            byte[] bytes = ToBytes();
            return string.Format("{0}.{1}.{2}.{3}", bytes[0], bytes[1], bytes[2], bytes[3]);
        }

        private uint _ip;

        public override int GetHashCode()
        {
            // Reuses the 32-bit value, so equal addresses hash alike.
            return (int)_ip;
        }

        #region IComparable<IP> Members

        public int CompareTo(IP other)
        {
            return _ip.CompareTo(other._ip);
        }

        #endregion

        #region IEquatable<IP> Members

        public bool Equals(IP other)
        {
            // Goes through the overloaded ==, which checks references before calling CompareTo, so
            // a null argument returns false instead of throwing.
            if (other == (IP)null) return false;
            return _ip == other._ip;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IP);
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            IP other = new IP();
            other._ip = _ip;
            return other;
        }

        #endregion

        #region Operators

        public static bool operator ==(IP x, IP y)
        {
            // Two null references are equal; a null compared with an address is unequal.
            if (Object.ReferenceEquals(x, y)) return true;
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null)) return false;
            return x.CompareTo(y) == 0;
        }

        public static bool operator !=(IP x, IP y)
        {
            return !(x == y);
        }

        public static bool operator <(IP x, IP y)
        {
            return x.CompareTo(y) < 0;
        }

        public static bool operator >(IP x, IP y)
        {
            return x.CompareTo(y) > 0;
        }

        public static bool operator <=(IP x, IP y)
        {
            return x.CompareTo(y) <= 0;
        }

        public static bool operator >=(IP x, IP y)
        {
            return x.CompareTo(y) >= 0;
        }

        #endregion

        private static uint BytesToUInt(byte[] bytes)
        {
            // The first octet lands in the sign bit of an int, and casting back to uint restores
            // the same bits. For example, 192, 168, 1, 10 gives 3232235786.
            int ip = (bytes[0] << 24);
            ip |= bytes[1] << 16;
            return (uint)ip | ((uint)bytes[2] << 8) | (uint)bytes[3];
        }
    }
}
