using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DEXLib
{
    /// <summary>
    /// This class accumulates bytes. It allocates the bytes in
    /// blocks of 1024, moving to the next block only when the preceding block is full.
    /// </summary>
    public class BufferAccumulator
    {
        /// <summary>
        /// One fixed 1024-byte block in a doubly linked chain. Only the last block written to can
        /// be partly full.
        /// </summary>
        private class BufferAccumulatorBlock {
            public BufferAccumulatorBlock prior;
            public BufferAccumulatorBlock next;
            public int nbytes;
            public byte[] buff = new byte[bab_maxbytes];
        }

        public BufferAccumulator() {
            bab_first = new BufferAccumulatorBlock();
            bab = bab_first;
        }

        private const int bab_maxbytes = 1024; // number of bytes allocated per block

        private BufferAccumulatorBlock bab_first;
        private BufferAccumulatorBlock bab;

        private BufferAccumulatorBlock bab_ptr;
        private int nBytesTakenFromCurrentBlock;

        /// <summary>
        /// Answers true if there is data in the buffer, false otherwise
        /// </summary>
        public bool hasData(){
            // Checks only the first block. That is sufficient because later blocks exist only
            // after the first one filled up, unless bytes were erased.
            return bab_first.nbytes > 0;
        }

        /// <summary>
        /// Adds one byte to the end of the buffer
        /// </summary>
        public void addByte(byte chr)
        {
            // Always allocates a new block, even when an earlier erase left a next block that
            // could be reused.
            if (bab.nbytes == bab_maxbytes)
            {
                BufferAccumulatorBlock newbab = new BufferAccumulatorBlock();
                newbab.prior = bab;
                bab.next = newbab;
                bab = newbab;
            }
            bab.buff[bab.nbytes++] = chr;
        }

        /// <summary>
        /// Adds array of bytes to the end of the buffer.
        /// </summary>
        public void add(byte[] chrs, int nChars)
        {
            for (int i=0; i<nChars; i++)
                addByte(chrs[i]);
        }

        /// <summary>
        /// Each char is cut to its low byte, so characters above 255 are stored wrongly.
        /// </summary>
        public void addStringPlusNull(String s){
            foreach( char c in s )
                addByte((byte)c);
            addByte ((byte)0);
        }

        /// <summary>
        /// Answers the last byte in the buffer - "0" is the last one appended, 1 the one before that,
        /// etc.
        /// </summary>
        public byte getLastByte(int n)
        {
            // Walks back through full blocks. n must be smaller than the byte count, otherwise p
            // becomes null.
            BufferAccumulatorBlock p = bab;
            while (n >= p.nbytes )
            {
                n -= p.nbytes;
                p = p.prior;
            }
            return p.buff[p.nbytes-1-n];
        }

        /// <summary>
        /// Removes the last byte appended to the buffer
        /// </summary>
        public void eraseLastByte()
        {
            // Steps back over blocks that erasing has emptied. Erasing from an empty buffer makes
            // nbytes negative.
            while (bab.nbytes == 0 && bab.prior != null)
                bab = bab.prior;
            bab.nbytes--;
        }

        /// <summary>
        /// Removes the last n bytes appended to the buffer
        /// </summary>
        public void eraseLastBytes(int n)
        {
            while( --n >= 0 )
                eraseLastByte();
        }

        /// <summary>
        /// Keeps every block but moves the write position back to the first block, so new bytes
        /// go there.
        /// </summary>
        public void eraseAllBytes()
        {
            for (var p = bab_first; p != null; p = p.next)
                p.nbytes = 0;
            bab = bab_first;
        }

        /// <summary>
        /// Rewind the buffer such that the call to fetchNextByte starts back at the
        /// beginning.
        /// </summary>
        public void fetchNextByteRewind(){
            bab_ptr = null;
            nBytesTakenFromCurrentBlock = 0;
        }

        /// <summary>
        /// Reads the next byte from the buffer, answers false if there are no more bytes
        /// </summary>
        public bool fetchNextByte(out byte nextByte)
        {
            nextByte = (byte)0;
            if (bab_ptr == null) {
                if (bab_first == null)
                    return false;
                bab_ptr = bab_first;
                nBytesTakenFromCurrentBlock = 0;
            }
            // Skips blocks that erasing has left empty, so reading does not stop early.
            while( nBytesTakenFromCurrentBlock == bab_ptr.nbytes){
                if( bab_ptr.next == null )
                    return false;
                bab_ptr = bab_ptr.next;
                nBytesTakenFromCurrentBlock = 0;
            }
            nextByte = bab_ptr.buff[nBytesTakenFromCurrentBlock++];
            return true;
        }

        /// <summary>
        /// Answers how many bytes are currently in the buffer.
        /// </summary>
        public int countNumberOfBytes
        {
            get
            {
                int ct = 0;
                for (var p = bab_first; p != null; p = p.next)
                {
                    ct += p.nbytes;
                }
                return ct;
            }
        }

        private IEnumerable<byte> GetBytes() {
            var bab = bab_first;
            while (bab != null)
            {
                for (int i = 0; i < bab.nbytes; i++)
                {
                    yield return bab.buff[i];
                }
                bab = bab.next;
            }
        } 
        public string GetString()
        {
            byte[] bytes = GetBytes().ToArray();
            // The bytes are decoded as UTF-8. Plain ASCII DEX text decodes unchanged.
            return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
    }
}
