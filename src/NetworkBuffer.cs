/*
 * Encodes and decodes unsigned integer fields one to eight bytes wide, most significant byte
 * first, and length-prefixed byte blocks. It works on three kinds of storage: plain byte arrays
 * addressed by offset, ByteCollection buffers, and ByteInputStream/ByteOutputStream streams. Every
 * Write and Read variant goes through the ToBytesN encoders or the FromBytesN decoders, which rely
 * on BitAssistant for the two-, four- and eight-byte conversions. Other widths are made by
 * dropping leading bytes of a wider encoding when writing, and by zero-padding to four or eight
 * bytes when reading. Array and buffer overloads with an out parameter return the offset just past
 * the bytes they handled, so calls can be chained; the other overloads discard it.
 */
using System;

namespace VALMEBEX
{
   /// <summary>
   /// This class provides methods to convert from integers and longs 
   /// to their byte-array version and back.
   /// </summary>
   public class NetworkBuffer {
      
      #region Convert to bytes

      /// <summary>
      /// The cast keeps only the low eight bits, so 0x1FF is written as the single byte 0xFF;
      /// values must stay within 0 to 255 to read back unchanged.
      /// </summary>
      public static byte[] ToBytes8(int value) 
      {
         return new byte[] { (byte) value };
      }

      /// <summary>
      /// The two-byte encoding comes from BitAssistant, and FromBytes16 and Read16 decode it.
      /// </summary>
      public static byte[] ToBytes16(int value)
      {
         return BitAssistant.GetShortBytesFromIntegerNetwork(value);
      }

      /// <summary>
      /// Takes the four-byte encoding and skips its first byte, leaving the low 24 bits; for
      /// 0x01020304 the result is 02 03 04, and the 0x01 is lost, so only values below 2^24 read
      /// back unchanged.
      /// </summary>
      public static byte[] ToBytes24(int value)
      {
         return BitAssistant.SubArray(BitAssistant.GetIntegerBytesNetwork(value), 1);
      }

      /// <summary>
      /// Takes a long so that unsigned 32-bit values above int.MaxValue can be passed in.
      /// </summary>
      public static byte[] ToBytes32(long value)
      {
         return BitAssistant.GetIntegerBytesFromLongNetwork(value);
      }

      /// <summary>
      /// Skips the first three of the eight bytes to keep the low five; ToBytes48 and ToBytes56 use
      /// start indexes 2 and 1, so each width is eight minus the start index.
      /// </summary>
      public static byte[] ToBytes40(long value)
      {
         return BitAssistant.SubArray(BitAssistant.GetLongBytesNetwork(value), 3);
      }

      /// <summary>
      /// Start index 2 leaves six bytes; any bits above the low 48 are dropped.
      /// </summary>
      public static byte[] ToBytes48(long value)
      {
         return BitAssistant.SubArray(BitAssistant.GetLongBytesNetwork(value), 2);
      }
      
      /// <summary>
      /// Start index 1 leaves seven bytes; anything in the top byte of value is dropped.
      /// </summary>
      public static byte[] ToBytes56(long value)
      {
         return BitAssistant.SubArray(BitAssistant.GetLongBytesNetwork(value), 1);
      }

      /// <summary>
      /// The full eight-byte form needs no trimming and is the direct counterpart of FromBytes64.
      /// </summary>
      public static byte[] ToBytes64(long value)
      {
         return BitAssistant.GetLongBytesNetwork(value);
      }

      #endregion
      #region Convert from bytes in array

      /// <summary>
      /// Builds an array of length bytes and copies count source bytes into its tail, turning a
      /// short field into a full-width one that the four- and eight-byte decoders accept; for
      /// length 8 and count 5, the bytes land at indexes 3 to 7 and indexes 0 to 2 stay zero. count
      /// must not exceed length, and offset + count must lie inside data, or indexing throws.
      /// </summary>
      private static byte[] CreateValue(int length, byte[] data, int offset, int count)
      {
         var value = new byte[length];
         // Zeros in the leading positions keep narrow fields non-negative after decoding; three
         // bytes FF FF FF padded to four decode to 16777215, not -1.
         for (var i = 0; i < length; i++)
            value[i] = 0;
         for (var i = 0; i < count; i++)
            value[length - count + i] = data[offset + i];
         return value;
      }

      /// <summary>
      /// Same tail-aligned padding as the array overload, but each byte is fetched through
      /// ByteCollection.Get, so the source does not need to be a contiguous array.
      /// </summary>
      private static byte[] CreateValue(int length, ByteCollection buffer, int offset, int count)
      {
         var value = new byte[length];
         for (var i = 0; i < length; i++)
            value[i] = 0;
         for (var i = 0; i < count; i++)
            value[length - count + i] = buffer.Get(offset + i);
         return value;
      }

      /// <summary>
      /// Lets the stream fill the tail of the zeroed array directly, with no intermediate buffer.
      /// </summary>
      private static byte[] CreateValue(int length, ByteInputStream stream, int count)
      {
         var value = new byte[length];
         for (var i = 0; i < length; i++)
            value[i] = 0;
         var c = stream.Read(value, length - count, count);
         // A short read throws instead of returning a value partly made of padding zeros, so a
         // field cut off by the end of the stream never decodes silently.
         if (c != count) throw new Exception("Cannot read value beyond end of stream.");
         return value;
      }

      /// <summary>
      /// Target width four is for decoders that return int; the 64 variants use eight for those
      /// that return long.
      /// </summary>
      private static byte[] CreateValue32(byte[] data, int offset, int count) 
      {
         return CreateValue(4, data, offset, count);
      }
      
      private static byte[] CreateValue64(byte[] data, int offset, int count) 
      {
         return CreateValue(8, data, offset, count);
      }
      
      /// <summary>
      /// Buffer counterparts of the same helpers; the count passed in is the field width, and
      /// anything under the target width gets leading zeros.
      /// </summary>
      private static byte[] CreateValue32(ByteCollection buffer, int offset, int count) 
      {
         return CreateValue(4, buffer, offset, count);
      }
      
      private static byte[] CreateValue64(ByteCollection buffer, int offset, int count) 
      {
         return CreateValue(8, buffer, offset, count);
      }
      
      /// <summary>
      /// Stream counterparts of the same helpers; they read count bytes from the stream's current
      /// position instead of taking an offset.
      /// </summary>
      private static byte[] CreateValue32(ByteInputStream stream, int count) 
      {
         return CreateValue(4, stream, count);
      }
      
      private static byte[] CreateValue64(ByteInputStream stream, int count) 
      {
         return CreateValue(8, stream, count);
      }

      public static int FromBytes8(byte[] data, int offset)
      {
         // Indexing a byte array and returning int gives a result in 0 to 255, never negative.
         return data[offset];
      }

      public static int FromBytes16(byte[] data, int offset)
      {
         // Decoded in place without padding, so data must hold the two bytes at offset and offset
         // + 1.
         return BitAssistant.ToIntegerFromShortNetwork(data, offset);
      }

      public static int FromBytes24(byte[] data, int offset)
      {
         // The three bytes are padded to four and decoded from index 0 of the new array; bytes 12
         // 34 56 give 0x00123456, which is 1193046.
         return BitAssistant.ToIntegerNetwork(CreateValue32(data, offset, 3), 0);
      }

      public static long FromBytes32(byte[] data, int offset)
      {
         // Returns long to pair with ToBytes32, which also takes a long; BitAssistant performs the
         // conversion in place.
         return BitAssistant.ToLongFromIntegerNetwork(data, offset);
      }

      public static long FromBytes40(byte[] data, int offset)
      {
         // Five bytes are padded to eight; with the top three bytes zero, the result lies between
         // 0 and 2^40 − 1.
         return BitAssistant.ToLongNetwork(CreateValue64(data, offset, 5), 0);
      }

      public static long FromBytes48(byte[] data, int offset)
      {
         // Six bytes padded to eight; the two leading zeros bound the result below 2^48.
         return BitAssistant.ToLongNetwork(CreateValue64(data, offset, 6), 0);
      }
      
      public static long FromBytes56(byte[] data, int offset)
      {   
         // Seven bytes padded to eight; one leading zero byte.
         return BitAssistant.ToLongNetwork(CreateValue64(data, offset, 7), 0);
      }

      public static long FromBytes64(byte[] data, int offset) 
      {
         // Uses all eight bytes in place with no padding, so data must hold eight bytes from
         // offset.
         return BitAssistant.ToLongNetwork(data, offset);
      }

      #endregion
      #region Convert from bytes in buffer

      public static int FromBytes8(ByteCollection buffer, int offset)
      {
         return buffer.Get(offset);
      }

      public static int FromBytes16(ByteCollection buffer, int offset)
      {
         // Unlike the array overload, the two bytes are first gathered into a padded four-byte
         // array, because the BitAssistant decoders used here take a byte array and an offset.
         return BitAssistant.ToIntegerNetwork(CreateValue32(buffer, offset, 2), 0);
      }

      public static int FromBytes24(ByteCollection buffer, int offset)
      {
         // Three bytes gathered from the collection and padded to four, as in the array version.
         return BitAssistant.ToIntegerNetwork(CreateValue32(buffer, offset, 3), 0);
      }

      public static long FromBytes32(ByteCollection buffer, int offset)
      {
         // Widened to eight bytes rather than four so the value decodes as a long; 80 00 00 00
         // becomes 2147483648.
         return BitAssistant.ToLongNetwork(CreateValue64(buffer, offset, 4), 0);
      }

      public static long FromBytes40(ByteCollection buffer, int offset)
      {
         // Five bytes gathered and padded to eight, giving a value below 2^40.
         return BitAssistant.ToLongNetwork(CreateValue64(buffer, offset, 5), 0);
      }

      public static long FromBytes48(ByteCollection buffer, int offset)
      {
         return BitAssistant.ToLongNetwork(CreateValue64(buffer, offset, 6), 0);
      }
      
      public static long FromBytes56(ByteCollection buffer, int offset)
      {   
         // Seven bytes gathered and padded to eight.
         return BitAssistant.ToLongNetwork(CreateValue64(buffer, offset, 7), 0);
      }

      public static long FromBytes64(ByteCollection buffer, int offset)
      {
         // Even the full width goes through the copy helper, gathering all eight bytes out of the
         // collection into a fresh array.
         return BitAssistant.ToLongNetwork(CreateValue64(buffer, offset, 8), 0);
      }

      #endregion
      #region Convert from bytes in stream

      public static int FromBytes8(ByteInputStream stream) 
      {
         // Returns the stream's single-byte Read result as it is, with no end-of-data check of its
         // own; ReadOpaque8 further down returns null when this value is negative.
         return stream.Read();
      }

      public static int FromBytes16(ByteInputStream stream)
      {
         // Goes through the throwing helper, so running out of data in the middle of the field
         // raises an exception, unlike the one-byte read.
         return BitAssistant.ToIntegerNetwork(CreateValue32(stream, 2), 0);
      }

      public static int FromBytes24(ByteInputStream stream)
      {
         return BitAssistant.ToIntegerNetwork(CreateValue32(stream, 3), 0);
      }

      public static long FromBytes32(ByteInputStream stream)
      {
         // Four bytes from the stream are widened to eight and decoded as a long, matching the
         // array and buffer FromBytes32.
         return BitAssistant.ToLongNetwork(CreateValue64(stream, 4), 0);
      }

      public static long FromBytes40(ByteInputStream stream)
      {
         // Five bytes are read into the tail of an eight-byte array; a short read throws.
         return BitAssistant.ToLongNetwork(CreateValue64(stream, 5), 0);
      }

      public static long FromBytes48(ByteInputStream stream)
      {
         return BitAssistant.ToLongNetwork(CreateValue64(stream, 6), 0);
      }
      
      public static long FromBytes56(ByteInputStream stream)
      {
         return BitAssistant.ToLongNetwork(CreateValue64(stream, 7), 0);
      }

      public static long FromBytes64(ByteInputStream stream)
      {
         // All eight bytes still pass through the helper so that a short read is caught by its
         // count check.
         return BitAssistant.ToLongNetwork(CreateValue64(stream, 8), 0);
      }

      #endregion
      #region Write to bytes

      /// <summary>
      /// Copies every byte of value into data at offset, so data needs room for value.Length bytes
      /// from there. offsetPlus marks where the next field starts: writing 4 bytes at offset 10
      /// yields 14.
      /// </summary>
      public static void Write(byte[] value, byte[] data, int offset, out int offsetPlus)
      {
         BitAssistant.Copy(value, 0, data, offset, value.Length);
         offsetPlus = offset+ value.Length;
      }

      public static void Write8(int value, byte[] data, int offset, out int offsetPlus)
      {
         // Each fixed-width writer encodes with the matching ToBytesN and hands the result to
         // Write, so the number of bytes written is the length of that encoding.
         NetworkBuffer.Write(NetworkBuffer.ToBytes8(value), data, offset, out offsetPlus);
      }

      public static void Write16(int value, byte[] data, int offset, out int offsetPlus)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes16(value), data, offset, out offsetPlus);
      }

      public static void Write24(int value, byte[] data, int offset, out int offsetPlus)
      {
         // Writes three bytes; offset 7 returns offsetPlus 10.
         NetworkBuffer.Write(NetworkBuffer.ToBytes24(value), data, offset, out offsetPlus);
      }

      public static void Write32(long value, byte[] data, int offset, out int offsetPlus)
      {
         // Writes four bytes; callers pass a long so unsigned 32-bit values fit.
         NetworkBuffer.Write(NetworkBuffer.ToBytes32(value), data, offset, out offsetPlus);
      }

      public static void Write40(long value, byte[] data, int offset, out int offsetPlus)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes40(value), data, offset, out offsetPlus);
      }

      public static void Write48(long value, byte[] data, int offset, out int offsetPlus)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes48(value), data, offset, out offsetPlus);
      }
      
      public static void Write56(long value, byte[] data, int offset, out int offsetPlus)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes56(value), data, offset, out offsetPlus);
      }

      public static void Write64(long value, byte[] data, int offset, out int offsetPlus) 
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes64(value), data, offset, out offsetPlus);
      }

      public static void WriteOpaque8(byte[] value, byte[] data, int offset, out int offsetPlus)
      {
         // The prefix is written first, and its end offset becomes the start of the payload. A
         // 3-byte value at offset 10 puts 3 at index 10 and the data at 11 to 13, and returns 14.
         // value.Length must be at most 255, because the byte cast keeps only its low eight bits
         // (300 becomes 44) and a reader would take the wrong size.
         NetworkBuffer.Write8(value.Length, data, offset, out offsetPlus);
         NetworkBuffer.Write(value, data, offsetPlus, out offsetPlus);
      }

      public static void WriteOpaque16(byte[] value, byte[] data, int offset, out int offsetPlus)
      {
         // Two-byte prefix: a 3-byte value at offset 0 fills indexes 0 to 4 and returns 5; lengths
         // above 65535 do not fit the prefix.
         NetworkBuffer.Write16(value.Length, data, offset, out offsetPlus);
         NetworkBuffer.Write(value, data, offsetPlus, out offsetPlus);
      }

      public static void WriteOpaque24(byte[] value, byte[] data, int offset, out int offsetPlus)
      {
         // Three-byte prefix, so the block takes 3 + value.Length bytes in data.
         NetworkBuffer.Write24(value.Length, data, offset, out offsetPlus);
         NetworkBuffer.Write(value, data, offsetPlus, out offsetPlus);
      }

      public static void WriteOpaque32(byte[] value, byte[] data, int offset, out int offsetPlus)
      {
         // The int length widens to long for Write32; the block takes 4 + value.Length bytes.
         NetworkBuffer.Write32(value.Length, data, offset, out offsetPlus);
         NetworkBuffer.Write(value, data, offsetPlus, out offsetPlus);
      }

      public static void WriteOpaque40(byte[] value, byte[] data, int offset, out int offsetPlus)
      {
         // Same prefix-then-payload layout with a five-byte length.
         NetworkBuffer.Write40(value.Length, data, offset, out offsetPlus);
         NetworkBuffer.Write(value, data, offsetPlus, out offsetPlus);
      }

      public static void WriteOpaque48(byte[] value, byte[] data, int offset, out int offsetPlus)
      {
         NetworkBuffer.Write48(value.Length, data, offset, out offsetPlus);
         NetworkBuffer.Write(value, data, offsetPlus, out offsetPlus);
      }
      
      public static void WriteOpaque56(byte[] value, byte[] data, int offset, out int offsetPlus)
      {
         NetworkBuffer.Write56(value.Length, data, offset, out offsetPlus);
         NetworkBuffer.Write(value, data, offsetPlus, out offsetPlus);
      }

      public static void WriteOpaque64(byte[] value, byte[] data, int offset, out int offsetPlus)
      {
         // Eight-byte prefix; the block takes 8 + value.Length bytes.
         NetworkBuffer.Write64(value.Length, data, offset, out offsetPlus);
         NetworkBuffer.Write(value, data, offsetPlus, out offsetPlus);
      }

      public static void Write(byte[] value, byte[] data, int offset)
      {
         // The initial 0 is overwritten by the out call before anything reads it; the end offset
         // is then discarded.
         var offsetPlus = 0;
         NetworkBuffer.Write(value, data, offset, out offsetPlus);
      }

      public static void Write8(int value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         // Same discard-the-offset wrapper for each fixed width.
         NetworkBuffer.Write8(value, data, offset, out offsetPlus);
      }

      public static void Write16(int value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.Write16(value, data, offset, out offsetPlus);
      }

      public static void Write24(int value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.Write24(value, data, offset, out offsetPlus);
      }

      public static void Write32(long value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.Write32(value, data, offset, out offsetPlus);
      }

      public static void Write40(long value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.Write40(value, data, offset, out offsetPlus);
      }

      public static void Write48(long value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.Write48(value, data, offset, out offsetPlus);
      }
      
      public static void Write56(long value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.Write56(value, data, offset, out offsetPlus);
      }

      public static void Write64(long value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.Write64(value, data, offset, out offsetPlus);
      }

      public static void WriteOpaque8(byte[] value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         // Same wrapper for the prefixed forms; the whole block is still written, only the end
         // position is lost.
         NetworkBuffer.WriteOpaque8(value, data, offset, out offsetPlus);
      }

      public static void WriteOpaque16(byte[] value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.WriteOpaque16(value, data, offset, out offsetPlus);
      }

      public static void WriteOpaque24(byte[] value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.WriteOpaque24(value, data, offset, out offsetPlus);
      }

      public static void WriteOpaque32(byte[] value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.WriteOpaque32(value, data, offset, out offsetPlus);
      }

      public static void WriteOpaque40(byte[] value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.WriteOpaque40(value, data, offset, out offsetPlus);
      }

      public static void WriteOpaque48(byte[] value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.WriteOpaque48(value, data, offset, out offsetPlus);
      }
      
      public static void WriteOpaque56(byte[] value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.WriteOpaque56(value, data, offset, out offsetPlus);
      }

      public static void WriteOpaque64(byte[] value, byte[] data, int offset)
      {
         var offsetPlus = 0;
         NetworkBuffer.WriteOpaque64(value, data, offset, out offsetPlus);
      }

      #endregion
      #region Write to buffer

      public static void Write(byte[] value, ByteCollection buffer)
      {
         // Appends instead of writing at an offset, so the buffer's current contents decide where
         // the bytes land, and no offset is returned.
         buffer.AddRange(value);
      }

      public static void Write8(int value, ByteCollection buffer)
      {
         // Each buffer writer appends the ToBytesN encoding, so the buffer grows by exactly the
         // field width.
         NetworkBuffer.Write(NetworkBuffer.ToBytes8(value), buffer);
      }

      public static void Write16(int value, ByteCollection buffer)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes16(value), buffer);
      }

      public static void Write24(int value, ByteCollection buffer)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes24(value), buffer);
      }

      public static void Write32(long value, ByteCollection buffer)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes32(value), buffer);
      }

      public static void Write40(long value, ByteCollection buffer)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes40(value), buffer);
      }

      public static void Write48(long value, ByteCollection buffer)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes48(value), buffer);
      }
      
      public static void Write56(long value, ByteCollection buffer)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes56(value), buffer);
      }

      public static void Write64(long value, ByteCollection buffer) 
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes64(value), buffer);
      }

      public static void WriteOpaque8(byte[] value, ByteCollection buffer)
      {
         // Appends the length prefix before the payload, keeping them adjacent; readers take the
         // size first, so this order must not change.
         NetworkBuffer.Write8(value.Length, buffer);
         NetworkBuffer.Write(value, buffer);
      }

      public static void WriteOpaque16(byte[] value, ByteCollection buffer)
      {
         NetworkBuffer.Write16(value.Length, buffer);
         // Two-byte prefix; a 10-byte value grows the buffer by 12 bytes.
         NetworkBuffer.Write(value, buffer);
      }

      public static void WriteOpaque24(byte[] value, ByteCollection buffer)
      {
         NetworkBuffer.Write24(value.Length, buffer);
         NetworkBuffer.Write(value, buffer);
      }

      public static void WriteOpaque32(byte[] value, ByteCollection buffer)
      {
         NetworkBuffer.Write32(value.Length, buffer);
         NetworkBuffer.Write(value, buffer);
      }

      public static void WriteOpaque40(byte[] value, ByteCollection buffer)
      {
         NetworkBuffer.Write40(value.Length, buffer);
         NetworkBuffer.Write(value, buffer);
      }

      public static void WriteOpaque48(byte[] value, ByteCollection buffer)
      {
         NetworkBuffer.Write48(value.Length, buffer);
         NetworkBuffer.Write(value, buffer);
      }
      
      public static void WriteOpaque56(byte[] value, ByteCollection buffer)
      {
         NetworkBuffer.Write56(value.Length, buffer);
         NetworkBuffer.Write(value, buffer);
      }

      public static void WriteOpaque64(byte[] value, ByteCollection buffer)
      {
         NetworkBuffer.Write64(value.Length, buffer);
         NetworkBuffer.Write(value, buffer);
      }

      #endregion
      #region Write to stream

      public static void Write(byte[] value, ByteOutputStream stream)
      {
         // Passes the whole array to the stream in one call; successive writes appear in call
         // order.
         stream.Write(value);
      }

      public static void Write8(int value, ByteOutputStream stream)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes8(value), stream);
      }

      public static void Write16(int value, ByteOutputStream stream)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes16(value), stream);
      }

      public static void Write24(int value, ByteOutputStream stream)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes24(value), stream);
      }

      public static void Write32(long value, ByteOutputStream stream)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes32(value), stream);
      }

      public static void Write40(long value, ByteOutputStream stream)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes40(value), stream);
      }

      public static void Write48(long value, ByteOutputStream stream)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes48(value), stream);
      }
      
      public static void Write56(long value, ByteOutputStream stream)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes56(value), stream);
      }

      public static void Write64(long value, ByteOutputStream stream)
      {
         NetworkBuffer.Write(NetworkBuffer.ToBytes64(value), stream);
      }

      public static void WriteOpaque8(byte[] value, ByteOutputStream stream)
      {
         // Produces the same bytes as the array and buffer versions: length prefix, then payload.
         NetworkBuffer.Write8(value.Length, stream);
         NetworkBuffer.Write(value, stream);
      }

      public static void WriteOpaque16(byte[] value, ByteOutputStream stream)
      {
         NetworkBuffer.Write16(value.Length, stream);
         NetworkBuffer.Write(value, stream);
      }

      public static void WriteOpaque24(byte[] value, ByteOutputStream stream)
      {
         NetworkBuffer.Write24(value.Length, stream);
         NetworkBuffer.Write(value, stream);
      }

      public static void WriteOpaque32(byte[] value, ByteOutputStream stream)
      {
         // Four-byte prefix, then the payload.
         NetworkBuffer.Write32(value.Length, stream);
         NetworkBuffer.Write(value, stream);
      }

      public static void WriteOpaque40(byte[] value, ByteOutputStream stream)
      {
         NetworkBuffer.Write40(value.Length, stream);
         NetworkBuffer.Write(value, stream);
      }

      public static void WriteOpaque48(byte[] value, ByteOutputStream stream)
      {
         NetworkBuffer.Write48(value.Length, stream);
         NetworkBuffer.Write(value, stream);
      }
      
      public static void WriteOpaque56(byte[] value, ByteOutputStream stream)
      {
         NetworkBuffer.Write56(value.Length, stream);
         NetworkBuffer.Write(value, stream);
      }

      public static void WriteOpaque64(byte[] value, ByteOutputStream stream)
      {
         NetworkBuffer.Write64(value.Length, stream);
         NetworkBuffer.Write(value, stream);
      }

      #endregion
      #region Read from bytes

      public static byte[] Read(int length, byte[] data, int offset, out int offsetPlus)
      {
         // offsetPlus is set from the requested length before copying, so it is offset + length
         // whatever SubArray returns.
         offsetPlus = offset + length;
         return BitAssistant.SubArray(data, offset, length);
      }

      public static int Read8(byte[] data, int offset, out int offsetPlus)
      {
         // Each fixed-width reader advances offsetPlus by the field width (1 to 8) and decodes
         // with the matching FromBytesN at the original offset.
         offsetPlus = offset + 1;
         return NetworkBuffer.FromBytes8(data, offset);
      }

      public static int Read16(byte[] data, int offset, out int offsetPlus)
      {
         offsetPlus = offset + 2;
         return NetworkBuffer.FromBytes16(data, offset);
      }

      public static int Read24(byte[] data, int offset, out int offsetPlus)
      {
         offsetPlus = offset + 3;
         // Advances by three; reading at offset 4 returns offsetPlus 7.
         return NetworkBuffer.FromBytes24(data, offset);
      }

      public static long Read32(byte[] data, int offset, out int offsetPlus)
      {
         offsetPlus = offset + 4;
         // Advances by four and returns the field as a long.
         return NetworkBuffer.FromBytes32(data, offset);
      }

      public static long Read40(byte[] data, int offset, out int offsetPlus)
      {
         offsetPlus = offset + 5;
         return NetworkBuffer.FromBytes40(data, offset);
      }

      public static long Read48(byte[] data, int offset, out int offsetPlus)
      {
         offsetPlus = offset + 6;
         return NetworkBuffer.FromBytes48(data, offset);
      }
      
      public static long Read56(byte[] data, int offset, out int offsetPlus)
      {
         offsetPlus = offset + 7;
         return NetworkBuffer.FromBytes56(data, offset);
      }

      public static long Read64(byte[] data, int offset, out int offsetPlus) 
      {
         offsetPlus = offset + 8;
         return NetworkBuffer.FromBytes64(data, offset);
      }

      public static byte[] ReadOpaque8(byte[] data, int offset, out int offsetPlus)
      {
         // Reads the one-byte size, then that many bytes starting right after it; for data 02 AA
         // BB CC at offset 0 it returns AA BB and sets offsetPlus to 3.
         var size = NetworkBuffer.Read8(data, offset, out offsetPlus);
         return NetworkBuffer.Read(size, data, offsetPlus, out offsetPlus);
      }
      
      public static byte[] ReadOpaque16(byte[] data, int offset, out int offsetPlus)
      {
         // Two-byte size: 00 03 followed by three bytes at offset 0 returns those three bytes and
         // offsetPlus 5.
         var size = NetworkBuffer.Read16(data, offset, out offsetPlus);
         return NetworkBuffer.Read(size, data, offsetPlus, out offsetPlus);
      }
      
      public static byte[] ReadOpaque24(byte[] data, int offset, out int offsetPlus)
      {
         var size = NetworkBuffer.Read24(data, offset, out offsetPlus);
         return NetworkBuffer.Read(size, data, offsetPlus, out offsetPlus);
      }
      
      public static byte[] ReadOpaque32(byte[] data, int offset, out int offsetPlus)
      {
         // The four-byte size is cast to int, so a size of 2^31 or more turns negative before it
         // reaches Read.
         var size = (int) NetworkBuffer.Read32(data, offset, out offsetPlus);
         return NetworkBuffer.Read(size, data, offsetPlus, out offsetPlus);
      }

      public static byte[] Read(int length, byte[] data, int offset)
      {
         // Copies the bytes without reporting the next offset.
         return BitAssistant.SubArray(data, offset, length);
      }

      public static int Read8(byte[] data, int offset)
      {
         int offsetPlus = 0;
         // Discards offsetPlus; the same pattern repeats for every width and for the prefixed
         // readers below.
         return NetworkBuffer.Read8(data, offset, out offsetPlus);
      }

      public static int Read16(byte[] data, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read16(data, offset, out offsetPlus);
      }

      public static int Read24(byte[] data, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read24(data, offset, out offsetPlus);
      }

      public static long Read32(byte[] data, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read32(data, offset, out offsetPlus);
      }

      public static long Read40(byte[] data, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read40(data, offset, out offsetPlus);
      }

      public static long Read48(byte[] data, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read48(data, offset, out offsetPlus);
      }

      public static long Read56(byte[] data, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read56(data, offset, out offsetPlus);
      }

      public static long Read64(byte[] data, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read64(data, offset, out offsetPlus);
      }

      public static byte[] ReadOpaque8(byte[] data, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.ReadOpaque8(data, offset, out offsetPlus);
      }
      
      public static byte[] ReadOpaque16(byte[] data, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.ReadOpaque16(data, offset, out offsetPlus);
      }
      
      public static byte[] ReadOpaque24(byte[] data, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.ReadOpaque24(data, offset, out offsetPlus);
      }
      
      public static byte[] ReadOpaque32(byte[] data, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.ReadOpaque32(data, offset, out offsetPlus);
      }

      #endregion
      #region Read from buffer

      public static byte[] Read(int length, ByteCollection buffer, int offset, out int offsetPlus)
      {
         // Takes length bytes with GetRange; offsetPlus = offset + length for chaining.
         offsetPlus = offset + length;
         return buffer.GetRange(offset, length);
      }

      public static int Read8(ByteCollection buffer, int offset, out int offsetPlus)
      {
         offsetPlus = offset+ 1;
         // Same advance-then-decode pattern as the array readers, decoding with the ByteCollection
         // FromBytes overloads.
         return NetworkBuffer.FromBytes8(buffer, offset);
      }

      public static int Read16(ByteCollection buffer, int offset, out int offsetPlus)
      {
         offsetPlus = offset+ 2;
         return NetworkBuffer.FromBytes16(buffer, offset);
      }

      public static int Read24(ByteCollection buffer, int offset, out int offsetPlus)
      {
         offsetPlus = offset+ 3;
         return NetworkBuffer.FromBytes24(buffer, offset);
      }

      public static long Read32(ByteCollection buffer, int offset, out int offsetPlus)
      {
         offsetPlus = offset+ 4;
         return NetworkBuffer.FromBytes32(buffer, offset);
      }

      public static long Read40(ByteCollection buffer, int offset, out int offsetPlus)
      {
         offsetPlus = offset + 5;
         return NetworkBuffer.FromBytes40(buffer, offset);
      }

      public static long Read48(ByteCollection buffer, int offset, out int offsetPlus)
      {
         offsetPlus = offset + 6;
         return NetworkBuffer.FromBytes48(buffer, offset);
      }
      
      public static long Read56(ByteCollection buffer, int offset, out int offsetPlus)
      {
         offsetPlus = offset + 7;
         return NetworkBuffer.FromBytes56(buffer, offset);
      }

      public static long Read64(ByteCollection buffer, int offset, out int offsetPlus)
      {
         offsetPlus = offset+ 8;
         // Advances by eight; the decode copies all eight bytes out of the collection first.
         return NetworkBuffer.FromBytes64(buffer, offset);
      }

      public static byte[] ReadOpaque8(ByteCollection buffer, int offset, out int offsetPlus)
      {
         // As in the array version, the size comes from one byte and the payload from the next
         // position; 03 41 42 43 at offset 5 yields 41 42 43 and offsetPlus 9.
         var size = NetworkBuffer.Read8(buffer, offset, out offsetPlus);
         return NetworkBuffer.Read(size, buffer, offsetPlus, out offsetPlus);
      }
      
      public static byte[] ReadOpaque16(ByteCollection buffer, int offset, out int offsetPlus)
      {
         var size = NetworkBuffer.Read16(buffer, offset, out offsetPlus);
         return NetworkBuffer.Read(size, buffer, offsetPlus, out offsetPlus);
      }
      
      public static byte[] ReadOpaque24(ByteCollection buffer, int offset, out int offsetPlus)
      {
         var size = NetworkBuffer.Read24(buffer, offset, out offsetPlus);
         return NetworkBuffer.Read(size, buffer, offsetPlus, out offsetPlus);
      }
      
      public static byte[] ReadOpaque32(ByteCollection buffer, int offset, out int offsetPlus)
      {
         // Same int cast of the 32-bit size as in the array variant.
         var size = (int) NetworkBuffer.Read32(buffer, offset, out offsetPlus);
         return NetworkBuffer.Read(size, buffer, offsetPlus, out offsetPlus);
      }

      public static byte[] Read(int length, ByteCollection buffer, int offset)
      {
         // Returns the range without an end offset.
         return buffer.GetRange(offset, length);
      }

      public static int Read8(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         // Discards offsetPlus, as the array wrappers do.
         return NetworkBuffer.Read8(buffer, offset, out offsetPlus);
      }

      public static int Read16(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read16(buffer, offset, out offsetPlus);
      }

      public static int Read24(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read24(buffer, offset, out offsetPlus);
      }

      public static long Read32(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read32(buffer, offset, out offsetPlus);
      }

      public static long Read40(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read40(buffer, offset, out offsetPlus);
      }

      public static long Read48(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read48(buffer, offset, out offsetPlus);
      }

      public static long Read56(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read56(buffer, offset, out offsetPlus);
      }

      public static long Read64(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.Read64(buffer, offset, out offsetPlus);
      }

      public static byte[] ReadOpaque8(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.ReadOpaque8(buffer, offset, out offsetPlus);
      }
      
      public static byte[] ReadOpaque16(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.ReadOpaque16(buffer, offset, out offsetPlus);
      }
      
      public static byte[] ReadOpaque24(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.ReadOpaque24(buffer, offset, out offsetPlus);
      }
      
      public static byte[] ReadOpaque32(ByteCollection buffer, int offset)
      {
         int offsetPlus = 0;
         return NetworkBuffer.ReadOpaque32(buffer, offset, out offsetPlus);
      }

      #endregion
      #region Read from stream

      public static byte[] Read(int length, ByteInputStream stream)
      {
         // Allocates length bytes and asks the stream for them once. If fewer arrive, the array is
         // trimmed to the count actually read, so the caller gets a short result rather than an
         // exception; a Read returning 4 for a request of 10 yields a 4-byte array.
         var buffer = new byte[length];
         var read = stream.Read(buffer, 0, length);
         if (read != length) buffer = BitAssistant.SubArray(buffer, 0, read);
         return buffer;
      }

      public static int Read8(ByteInputStream stream) 
      {
         // Stream readers take no offset; the position moves in the stream itself.
         return NetworkBuffer.FromBytes8(stream);
      }

      public static int Read16(ByteInputStream stream)
      {
         // Throws if the stream ends inside the field, through the CreateValue count check.
         return NetworkBuffer.FromBytes16(stream);
      }

      public static int Read24(ByteInputStream stream)
      {
         return NetworkBuffer.FromBytes24(stream);
      }

      public static long Read32(ByteInputStream stream)
      {
         return NetworkBuffer.FromBytes32(stream);
      }

      public static long Read40(ByteInputStream stream)
      {
         return NetworkBuffer.FromBytes40(stream);
      }

      public static long Read48(ByteInputStream stream)
      {
         return NetworkBuffer.FromBytes48(stream);
      }
      
      public static long Read56(ByteInputStream stream)
      {
         return NetworkBuffer.FromBytes56(stream);
      }

      public static long Read64(ByteInputStream stream)
      {
         return NetworkBuffer.FromBytes64(stream);
      }

      public static byte[] ReadOpaque8(ByteInputStream stream)
      {
         var size = NetworkBuffer.Read8(stream);
         // A negative size returns null instead of a block. Otherwise the payload can come back
         // shorter than size if the stream delivers fewer bytes.
         if (size < 0) return null;
         return NetworkBuffer.Read(size, stream);
      }
      
      public static byte[] ReadOpaque16(ByteInputStream stream)
      {
         var size = NetworkBuffer.Read16(stream);
         if (size < 0) return null;
         return NetworkBuffer.Read(size, stream);
      }
      
      public static byte[] ReadOpaque24(ByteInputStream stream)
      {
         var size = NetworkBuffer.Read24(stream);
         if (size < 0) return null;
         return NetworkBuffer.Read(size, stream);
      }
      
      public static byte[] ReadOpaque32(ByteInputStream stream)
      {
         // A four-byte size of 2^31 or more turns negative under the int cast, so this returns
         // null for it.
         var size = (int) NetworkBuffer.Read32(stream);
         if (size < 0) return null;
         return NetworkBuffer.Read(size, stream);
      }

      #endregion
   }
}
