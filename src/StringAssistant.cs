namespace VALMEBEX
{
	public class StringAssistant
	{
		/// <summary>Returns the portion of the array beginning at offset.</summary>
		public static string[] SubArray(string[] array, int offset)
		{
			// Takes everything from offset to the end; an offset of array.Length gives an empty
			// array.
			return SubArray(array, offset, array.Length - offset);
		}

		/// <summary>Returns the specified length portion of the array beginning at offset.</summary>
		public static string[] SubArray(string[] array, int offset, int count)
		{
			string[] newArray = new string[count];

			for (int i = 0; i < count; i++) {
				newArray[i] = array[offset + i];
			}

			return newArray;
		}
	}
}
