/*
 * Collects written bytes in a ByteCollection and hands them back as an array; Reset drops
 * everything by swapping in a fresh collection.
 */
namespace VALMEBEX
{
    public class ByteOutputStream
    {
        private ByteCollection Bytes = new ByteCollection();

        public void Reset()
        {
            Bytes = new ByteCollection();
        }

        public int Size
        {
            get
            {
                return Bytes.Count;
            }
        }

        public byte[] ToArray()
        {
            return Bytes.ToArray();
        }

        public void Write(byte[] buffer)
        {
            Bytes.AddRange(buffer);
        }

        public void Write(byte[] buffer, int offset, int length)
        {
            Bytes.AddRange(BitAssistant.SubArray(buffer, offset, length));
        }

        public void Write(byte value)
        {
            Bytes.Add(value);
        }

        /// <summary>
        /// Appends a copy of this stream's bytes to the other stream, and this stream keeps its own
        /// contents.
        /// </summary>
        public void WriteTo(ByteOutputStream stream)
        {
            stream.Write(this.Bytes.ToArray());
        }
    }
}
