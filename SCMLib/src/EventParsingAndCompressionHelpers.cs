/*
 * Gathers several helpers. EventFieldParser reads subject, object, user and domain from named
 * fields of a parsed security-log line, and FileAccessParser and SecurityEventParser supply
 * access-mask parsing and field keys for their event kinds. EventLogChangeMerger matches MSI
 * installer events in saved logs to detected changes and copies who and when onto them.
 * DeflaterStateCopier uses reflection on private SharpZipLib members to reset a deflater or
 * inflater and copy dictionary state between deflaters. ByteScrambler transforms a byte array in
 * place with a stream derived from the key.
 */
using System;
using System.Collections.Generic;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib;

/// <summary>
/// Base class of EventLog Analysis parsed event to handle windows security log
/// </summary>
abstract class EventFieldParser : SCMLib.EventAnalysis.ParsedEventBase
{
    /// <summary>
    /// Field names that subclasses set; a null or empty key means that value is not looked up.
    /// </summary>
    protected string subjectKey;
    protected string userKey;
    protected string domainKey;
    protected string objectKey;

    private string logonIdValue;
    private string objectFullPath;

    /// <summary>
    /// Return event data : subject
    /// </summary>
    public string SubjectValue()
    {
        // Holds the field read through subjectKey; it stays null until SetLine finds that key.
        return (logonIdValue);
    }

    /// <summary>
    /// Set event data : subject
    /// </summary>
    public void SetSubjectValue(string value)
    {
        logonIdValue = value;
    }

    /// <summary>
    /// Return event data : object full path 
    /// </summary>
    public string ObjectValue()
    {
        return (objectFullPath);
    }

    /// <summary>
    /// Set event data : object full path 
    /// </summary>
    public void SetObjectValue(string value)
    {
        objectFullPath = value;
    }

    /// <summary>
    /// Parse event line and fill property value
    /// </summary>
    /// <param name="line">Windows security line</param>
    public override void SetLine(string line)
    {
        // The base call must come first, because it fills strParts, which both lookups below read.
        base.SetLine(line);
        ResolveSubjectValue();
        ResolveObjectValue();
    }

    /// <summary>
    /// Extract domain
    /// </summary>
    protected override void InitDomain()
    {
        base.InitDomain();
        // The base class's value wins; the domainKey field is only a fallback when the base leaves
        // domain empty.
        if (!string.IsNullOrEmpty(domain)) return;

        if (!string.IsNullOrEmpty(domainKey)) strParts.TryGetValue(domainKey, out domain);
    }

    /// <summary>
    /// Extract user string
    /// </summary>
    protected override void InitUser()
    {
        base.InitUser();
        // The same fallback as InitDomain, for the user through userKey.
        if (!string.IsNullOrEmpty(user)) return;

        if (!string.IsNullOrEmpty(userKey)) strParts.TryGetValue(userKey, out user);
    }
    protected virtual void ResolveSubjectValue()
    {
        if (!string.IsNullOrEmpty(subjectKey)) strParts.TryGetValue(subjectKey, out logonIdValue);
    }
    protected virtual void ResolveObjectValue()
    {
        if (!string.IsNullOrEmpty(objectKey)) strParts.TryGetValue(objectKey, out objectFullPath);
    }
}

/// <summary>
/// Reads access masks with the file access parser rather than the base class's own parsing.
/// </summary>
sealed class FileAccessParser : RegistryAccessParserBase
{
    protected override int ParseAccessMask(string strAccess)
    {
        return Parser.ParseFileAccess(strAccess);
    }
}

/// <summary>
/// Fills who changed and when for detected changes from installer events of saved event logs
/// </summary>
sealed class EventLogChangeMerger
{
    private string logFolder;
    private SCMLib.EventAnalysis.Streams.HashSet<SCChangeDetails> detailsSet =
        new SCMLib.EventAnalysis.Streams.HashSet<SCChangeDetails>(new ChangeDetailsComparer());
    /// <summary>
    /// Uses ChangeElemComparer, so matching here follows that comparer rather than the path
    /// comparer used by EventLogChangeProcessor.
    /// </summary>
    private Dictionary<SCChangeElem, List<ExtChange>> changesByElem =
        new Dictionary<SCChangeElem, List<ExtChange>>(new ChangeElemComparer());

    public EventLogChangeMerger(string logFolder)
    {
        this.logFolder = logFolder;
    }

    public void MergeEventLogChanges(List<SCMLib.ServerSessions.EventLogFile> logFiles, List<ExtChange> changes)
    {
        // Groups the changes by key. The map is never cleared, so repeated calls append to
        // existing groups.
        foreach (var change in changes)
        {
            List<ExtChange> sameChanges = null;
            if (!changesByElem.TryGetValue(change.Change, out sameChanges))
            {
                sameChanges = new List<ExtChange>();
                changesByElem[change.Change] = sameChanges;
            }
            sameChanges.Add(change);
        }

        var filePaths = new List<string>();
        foreach (var logFile in logFiles)
            filePaths.Add(Funcs.Combine(logFolder, logFile.FileName));

        var reader = new SCMLib.EventAnalysis.Streams.AdevtReader(filePaths);
        foreach (string line in reader)
        {
            var msiEvent = new MsiInstallerEvent();
            msiEvent.SetLine(line);
            // Lines that do not parse as valid installer events are skipped.
            if (!msiEvent.isValidEvent()) continue;

            var analyzed = new SCMLib.EventAnalysis.AuditTypes.MsiInstaller.AnalyzedEvent(msiEvent);
            SCChangeElem eventChange = analyzed.BuildMsiChange();
            List<ExtChange> matching = null;
            if (!changesByElem.TryGetValue(eventChange, out matching))
                matching = new List<ExtChange>();

            foreach (var ext in matching)
            {
                SCChangeElem target = ext.Change;
                // A Modified event with details is copied only when the target's first detail is
                // in the event's detail set, and the set entry for the event's first detail has
                // the same property name, ignoring case. This needs at least one detail on the
                // target. Every other event is copied unconditionally.
                if (eventChange.ctChangeType == ChangeType.Modified && eventChange.arrDetails.Count > 0)
                {
                    detailsSet.Clear();
                    foreach (SCChangeDetails details in eventChange.arrDetails)
                        detailsSet.Put(details);

                    var first = (SCChangeDetails)eventChange.arrDetails[0];
                    if (detailsSet.Contains((SCChangeDetails)target.arrDetails[0]))
                    {
                        var found = detailsSet.Get(first);
                        if (string.Equals(found.strPropName, first.strPropName, StringComparison.OrdinalIgnoreCase))
                            CopyWhoChanged(target, eventChange);
                    }
                }
                else
                {
                    CopyWhoChanged(target, eventChange);
                }
            }
        }
    }

    /// <summary>
    /// Replaces the target's accounts with the source's. when is assigned inside the loop, so a
    /// source with no accounts empties the target but leaves its time.
    /// </summary>
    private static void CopyWhoChanged(SCChangeElem target, SCChangeElem source)
    {
        target.hWhoChanged.Clear();
        foreach (string account in source.hWhoChanged.Keys)
        {
            target.hWhoChanged[account] = source.hWhoChanged[account];
            target.when = source.when;
        }
    }
}

sealed class SecurityEventParser : ObjectHandleEvent
{
    protected override void SetKeys()
    {
        // Chooses field keys by event ID; the three IDs set different key groups, and any other ID
        // leaves every key unset.
        if (EventId == 4656)
        {
            ClientUserKey = StringTable.Get(1787414737);
            ClientDomainKey = StringTable.Get(1787414746);
            ObjectTypeKey = StringTable.Get(1787409736);
            ObjectNameKey = StringTable.Get(1787409764);
            HandleIdKey = StringTable.Get(1787409680);
            RequestedMaskKey = StringTable.Get(1787409705);
            return;
        }
        if (EventId == 4663)
        {
            ClientUserKey = StringTable.Get(1787414737);
            ClientDomainKey = StringTable.Get(1787414746);
            HandleIdKey = StringTable.Get(1787409680);
            UsedMaskKey = StringTable.Get(1787409669);
            ObjectTypeKey = StringTable.Get(1787409736);
            ObjectNameKey = StringTable.Get(1787409764);
            return;
        }
        if (EventId == 4658)
        {
            ClientUserKey = StringTable.Get(1787414737);
            ClientDomainKey = StringTable.Get(1787414746);
            HandleIdKey = StringTable.Get(1787409680);
        }
    }

    protected override int ParseAccessMask(string strAccess)
    {
        return Parser.ParseFileAccess(strAccess);
    }
}

/// <summary>
/// Relies on SharpZipLib having the private members named here. The static constructor looks each
/// one up once and every call reuses them.
/// </summary>
sealed class DeflaterStateCopier
{
    private static readonly System.Reflection.FieldInfo level;
    private static readonly System.Reflection.FieldInfo engine;
    private static readonly System.Reflection.FieldInfo uncom;
    private static readonly System.Reflection.FieldInfo pending;
    private static readonly System.Reflection.FieldInfo adlerS1;
    private static readonly System.Reflection.MethodInfo DeflaterPendingFlush;
    private static readonly System.Reflection.MethodInfo DeflaterHuffmanFlush;
    private static readonly System.Reflection.MethodInfo AdlerReset;
    private static readonly System.Reflection.FieldInfo adler;
    private static readonly System.Reflection.FieldInfo head;
    private static readonly System.Reflection.FieldInfo ins_h;
    private static readonly System.Reflection.FieldInfo prev;
    private static readonly System.Reflection.FieldInfo window;
    private static readonly System.Reflection.FieldInfo strstart;
    private static readonly System.Reflection.FieldInfo lookahead;
    private static readonly System.Reflection.FieldInfo dh;
    private static readonly System.Reflection.FieldInfo flushLevel;
    private static readonly System.Reflection.FieldInfo totalIn;
    private static readonly System.Reflection.FieldInfo totalOut;
    private static readonly System.Reflection.FieldInfo flushing;
    private static readonly System.Reflection.FieldInfo status2;
    private static readonly System.Reflection.FieldInfo mode2;
    private static readonly System.Reflection.FieldInfo offset2;
    static DeflaterStateCopier()
    {
        // Fields are private instance members; the Reset methods are looked up as public instance
        // methods.
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;

        var type = typeof(ICSharpCode.SharpZipLib.Zip.Compression.Deflater);
        level = type.GetField("level", flags);
        engine = type.GetField("engine", flags);
        uncom = type.GetField("uncom", flags);
        pending = type.GetField(StringTable.Get(1787387596), flags);
        var DEType = typeof(ICSharpCode.SharpZipLib.Zip.Compression.DeflaterEngine);
        adler = DEType.GetField("adler", flags);
        var AdlerType = typeof(ICSharpCode.SharpZipLib.Checksum.Adler32);
        adlerS1 = AdlerType.GetField("s1", flags);
        head = DEType.GetField("head", flags);
        ins_h = DEType.GetField("ins_h", flags);
        prev = DEType.GetField("prev", flags);
        window = DEType.GetField(StringTable.Get(1787387443), flags);
        strstart = DEType.GetField(StringTable.Get(1787387428), flags);
        lookahead = DEType.GetField(StringTable.Get(1787387477), flags);
        dh = DEType.GetField(StringTable.Get(1787387460), flags);
        flushLevel = DEType.GetField(StringTable.Get(1787387466), flags);
        totalIn = DEType.GetField("totalIn", flags);
        totalOut = DEType.GetField("totalOut", flags);
        flushing = DEType.GetField(StringTable.Get(1787387289), flags);
        var DType = typeof(ICSharpCode.SharpZipLib.Zip.Compression.DeflaterPending);
        DeflaterPendingFlush = DType.GetMethod("Reset");
        var HufType = typeof(ICSharpCode.SharpZipLib.Zip.Compression.DeflaterHuffman);
        DeflaterHuffmanFlush = HufType.GetMethod("Reset");
        AdlerReset = AdlerType.GetMethod("Reset");
        var infType = typeof(ICSharpCode.SharpZipLib.Zip.Compression.Inflater);
        // status2 holds the Inflater's adler checksum, mode2 its output window, and offset2 its
        // mode field.
        status2 = infType.GetField("adler", flags);
        mode2 = infType.GetField("outputWindow", flags);
        offset2 = infType.GetField("mode", flags); // the inflater's decoding mode in SharpZipLib 1.x
    }

    /// <summary>
    /// Resets the inflater's checksum, copies the given dictionary bytes into its output window,
    /// then sets its mode field to 2.
    /// </summary>
    public void ResetInflater(ICSharpCode.SharpZipLib.Zip.Compression.Inflater target, byte[] dictionary, int offset, int length)
    {
        ((ICSharpCode.SharpZipLib.Checksum.Adler32)status2.GetValue(target)).Reset();
        ((ICSharpCode.SharpZipLib.Zip.Compression.Streams.OutputWindow)mode2.GetValue(target)).CopyDict(dictionary, offset, length);
        offset2.SetValue(target, 2);
    }

    /// <summary>
    /// Resets target, then copies the compression level and the engine's window, hash chains and
    /// position from the second deflater, so target continues from that deflater's dictionary.
    /// </summary>
    public void CopyDeflaterState(ICSharpCode.SharpZipLib.Zip.Compression.Deflater target, ICSharpCode.SharpZipLib.Zip.Compression.Deflater dictionary)
    {
        Reset(target);

        level.SetValue(target, level.GetValue(dictionary));
        CopyEngine(engine.GetValue(target), engine.GetValue(dictionary));
    }

    /// <summary>
    /// Clears target's input count and pending buffer, resets its Huffman coder and checksum,
    /// zeroes both byte totals, clears flushing and sets flushLevel to 2.
    /// </summary>
    private void Reset(ICSharpCode.SharpZipLib.Zip.Compression.Deflater target)
    {
        uncom.SetValue(target, 0);
        DeflaterPendingFlush.Invoke(pending.GetValue(target), null);

        var D = engine.GetValue(target);
        DeflaterHuffmanFlush.Invoke(dh.GetValue(D), null);
        AdlerReset.Invoke(adler.GetValue(D), null);

        totalIn.SetValue(D, 0);
        totalOut.SetValue(D, 0);
        flushing.SetValue(D, false);
        flushLevel.SetValue(D, 2);
    }

    private void CopyEngine(object target, object source)
    {
        // Only the s1 part of the checksum is copied, between the two engines' own Adler32
        // objects.
        CopyDeflateValue(adlerS1, adler.GetValue(target), adler.GetValue(source));
        CopyArray(head, target, source);
        CopyDeflateValue(ins_h, target, source);
        CopyArray(prev, target, source);
        CopyArray(window, target, source);
        CopyDeflateValue(strstart, target, source);
        CopyDeflateValue(lookahead, target, source);
    }

    private void CopyArray(System.Reflection.FieldInfo field, object target, object source)
    {
        var sourceArray = (System.Array)field.GetValue(source);
        var targetArray = (System.Array)field.GetValue(target);
        // Elements are copied into target's existing array instead of sharing the reference; the
        // target array must be at least as long as the source's.
        System.Array.Copy(sourceArray, targetArray, sourceArray.Length);
    }

    private void CopyDeflateValue(System.Reflection.FieldInfo field, object target, object source)
    {
        field.SetValue(target, field.GetValue(source));
    }
}

/// <summary>
/// Simple encoding/decoding.
/// </summary>
static class ByteScrambler
{
    /// <summary>
    /// "Encrypt" data.
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="data">Data</param>
    /// <returns>Encrypted data</returns>
    public static byte[] XorBytes(byte[] key, byte[] data)
    {
        // The key needs at least three bytes. data is changed in place, and the same array is
        // returned; empty data comes back unchanged.
        byte keyValue = key[1];
        int length = data.Length;

        // Only the low eight bits survive the cast. Example: length 5 and key[1] = 1 give (16) ^
        // (8) = 24.
        byte tmp = (byte)((length + 11) ^ (keyValue + 7));

        // The seed joins key[0] and key[2] and adds tmp shifted left by three; uint arithmetic
        // wraps. Example: key[0] = 2, key[2] = 0 and tmp 24 give 2 + 192 = 194.
        uint y = (((uint)key[0]) | (((uint)key[2]) << 8)) + ((uint)tmp << 3);

        ushort x = 0;
        for (int i = 0; i < length; i++)
        {
            // The state advances once per pair of bytes. Even indices use the low byte of its
            // upper 16 bits, and odd indices use the byte left in x after the shift.
            if ((i & 1) == 0)
            {
                y = ((y * 0x343FD) + 0x269EC3);
                x = (ushort)(y >> 16);
            }

            byte x1 = ((byte)x);
            x >>= 8;
            byte b = data[i];
            // tmp + 3 is taken as an int before the XOR, and only its low byte matters after the
            // cast; tmp 24 contributes 27.
            data[i] = (byte)(b ^ keyValue ^ (tmp + 3) ^ x1);
            // Each output byte depends on the previous input byte, not on the previous output
            // byte.
            tmp = b;
        }

        return data;
    }
}
