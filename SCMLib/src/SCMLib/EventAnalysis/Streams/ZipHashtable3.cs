/*
 * Two write-once dictionaries that keep keys and values in wrapper objects and unwrap them only on
 * lookup or enumeration. In ZipHashtable3, Add stores the wrapped pair, writes one serialized
 * sample per block of blockSize entries to a raw stream, and queues the wrapper. Once at least
 * blockSize * windowBlocks / 2 entries exist, each further whole block triggers PackPending, which
 * deflates the queued wrappers block by block using a preset dictionary cut from those samples.
 * ZipHashtable4 hands that work to one CompressedEventStream per side and keeps the DeferredValue
 * handles it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// Keys and values live in items as CompressedBinaryStore wrappers; the raw and packed streams,
    /// offset maps, queues and deflaters exist once per side, and a side with a null BinaryProvider
    /// is only wrapped, never sampled or packed.
    /// </summary>
    public class ZipHashtable3<T, K> : IDictionary<T, K>
    {
        private int blockSize = 20;
        /// <summary>
        /// Window width in blocks; with the defaults, packing starts at 20 * 20 / 2 = 200 entries
        /// and a preset dictionary spans at most 20 block samples.
        /// </summary>
        private int windowBlocks = 20;
        /// <summary>
        /// Holds one serialized key per block (the key added while the pending count is a multiple
        /// of blockSize); its buffer is the source of the deflate preset dictionary.
        /// </summary>
        private MemoryStream keyRawStream = new MemoryStream();
        private MemoryStream keyPackedStream = new MemoryStream();
        /// <summary>
        /// Maps an entry index (0, 20, 40, ... with the default blockSize) to the byte position in
        /// keyRawStream where that block's sample starts.
        /// </summary>
        private Dictionary<int, int> keyBlockOffsets = new Dictionary<int, int>();
        private int packedKeyCount;
        private Queue<CompressedBinaryStore<T>> pendingKeys = new Queue<CompressedBinaryStore<T>>();
        /// <summary>
        /// -1 means no compression block has been started, which makes PackPending reset the
        /// deflater and set a dictionary on its next object.
        /// </summary>
        private int keyDictionaryOffset = -1;
        private Deflater keyDeflater = new Deflater();

        /// <summary>
        /// The value-side fields mirror the key-side ones above and are driven the same way by Add
        /// and PackPending.
        /// </summary>
        private MemoryStream valueRawStream = new MemoryStream();
        private MemoryStream valuePackedStream = new MemoryStream();
        private Dictionary<int, int> valueBlockOffsets = new Dictionary<int, int>();
        private int packedValueCount;
        private Queue<CompressedBinaryStore<K>> pendingValues = new Queue<CompressedBinaryStore<K>>();
        private int valueDictionaryOffset = -1;
        private Deflater valueDeflater = new Deflater();
        private BinaryProvider<T> keyProvider;
        private BinaryProvider<K> valueProvider;

        private IEqualityComparer<T> keyComparer;
        private Dictionary<CompressedBinaryStore<T>, CompressedBinaryStore<K>> items;

        /// <summary>
        /// Either provider may be null; comp may also be null, in which case KeyComparer falls back
        /// as described there.
        /// </summary>
        public ZipHashtable3(BinaryProvider<T> keyBp, BinaryProvider<K> valueBp, IEqualityComparer<T> comp)
        {
            this.keyProvider = keyBp;
            this.valueProvider = valueBp;
            this.keyComparer = comp;
            this.items = new Dictionary<CompressedBinaryStore<T>, CompressedBinaryStore<K>>(new KeyComparer(comp));
            this.Clear();

        }


        /// <summary>
        /// A duplicate key throws from items.Add before anything is written to the streams or
        /// queues, so a rejected call leaves the packing state unchanged.
        /// </summary>
        public void Add(T key, K value)
        {
            CompressedBinaryStore<T> key_ck = new CompressedBinaryStore<T>(key);
            CompressedBinaryStore<K> value_ck = new CompressedBinaryStore<K>(value);
            this.items.Add(key_ck, value_ck);

            if (this.keyProvider != null)
            {
                // Before the enqueue, pendingKeys.Count equals the new entry's index modulo
                // blockSize, because packs drain the queue only at whole blocks; so entries 0, 20,
                // 40, ... record an offset under their index and write their bytes as that block's
                // sample.
                if (this.pendingKeys.Count % this.blockSize == 0)
                {
                    this.keyBlockOffsets[this.items.Count - 1] = (int)this.keyRawStream.Position;
                    byte[] tempArray = this.keyProvider.ToByteArray(key);
                    this.keyRawStream.Write(tempArray, 0, tempArray.Length);
                }
                this.pendingKeys.Enqueue(key_ck);
            }

            if (this.valueProvider != null)
            {
                if (this.pendingValues.Count % this.blockSize == 0)
                {
                    this.valueBlockOffsets[this.items.Count - 1] = (int)this.valueRawStream.Position;
                    byte[] tempArray = this.valueProvider.ToByteArray(value);
                    this.valueRawStream.Write(tempArray, 0, tempArray.Length);
                }
                this.pendingValues.Enqueue(value_ck);
            }

            // Packing starts when items.Count reaches 200 by default and then repeats at each
            // whole block: at 200 all 200 queued entries are packed, at 220 the next 20, and so
            // on, keeping the queue a multiple of blockSize as PackPending requires.
            if (this.items.Count >= blockSize * windowBlocks / 2 && this.items.Count % blockSize == 0)
            {
                if (this.keyProvider != null)
                {
                    PackPending<T>(this.pendingKeys, this.keyBlockOffsets, ref this.keyDictionaryOffset, this.keyDeflater, this.keyPackedStream, this.keyRawStream, this.keyProvider, ref this.packedKeyCount);
                }
                if (this.valueProvider != null)
                {
                    PackPending<K>(this.pendingValues, this.valueBlockOffsets, ref this.valueDictionaryOffset, this.valueDeflater, this.valuePackedStream, this.valueRawStream, this.valueProvider, ref this.packedValueCount);
                }

            }
        }

        /// <summary>
        /// Drains the queue one object at a time, opening a deflate block with a preset dictionary
        /// when none is open and finishing it after every blockSize objects; dictionaryOffset and
        /// packedCount are ref so each side keeps its own progress.
        /// </summary>
        private void PackPending<Q>(Queue<CompressedBinaryStore<Q>> pending, Dictionary<int, int> blockOffsets, ref int dictionaryOffset, Deflater deflater, MemoryStream packedStream, MemoryStream rawStream, BinaryProvider<Q> provider, ref int packedCount)
        {
            if (pending.Count % this.blockSize != 0)
            {
                throw new ArgumentException(string.Format(StringTable.axq(1787407047), pending.Count, blockSize));
            }
            BlockInfo bPair = null;
            int rawObjectBufferRemain = 0;

            while (pending.Count > 0)
            {
                CompressedBinaryStore<Q> rawObject = pending.Dequeue();

                // Start index of the newest block; for 200 entries, (199 / 20) * 20 = 180. Its
                // offset exists because Add recorded one at every multiple of blockSize.
                int lastBatchWindow = (this.items.Count - 1) / blockSize * blockSize;
                // The start is the lesser of (packedCount rounded down to a block, minus half the
                // window) and (newest block minus the whole window), clamped at 0; the end is
                // start plus the whole window, capped at the newest block. With 1000 entries and
                // packedCount 980: min(780, 580) = 580, end 980. With 200 entries and packedCount
                // 0: min(-200, -220) clamps to 0, end min(400, 180) = 180.
                int cnWinStart = packedCount / blockSize * blockSize - blockSize * windowBlocks / 2;
                if (cnWinStart > lastBatchWindow - blockSize * windowBlocks)
                {
                    cnWinStart = lastBatchWindow - blockSize * windowBlocks;
                }
                if (cnWinStart < 0)
                {
                    cnWinStart = 0;
                }
                int cnWinEnd = cnWinStart + blockSize * windowBlocks;
                if (cnWinEnd > lastBatchWindow)
                {
                    cnWinEnd = lastBatchWindow;
                }

                // After FlushDeflater finishes a block, or on the first object (the -1 sentinel),
                // the deflater is reset, the new block's start in packedStream is recorded, and
                // the samples between the window offsets become the preset dictionary; the length
                // stops at the end block's offset, so that block's own sample is excluded.
                if (deflater.IsFinished || dictionaryOffset == -1)
                {
                    bPair = new BlockInfo();
                    bPair.zx = (int)packedStream.Position;
                    rawObjectBufferRemain = 0;
                    deflater.Reset();
                    deflater.SetDictionary(rawStream.GetBuffer(), blockOffsets[cnWinStart], blockOffsets[cnWinEnd] - blockOffsets[cnWinStart]);
                    dictionaryOffset = blockOffsets[cnWinStart];
                }

                rawObject.DeflateInto(packedStream, bPair, ref rawObjectBufferRemain, rawStream, blockOffsets[cnWinStart], blockOffsets[cnWinEnd] - blockOffsets[cnWinStart], deflater, provider);
                packedCount++;
                // packedCount only ever grows by whole blocks per pack, so a pack never ends with
                // a block still open.
                if (packedCount % blockSize == 0)
                {
                    FlushDeflater(deflater, bPair, packedStream);
                }
            }
        }

        /// <summary>
        /// Finishes the deflate stream and drains its remaining output into dcBinary in chunks of
        /// up to 1024 bytes, adding each chunk's length to zy; once Deflate returns 0, IsFinished
        /// makes PackPending open a fresh block next time.
        /// </summary>
        private void FlushDeflater(Deflater deflater, BlockInfo bP, MemoryStream dcBinary)
        {
            deflater.Finish();

            byte[] tempBuf = new byte[1024];
            while (true)
            {
                int len = deflater.Deflate(tempBuf);
                if (len == 0)
                    break;

                dcBinary.Write(tempBuf, 0, len);
                bP.zy += len;
            }
        }

        /// <summary>
        /// Probes with a throwaway wrapper; KeyComparer calls GetValue on both it and each stored
        /// key being compared.
        /// </summary>
        public bool ContainsKey(T key)
        {
            return this.items.ContainsKey(new CompressedBinaryStore<T>(key));
        }

        public ICollection<T> Keys
        {
            get
            {
                throw new Exception(StringTable.axq(1787405993));
            }
        }

        public bool Remove(T key)
        {
            throw new Exception(StringTable.axq(1787405993));
        }

        /// <summary>
        /// On a miss, value is default(K) and false is returned; on a hit the stored wrapper's
        /// GetValue supplies the value.
        /// </summary>
        public bool TryGetValue(T key, out K value)
        {
            CompressedBinaryStore<K> value_ck;
            if (this.items.TryGetValue(new CompressedBinaryStore<T>(key), out value_ck))
            {
                value = value_ck.GetValue();
                return true;
            }
            else
            {
                value = default(K);
                return false;
            }
        }

        public ICollection<K> Values
        {
            get
            {
                throw new Exception(StringTable.axq(1787405993));
            }
        }

        public K this[T key]
        {
            get
            {
                return this.items[new CompressedBinaryStore<T>(key)].GetValue();
            }
            set
            {
                throw new Exception(StringTable.axq(1787405993));
            }
        }

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        public void Add(KeyValuePair<T, K> item)
        {
            this.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Disposes every wrapper before dropping it, replaces the four streams with empty ones,
        /// and resets the queues, pack counters and -1 sentinels so the next pack opens a new
        /// block.
        /// </summary>
        public void Clear()
        {
            foreach (var pair in this.items)
            {
                pair.Key.Dispose();
                pair.Value.Dispose();
            }
            this.items.Clear();

            if (this.keyRawStream != null)
                this.keyRawStream.Dispose();
            this.keyRawStream = new MemoryStream();

            if (this.valueRawStream != null)
                this.valueRawStream.Dispose();
            this.valueRawStream = new MemoryStream();

            if (this.keyPackedStream != null)
                this.keyPackedStream.Dispose();
            this.keyPackedStream = new MemoryStream();

            if (this.valuePackedStream != null)
                this.valuePackedStream.Dispose();
            this.valuePackedStream = new MemoryStream();

            this.pendingKeys.Clear();
            this.pendingValues.Clear();
            this.packedKeyCount = 0;
            this.packedValueCount = 0;
            this.keyDictionaryOffset = -1;
            this.valueDictionaryOffset = -1;

        }

        public bool Contains(KeyValuePair<T, K> item)
        {
            throw new Exception(StringTable.axq(1787405993));
        }

        public void CopyTo(KeyValuePair<T, K>[] array, int arrayIndex)
        {
            throw new Exception(StringTable.axq(1787405993));
        }

        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                throw new Exception(StringTable.axq(1787405993));
            }
        }

        public bool Remove(KeyValuePair<T, K> item)
        {
            throw new Exception(StringTable.axq(1787405993));
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        /// <summary>
        /// Order is the inner dictionary's; pairs are unwrapped only when Current is read.
        /// </summary>
        public IEnumerator<KeyValuePair<T, K>> GetEnumerator()
        {
            return new KeyValueEnumerator(this.items.GetEnumerator());
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Sums the compressed lengths of keys whose wrappers report being compressed, then divides
        /// by blockSize with integer division, e.g. 450 bytes gives 22; uncompressed keys add
        /// nothing.
        /// </summary>
        public int PackedKeySize
        {
            get
            {
                int kSize = 0;
                foreach (CompressedBinaryStore<T> key in this.items.Keys)
                {
                    if (key.IsCompressed())
                    {
                        kSize += key.GetCompressedLength();
                    }
                }
                return kSize / blockSize;
            }
        }


        public int PackedValueSize
        {
            get
            {
                int vSize = 0;
                foreach (CompressedBinaryStore<K> value in this.items.Values)
                {
                    if (value.IsCompressed())
                    {
                        vSize += value.GetCompressedLength();
                    }
                }
                return vSize / blockSize;
            }
        }

        /// <summary>
        /// Lets items compare wrappers by their unwrapped keys, using the supplied comparer or
        /// object.Equals when none was given.
        /// </summary>
        sealed class KeyComparer : IEqualityComparer<CompressedBinaryStore<T>>
        {
            private IEqualityComparer<T> comparer;

            public KeyComparer(IEqualityComparer<T> a)
            {
                this.comparer = a;
            }

            public bool Equals(CompressedBinaryStore<T> a, CompressedBinaryStore<T> b)
            {
                if (this.comparer != null)
                    return comparer.Equals(a.GetValue(), b.GetValue());
                else
                    return object.Equals(a.GetValue(), b.GetValue());
            }

            public int GetHashCode(CompressedBinaryStore<T> a)
            {
                if (this.comparer != null)
                    return this.comparer.GetHashCode(a.GetValue());

                // With no comparer, the hash comes from the wrapper's own GetHashCode, not from
                // the unwrapped key.
                return a.GetHashCode();
            }
        }

        /// <summary>
        /// Every read of Current calls GetValue on both sides again, so repeated reads repeat the
        /// unwrapping.
        /// </summary>
        sealed class KeyValueEnumerator : IEnumerator<KeyValuePair<T, K>>
        {
            IEnumerator<KeyValuePair<CompressedBinaryStore<T>, CompressedBinaryStore<K>>> inner;

            internal KeyValueEnumerator(IEnumerator<KeyValuePair<CompressedBinaryStore<T>, CompressedBinaryStore<K>>> a)
            {
                inner = a;

            }

            #region IEnumerator<KeyValuePair<TKey,TValue>> Members

            public KeyValuePair<T, K> Current
            {
                get
                {
                    T key = inner.Current.Key.GetValue();

                    KeyValuePair<CompressedBinaryStore<T>, CompressedBinaryStore<K>> kvp = inner.Current;

                    return new KeyValuePair<T, K>(key, kvp.Value.GetValue());
                }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                inner.Dispose();
            }

            #endregion

            #region IEnumerator Members

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return (object)Current;
                }
            }

            public bool MoveNext()
            {
                return inner.MoveNext();
            }

            public void Reset()
            {
                inner.Reset();
            }

            #endregion
        }

    }

    /// <summary>
    /// Same dictionary surface as ZipHashtable3, but each side with a provider gets a
    /// CompressedEventStream built with blocks of 20 and a window of 30 blocks (field initializers
    /// run before the constructor body), and items stores the DeferredValue handles it returns.
    /// </summary>
    public class ZipHashtable4<T, K> : IDictionary<T, K>
    {
        private CompressedEventStream<T> keyStream;
        private CompressedEventStream<K> valueStream;
        private IEqualityComparer<T> keyComparer;
        private Dictionary<DeferredValue<T>, DeferredValue<K>> items;

        private int blockSize = 20;
        private int windowBlocks = 30;

        public ZipHashtable4(BinaryProvider<T> keyBp, BinaryProvider<K> valueBp, IEqualityComparer<T> comp)
        {
            if (keyBp != null)
                keyStream = new CompressedEventStream<T>(keyBp, blockSize, windowBlocks);

            if (valueBp != null)
                valueStream = new CompressedEventStream<K>(valueBp, blockSize, windowBlocks);

            keyComparer = comp;
            items = new Dictionary<DeferredValue<T>, DeferredValue<K>>(new HashedKeyComparer(comp));
            this.Clear();
        }


        /// <summary>
        /// Keys go through keyStream.Add with keyComparer and values through valueStream.Add with
        /// no comparer, each side falling back to a plain DeferredValue without a stream; both
        /// streams accept the pair before items.Add, which throws on a duplicate key.
        /// </summary>
        public void Add(T key, K value)
        {
            DeferredValue<T> key_ck = new DeferredValue<T>(key, keyComparer);
            DeferredValue<K> value_ck = new DeferredValue<K>(value);

            if (this.keyStream != null)
            {
                key_ck = keyStream.Add(key, this.keyComparer);
            }
            else
            {
                key_ck = new DeferredValue<T>(key, this.keyComparer);
            }

            if (this.valueStream != null)
            {
                value_ck = valueStream.Add(value, null);
            }
            else
            {
                value_ck = new DeferredValue<K>(value);
            }

            this.items.Add(key_ck, value_ck);
        }

        /// <summary>
        /// Probes with a fresh DeferredValue carrying the same comparer; HashedKeyComparer hashes
        /// it with GetHash and compares unwrapped values.
        /// </summary>
        public bool ContainsKey(T key)
        {
            return this.items.ContainsKey(new DeferredValue<T>(key, this.keyComparer));
        }

        /// <summary>
        /// Views over the live inner key and value collections, so later Adds show up in them;
        /// enumeration unwraps each handle.
        /// </summary>
        public ICollection<T> Keys
        {
            get
            {
                return new KeyCollectionView<T>(this.items.Keys);
            }
        }

        public bool Remove(T key)
        {
            throw new Exception(StringTable.axq(1787405993));
        }

        public bool TryGetValue(T key, out K value)
        {
            DeferredValue<K> value_ck;
            if (this.items.TryGetValue(new DeferredValue<T>(key, this.keyComparer), out value_ck))
            {
                value = value_ck.GetValue();
                return true;
            }
            else
            {
                value = default(K);
                return false;
            }
        }

        public ICollection<K> Values
        {
            get
            {
                return new KeyCollectionView<K>(this.items.Values);
            }
        }

        public K this[T key]
        {
            get
            {
                return this.items[new DeferredValue<T>(key, this.keyComparer)].GetValue();
            }
            set
            {
                throw new Exception(StringTable.axq(1787405993));
            }
        }

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        public void Add(KeyValuePair<T, K> item)
        {
            this.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Empties the map and resets each existing stream; a side without a provider has no stream
        /// to reset.
        /// </summary>
        public void Clear()
        {
            this.items.Clear();

            if (this.keyStream != null)
            {
                this.keyStream.Reset();
            }
            if (this.valueStream != null)
            {
                this.valueStream.Reset();
            }
        }

        public bool Contains(KeyValuePair<T, K> item)
        {
            throw new Exception(StringTable.axq(1787405993));
        }

        public void CopyTo(KeyValuePair<T, K>[] array, int arrayIndex)
        {
            throw new Exception(StringTable.axq(1787405993));
        }

        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                throw new Exception(StringTable.axq(1787405993));
            }
        }

        public bool Remove(KeyValuePair<T, K> item)
        {
            throw new Exception(StringTable.axq(1787405993));
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        public IEnumerator<KeyValuePair<T, K>> GetEnumerator()
        {
            return new PackedEnumerator(this.items.GetEnumerator());
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// The key stream's total compressed size, or 0 when keys have no stream.
        /// </summary>
        public int PackedKeySize
        {
            get
            {
                if (this.keyStream != null)
                {
                    return keyStream.GetTotalCompressedSize();
                }
                return 0;
            }
        }

        public int PackedValueSize
        {
            get
            {
                if (this.valueStream != null)
                {
                    return valueStream.GetTotalCompressedSize();
                }
                return 0;
            }
        }

        sealed class PackedEnumerator : IEnumerator<KeyValuePair<T, K>>
        {
            IEnumerator<KeyValuePair<DeferredValue<T>, DeferredValue<K>>> inner;

            internal PackedEnumerator(IEnumerator<KeyValuePair<DeferredValue<T>, DeferredValue<K>>> a)
            {
                inner = a;
            }

            #region IEnumerator<KeyValuePair<TKey,TValue>> Members

            public KeyValuePair<T, K> Current
            {
                get
                {
                    T key = inner.Current.Key.GetValue();

                    KeyValuePair<DeferredValue<T>, DeferredValue<K>> kvp = inner.Current;
                    return new KeyValuePair<T, K>(key, kvp.Value.GetValue());
                }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                inner.Dispose();
            }

            #endregion

            #region IEnumerator Members

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return (object)Current;
                }
            }

            public bool MoveNext()
            {
                return inner.MoveNext();
            }

            public void Reset()
            {
                inner.Reset();
            }

            #endregion
        }

        /// <summary>
        /// Equals unwraps both handles and uses the supplied comparer or object.Equals; GetHashCode
        /// uses the handle's GetHash, so the comparer given here takes part only in Equals.
        /// </summary>
        sealed class HashedKeyComparer : IEqualityComparer<DeferredValue<T>>
        {
            private IEqualityComparer<T> comparer;

            public HashedKeyComparer(IEqualityComparer<T> a)
            {
                comparer = a;
            }

            #region IEqualityComparer<DeferredValue<T>> Members

            public bool Equals(DeferredValue<T> a, DeferredValue<T> b)
            {
                if (this.comparer != null)
                    return comparer.Equals(a.GetValue(), b.GetValue());
                else
                    return object.Equals(a.GetValue(), b.GetValue());
            }

            public int GetHashCode(DeferredValue<T> a)
            {
                DeferredValue<T> value = a;

                return value.GetHash();
            }

            #endregion
        }

        /// <summary>
        /// Read-only ICollection over DeferredValue handles: Count and Contains forward to the
        /// wrapped collection, enumeration yields unwrapped values lazily, and every mutating
        /// member, CopyTo and IsReadOnly throw NotSupportedException.
        /// </summary>
        sealed class KeyCollectionView<T2> : ICollection<T2>
        {
            private ICollection<DeferredValue<T2>> items;

            public KeyCollectionView(ICollection<DeferredValue<T2>> a)
            {
                items = a;
            }

            #region ICollection<T2> Members

            public void Add(T2 a)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(T2 a)
            {
                return items.Contains(new DeferredValue<T2>(a));
            }

            public void CopyTo(T2[] a, int b)
            {
                throw new NotSupportedException();
            }

            public int Count
            {
                get
                {
                    return items.Count;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    throw new NotSupportedException();
                }
            }

            public bool Remove(T2 a)
            {
                throw new NotSupportedException();
            }

            #endregion

            #region IEnumerable<T2> Members

            public IEnumerator<T2> GetEnumerator()
            {
                foreach (DeferredValue<T2> key in this.items)
                {
                    yield return key.GetValue();
                }
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }
    }
}
