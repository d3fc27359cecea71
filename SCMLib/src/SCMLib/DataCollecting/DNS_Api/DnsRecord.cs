/*
 * Reads DNS resource records from a server through a native enumeration library and turns each one
 * into a DnsRecord, a dictionary of named field values. GetRecords opens a native context, and
 * GetRecord walks the byte buffer that EnumRecords returns. That buffer is a run of sections, each
 * holding a RecordSection header, an optional owner name, and a number of records that each have a
 * RecordHeader followed by data. CreateDnsRecord decodes each record's data by its type and adds
 * the name fields every record shares. Both enumerators are lazy, so native calls happen only
 * while the caller iterates, and the context and buffer are released in finally blocks when
 * iteration ends or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
namespace SCMLib.DataCollecting.DNS_Api
{
    public class DnsRecord
    {
        #region [0.1.] IMPORTS --------------------------------------------------

        /// <summary>
        /// Opens the enumeration context for the named computer, passing the name as Unicode; a
        /// nonzero return is treated as an HRESULT, and the context it gives must later be handed
        /// to EnumEnd.
        /// </summary>
        [DllImport("dnsrpcrrcollector.dll", EntryPoint = "_ctor", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 EnumStart(String computer, out IntPtr context);
        /// <summary>
        /// Fills buffer with a pointer to the record data and count with its size in bytes, taking
        /// the zone and node as ANSI strings; GetRecord releases that buffer with
        /// Marshal.FreeHGlobal.
        /// </summary>
        [DllImport("dnsrpcrrcollector.dll", EntryPoint = "EnumRecords", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 EnumRecords(IntPtr context, String zone, String nodeName, out IntPtr buffer, out Int32 count);
        /// <summary>
        /// Releases the context from EnumStart; GetRecords calls it once, in its finally block.
        /// </summary>
        [DllImport("dnsrpcrrcollector.dll", EntryPoint = "Finalizer", CallingConvention = CallingConvention.Cdecl)]
        static extern void EnumEnd(IntPtr context);

        #endregion

        #region [0.2.] PRIVATE FIELDS AND CONSTANTS -----------------------------

        /// <summary>
        /// Holds every field of the record under its name; keys use the default ordinal,
        /// case-sensitive comparer, and ToString walks all of them.
        /// </summary>
        private Dictionary<String, Object> _values = new Dictionary<String, Object>();

        #endregion

        #region [0.3.] CONSTRUCTORS ---------------------------------------------

        /// <summary>
        /// Instances are built by CreateDnsRecord, which fills the fields after construction.
        /// </summary>
        protected DnsRecord()
        {
        }

        #endregion

        #region [0.4.] INDEXERS --------------------------------------------------

        /// <summary>
        /// The getter throws KeyNotFoundException for a field this record type never set; the
        /// setter adds or replaces.
        /// </summary>
        public Object this[String key]
        {
            get { return this._values[key]; }
            set { this._values[key] = value; }
        }

        /// <summary>
        /// A live view of the field names, so it changes if fields are set later.
        /// </summary>
        public Dictionary<String, Object>.KeyCollection Keys
        {
            get { return this._values.Keys; }
        }

        #endregion

        #region [0.5.] STATIC METHODS --------------------------------------------

        /// <summary>
        /// Because this is an iterator, EnumStart runs on the first MoveNext rather than at the
        /// call, so a failing HRESULT surfaces then. GetRecord is passed false, so additional
        /// sections are not followed from here.
        /// </summary>
        public static IEnumerable<DnsRecord> GetRecords(String server, String zone, String nodeName)
        {
            IntPtr context;

            Int32 result = EnumStart(server, out context);
            if (result != 0)
                Marshal.ThrowExceptionForHR(result);

            try
            {
                foreach (DnsRecord record in GetRecord(context, zone, nodeName, false))
                {
                    // Prefixes the server name, e.g. server "dns1" and NameNode "example.com.sub."
                    // give "dns1.example.com.sub.".
                    record["NameNode"] = server + "." + record["NameNode"];
                    yield return record;
                }
            }
            finally
            {
                // Runs when iteration finishes, throws, or the enumerator is disposed early, so a
                // foreach that breaks still closes the context.
                EnumEnd(context);
            }
        }

        #endregion

        #region [0.6.] PRIVATE STATIC METHODS ------------------------------------

        /// <summary>
        /// Walks the native buffer section by section and yields one DnsRecord per record;
        /// includeAdditional controls whether sections with additional entries trigger a nested
        /// enumeration for their owner name.
        /// </summary>
        private static IEnumerable<DnsRecord> GetRecord(IntPtr context, String zone, String nodeName, Boolean includeAdditional)
        {
            IntPtr ptr;
            int    length;

            // Marks a node name that was null or empty; later comparisons use string value
            // equality against this same value.
            String emptyNodeName = StringTable.axq(1787417839);
            if (String.IsNullOrEmpty(nodeName))
                nodeName = emptyNodeName;

            Int32 error = EnumRecords(context, zone, nodeName, out ptr, out length);
            if (error != 0)
                Marshal.ThrowExceptionForHR(error);

            try
            {
                IntPtr next = ptr;
                // Continues while the cursor is less than length bytes past the buffer start, so
                // an empty buffer yields nothing.
                while (next.ToInt64() - ptr.ToInt64() < length)
                {
                    RecordSection section = ReadStructure<RecordSection>(next);
                    // The section's records start headerSize bytes after the section's own start.
                    IntPtr recordPtr = new IntPtr(next.ToInt64() + section.GetHeaderSize());

                    // The name starts at StructSize - 3 bytes into the section. The sequential
                    // fields take 2+2+4+4+1 = 13 bytes, padded to 16, so the offset is 13, just
                    // after the nameLength byte, and nameLength characters are read.
                    String ownerName = section.GetNameLength() == 0
                        ? String.Empty
                        : Marshal.PtrToStringAnsi(new IntPtr(next.ToInt64() + RecordSection.StructSize - 3), section.GetNameLength());

                    if (nodeName != emptyNodeName)
                        ownerName = String.IsNullOrEmpty(ownerName) ? nodeName : ownerName + "." + nodeName;

                    for (int i = 0; i < section.GetRecordCount(); i++)
                    {
                        RecordHeader header = ReadStructure<RecordHeader>(recordPtr);

                        // The length is taken before yielding so the cursor advance below does not
                        // depend on the consumer.
                        ushort dataLength = header.GetDataLength();
                        yield return CreateDnsRecord(recordPtr, header, ownerName, zone);

                        while (dataLength % 4 != 0) dataLength++;

                        // Data is padded to a multiple of 4 bytes before the next header, e.g. a
                        // length of 5 advances StructSize + 8 bytes.
                        recordPtr = new IntPtr(recordPtr.ToInt64() + RecordHeader.StructSize + dataLength);
                    }

                    // The next section begins right after the last record of this one.
                    next = recordPtr;
                    if (section.GetAdditionalCount() > 0 && includeAdditional)
                    {
                        // Recurses with the owner name as the node name, and with true so deeper
                        // additional sections are followed too.
                        foreach (DnsRecord record in GetRecord(context, zone, ownerName, true))
                            yield return record;
                    }
                }
            }
            finally
            {
                // Frees the buffer once enumeration stops, including an early stop by the
                // consumer.
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Copies the record's data bytes into a managed array, decodes them by record type into
        /// named fields, then adds the name, TTL and type fields shared by all records.
        /// </summary>
        private static DnsRecord CreateDnsRecord(IntPtr recordPtr, RecordHeader recordHeader, String nodeName, String zone)
        {
            DnsRecord record = new DnsRecord();

            Byte[] bytes = new Byte[recordHeader.GetDataLength()];
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
            {
                // The reader's MemoryStream wraps this same array, so filling it after the reader
                // was created is what the reader then sees.
                Marshal.Copy(new IntPtr(recordPtr.ToInt64() + RecordHeader.StructSize), bytes, 0, bytes.Length);

                Byte[] address;
                switch (recordHeader.GetRecordType())
                {
                    case DnsType.A:
                        // Takes the first 4 data bytes as an IPv4 address in their stored order.
                        IPAddress ipAddr = new IPAddress(reader.ReadBytes(4));
                        record["Address"] = ipAddr;
                        break;
                    case DnsType.AAAA:
                        // Copies 16 data bytes into the address array to build an IPv6 address.
                        address = new Byte[16];
                        BinaryWriter writer = new BinaryWriter(new MemoryStream(address));
                        writer.Write(reader.ReadBytes(16));

                        record["Address"] = new IPAddress(address);
                        break;
                    case DnsType.MX:
                    case DnsType.AFSDB:
                    case DnsType.RT:
                        // BinaryReader reads integers little-endian, and this applies to every
                        // multi-byte field below.
                        Int16 preference = reader.ReadInt16();
                        record["Preference"] = preference;
                        record["MailExchange"] = ReadEncoding(reader);
                        break;
                    case DnsType.ATMA:
                        // The first byte selects the form; the rest of the data is the address,
                        // stored as ASCII text for form 1 and as a hyphenated hex string
                        // otherwise.
                        Byte format = reader.ReadByte();
                        Byte[] data = ReadAll(reader);
                        record["Address_Format"] = format;
                        if (format == 1)
                        {
                            // E.164 form: text
                            record["Address"] = Encoding.ASCII.GetString(data);
                        }
                        else
                        {
                            // other forms: hex
                            record["Address"] = BitConverter.ToString(data);
                        }
                        break;
                    case DnsType.NAPTR:
                        // Two 16-bit integers, then four length-prefixed strings in fixed order.
                        record["Order"] = reader.ReadInt16();
                        record["Preference"] = reader.ReadInt16();
                        record["Flags"] = ReadEncoding(reader);
                        record["Service"] = ReadEncoding(reader);
                        record["RegularExpression"] = ReadEncoding(reader);
                        record["Replacement"] = ReadEncoding(reader);
                        break;
                    case DnsType.NS:
                    case DnsType.MD:
                    case DnsType.MF:
                    case DnsType.CNAME:
                    case DnsType.MB:
                    case DnsType.MG:
                    case DnsType.MR:
                    case DnsType.PTR:
                    case DnsType.DNAME:
                    case DnsType.X25:
                    case DnsType.LOC:
                        // Every type in this group stores one length-prefixed name under NameHost.
                        record["NameHost"] = ReadEncoding(reader);
                        break;
                    case DnsType.HINFO:
                    case DnsType.ISDN:
                    case DnsType.RP:
                    case DnsType.MINFO:
                        // Reads two consecutive length-prefixed strings into CPU and OS for every
                        // type in this group.
                        record["CPU"] = ReadEncoding(reader);
                        record["OS"] = ReadEncoding(reader);
                        break;
                    case DnsType.TEXT:
                        List<string> strings = new List<string>();
                        // Reads length-prefixed strings until the data ends, so the field holds an
                        // array, possibly empty.
                        while (reader.BaseStream.Position < reader.BaseStream.Length)
                        {
                            strings.Add(ReadEncoding(reader));
                        }
                        record["NameHost"] = strings.ToArray();
                        break;
                    case DnsType.NXT:
                        // A count of type codes comes first, then that many 16-bit codes, then the
                        // next domain name.
                        Int16 count = reader.ReadInt16();
                        record["Types_Count"] = count;

                        List<DnsType> types = new List<DnsType>();
                        for (int i = 0; i < count; i++)
                        {
                            // The cast through UInt16 keeps codes above 32767 from sign-extending
                            // into the enum.
                            types.Add((DnsType)(UInt16)reader.ReadInt16());
                        }

                        record["Types"] = types.ToArray();
                        record["NextDomain"] = ReadEncoding(reader);
                        break;
                    case DnsType.KEY:
                    case DnsType.DNSKEY:
                        Int16 bitmaskFlags = reader.ReadInt16();
                        // The masks keep bits in place rather than shifting them, e.g. flags
                        // 0x0101 give Flags ZoneControl and Flags_Zone 0x0100.
                        UpdateFlags flags = (UpdateFlags)(bitmaskFlags & 0x0007);
                        record["Flags_Revoke"] = bitmaskFlags & 0xC000;
                        record["Flags_Zone"] = bitmaskFlags & 0x0300;
                        record["Flags"] = flags;
                        record["Protocol"] = reader.ReadByte();
                        record["Algorithm"] = reader.ReadByte();
                        // Everything after the fixed fields is the key, stored as Base64.
                        record["Key"] = Convert.ToBase64String(ReadAll(reader));
                        break;
                    case DnsType.DS:
                        record["KeyIdentifier"] = reader.ReadInt16();
                        record["Algorithm"] = reader.ReadByte();
                        record["DigestType"] = reader.ReadByte();
                        // The digest is kept as raw bytes, which ToString prints as hex.
                        record["Data"] = ReadAll(reader);
                        break;
                    case DnsType.SIG:
                    case DnsType.RRSIG:
                        // Fixed fields come first, then the signer's name; the remaining bytes are
                        // the signature, stored as Base64.
                        record["TypeCovered"] = (DnsType)(UInt16)reader.ReadInt16();
                        record["Algorithm"] = reader.ReadByte();
                        record["Labels"] = reader.ReadByte();
                        record["OriginalTTL"] = reader.ReadInt32();
                        record["SigningExpiration"] = reader.ReadInt32();
                        record["SigningInception"] = reader.ReadInt32();
                        record["KeyIdentifier"] = reader.ReadInt16();
                        record["SignersName"] = ReadEncoding(reader);
                        record["Signature"] = Convert.ToBase64String(ReadAll(reader));
                        break;
                    case DnsType.SOA:
                        // Five 32-bit values precede the two names.
                        record["Serial"] = reader.ReadInt32();
                        record["Refresh"] = reader.ReadInt32();
                        record["Retry"] = reader.ReadInt32();
                        record["Expire"] = reader.ReadInt32();
                        record["MinimumTTL"] = reader.ReadInt32();
                        record["PrimaryServer"] = ReadEncoding(reader);
                        record["Responsibleperson"] = ReadEncoding(reader);
                        break;
                    case DnsType.SRV:
                        // Three 16-bit values followed by the target name.
                        record["Priotity"] = reader.ReadInt16();
                        record["Weight"] = reader.ReadInt16();
                        record["Port"] = reader.ReadInt16();
                        record["Target"] = ReadEncoding(reader);
                        break;
                    case DnsType.WINS:
                        record["Local_Time"] = reader.ReadUInt32();
                        record["Cache_Time"] = reader.ReadInt32();
                        record["Lookup_Timeout"] = reader.ReadInt32();
                        // The server count comes from the data and sizes the array, each entry
                        // being 4 bytes of IPv4 address.
                        Int32 serversCount = reader.ReadInt32();
                        record["Servers_Count"] = serversCount;
                        IPAddress[] servers = new IPAddress[serversCount];
                        for (int i = 0; i < serversCount; i++)
                        {
                            servers[i] = new IPAddress(reader.ReadBytes(4));
                        }
                        record["Servers"] = servers;
                        break;
                    case DnsType.WINSR:
                        UInt32 flag = reader.ReadUInt32();
                        // The flags are stored masked in place, e.g. 0x80010000 gives Replication
                        // 0x10000 and No_Time 0x80000000.
                        record["Replication"] = flag & 0x00010000;
                        record["No_Time"] = flag & 0x80000000;
                        record["Cache_Time"] = reader.ReadInt32();
                        record["Lookup_Timeout"] = reader.ReadInt32();
                        record["ResultDomain"] = ReadEncoding(reader);
                        break;
                    case DnsType.WKS:
                        // An IPv4 address, a protocol byte, then a length-prefixed string.
                        record["NetworkProtocol"] = new IPAddress(reader.ReadBytes(4));
                        record["Protocol"] = reader.ReadByte();
                        record["Service"] = ReadEncoding(reader);
                        break;
                    case DnsType.DHCID:
                        // The whole data is stored as Base64 text, so ToString does not append it
                        // as hex.
                        record["Data"] = Convert.ToBase64String(ReadAll(reader));
                        break;
                    case DnsType.NULL:
                    case DnsType.KX:
                    case DnsType.CERT:
                    case DnsType.A6:
                    case DnsType.SINK:
                    case DnsType.OPT:
                    case DnsType.NSEC:
                    case DnsType.NSAP:
                    case DnsType.NSAPPTR:
                    case DnsType.PX:
                    case DnsType.GPOS:
                    case DnsType.EID:
                    case DnsType.NIMLOC:
                    default:
                        // Unhandled types keep the raw bytes under Data, which ToString appends as
                        // hex.
                        record["Data"] = ReadAll(reader);
                        break;
                }
            }

            DnsType type = recordHeader.GetRecordType();

            record["Name"] = nodeName.Split('.')[0];
            // TTL is filled from the header's reserved field.
            record["TTL"] = recordHeader.GetReserved();
            record["Type"] = type;
            record["NodeName"] = zone;
            record["FullName"] = String.IsNullOrEmpty(nodeName) ? zone : nodeName + "." + zone;
            record["NameNode"] = zone;

            if (!String.IsNullOrEmpty(nodeName))
            {
                string[] list = nodeName.Split('.');
                Array.Reverse(list);
                Array.Resize(ref list, list.Length - 1);
                foreach (String nodePart in list)
                    record["NameNode"] += "." + nodePart;

                record["NameNode"] += ".";
            }

            // ToString runs before _full is added, so _full never contains itself; SOA, WINS and
            // WINSR get only "Data = " and the type name.
            record["_full"] = type == DnsType.SOA || type == DnsType.WINS || type == DnsType.WINSR ? "Data = " + record["Type"].ToString() : record.ToString();
            return record;
        }

        private static Byte[] ReadAll(BinaryReader reader)
        {
            // Returns every byte left in the data, or an empty array at the end.
            return reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }

        private static String ReadPrefixedAnsiString(IntPtr ptr)
        {
            // Reads one length byte followed by that many ANSI characters; a zero length gives an
            // empty string.
            Byte length = Marshal.ReadByte(ptr);
            if (length <= 0)
                return String.Empty;

            return Marshal.PtrToStringAnsi(new IntPtr(ptr.ToInt64() + 1), length);
        }

        private static String ReadEncoding(BinaryReader reader)
        {
            // Length-prefixed strings in record data are decoded as UTF-8.
            return ReadPrefixedString(reader, Encoding.UTF8);
        }

        private static String ReadPrefixedString(BinaryReader reader, Encoding encoding)
        {
            // At the end of the data this returns an empty string instead of throwing; otherwise a
            // single byte gives the length, so strings are at most 255 bytes.
            int length = reader.BaseStream.Position != reader.BaseStream.Length ? reader.ReadByte() : 0;
            if (length <= 0)
                return String.Empty;

            return encoding.GetString(reader.ReadBytes(length), 0, length);
        }

        private static T ReadStructure<T>(IntPtr ptr) where T : class
        {
            // Copies the native bytes into a new managed instance, so later changes to the buffer
            // do not affect it.
            return Marshal.PtrToStructure(ptr, typeof(T)) as T;
        }

        #endregion

        #region [0.7.] OVERRIDES ------------------------------------------------

        /// <summary>
        /// Starts with Name, "Data = " and Type joined with no separator, e.g. "wwwData = A". Then
        /// it adds every other field except the name fields, expanding arrays element by element,
        /// and appends a byte-array Data as hex, e.g. "01-0A", at the end.
        /// </summary>
        public override String ToString()
        {
            String separator = StringTable.axq(1787417925);
            String result = String.Concat(this["Name"], "Data = ", this["Type"]);

            foreach (String key in this._values.Keys)
            {
                if (key == "FullName" || key == "Type" || key == "NodeName" || key == "Data" || key == "NameNode" || key == "Name")
                    continue;

                if (this[key] is Array)
                {
                    foreach (Object item in (Array)this[key])
                        result = String.Concat(result, separator, item);
                }
                else
                {
                    result = String.Concat(result, separator, this[key]);
                }
            }

            Byte[] data = this._values.ContainsKey("Data") ? this["Data"] as Byte[] : null;
            if (data != null && data.Length > 0)
                result = result + separator + BitConverter.ToString(data);

            return result;
        }

        #endregion

        #region [0.8.] STRUCTURES -----------------------------------------------

        /// <summary>
        /// Sequential layout mirroring the per-record header in the native buffer; StructSize is
        /// how far the record data lies past the header start.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class RecordHeader
        {
            private UInt16 dataLength;
            private DnsType recordType;
            private Int32 flags;
            private Int32 ttl;
            private Int32 reserved;
            private Int32 reservedTwo;
            private Int32 reservedThree;
            public static readonly Int32 StructSize = Marshal.SizeOf(typeof(RecordHeader));

            public UInt16 GetDataLength()
            {
                return dataLength;
            }

            private void SetDataLength(UInt16 value)
            {
                dataLength = value;
            }

            public DnsType GetRecordType()
            {
                return recordType;
            }

            private void SetRecordType(DnsType value)
            {
                recordType = value;
            }

            public Int32 GetFlags()
            {
                return flags;
            }

            private void SetFlags(Int32 value)
            {
                flags = value;
            }

            public Int32 GetTtl()
            {
                return ttl;
            }

            private void SetTtl(Int32 value)
            {
                ttl = value;
            }

            public Int32 GetReserved()
            {
                return reserved;
            }

            private void SetReserved(Int32 value)
            {
                reserved = value;
            }

            public Int32 GetReservedTwo()
            {
                return reservedTwo;
            }

            private void SetReservedTwo(Int32 value)
            {
                reservedTwo = value;
            }

            public Int32 GetReservedThree()
            {
                return reservedThree;
            }

            private void SetReservedThree(Int32 value)
            {
                reservedThree = value;
            }
        }

        /// <summary>
        /// Sequential layout mirroring the section header; the owner name's bytes follow nameLength
        /// within the padded struct size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class RecordSection
        {
            private UInt16 headerSize;
            private UInt16 recordCount;
            private Int32 length;
            private Int32 additionalCount;
            private Byte nameLength;
            public static readonly Int32 StructSize = Marshal.SizeOf(typeof(RecordSection));

            public UInt16 GetHeaderSize()
            {
                return headerSize;
            }

            private void SetHeaderSize(UInt16 value)
            {
                headerSize = value;
            }

            public UInt16 GetRecordCount()
            {
                return recordCount;
            }

            private void SetRecordCount(UInt16 value)
            {
                recordCount = value;
            }

            public Int32 GetLength()
            {
                return length;
            }

            private void SetLength(Int32 value)
            {
                length = value;
            }

            public Int32 GetAdditionalCount()
            {
                return additionalCount;
            }

            private void SetAdditionalCount(Int32 value)
            {
                additionalCount = value;
            }

            public Byte GetNameLength()
            {
                return nameLength;
            }

            private void SetNameLength(Byte value)
            {
                nameLength = value;
            }
        }

        /// <summary>
        /// Holds the low three bits of a KEY or DNSKEY flags field.
        /// </summary>
        [Flags]
        private enum UpdateFlags : int
        {
            None = 0,
            ZoneControl = 1,
            StrongUpdate = 2,
            UniqueNameUpdate = 4
        }

        #endregion
    }
}
