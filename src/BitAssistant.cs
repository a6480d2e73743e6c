/*
 * Converts between primitive values and byte arrays, in either the machine's native byte order or
 * big-endian network order, and also compares, slices, copies and hex-encodes byte arrays. Each
 * "Network" method is built on its native counterpart: it gets native bytes and then reverses them
 * when the host is little-endian. The "Network" readers first copy their slice into a fresh
 * buffer, so the caller's array is never reordered. The widening and narrowing helpers pick the
 * low-order bytes by checking the host byte order, so they give the same numeric result on either
 * kind of machine.
 */
namespace VALMEBEX
{
	public class BitAssistant
	{
		public static bool IsLittleEndian ()
		{
			return System.BitConverter.IsLittleEndian;
		}

		/// <summary>
		/// Two null arrays count as equal, and a null never equals a non-null array; otherwise the
		/// arrays must have the same length and the same bytes.
		/// </summary>
		public static bool SequencesAreEqual (byte[] array1, byte[] array2)
		{
			if (array1 == null && array2 == null) {
				return true;
			}

			if (array1 == null || array2 == null) {
				return false;
			}

			if (array1.Length != array2.Length) {
				return false;
			}

			for (int i = 0; i < array1.Length; i++) {
				if (array1 [i] != array2 [i]) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Compares the length-byte windows that start at offset1 and offset2, with the same null
		/// rules as the whole-array overload.
		/// </summary>
		public static bool SequencesAreEqual (byte[] array1, int offset1, byte[] array2, int offset2, int length)
		{
			if (array1 == null && array2 == null) {
				return true;
			}

			if (array1 == null || array2 == null) {
				return false;
			}

			// A window running past the end of either array gives false instead of an index
			// exception.
			if (array1.Length < offset1 + length || array2.Length < offset2 + length) {
				return false;
			}

			for (int i = 0; i < length; i++) {
				if (array1 [offset1 + i] != array2 [offset2 + i]) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The null and length checks return early, but once the lengths match every byte is
		/// visited, even after a mismatch is found.
		/// </summary>
		public static bool SequencesAreEqualConstantTime (byte[] array1, byte[] array2)
		{
			if (array1 == null && array2 == null) {
				return true;
			}

			if (array1 == null || array2 == null) {
				return false;
			}

			if (array1.Length != array2.Length) {
				return false;
			}

			bool result = true;
			// The loop does not stop at the first difference; it only clears the flag, so the
			// number of iterations depends on the length alone.
			for (int i = 0; i < array1.Length; i++) {
				if (array1 [i] != array2 [i]) {
					result = false;
				}
			}

			return result;
		}

		public static bool SequencesAreEqualConstantTime (byte[] array1, int offset1, byte[] array2, int offset2, int length)
		{
			if (array1 == null && array2 == null) {
				return true;
			}

			if (array1 == null || array2 == null) {
				return false;
			}

			if (array1.Length < offset1 + length || array2.Length < offset2 + length) {
				return false;
			}

			bool result = true;
			for (int i = 0; i < length; i++) {
				if (array1 [offset1 + i] != array2 [offset2 + i]) {
					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns everything from offset to the end; for example, offset 3 on a 10-byte array
		/// gives the last 7 bytes.
		/// </summary>
		public static byte[] SubArray (byte[] array, int offset)
		{
			return SubArray (array, offset, array.Length - offset);
		}

		public static byte[] SubArray (byte[] array, int offset, int count)
		{
			var result = new byte[count];
			Copy (array, offset, result, 0, count);
			return result;
		}

		public static void Reverse (byte[] array)
		{
			System.Array.Reverse (array);
		}

		/// <summary>
		/// Buffer.BlockCopy counts offsets in bytes and throws if either range falls outside its
		/// array.
		/// </summary>
		public static void Copy (byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
		{
			System.Buffer.BlockCopy (source, sourceIndex, destination, destinationIndex, length);
		}

		public static string GetHexString (byte[] array)
		{
			return GetHexString (array, 0, array.Length);
		}

		/// <summary>
		/// Writes two lowercase hex digits per byte, so {10, 255} becomes "0aff".
		/// </summary>
		public static string GetHexString (byte[] array, int offset, int length)
		{
			var builder = new System.Text.StringBuilder ();

			for (int i = offset; i < offset + length; i++) {
				builder.Append (array [i].ToString ("x2"));
			}

			return builder.ToString ();
		}

		/// <summary>
		/// Reads each pair of characters as one base-16 byte, so "0aff" gives {10, 255}. An
		/// odd-length string gives an empty array, and a non-hex pair makes Convert.ToByte throw.
		/// </summary>
		public static byte[] GetHexBytes (string s)
		{
			if (s.Length % 2 == 0) {
				byte[] result = new byte[s.Length / 2];
				for (int i = 0; i < result.Length; i++) {
					result [i] = System.Convert.ToByte (s.Substring (i * 2, 2), 16);
				}
				return result;
			} else {
				return new byte[0];
			}
		}

		/// <summary>
		/// The cast to an unsigned type makes zeros shift in from the left instead of copies of the
		/// sign bit; for example, -1 shifted by 12 gives 15, not -1.
		/// </summary>
		public static short UnsignedRightShiftShort (short value, int amount)
		{
			return (short)(((ushort)value) >> amount);
		}

		public static int UnsignedRightShiftInteger (int value, int amount)
		{
			return (int)(((uint)value) >> amount);
		}

		public static long UnsignedRightShiftLong (long value, int amount)
		{
			return (long)(((ulong)value) >> amount);
		}

		public static byte[] GetBooleanBytes (bool value)
		{
			return System.BitConverter.GetBytes (value);
		}

		public static byte[] GetDoubleBytes (double value)
		{
			return System.BitConverter.GetBytes (value);
		}

		public static byte[] GetFloatBytes (float value)
		{
			return System.BitConverter.GetBytes (value);
		}

		public static byte[] GetIntegerBytes (int value)
		{
			return System.BitConverter.GetBytes (value);
		}

		/// <summary>
		/// Keeps the low 32 bits of the long in native order: on a little-endian host these are the
		/// first four bytes, so 0x100000002 gives {2, 0, 0, 0}.
		/// </summary>
		public static byte[] GetIntegerBytesFromLong (long value)
		{
			var bytes = GetLongBytes (value);
			if (BitAssistant.IsLittleEndian ()) {
				return SubArray (bytes, 0, 4);
			} else {
				return SubArray (bytes, 4, 4);
			}
		}

		public static byte[] GetLongBytes (long value)
		{
			return System.BitConverter.GetBytes (value);
		}

		public static byte[] GetShortBytes (short value)
		{
			return System.BitConverter.GetBytes (value);
		}

		/// <summary>
		/// Keeps the low 16 bits of the int in native order, so 0x12345 gives the two bytes of
		/// 0x2345.
		/// </summary>
		public static byte[] GetShortBytesFromInteger (int value)
		{
			var bytes = GetIntegerBytes (value);
			if (BitAssistant.IsLittleEndian ()) {
				return SubArray (bytes, 0, 2);
			} else {
				return SubArray (bytes, 2, 2);
			}
		}

		public static bool ToBoolean (byte[] value, int startIndex)
		{
			return System.BitConverter.ToBoolean (value, startIndex);
		}

		public static double ToDouble (byte[] value, int startIndex)
		{
			return System.BitConverter.ToDouble (value, startIndex);
		}

		public static float ToFloat (byte[] value, int startIndex)
		{
			return System.BitConverter.ToSingle (value, startIndex);
		}

		public static int ToInteger (byte[] value, int startIndex)
		{
			return System.BitConverter.ToInt32 (value, startIndex);
		}

		/// <summary>
		/// Reads two native-order bytes as an unsigned 16-bit value in an int, padding the high
		/// half with zeros, so the result is always 0 to 65535 (bytes FF FF give 65535, not -1).
		/// </summary>
		public static int ToIntegerFromShort (byte[] value, int startIndex)
		{
			var source = new byte[4];
			if (BitAssistant.IsLittleEndian ()) {
				source [0] = value [startIndex + 0];
				source [1] = value [startIndex + 1];
				source [2] = 0;
				source [3] = 0;
			} else {
				source [0] = 0;
				source [1] = 0;
				source [2] = value [startIndex + 0];
				source [3] = value [startIndex + 1];
			}
			return ToInteger (source, 0);
		}

		public static long ToLong (byte[] value, int startIndex)
		{
			return System.BitConverter.ToInt64 (value, startIndex);
		}

		/// <summary>
		/// Reads four native-order bytes as an unsigned 32-bit value in a long, padding the high
		/// half with zeros, so the result ranges from 0 to 4294967295.
		/// </summary>
		public static long ToLongFromInteger (byte[] value, int startIndex)
		{
			var source = new byte[8];
			if (BitAssistant.IsLittleEndian ()) {
				source [0] = value [startIndex + 0];
				source [1] = value [startIndex + 1];
				source [2] = value [startIndex + 2];
				source [3] = value [startIndex + 3];
				source [4] = 0;
				source [5] = 0;
				source [6] = 0;
				source [7] = 0;
			} else {
				source [0] = 0;
				source [1] = 0;
				source [2] = 0;
				source [3] = 0;
				source [4] = value [startIndex + 0];
				source [5] = value [startIndex + 1];
				source [6] = value [startIndex + 2];
				source [7] = value [startIndex + 3];
			}
			return ToLong (source, 0);
		}

		public static short ToShort (byte[] value, int startIndex)
		{
			return System.BitConverter.ToInt16 (value, startIndex);
		}

		/// <summary>
		/// Only little-endian hosts need the reversal to reach big-endian order; the single boolean
		/// byte is left unchanged by it.
		/// </summary>
		public static byte[] GetBooleanBytesNetwork (bool value)
		{
			var bytes = GetBooleanBytes (value);
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (bytes);
			}
			return bytes;
		}

		public static byte[] GetDoubleBytesNetwork (double value)
		{
			var bytes = GetDoubleBytes (value);
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (bytes);
			}
			return bytes;
		}

		public static byte[] GetFloatBytesNetwork (float value)
		{
			var bytes = GetFloatBytes (value);
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (bytes);
			}
			return bytes;
		}

		public static byte[] GetIntegerBytesNetwork (int value)
		{
			var bytes = GetIntegerBytes (value);
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (bytes);
			}
			return bytes;
		}

		/// <summary>
		/// The native low four bytes are reversed into big-endian order, so 258 gives {0, 0, 1, 2}.
		/// </summary>
		public static byte[] GetIntegerBytesFromLongNetwork (long value)
		{
			var bytes = GetIntegerBytesFromLong (value);
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (bytes);
			}
			return bytes;
		}

		public static byte[] GetLongBytesNetwork (long value)
		{
			var bytes = GetLongBytes (value);
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (bytes);
			}
			return bytes;
		}

		public static byte[] GetShortBytesNetwork (short value)
		{
			var bytes = GetShortBytes (value);
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (bytes);
			}
			return bytes;
		}

		public static byte[] GetShortBytesFromIntegerNetwork (int value)
		{
			var bytes = GetShortBytesFromInteger (value);
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (bytes);
			}
			return bytes;
		}

		/// <summary>
		/// The bytes are copied out before the reversal so the caller's buffer is never reordered
		/// in place.
		/// </summary>
		public static bool ToBooleanNetwork (byte[] value, int startIndex)
		{
			var source = new byte[1];
			for (int i = 0; i < source.Length; i++) {
				source [i] = value [startIndex + i];
			}
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (source);
			}
			return ToBoolean (source, 0);
		}

		public static double ToDoubleNetwork (byte[] value, int startIndex)
		{
			var source = new byte[8];
			for (int i = 0; i < source.Length; i++) {
				source [i] = value [startIndex + i];
			}
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (source);
			}
			return ToDouble (source, 0);
		}

		public static float ToFloatNetwork (byte[] value, int startIndex)
		{
			var source = new byte[4];
			for (int i = 0; i < source.Length; i++) {
				source [i] = value [startIndex + i];
			}
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (source);
			}
			return ToFloat (source, 0);
		}

		public static int ToIntegerNetwork (byte[] value, int startIndex)
		{
			var source = new byte[4];
			for (int i = 0; i < source.Length; i++) {
				source [i] = value [startIndex + i];
			}
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (source);
			}
			return ToInteger (source, 0);
		}

		/// <summary>
		/// The two big-endian bytes are put into native order and then zero-extended, so {1, 2}
		/// gives 258.
		/// </summary>
		public static int ToIntegerFromShortNetwork (byte[] value, int startIndex)
		{
			var source = new byte[2];
			for (int i = 0; i < source.Length; i++) {
				source [i] = value [startIndex + i];
			}
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (source);
			}
			return ToIntegerFromShort (source, 0);
		}

		public static long ToLongNetwork (byte[] value, int startIndex)
		{
			var source = new byte[8];
			for (int i = 0; i < source.Length; i++) {
				source [i] = value [startIndex + i];
			}
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (source);
			}
			return ToLong (source, 0);
		}

		/// <summary>
		/// The four big-endian bytes are put into native order and then zero-extended into a long,
		/// so FF FF FF FF gives 4294967295.
		/// </summary>
		public static long ToLongFromIntegerNetwork (byte[] value, int startIndex)
		{
			var source = new byte[4];
			for (int i = 0; i < source.Length; i++) {
				source [i] = value [startIndex + i];
			}
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (source);
			}
			return ToLongFromInteger (source, 0);
		}

		public static short ToShortNetwork (byte[] value, int startIndex)
		{
			var source = new byte[2];
			for (int i = 0; i < source.Length; i++) {
				source [i] = value [startIndex + i];
			}
			if (BitAssistant.IsLittleEndian ()) {
				BitAssistant.Reverse (source);
			}
			return ToShort (source, 0);
		}
	}
}
