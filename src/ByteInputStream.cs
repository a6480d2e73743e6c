/*
 * Reads from a fixed byte array through a cursor that Read, Skip and Reset move, and Mark saves a
 * position to return to. Reading past the end doesn't throw: the single-byte Read returns -1, and
 * the bulk Read and Skip shrink to whatever remains.
 */
using System;

namespace VALMEBEX
{
    public class ByteInputStream
    {
        private byte[] Bytes;
        private int Position;
        private int MarkedPosition;

        public ByteInputStream(byte[] bytes) : this(bytes, 0) { }

        /// <summary>
        /// The offset becomes both the starting cursor and the initial mark, so calling Reset
        /// before any Mark returns here.
        /// </summary>
        public ByteInputStream(byte[] bytes, int offset)
        {
            Bytes = bytes;
            Position = offset;
            MarkedPosition = offset;
        }

        public int Available
        {
            get
            {
                return Bytes.Length - Position;
            }
        }

        public void Mark()
        {
            MarkedPosition = Position;
        }

        /// <summary>
        /// Returns the next byte as 0..255, or -1 once the cursor has reached the end of the array.
        /// </summary>
        public int Read()
        {
            if (Available >= 1)
            {
                byte value = Bytes[Position++];
                if (value < 0)
                {
                    return 256 + value;
                }
                else
                {
                    return value;
                }
            }
            else
            {
                return -1;
            }
        }

        // Reads a number of bytes and returns the number actually read.
        public int Read(byte[] buffer, int offset, int length)
        {
            // Clamps the request to what is left: with 10 bytes and the cursor at 7, asking for 5
            // copies 3 and returns 3.
            if (length >= Available)
            {
                length = Available;
            }
            BitAssistant.Copy(
                Bytes,
                Position,
                buffer,
                offset,
                length);
            Position += length;
            return length;
        }

        public void Reset()
        {
            Position = MarkedPosition;
        }

        // Skips n bytes and returns number of bytes skipped.
        public int Skip(int n)
        {
            int pos = Position;
            // Stops at the end of the array: with 10 bytes, the cursor at 8 and n = 5, the cursor
            // moves to 10 and 2 is returned.
            int max = Math.Min(Bytes.Length, pos+n);
            Position = max;
            return max - pos;
        }
    }
}
