/*
 * Abstract converter between objects and byte arrays. Subclasses supply the two core conversions,
 * and the other overloads build on ToByteArray(T), so each call serializes the object again.
 */
using System;

namespace SCMLib.EventAnalysis.Streams
{
    public abstract class BinaryProvider<T>
    {
        public abstract byte[] ToByteArray(T obj);
        public abstract T FromByteArray(byte[] input, int offset, int count);

        public virtual int GetSize(T obj)
        {
            return ToByteArray(obj).Length;
        }
        
        /// <summary>
        /// Copies the first count bytes of the serialized form into buffer at offset; a count
        /// larger than the serialized length makes Array.Copy throw.
        /// </summary>
        public virtual void ToByteArray(T obj, byte[] buffer, int offset, int count)
        {
            byte[] ba = ToByteArray(obj);
            Array.Copy(ba, 0, buffer, offset, count);
        }
        public virtual int ToByteArray(T obj, System.IO.MemoryStream ms)
        {
            byte[] ba = ToByteArray(obj);
            ms.Write(ba, 0, ba.Length);
            return ba.Length;
        }

        public T FromByteArray(byte[] input)
        {
            return FromByteArray(input, 0, 0);
        }
    }
}
