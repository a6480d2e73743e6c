/*
 * Unit tests that pin down the byte-level helpers. NetworkBuffer's big-endian field readers and
 * writers are checked over arrays with an offset-chaining out parameter, over ByteCollection and
 * over stream pairs, along with length-prefixed opaque fields and short-stream behaviour. Further
 * tests cover ByteInputStream's mark, reset and skip, editing a ByteCollection and
 * ByteOutputStream, and BitAssistant's conversions, hex helpers, shifts and sequence comparisons.
 * Each test builds its own data, so they share no state.
 */
using System;
using Xunit;

namespace VALMEBEX.Tests
{
	public class BytesTests
	{
		[Fact]
		public void NetworkBufferRoundTripsOverArrayCollectionAndStreams()
		{
			var data = new byte[30];
			int o;
			// Each array write returns, through its out parameter, the offset just past the field
			// it wrote, so the next write chains on it: 0+2=2, +3=5, +4=9, +5=14, +8=22.
			NetworkBuffer.Write16(0xFFFF, data, 0, out o);
			NetworkBuffer.Write24(0x123456, data, o, out o);
			NetworkBuffer.Write32(0xFFFFFFFFL, data, o, out o);
			NetworkBuffer.Write40(0x0102030405L, data, o, out o);
			// -2 as 64 bits is fffffffffffffffe, the last sixteen hex digits in the expected
			// string.
			NetworkBuffer.Write64(-2L, data, o, out o);
			Assert.Equal(22, o);
			Assert.Equal("ffff123456ffffffff0102030405fffffffffffffffe", BitAssistant.GetHexString(data, 0, o));
			// Read16 widens without sign, so 0xFFFF comes back as 65535 rather than -1.
			Assert.Equal(65535, NetworkBuffer.Read16(data, 0, out o));
			Assert.Equal(0x123456, NetworkBuffer.Read24(data, o, out o));
			// Read32 returns a long, so 0xFFFFFFFF reads as 4294967295 instead of -1.
			Assert.Equal(4294967295L, NetworkBuffer.Read32(data, o, out o));
			Assert.Equal(0x0102030405L, NetworkBuffer.Read40(data, o, out o));
			Assert.Equal(-2L, NetworkBuffer.Read64(data, o, out o));

			var collection = new ByteCollection();
			NetworkBuffer.Write16(0xFFFF, collection);
			NetworkBuffer.Write24(0xFFFFFF, collection);
			NetworkBuffer.Write32(0xFFFFFFFFL, collection);
			NetworkBuffer.Write48(0x010203040506L, collection);
			NetworkBuffer.Write56(0x01020304050607L, collection);
			// Collection reads take a start index and report the next one, like array reads; the
			// final offset equals Count: 2+3+4+6+7 = 22.
			Assert.Equal(65535, NetworkBuffer.Read16(collection, 0, out o));
			Assert.Equal(16777215, NetworkBuffer.Read24(collection, o, out o));
			Assert.Equal(4294967295L, NetworkBuffer.Read32(collection, o, out o));
			Assert.Equal(0x010203040506L, NetworkBuffer.Read48(collection, o, out o));
			Assert.Equal(0x01020304050607L, NetworkBuffer.Read56(collection, o, out o));
			Assert.Equal(collection.Count, o);

			var output = new ByteOutputStream();
			// Write8 keeps only the low eight bits: 300 is 0x12C, so the byte 0x2C (44) is
			// written.
			NetworkBuffer.Write8(300, output);
			// Values with the top bit set come back as positive 32768 and 2147483648.
			NetworkBuffer.Write16(0x8000, output);
			NetworkBuffer.Write32(0x80000000L, output);
			NetworkBuffer.Write64(long.MinValue, output);
			var input = new ByteInputStream(output.ToArray());
			Assert.Equal(44, NetworkBuffer.Read8(input));
			Assert.Equal(32768, NetworkBuffer.Read16(input));
			Assert.Equal(2147483648L, NetworkBuffer.Read32(input));
			Assert.Equal(long.MinValue, NetworkBuffer.Read64(input));
			// Available is 0, so all 1+2+4+8 = 15 written bytes were consumed.
			Assert.Equal(0, input.Available);
		}

		[Fact]
		public void OpaqueFieldsCarryTheirLengthAndOffsetPlusChains()
		{
			var payload = new byte[] { 0xAA, 0xBB, 0xCC };
			var data = new byte[20];
			int o;
			// Starting at index 2, the 8-bit opaque writes a length byte and three bytes, ending
			// at 2+1+3 = 6; the 16-bit one adds 2+3 and ends at 11.
			NetworkBuffer.WriteOpaque8(payload, data, 2, out o);
			Assert.Equal(6, o);
			NetworkBuffer.WriteOpaque16(payload, data, o, out o);
			Assert.Equal(11, o);
			Assert.Equal("03aabbcc0003aabbcc", BitAssistant.GetHexString(data, 2, 9));
			Assert.Equal(payload, NetworkBuffer.ReadOpaque8(data, 2, out o));
			Assert.Equal(6, o);
			Assert.Equal(payload, NetworkBuffer.ReadOpaque16(data, o, out o));
			Assert.Equal(11, o);

			var collection = new ByteCollection();
			NetworkBuffer.WriteOpaque24(payload, collection);
			Assert.Equal(payload, NetworkBuffer.ReadOpaque24(collection, 0, out o));
			Assert.Equal(6, o);

			var output = new ByteOutputStream();
			NetworkBuffer.WriteOpaque32(payload, output);
			// An empty payload writes only a zero length byte, which reads back as an empty array.
			NetworkBuffer.WriteOpaque8(new byte[0], output);
			var input = new ByteInputStream(output.ToArray());
			Assert.Equal(payload, NetworkBuffer.ReadOpaque32(input));
			Assert.Empty(NetworkBuffer.ReadOpaque8(input));
			// At the end of the stream the single-byte read gives -1, so the opaque read gives null.
			Assert.Null(NetworkBuffer.ReadOpaque8(input));
		}

		[Fact]
		public void ShortStreamReadsThrowForFieldsAndShortenRawReads()
		{
			var input = new ByteInputStream(new byte[] { 1, 2, 3 });
			// Raw Read(n) returns fewer bytes when the stream runs short: 5 are asked for and only
			// the one left is returned.
			Assert.Equal(new byte[] { 1, 2 }, NetworkBuffer.Read(2, input));
			Assert.Equal(new byte[] { 3 }, NetworkBuffer.Read(5, input));
			// Fixed-size field reads throw a plain Exception instead of returning a short value.
			Assert.Throws<Exception>(() => NetworkBuffer.Read16(new ByteInputStream(new byte[] { 1 })));
			Assert.Throws<Exception>(() => NetworkBuffer.Read64(new ByteInputStream(new byte[7])));
		}

		[Fact]
		public void ByteInputStreamMarksResetsAndSkips()
		{
			// The second constructor argument is the start offset, so 3 bytes are available and
			// the first Read yields 0xFF as the int 255.
			var input = new ByteInputStream(new byte[] { 9, 0xFF, 7, 6 }, 1);
			Assert.Equal(3, input.Available);
			Assert.Equal(255, input.Read());
			input.Mark();
			Assert.Equal(7, input.Read());
			input.Reset();
			Assert.Equal(7, input.Read());
			// Skip returns the number of bytes actually skipped, here only the one left.
			Assert.Equal(1, input.Skip(10));
			Assert.Equal(0, input.Available);
			Assert.Equal(-1, input.Read());
			var buffer = new byte[4];
			// At the end, an array read returns 0 while the single-byte Read returns -1.
			Assert.Equal(0, input.Read(buffer, 0, 4));
			// Reset returns to the mark set before 7, so 7 and 6 land at buffer[1] and buffer[2].
			input.Reset();
			Assert.Equal(2, input.Read(buffer, 1, 10));
			Assert.Equal(new byte[] { 0, 7, 6, 0 }, buffer);

			// With no Mark, Reset goes back to the constructor's start offset 1, so the next Read
			// gives 2.
			var fresh = new ByteInputStream(new byte[] { 1, 2, 3 }, 1);
			fresh.Skip(1);
			fresh.Reset();
			Assert.Equal(2, fresh.Read());
		}

		[Fact]
		public void ByteCollectionAndOutputStreamHoldWhatIsWritten()
		{
			var collection = new ByteCollection(new byte[] { 1, 2, 3 });
			collection.Add(4);
			collection.AddRange(new ByteCollection(new byte[] { 5, 6 }));
			// Trace: 1,2,3 plus 4, plus 5,6, then 0 inserted in front gives 0..6; removing two
			// items at index 1 drops 1 and 2, leaving 0,3,4,5,6.
			collection.InsertRange(0, new byte[] { 0 });
			collection.RemoveRange(1, 2);
			Assert.Equal(new byte[] { 0, 3, 4, 5, 6 }, collection.ToArray());
			Assert.Equal(new byte[] { 4, 5 }, collection.GetRange(2, 2));
			Assert.Equal(6, collection.Get(4));
			// A range of 2 from index 4 runs past the fifth and last item, which throws
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => collection.GetRange(4, 2));

			var output = new ByteOutputStream();
			output.Write(1);
			// Offset 1 and count 2 write only 2 and 3 from the source array.
			output.Write(new byte[] { 9, 2, 3, 9 }, 1, 2);
			var before = output.ToArray();
			var copy = new ByteOutputStream();
			output.WriteTo(copy);
			// Reset empties the stream, but the array taken earlier and the copy made by WriteTo
			// keep all three bytes.
			output.Reset();
			Assert.Equal(0, output.Size);
			Assert.Equal(new byte[] { 1, 2, 3 }, before);
			Assert.Equal(3, copy.Size);
			Assert.Equal(before, copy.ToArray());
		}

		[Fact]
		public void BitAssistantConvertsHostAndNetworkOrder()
		{
			// Network order is big-endian; ToIntegerNetwork starts reading at index 1, past the
			// leading 9.
			Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04 }, BitAssistant.GetIntegerBytesNetwork(0x01020304));
			Assert.Equal(0x01020304, BitAssistant.ToIntegerNetwork(new byte[] { 9, 0x01, 0x02, 0x03, 0x04 }, 1));
			Assert.Equal(0x01020304, BitAssistant.ToInteger(BitAssistant.GetIntegerBytes(0x01020304), 0));
			// Only the low sixteen bits of 0x12345 are kept, giving 23 45.
			Assert.Equal(new byte[] { 0x23, 0x45 }, BitAssistant.GetShortBytesFromIntegerNetwork(0x12345));
			// Only the low thirty-two bits of 0x100000001 are kept, giving 1.
			Assert.Equal(new byte[] { 0, 0, 0, 1 }, BitAssistant.GetIntegerBytesFromLongNetwork(0x100000001L));
			Assert.Equal((short)-2, BitAssistant.ToShortNetwork(BitAssistant.GetShortBytesNetwork(-2), 0));
			Assert.Equal(65535, BitAssistant.ToIntegerFromShortNetwork(new byte[] { 0xFF, 0xFF }, 0));
			Assert.Equal(256L, BitAssistant.ToLongFromIntegerNetwork(new byte[] { 0, 0, 1, 0 }, 0));
			Assert.Equal(4294967295L, BitAssistant.ToLongFromInteger(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0));
			Assert.Equal(-5L, BitAssistant.ToLongNetwork(BitAssistant.GetLongBytesNetwork(-5L), 0));
			// The IEEE 754 double 1.0 is 3FF0000000000000, and the float 1.0 is 3F800000.
			Assert.Equal(new byte[] { 0x3F, 0xF0, 0, 0, 0, 0, 0, 0 }, BitAssistant.GetDoubleBytesNetwork(1.0));
			Assert.Equal(1.5, BitAssistant.ToDoubleNetwork(BitAssistant.GetDoubleBytesNetwork(1.5), 0));
			Assert.Equal(new byte[] { 0x3F, 0x80, 0, 0 }, BitAssistant.GetFloatBytesNetwork(1.0f));
			Assert.Equal(-0.25f, BitAssistant.ToFloatNetwork(BitAssistant.GetFloatBytesNetwork(-0.25f), 0));
			Assert.True(BitAssistant.ToBooleanNetwork(BitAssistant.GetBooleanBytesNetwork(true), 0));
			Assert.False(BitAssistant.ToBoolean(BitAssistant.GetBooleanBytes(false), 0));
		}

		[Fact]
		public void BitAssistantHexShiftsAndArrays()
		{
			Assert.Equal("0aff", BitAssistant.GetHexString(new byte[] { 0x0A, 0xFF }));
			Assert.Equal(new byte[] { 0x0A, 0xFF }, BitAssistant.GetHexBytes("0AfF"));
			// An odd-length string gives an empty array, while a non-hex digit throws
			// FormatException.
			Assert.Empty(BitAssistant.GetHexBytes("abc"));
			Assert.Throws<FormatException>(() => BitAssistant.GetHexBytes("zz"));

			// -1 has every bit set, so a logical shift by 28 leaves four ones (15), where an
			// arithmetic shift would keep -1.
			Assert.Equal(15, BitAssistant.UnsignedRightShiftInteger(-1, 28));
			Assert.Equal((short)1, BitAssistant.UnsignedRightShiftShort(-1, 15));
			Assert.Equal(1L, BitAssistant.UnsignedRightShiftLong(-1L, 63));

			var array = new byte[] { 1, 2, 3, 4 };
			Assert.Equal(new byte[] { 3, 4 }, BitAssistant.SubArray(array, 2));
			Assert.Empty(BitAssistant.SubArray(array, 4));
			var target = new byte[3];
			// Copying 2,3,4 and then reversing in place gives 4,3,2.
			BitAssistant.Copy(array, 1, target, 0, 3);
			BitAssistant.Reverse(target);
			Assert.Equal(new byte[] { 4, 3, 2 }, target);
		}

		[Fact]
		public void SequenceComparisonsHandleNullsLengthsAndWindows()
		{
			var a = new byte[] { 1, 2, 3, 4 };
			var b = new byte[] { 9, 2, 3, 4 };
			// The plain and the constant-time comparisons run through the same cases, so both must
			// give the same answers.
			foreach (var equal in new Func<byte[], byte[], bool>[] { BitAssistant.SequencesAreEqual, BitAssistant.SequencesAreEqualConstantTime })
			{
				Assert.True(equal(null, null));
				Assert.False(equal(a, null));
				Assert.False(equal(a, new byte[] { 1, 2, 3 }));
				Assert.False(equal(a, b));
				Assert.True(equal(a, (byte[])a.Clone()));
			}
			foreach (var equal in new Func<byte[], int, byte[], int, int, bool>[] { BitAssistant.SequencesAreEqual, BitAssistant.SequencesAreEqualConstantTime })
			{
				// Arguments are first array and offset, second array and offset, then length; the
				// windows from index 1 hold 2,3,4 in both arrays.
				Assert.True(equal(a, 1, b, 1, 3));
				Assert.False(equal(a, 0, b, 0, 2));
				Assert.False(equal(a, 2, b, 1, 3));
				Assert.False(equal(null, 0, b, 0, 1));
			}
		}
	}
}
