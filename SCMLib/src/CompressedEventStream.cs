/*
 * Keeps a series of values deflate-compressed in memory, with each block primed by a preset
 * dictionary built from sampled values. Add copies the bytes of every dictionaryInterval-th value
 * into dictionaryStream and queues every value. Once enough samples exist, Add drains the queue:
 * it opens blocks with a dictionary range from GetDictionaryRange and closes each block through
 * FinishBlock after flushInterval writes. Write appends one value to the open block and reports
 * its block index, offset and length, which Read uses to inflate that block from its start. Reset
 * must run before the first Add, because only Reset creates the two memory streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip.Compression;
using SCMLib.EventAnalysis.Streams;

internal sealed class CompressedEventStream<T0> {
    private System.IO.MemoryStream compressedStream;
    /// <summary>
    /// Maps the index of each sampled value (0, dictionaryInterval, 2 * dictionaryInterval, ...) to
    /// the position where its bytes start in dictionaryStream.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, int> dictionaryOffsets = new System.Collections.Generic.Dictionary<int, int>();

    private System.IO.MemoryStream dictionaryStream;
    private SCMLib.EventAnalysis.Streams.BinaryProvider<T0> provider;
    private CompressedBlock currentBlock;
    /// <summary>
    /// Uncompressed byte position inside the open block; Write hands it out as the offset and
    /// advances it, and opening a block sets it back to zero.
    /// </summary>
    private int currentOffset;
    private ICSharpCode.SharpZipLib.Zip.Compression.Inflater inflater = new ICSharpCode.SharpZipLib.Zip.Compression.Inflater();
    private ICSharpCode.SharpZipLib.Zip.Compression.Deflater deflater = new ICSharpCode.SharpZipLib.Zip.Compression.Deflater();
    private System.Collections.Generic.List<CompressedBlock> blocks = new System.Collections.Generic.List<CompressedBlock>();
    /// <summary>
    /// The previous dictionary range packed as (first &lt;&lt; 16) + last; it is only used to count
    /// how often the range changes.
    /// </summary>
    private int lastDictionaryRange;
    private int addedCount;
    /// <summary>
    /// Counts values taken off the queue, while addedCount counts values given to Add, so their
    /// difference is the backlog.
    /// </summary>
    private int writtenCount;
    private ICSharpCode.SharpZipLib.Zip.Compression.Deflater spareDeflater = new ICSharpCode.SharpZipLib.Zip.Compression.Deflater();
    private int dictionaryInterval;
    private int dictionaryWindow;
    private System.Collections.Generic.Queue<DeferredValue<T0>> pending = new System.Collections.Generic.Queue<DeferredValue<T0>>();
    /// <summary>
    /// Number of writes after which the open block is finished; the next drained value then opens a
    /// new block.
    /// </summary>
    private int flushInterval = 20;
    private byte[] buffer = new byte[1024];
    /// <summary>
    /// Shared by Write and Read as serialization and inflation space.
    /// </summary>
    private System.IO.MemoryStream scratchStream = new System.IO.MemoryStream();
    private DeflaterStateCopier stateCopier = new DeflaterStateCopier();
    private System.TimeSpan dictionaryLookupTime;
    private System.TimeSpan dictionarySetTime;
    private int dictionaryLookupCount;
    private int dictionarySetCount;

    public CompressedEventStream(SCMLib.EventAnalysis.Streams.BinaryProvider<T0> provider, int dictionaryInterval, int dictionaryWindow) {
        this.provider = provider;
        this.dictionaryInterval = dictionaryInterval;
        this.dictionaryWindow = dictionaryWindow;
    }

    public DeferredValue<T0> Add(T0 item, System.Collections.Generic.IEqualityComparer<T0> comparer) {
        addedCount++;
        byte[] bytes;
        // Samples values by index: with an interval of 10, the values at index 0, 10, 20 and so on
        // are stored in the dictionary stream.
        if ((addedCount - 1) % dictionaryInterval == 0) {
            dictionaryOffsets[addedCount - 1] = (int)dictionaryStream.Position;
            bytes = provider.ToByteArray(item);
            dictionaryStream.Write(bytes, 0, bytes.Length);
        }

        DeferredValue<T0> value = new DeferredValue<T0>(item, comparer);
        pending.Enqueue(value);
        // Drains only when addedCount is a multiple of the interval and at least half a window of
        // values has arrived. With interval 10 and window 4, the first drain runs on the 20th Add,
        // then on the 30th, the 40th and so on.
        if (addedCount >= dictionaryInterval * dictionaryWindow / 2 && addedCount % dictionaryInterval == 0) {
            while (pending.Count > 0) {
                int first;
                int last;
                GetDictionaryRange(out first, out last);
                // A block opens when none exists yet or FinishBlock has finished the last one. Its
                // dictionary is the slice of dictionaryStream from sample first up to, but not
                // including, sample last.
                if (deflater.IsFinished || currentBlock == null) {
                    currentBlock = new CompressedBlock();
                    blocks.Add(currentBlock);
                    currentBlock.CompressedOffset = (int)compressedStream.Position;
                    currentBlock.DictionaryOffset = dictionaryOffsets[first];
                    currentBlock.DictionaryLength = dictionaryOffsets[last] - dictionaryOffsets[first];
                    currentOffset = 0;
                    System.DateTime started;
                    // With interval 10 and window 4, the first drain gets first 0 and last 10, so
                    // the dictionary holds only the bytes of value 0.
                    if (lastDictionaryRange != (first << 16) + last) {
                        lastDictionaryRange = (first << 16) + last;
                        started = System.DateTime.UtcNow;
                        dictionaryLookupTime += System.DateTime.UtcNow - started;
                        dictionaryLookupCount++;
                    }

                    System.DateTime setStarted = System.DateTime.UtcNow;
                    // The deflater is reset first so the dictionary is set before any input of the
                    // new block.
                    deflater.Reset();
                    deflater.SetDictionary(dictionaryStream.GetBuffer(), dictionaryOffsets[first], currentBlock.DictionaryLength);
                    dictionarySetTime += System.DateTime.UtcNow - setStarted;
                    dictionarySetCount++;
                }

                pending.Dequeue().MoveToStore(this);
                writtenCount++;
                // Counting runs across blocks, and a block opens right after the previous one
                // finishes, so with the default of 20 each closed block holds 20 values.
                if (writtenCount % flushInterval == 0) {
                    FinishBlock(deflater, currentBlock, compressedStream);
                }
            }
        }

        return value;
    }

    /// <summary>
    /// Finishes the deflate stream and copies all remaining output, adding it to the block's
    /// compressed length. Afterwards blockDeflater.IsFinished is true, which makes the next drained
    /// value in Add open a new block.
    /// </summary>
    private void FinishBlock(ICSharpCode.SharpZipLib.Zip.Compression.Deflater blockDeflater, CompressedBlock block, System.IO.MemoryStream output) {
        int count;
        blockDeflater.Finish();
        while (true) {
            count = blockDeflater.Deflate(buffer);
            if (count == 0) {
                break;
            }

            output.Write(buffer, 0, count);
            block.CompressedLength += count;
        }
    }

    /// <summary>
    /// Serializes item into scratchStream and deflates it into the open block. offset and length
    /// locate the item in the block's uncompressed data, and the return value is the index of that
    /// block.
    /// </summary>
    public int Write(T0 item, out int offset, out int length) {
        offset = currentOffset;
        scratchStream.Position = 0;
        length = provider.ToByteArray(item, scratchStream);
        currentOffset += length;
        deflater.SetInput(scratchStream.GetBuffer(), 0, length);
        deflater.SetStrategy(ICSharpCode.SharpZipLib.Zip.Compression.DeflateStrategy.Default);
        // Flushing pushes this item's compressed bytes into compressedStream now, so Read can
        // reach it before the block is finished.
        deflater.Flush();
        while (true) {
            int count = deflater.Deflate(buffer);
            if (count == 0) {
                return blocks.Count - 1;
            }

            compressedStream.Write(buffer, 0, count);
            currentBlock.CompressedLength += count;
        }
    }

    /// <summary>
    /// Inflates the block from its start into scratchStream until offset + length bytes exist, then
    /// deserializes that slice; with offset 300 and length 50, at least 350 bytes are inflated.
    /// </summary>
    public T0 Read(int blockIndex, int offset, int length) {
        CompressedBlock block = blocks[blockIndex];
        inflater.Reset();
        inflater.SetInput(compressedStream.GetBuffer(), block.CompressedOffset, block.CompressedLength);
        int required = offset + length;
        // The buffer only grows; a larger buffer left by an earlier read is kept.
        if (scratchStream.Length < required) {
            scratchStream.SetLength(required);
            scratchStream.Seek(0, System.IO.SeekOrigin.Begin);
        }

        int dictionaryOffset = block.DictionaryOffset;
        int dictionaryLength = block.DictionaryLength;
        int total = 0;
        do {
            int inflated = inflater.Inflate(scratchStream.GetBuffer(), total, (int)scratchStream.Length - total);
            total += inflated;
            // The block was deflated with a preset dictionary, so the inflater asks for it. The
            // same slice of dictionaryStream is handed over, and inflating continues.
            if (inflater.IsNeedingDictionary) {
                stateCopier.ResetInflater(inflater, dictionaryStream.GetBuffer(), dictionaryOffset, dictionaryLength);
            } else if (inflated == 0) {
                break;
            }
        } while (total < required);

        return provider.FromByteArray(scratchStream.GetBuffer(), offset, length);
    }

    /// <summary>
    /// Centers a span of dictionaryWindow intervals on writtenCount, caps first so the span reaches
    /// no further than the latest sample, then clamps it to zero and to that sample. Example with
    /// interval 10 and window 4 (span 40): addedCount 60 and writtenCount 20 give lastRecorded 50
    /// and first 0; since 0 is not above 50 - 40, last becomes 40.
    /// </summary>
    private void GetDictionaryRange(out int first, out int last) {
        int lastRecorded = (addedCount - 1) / dictionaryInterval * dictionaryInterval;
        first = writtenCount / dictionaryInterval * dictionaryInterval - dictionaryInterval * dictionaryWindow / 2;
        if (first > lastRecorded - dictionaryInterval * dictionaryWindow) {
            first = lastRecorded - dictionaryInterval * dictionaryWindow;
        }

        if (first < 0) {
            first = 0;
        }

        last = first + dictionaryInterval * dictionaryWindow;
        if (last > lastRecorded) {
            last = lastRecorded;
        }
    }

    /// <summary>
    /// Adds up the compressed lengths of all blocks; bytes still held inside an open deflater are
    /// not counted.
    /// </summary>
    public int GetTotalCompressedSize() {
        int total = 0;
        foreach (CompressedBlock block in blocks) {
            total += block.CompressedLength;
        }

        return total;
    }

    /// <summary>
    /// Setting currentBlock to null forces the next drain to open a block, and opening it resets
    /// the deflater and currentOffset.
    /// </summary>
    public void Reset() {
        if (dictionaryStream != null) {
            dictionaryStream.Dispose();
        }

        dictionaryStream = new System.IO.MemoryStream();
        dictionaryOffsets.Clear();
        if (compressedStream != null) {
            compressedStream.Dispose();
        }

        compressedStream = new System.IO.MemoryStream();
        pending.Clear();
        blocks.Clear();
        addedCount = 0;
        writtenCount = 0;
        currentBlock = null;
    }

    /// <summary>
    /// Copies an object graph by reflection. copies maps each original to its copy, so shared
    /// references stay shared and cycles end.
    /// </summary>
    public static object DeepCopy(object source, System.Collections.Generic.IDictionary<object, object> copies) {
        object copy;
        System.Type type = null;
        if (source == null) {
            copy = null;
        } else if (copies.ContainsKey(source)) {
            copy = copies[source];
        } else {
            type = source.GetType();
            // Value types and strings are returned as they are, not copied.
            if (type.IsValueType || type == typeof(string)) {
                copy = source;
            } else {
                if (type.IsArray) {
                    System.Type elementType = System.Type.GetType(type.FullName.Replace(StringTable.axq(1787387520), string.Empty));

                    System.Array sourceArray = source as System.Array;

                    System.Array copyArray = System.Array.CreateInstance(elementType, sourceArray.Length);
                    // The copy is registered before its elements are copied, so an element that
                    // points back at this array gets the copy.
                    copies[source] = copyArray;
                    for (int index = 0; index < sourceArray.Length; index++) {
                        copyArray.SetValue(DeepCopy(sourceArray.GetValue(index), copies), index);
                    }

                    copy = System.Convert.ChangeType(copyArray, source.GetType());
                } else {
                    if (type.IsClass) {
                        // Creates the object without running a constructor, then fills it field by
                        // field.
                        object instance = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(source.GetType());
                        copies[source] = instance;
                        System.Collections.Generic.List<System.Reflection.FieldInfo> fields = GetAllFields(type, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
                        object value;
                        foreach (System.Reflection.FieldInfo field in fields) {
                            value = field.GetValue(source);
                            // Static fields are skipped. Null values are skipped too, since the
                            // uninitialized object already holds null there.
                            if ((field.Attributes & System.Reflection.FieldAttributes.Static) != System.Reflection.FieldAttributes.Static && value != null) {
                                field.SetValue(instance, DeepCopy(value, copies));
                            }
                        }

                        copy = instance;
                    } else {
                        throw new System.ArgumentException(StringTable.axq(1787387531));
                    }
                }
            }
        }

        return copy;
    }

    /// <summary>
    /// Collects fields from the base types down to type; DeclaredOnly keeps each inherited field
    /// from being listed twice.
    /// </summary>
    public static System.Collections.Generic.List<System.Reflection.FieldInfo> GetAllFields(System.Type type, System.Reflection.BindingFlags flags) {
        if (type == typeof(object)) {
            return new System.Collections.Generic.List<System.Reflection.FieldInfo>();
        }

        System.Collections.Generic.List<System.Reflection.FieldInfo> fields = GetAllFields(type.BaseType, flags);
        fields.AddRange(type.GetFields(flags | System.Reflection.BindingFlags.DeclaredOnly));
        return fields;
    }

    /// <summary>
    /// Builds a new Deflater and has a fresh DeflaterStateCopier copy the state of source into it.
    /// </summary>
    public ICSharpCode.SharpZipLib.Zip.Compression.Deflater CloneDeflater(ICSharpCode.SharpZipLib.Zip.Compression.Deflater source) {
        DeflaterStateCopier copier = new DeflaterStateCopier();
        ICSharpCode.SharpZipLib.Zip.Compression.Deflater clone = new ICSharpCode.SharpZipLib.Zip.Compression.Deflater();
        copier.CopyDeflaterState(clone, source);
        return clone;
    }

    public void CopyDeflaterState(ICSharpCode.SharpZipLib.Zip.Compression.Deflater target, ICSharpCode.SharpZipLib.Zip.Compression.Deflater source) {
        stateCopier.CopyDeflaterState(target, source);
    }
}
