/*
 * Wraps a growable List<byte> behind methods to append, insert, remove and copy ranges, and
 * ByteOutputStream uses it as its backing store.
 */
using System.Collections.Generic;

namespace VALMEBEX
{
    public class ByteCollection
    {
        private List<byte> _List;

        public int Count
        {
            get
            {
                return _List.Count;
            }
        }

        public ByteCollection()
        {
            _List = new List<byte>();
        }

        public ByteCollection(byte[] buffer)
        {
            _List = new List<byte>(buffer);
        }

        public void Add(byte b)
        {
            _List.Add(b);
        }

        public void AddRange(byte[] buffer)
        {
            _List.AddRange(buffer);
        }

        public void AddRange(ByteCollection collection)
        {
            _List.AddRange(collection.GetList());
        }

        public void RemoveRange(int index, int count)
        {
            _List.RemoveRange(index, count);
        }

        public void InsertRange(int index, byte[] buffer)
        {
            _List.InsertRange(index, buffer);
        }

        public void InsertRange(int index, ByteCollection collection)
        {
            _List.InsertRange(index, collection.GetList());
        }

        /// <summary>
        /// Copies the slice into a fresh array, so later changes to the collection don't affect it;
        /// an index or count out of bounds throws from List.GetRange.
        /// </summary>
        public byte[] GetRange(int index, int count)
        {
            return _List.GetRange(index, count).ToArray();
        }

        public byte Get(int index)
        {
            return _List[index];
        }

        /// <summary>
        /// Hands back the live internal list, not a copy, so the overloads that take a collection
        /// can pass it straight to List methods; changes made through it show up here.
        /// </summary>
        internal List<byte> GetList()
        {
            return _List;
        }

        public byte[] ToArray()
        {
            return _List.ToArray();
        }
    }
}
