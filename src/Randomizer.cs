/*
 * Wraps one System.Random per instance and forwards the numeric calls to it; RandomString adds
 * strings built from lowercase letters and digits.
 */
using System;
using System.Text;

namespace VALMEBEX
{
   public class Randomizer
   {
      Random Random = new Random();
      static string RandomCharset = "abcdefghijklmnopqrstuvwxyz0123456789";

      public int Next()
      {
         return Random.Next();
      }

      public int Next(int maxValue)
      {
         return Random.Next(maxValue);
      }

      public int Next(int minValue, int maxValue)
      {
         return Random.Next(minValue, maxValue);
      }

      public void NextBytes(byte[] buffer)
      {
         Random.NextBytes(buffer);
      }

      public double NextDouble()
      {
         return Random.NextDouble();
      }

      /// <summary>
      /// Picks each of size characters uniformly from the 36-character set; a size of zero or less
      /// gives an empty string.
      /// </summary>
      public string RandomString(int size)
      {
         var sb = new StringBuilder();
         for (int i = 0; i < size; i++)
            sb.Append(RandomCharset[Next(RandomCharset.Length)]);
         return sb.ToString();
      }
   }
}
