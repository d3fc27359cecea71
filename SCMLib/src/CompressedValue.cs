/*
 * Holds one value of type T either as-is or deflated, using a region of a caller-owned
 * MemoryStream as a preset dictionary. Compress serializes the value through the provider,
 * deflates it and drops the plain value. The stream, offset, count and provider it keeps must
 * therefore stay valid, and the dictionary bytes must stay unchanged, until GetValue inflates the
 * value again.
 */
using SCMLib.EventAnalysis.Streams;

internal sealed class CompressedValue<T>
{
    private System.IO.MemoryStream bits;

    private BinaryProvider<T> provider;

    private bool compressed;

    private int offset;

    private int count;

    private T data;

    private byte[] buffer;

    public CompressedValue(T data)
    {
        this.data = data;
    }

    public bool IsCompressed()
    {
        return compressed;
    }

    public void Compress(System.IO.MemoryStream bits, int offset, int count, BinaryProvider<T> provider)
    {
        this.bits = bits;
        this.offset = offset;
        this.count = count;
        this.provider = provider;

        ICSharpCode.SharpZipLib.Zip.Compression.Deflater deflater = new
    ICSharpCode.SharpZipLib.Zip.Compression.Deflater();
        deflater.Reset();

        deflater.SetDictionary(bits.GetBuffer(), offset, count);
        deflater.SetInput(provider.ToByteArray(data));
        deflater.Flush();
        deflater.Finish();

        // Deflate returns 0 once Finish has been called and all output has been drained, which
        // ends the loop.
        byte[] obuff = new byte[1024];
        System.IO.MemoryStream tmp = new System.IO.MemoryStream();
        while (true) {
            int retval = deflater.Deflate(obuff);
            if (retval == 0)
                break;
            tmp.Write(obuff, 0, retval);
        }

        this.buffer = tmp.ToArray();
        this.compressed = true;
        data = default(T);
    }

    public T GetValue()
    {
        return compressed ? UnpackData() : data;
    }

    public int GetCompressedLength()
    {
        return buffer.Length;
    }

    private T UnpackData()
    {
        ICSharpCode.SharpZipLib.Zip.Compression.Inflater inflater = new
     ICSharpCode.SharpZipLib.Zip.Compression.Inflater();

        inflater.SetInput(buffer);
        byte[] obuff = new byte[1024];
        System.IO.MemoryStream ostream = new System.IO.MemoryStream();

        // This first call reads the stream header, which records that a preset dictionary was
        // used. The inflater accepts SetDictionary only after that point, so these two calls must
        // stay in this order.
        inflater.Inflate(obuff);
        inflater.SetDictionary(bits.GetBuffer(), offset, count);

        while (true) {
            int retval = inflater.Inflate(obuff);
            if (retval == 0)
                break;
            ostream.Write(obuff, 0, retval);
        }

        return provider.FromByteArray(ostream.GetBuffer(), 0, (int)ostream.Length);
    }
}
