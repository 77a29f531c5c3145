/*
 * Normalizes a quaternion by dividing each component by the square root of their summed squares.
 */
using UnityEngine;

public static class QuaternionExtensions
{
    public static Quaternion Normalize(this Quaternion q)
    {
		// An exact identity match skips the division.
		if (Quaternion.identity.Equals(q))
		{
			return q;
		}

        Quaternion result;

        float total = q.x * q.x;
        total += q.y * q.y;
        total += q.z * q.z;
        total += q.w * q.w;
        float invmag = 1.0f / Mathf.Sqrt(total);
        result.x = q.x * invmag;
        result.y = q.y * invmag;
        result.z = q.z * invmag;
        result.w = q.w * invmag;

        return result;
    }
}
