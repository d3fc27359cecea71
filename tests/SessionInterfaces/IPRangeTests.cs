/*
 * Checks IPRange over IPv4 addresses: enumeration that carries from one octet into the next,
 * bounds that include both ends, reversed ends being invalid, equality by both ends, and a round
 * trip through XML serialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using sessioninterfaces.ComputerCollectionTypes;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class IPRangeTests
    {
        /// <summary>
        /// Builds an IP from four octets, most significant first, so 10, 0, 0, 254 reads as
        /// 10.0.0.254.
        /// </summary>
        private static IP Ip(byte a, byte b, byte c, byte d)
        {
            return new IP(new byte[] { a, b, c, d });
        }

        private static List<string> Addresses(IPRange range)
        {
            List<string> list = new List<string>();
            // The cast makes foreach take the range's non-generic enumerator.
            foreach (IP ip in (IEnumerable)range)
                list.Add(ip.ToString());
            return list;
        }

        [Fact]
        public void RangeEnumeratesEveryAddressAcrossOctets()
        {
            IPRange range = new IPRange(Ip(10, 0, 0, 254), Ip(10, 0, 1, 1));
            Assert.True(range.Validate());
            Assert.Equal(new[] { "10.0.0.254", "10.0.0.255", "10.0.1.0", "10.0.1.1" }, Addresses(range));
        }

        [Fact]
        public void RangeEndingAtTheLastAddressStopsThere()
        {
            Assert.Equal(new[] { "255.255.255.254", "255.255.255.255" }, Addresses(new IPRange(Ip(255, 255, 255, 254), Ip(255, 255, 255, 255))));
        }

        [Fact]
        public void ReversedRangeIsInvalidAndEmpty()
        {
            IPRange range = new IPRange(Ip(10, 0, 0, 5), Ip(10, 0, 0, 1));
            Assert.False(range.Validate());
            // A start above the end yields no addresses at all.
            Assert.Empty(Addresses(range));
        }

        [Fact]
        public void ContainsIncludesBothEnds()
        {
            IPRange range = new IPRange(Ip(192, 168, 1, 10), Ip(192, 168, 1, 20));
            Assert.True(range.Contains(Ip(192, 168, 1, 10)));
            Assert.True(range.Contains(Ip(192, 168, 1, 20)));
            Assert.False(range.Contains(Ip(192, 168, 1, 21)));
            Assert.False(range.Contains(Ip(192, 168, 0, 15)));
        }

        [Fact]
        public void RangesAreEqualOnlyWithTheSameEnds()
        {
            // 0.0.0.1-0.0.0.2 and 0.0.0.0-0.0.0.3 have the same XOR of their ends.
            IPRange a = new IPRange(new IP(1), new IP(2));
            // A clone with the same ends is equal.
            Assert.True(a.Equals((IPRange)a.Clone()));
            Assert.False(a.Equals(new IPRange(new IP(0), new IP(3))));
            Assert.False(a.Equals(null));
        }

        [Fact]
        public void RangeKeepsItsEndsThroughXml()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(IPRange));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, new IPRange(Ip(10, 1, 2, 3), Ip(10, 1, 2, 9)));

            IPRange back = (IPRange)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal("10.1.2.3 - 10.1.2.9", back.ToString());
        }
    }
}
