/*
 * Represents an inclusive range of IPv4 addresses that can be validated, tested for membership,
 * stepped through address by address and stored in XML as two decimal attributes. All ordering
 * relies on IP's numeric comparison operators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// Represents IP address range.
    /// </summary>
    public class IPRange : IEquatable<IPRange>, IEnumerable, ICloneable, IXmlSerializable
    {
        private IP _startIP = new IP();
        private IP _endIP = new IP();

        public IPRange() { }

        public IPRange(IP startIP, IP endIP)
        {
            // Both ends are required, and the range keeps clones of them.
            if (endIP == (IP)null || startIP == (IP)null)
                throw new ArgumentNullException();

            _startIP = (IP)startIP.Clone();
            _endIP = (IP)endIP.Clone();
        }

        public IPRange(byte[] startIP, byte[] endIP)
        {
            if (endIP == null || startIP == null)
                throw new ArgumentNullException();

            _startIP = new IP(startIP);
            _endIP = new IP(endIP);
        }

        public IP StartIP
        {
            get { return _startIP; }
            // Stores the given object as is; ordering is checked only by Validate.
            set { this._startIP = value; }
        }

        public IP EndIP
        {
            get { return _endIP; }
            set { this._endIP = value; }
        }

        public bool Validate()
        {
            return _startIP <= _endIP;
        }

        public bool Contains(IP address)
        {
            if (_startIP <= address)
                return address <= _endIP;
            return false;
        }

        public override string ToString()
        {

            return string.Format("{0} - {1}", _startIP.ToString(), _endIP.ToString());
        }

        public bool Equals(IPRange other)
        {
            if (other == null) return false;
            return other._startIP == this._startIP && other._endIP == this._endIP;
        }

        public object Clone()
        {
            return new IPRange(_startIP, _endIP);
        }

        public override int GetHashCode()
        {
            return _startIP.GetHashCode() ^ _endIP.GetHashCode();
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            uint ip = 0;
            // A missing or unparsable attribute leaves ip at zero, so that end becomes 0.0.0.0.
            uint.TryParse(reader.GetAttribute("StartIP"), out ip);
            _startIP = new IP(ip);

            ip = 0;
            uint.TryParse(reader.GetAttribute("EndIP"), out ip);
            _endIP = new IP(ip);

            // Moves past the element, which carries only attributes as WriteXml produces it.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("StartIP", _startIP.UInt.ToString());
            writer.WriteAttributeString("EndIP", _endIP.UInt.ToString());
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            for (IP ip = (IP)_startIP.Clone(); ip <= _endIP; ip = new IP(ip.UInt + 1))
            {
                yield return ip;
                // The last address has no successor: adding one would wrap round to 0.0.0.0.
                if (ip.UInt == uint.MaxValue)
                    yield break;
            }
        }
        #endregion
    }
}
