/*
 * Static helpers for arrays: element-wise equality, filling a prefix or an index pattern in place,
 * and a length that tolerates null.
 */
using System;

public static class ArrayHelper
{
	/// <summary>
	/// Returns true if two given arrays are equal or arrays.length == 0.
	/// </summary>
	public static bool AreEqual<T>(T[] a1, T[] a2)
	{
		// The same reference, including both being null, counts as equal before any length or
		// element check.
		if (a1 == a2)
		{
			return true;
		}

		if (a1 == null || a2 == null)
		{
			return false;
		}

		int length = a1.Length;
		if (length != a2.Length)
		{
			return false;
		}

		for (int i = 0; i < length; i++)
		{
			// Elements are compared with their own Equals, so reference types use whatever
			// equality they define.
			if (!a1[i].Equals(a2[i]))
			{
				return false;
			}
		}

		return true;
	}
	
	public static bool IsEqualTo<T>(this T[] a1, T[] a2)
	{
		return AreEqual(a1, a2);
	}

	public static T[] Fill<T>(this T[] array, T value, int length = 0) where T : struct
	{
		int arraylength = array.Length;
		// A length of 0, or one past the array's end, means the whole array; for a 5-element
		// array, length 3 fills indices 0 to 2 and length 10 fills all 5.
		int size = length == 0 || length > arraylength ? arraylength : length;
		for (int i = 0; i < size; i++)
		{
			array[i] = value;
		}
		
		return array;
	}
	
	public static T[] FillByIndexMod<T>(this T[] array, T value, int stepOffset, int stepFrom = 0, int length = 0) where T : struct
	{
		int arraylength = array.Length;
		int size = length == 0 || length > arraylength ? arraylength : length;
		for (int i = 0; i < size; i++)
		{
			// With stepOffset 2 and stepFrom 0, only even indices are set; stepOffset 0 throws a division
			// error.
			if (i % stepOffset == stepFrom)
			{
				array[i] = value;
			}
		}
		
		return array;
	}

	public static int Count<T>(this T[] array)
	{
		return array == null ? 0 : array.Length;
	}
}
