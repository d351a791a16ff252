/*
 * Stores UTF-8 strings back to back in one stream and hands out offset/length references for
 * reading them again. Bytes marks the end of the written data, so each add appends there. A read
 * moves the stream position, so GetBlob sets a flag that makes the next AddBlob seek back to the
 * end before writing.
 */
using System;
using System.Text;
using System.IO;

namespace MobileDatabase
{
    internal
    struct BlobRef
    {
        public Int32 Offset { get; set; }
        public Int32 Length { get; set; }
    }

    internal
    class Blobs
    {
        public int Bytes { get; private set; }
        public int Count { get; private set; }
        Stream Stream;

        public
        override String ToString()
        {
            return String.Format("Blobs: Count={0:n0} Bytes={1:n0}", Count, Bytes);
        }

        /// <summary>
        /// GetBlob sets this and AddBlob clears it. Without the seek, a blob added after a read
        /// would be written at the read position instead of after the last blob.
        /// </summary>
        bool ReSeekBeforeAddBlob { get; set; }

        public
        Blobs()
        {
        }

        public
        Blobs(Stream Stream)
        {
            this.Stream = Stream;
        }

        public
        BlobRef AddBlob(string blob)
        {
            ++Count;

            var ba = Encoding.UTF8.GetBytes(blob);

            // The new blob starts where the previous one ended. For example, after adding "ab" (2
            // bytes), the next blob gets Offset 2.
            var pos = Bytes;

            Bytes += ba.Length;

            if (ReSeekBeforeAddBlob)
            {
                Stream.Seek(pos, SeekOrigin.Begin);
                ReSeekBeforeAddBlob = false;
            }

            Stream.Write(ba, 0, ba.Length);

            return new BlobRef() { Offset = pos, Length = ba.Length };
        }

        public
        string GetBlob(BlobRef BlobRef)
        {
            ReSeekBeforeAddBlob = true;

            Stream.Seek(BlobRef.Offset, SeekOrigin.Begin);

            var d = new byte[BlobRef.Length];

            Stream.Read(d, 0, d.Length);

            return Encoding.UTF8.GetString(d, 0, d.Length);
        }
    }

}
