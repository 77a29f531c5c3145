/*
 * Gathers stateless game math: unit conversion constants, hit chances read from the weapon
 * settings context, float rounding and tolerance checks, and projectile arcs with Gravity fixed at
 * 20. It also has vector rotations, a flat strip mesh along a spline, ellipse tests and sampling,
 * and random spreads drawn from Game.random.Value. GetAngle finds an elevation for a target,
 * GetThrowDirection turns it into a direction, and GetDistance, GetFlowTime and GetMaxHeight read
 * the same arc back.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public static class MathHelper
{
	public const float Gravity = 20.0f;
	public const float CnvKmPerHourToMeterPerSec = 0.277777f;
	public const float CnvMeterPerSecToMilePerHour = 2.236936f;
	public const float CnvMeterPerSecToKmPerHour = 3.6000102f;
	public const float CnvMilePerHourToMeterPerSec = 0.44704005f;

	public const float CnvKmToMeter = 1000f;
	public const float CnvMeterToKm = 1f / 1000f;
	public const float CnvMileToKm = 1.609344f;
	public const float CnvKmToMile = 1f/1.609344f;
	public const float CnvMileToMeter = 1609.344f;
	public const float CnvMeterToMile = 1f/1609.344f;
	public const float CnvMeterToYard = 3/2.74320f;//Метры в ярды
	public const float CnvWorldMapLenghtToMile = 20f;
	public const float CnvWorldMapLenghtToMeter = 32186.879f;
	public const float CnvMeterToWorldMapLenght = 3.106856e-05f;

	public const float CnvKgToPound = 2.204624f;
	public const float CnvShortTonToKg = 1000f;
	public const float CnvKgToShortTon = 0.001f;
	public const float CnvTonToKg = 1000f;
	public const float CnvKgToTon = 1f/1000f;

	public const float CnvFootToMeter = 0.3048f;
	public const float CnvMeterToFoot = 3.28084f;

	public static readonly Vector3 Vec3Up = Vector3.up;
	public static readonly Vector3 Vec3Right = Vector3.right;
	public static readonly Vector3 Vec3Forward = Vector3.forward;
	public static readonly Vector3 Vec3One = Vector3.one;
	public static readonly Vector3 Vec3Zero = Vector3.zero;

	/// <summary>
	/// These are mutable static fields set in textual order, so CnvMonthToYear, CnvHoursToDays and
	/// SecondsInDay take the values above them once, at type initialization.
	/// </summary>
	public static int CnvDaysToHours = 24;
	public static int CnvDaysToMinutes = 24 * 60;
	public static int CnvMonthToDays = 30;
	public static int CnvWeekToDays = 7;
	public static int CnvYearToDays = 365;
	public static float CnvYearToMonth = 12;
	public static float CnvMonthToYear = 1.0f / CnvYearToMonth;
	public static float CnvHoursToDays = 1f / CnvDaysToHours;
	public static float SecondsInDay = CnvDaysToHours * 60 * 60;

	

	/// <summary>
	/// Linear and not clamped against the threshold angle T. With T 10, dispersion 5 and accuracy 2
	/// it gives (10 - 5 + 2) / 10 = 0.7, and a large accuracy can push it above 1.
	/// </summary>
	public static float GetHitChanceUI(float dispersionAngle, float accuracy)
	{
		SpecialModifiersWeaponContext settings = SpecialModifiersWeapon.Context;
		float hitChance = (settings.weaponAccuracyTreshholdAngle - dispersionAngle + accuracy) / settings.weaponAccuracyTreshholdAngle;
		return Round(hitChance,4);
	}

	/// <summary>
	/// This simplifies to accuracy / T, so accuracy 2 against T 10 gives 0.2.
	/// </summary>
	public static float GetHitChanceSkillBonus(float accuracy)
	{
		SpecialModifiersWeaponContext settings = SpecialModifiersWeapon.Context;
		float hitChance = 1f - (settings.weaponAccuracyTreshholdAngle - accuracy)/ settings.weaponAccuracyTreshholdAngle;
		return Round(hitChance,4);
	}

	/// <summary>
	/// Compares the target radius with the miss spread at the target, sin(dispersion - accuracy)
	/// times distance. With dispersion 10, accuracy 4, distance 20 and radius 0.5, the spread is
	/// about 2.091, the clamp keeps 1.591 and the chance is about 0.3144. When spread minus radius
	/// falls below the radius, the clamp returns the radius and the chance is 1.
	/// </summary>
	public static float GetHitChance(float dispersionAngle, float accuracy, float distance, float targetRadius)
	{
		if (AreFloatsEqual(targetRadius,0f))
			return 0f;
		
		float resultAngle = dispersionAngle - accuracy;	
		float range = (Mathf.Sin(resultAngle * Mathf.Deg2Rad) * distance);
		float minRange = Mathf.Clamp((range - targetRadius), targetRadius, range);
		float chance = targetRadius / minRange;
		return Round(Mathf.Clamp01(chance),4);
	}


	/// <summary>
	/// Tilts the direction by a random angle of up to dispersion minus accuracy, never below 0,
	/// about the axis (-z, y, x). It then spins the result by a random yaw about the original
	/// direction, because points on the axis stay fixed in RotateDirectionAroundPivot.
	/// </summary>
	public static Vector3 ShuffleDirection(Vector3 origin, float dispersionSector, float accuracy)
	{
		Vector3 up = origin;
		float newDispersionAngle = Mathf.Clamp((dispersionSector - accuracy), 0.0f, dispersionSector);
		float rndOriginAngle = UnityEngine.Random.Range(0f, newDispersionAngle);
		float rndYawAngle = UnityEngine.Random.Range(0f, 360f);

		origin = Quaternion.AngleAxis(rndOriginAngle, new Vector3(-up.z, up.y, up.x)) * origin;
		origin = RotateDirectionAroundPivot(origin, up, rndYawAngle);
		origin.Normalize();
		return origin;
	}

	//Баллистическое округление
	public static float Round(float val, int accuracy = 1)
	{
		// Scales by 10^accuracy, rounds and scales back, so Round(3.14159, 2) goes 314.159, 314,
		// 3.14. Mathf.Round sends exact halves to the even integer: Round(0.25, 1) gives 0.2.
		float degree = Mathf.Pow(10,accuracy);
		val *= degree;
		val = Mathf.Round(val);
		val /= degree;
		return val;
	}

	//Округление - но с погрешностью в меньшую сторону
	public static float RoundAndFloor(float val, int accuracy = 1)
	{
		// The int cast truncates toward zero, so -1.27 with accuracy 1 becomes -12.7, then -12,
		// then -1.2.
		float degree = Mathf.Pow(10,accuracy);
		val *= degree;
		val = (int)val;
		val /= degree;
		return val;
	}

	/// <summary>
	/// Rounds the magnitude to a multiple of foldNumber, up when isCeil, then restores the sign: 7
	/// with fold 5 gives quotient 1.4, raised to 2, so 10. A magnitude below foldNumber, or a zero
	/// foldNumber, returns foldNumber unsigned, so -3 with fold 5 gives 5.
	/// </summary>
	public static float RoundIntegerPart(float number, float foldNumber = 1f, bool isCeil = true)
	{
		bool isMinus = number < 0;		
		number = Mathf.Abs(number);

		if (number < foldNumber || foldNumber.IsZero())
			return foldNumber;

		float div = number/foldNumber;
		int intDiv = (int)div;
		float restDiv = div-intDiv;

		if (isCeil && restDiv > 0)
			++intDiv;

		float resultNumber = foldNumber * intDiv;

		if (isMinus)
			resultNumber *= -1;

		return resultNumber;
	}

	public static bool IsZero(this float var)
	{
		return IsFloatNull(var);
	}

	public static bool IsNotZero(this float var)
	{
		return IsFloatNotNull(var);
	}

    /// <summary>
    /// Divides by roundBase, rounds and multiplies back: 17.4 with base 5 gives 3.48, then 3, then
    /// 15.
    /// </summary>
    public static float RoundInt(this float var, int roundBase = 1)
    {
        return Mathf.RoundToInt(var / roundBase) * roundBase;
    }

    /// <summary>
    /// A fixed open band of 1e-6 whatever the magnitude. IsZero, IsNotZero, AreFloatsEqual and
    /// AreVector3NotEqual all rest on it.
    /// </summary>
    public static bool IsFloatNull(this float var)
	{
		return -0.000001f < var && var < 0.000001f;
	}

	public static bool IsFloatNotNull(this float var)
	{
		return !IsFloatNull(var);
	}

	public static bool AreFloatsEqual(float var1, float var2)
	{
		return IsFloatNull(var1-var2);
	}

	public static float GetAngle(float distance, float altitude, float power, out bool validCalc, bool lowTrajectory = true)
	{
		// Solves a·t² + distance·t + (a - altitude) = 0 with a = g·distance²/(2·power²). Here t is
		// the negated tangent of the elevation and altitude is the shooter's height above the
		// target. With distance 10, power 20 and altitude 0: a is 2.5, the discriminant is 75, and
		// the low root gives -15 degrees.
		float a = (Gravity * distance * distance) / (power * power * 2);
		float b = -altitude + a;		
		float d = distance * distance - 4 * a * b;
		float result = -45f * Mathf.Deg2Rad;
		validCalc = false;

		// A zero or negative discriminant, including a target exactly at maximum range, leaves
		// validCalc false and returns -45, a 45 degree elevation once negated. The + root has the
		// smaller magnitude and gives the flatter arc.
		if (d > 0)
		{
			float sqrt = Mathf.Sqrt(d);
			double angle1;

			if (lowTrajectory)
				angle1 = Mathf.Atan((-distance+sqrt)/(2*a));
			else
				angle1 = Mathf.Atan((-distance-sqrt)/(2*a));

			result = (float)angle1;
			validCalc = true;
		}

		return result * Mathf.Rad2Deg;	
	}

	public static float GetAngle(Vector3 firePosition, Vector3 targetPosition, float power, out bool validCalc, bool lowTrajectory = true)
	{
		// dist holds the shooter's height above the target and firePos the squared distance
		// between the points, so e is the horizontal distance.
		float dist = firePosition.y - targetPosition.y;
		float firePos = Vector3.SqrMagnitude(firePosition - targetPosition);

		float e = Mathf.Sqrt(firePos - (dist)*(dist));

		return GetAngle(e,dist, power, out validCalc, lowTrajectory);
	}
	
	//Prediction GranadeWeapon direction
	public static Vector3 GetThrowDirection(Vector3 shootPosition, Vector3 targetPosition, float speed, out bool validCalc, bool lowTrajectory = true)
	{
		float tempAngle;
		return GetThrowDirection(shootPosition, targetPosition, speed, out tempAngle, out validCalc, lowTrajectory);
	}

	//Prediction GranadeWeapon direction
	public static Vector3 GetThrowDirection(Vector3 shootPosition, Vector3 targetPosition, float speed, out float angle, out bool validCalc, bool lowTrajectory = true)
	{
		// The minus turns GetAngle's negated result into an upward angle for the rotation below.
		angle = -GetAngle(shootPosition, targetPosition, speed, out validCalc, lowTrajectory);
		Vector3 throwDir = (targetPosition - shootPosition).normalized;
		
		return GetThrowDirection(throwDir, angle);
	}

	//Prediction GranadeWeapon direction
	public static Vector3 GetThrowDirection(Vector3 originDirection, float angle )
	{
		Vector3 normalizedDirection = new Vector3(originDirection.x, 0, originDirection.z).normalized;
		return Vector3.RotateTowards(normalizedDirection, Vec3Up, angle * Mathf.Deg2Rad, 0f);
	}

	/// <summary>
	/// Folds elevations above 45 onto their complement, then takes the + root of a·x² - tan·x -
	/// altitude = 0, where altitude is the launch height above landing. At 45 degrees, power 10 and
	/// altitude 0, a is 0.2 and x is 2 / 0.4 = 5.
	/// </summary>
	public static float GetDistance(float angle, float power, float altitude)
	{
		if (angle > 45)
			angle = 90 - angle;

		angle  = Mathf.Deg2Rad * angle;

		float cos = Mathf.Cos(angle);

		float a = MathHelper.Gravity /(2 * power * power * cos * cos);
		float b = -(float)System.Math.Tan(angle);
		float c = -altitude;
		float d = ((float)System.Math.Sqrt(b*b - 4* a *c));
		float x = (-b+d)/(2*a);

		return x;
	}

	/// <summary>
	/// Returns the offset from launch after time. The y part follows the arc for the elevation,
	/// while x and z are speed·time times the direction's own x and z as passed.
	/// </summary>
	public static Vector3 GetPositionByTime(float speed, float time, Vector3 direction, float angle)
	{
		float y = speed * time * ((float)System.Math.Sin(angle * Mathf.Deg2Rad)) - (MathHelper.Gravity * time * time * 0.5f);
		Vector3 destination = new Vector3();
		destination.x = (speed * time * direction.x);
		destination.y = y;
		destination.z = (speed * time * direction.z);

		return destination;
	}

	public static float GetMaxThrowDistance(float power, float altitude)
	{
		return GetDistance(45.0f, power, altitude);
	}

	public static float GetMaxSpeedForDistance(float distance)
	{
		//45 degree
		//(Mathf.Sin(2 * 45 * Mathf.Deg2Rad) * speed * speed)/Gravity = distance;
		//speed = sqrt(distance * Gravity/Mathf.Sin(2 * 45 * Mathf.Deg2Rad))
		float speed = Mathf.Sqrt(distance * MathHelper.Gravity/Mathf.Sin(90 * Mathf.Deg2Rad));
		return speed;
	}	

	/// <summary>
	/// Half of asin(g·distance/speed²) gives the lower flat-ground elevation: distance 5 at speed
	/// 10 gives 45 degrees. Beyond speed²/g the asin argument exceeds 1 and the result is NaN.
	/// </summary>
	public static float GetAngle(float distance, float speed)
	{
		float angle = Mathf.Asin(MathHelper.Gravity * distance/(speed * speed))/2 * Mathf.Rad2Deg;

		return angle;
	}

	public static float GetMaxHeight(float angle, float speed)
	{
		angle  = Mathf.Deg2Rad * angle;
		float sin = Mathf.Sin(angle);

		float height = speed * speed * sin * sin / (MathHelper.Gravity * 2);

		return height;
	}

	public static float GetFlowTime(Vector3 origin, Vector3 target, float angle, float speed)
	{
		angle = Mathf.Deg2Rad * angle;
		float distance = Vector3.SqrMagnitude(target - origin);
		float positionX = origin.y - target.y;

		float e = Mathf.Sqrt(distance - positionX * positionX);

		float time = e / (speed * (float)System.Math.Cos(angle));

		return time;
	}

	public static float GetFlowTime(float angle, float speed)
	{
		angle  = Mathf.Deg2Rad * angle;
		float time = (speed *  (float)System.Math.Sin(angle)/ MathHelper.Gravity) * 2;
		return time;
	}

	// Get direction to Euler angle
	public static Vector3 YawToDirection(float angle)
	{
		float rad = angle * Mathf.Deg2Rad;

		Vector3 result = new Vector3(Mathf.Sin(rad), 0, Mathf.Cos(rad));

		return result;
	}

	// Get Euler angle to direction
	public static float DirectionToYaw(Vector3 direction)
	{
		// A direction without positive x takes the negative sign, so straight back returns -180
		// and results fall in [-180, 180).
		float sign = Vector3.Dot(Vector3.right, direction) > 0 ? 1 : -1;

		return Vector3.Angle(direction, Vector3.forward) * sign;
	}

	public static bool AreFloatsNotEqual(this float var1, float var2 = 0f)
	{
		return !MathHelper.AreFloatsEqual(var1, var2);
	}

	/// <summary>
	/// Returns the angle in degrees between /from/ and /to/.
	/// </summary>
	/// <remarks>Unity version returns unsigned angle - this version is signed.</remarks>
	public static float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
	{
		// Project A and B onto the plane orthogonal target axis
		dirA = dirA - Vector3.Project(dirA, axis);
		dirB = dirB - Vector3.Project(dirB, axis);

		// Find (positive) angle between A and B
		float angle = Vector3.Angle(dirA, dirB);

		// Return angle multiplied with 1 or -1
		return angle * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0 ? -1 : 1);
	}

	/// <summary>
	/// Rotate a point around the Y axis aligned at the origin.
	/// </summary>
	/// <param name="angle">angle of rotation in degree</param>
	public static Vector3 RotatePointAroundY(Vector3 point, float angle)
	{
		// Turns opposite to Quaternion.Euler(0, angle, 0): 90 degrees takes (1,0,0) to (0,0,1).
		angle *= Mathf.Deg2Rad;

		Vector3 result = Vector3.zero;
		result.x = point.x * Mathf.Cos(angle) - point.z * Mathf.Sin(angle);
		result.y = point.y;
		result.z = point.x * Mathf.Sin(angle) + point.z * Mathf.Cos(angle);

		return result;
	}

	/// <summary>
	/// Rotate a vector around the Y axis aligned at the parentDirection
	/// </summary>
	public static Vector3 RotatePointAroundY(Vector3 point, Vector3 parentDirection)
	{
		// Uses parentDirection's x and z as cosine and sine, so (1,0,0) leaves the point unchanged
		// and (0,0,1) acts like 90 degrees. A non-unit direction also scales x and z by its
		// length.
		Vector3 left = new Vector3(parentDirection.x, 0, parentDirection.z);
		Vector3 up = new Vector3(-parentDirection.z, 0, parentDirection.x);

		Vector3 result = Vector3.zero;
		result.x = point.x * left.x + point.z * up.x;
		result.y = point.y;
		result.z = point.x * left.z + point.z * up.z;

		return result;
	}

	/// <summary>
	/// Rotates a point around a pivot.
	/// </summary>
	/// <param name="point">point to be rotated</param>
	/// <param name="pivot">pivot to be rotated around</param>
	/// <param name="angles">rotation angle</param>
	public static Vector3 RotatePointAroundPivot(this Vector3 point, Vector3 pivot, Vector3 angles)
	{
		Vector3 dir = point - pivot; // get pivotPosition
		dir = Quaternion.Euler(angles) * dir; // rotate it 
		point = dir + pivot; // calculate global pivotPosition
 		return point; // return it
	}

	public static Vector3 RotateDirectionAroundPivot(Vector3 direction, Vector3 origin, float andle)
	{
		// origin is both pivot and axis, and points on the axis stay fixed, so this equals
		// rotating direction about origin.
		Vector3 dir = direction - origin; // get pivotPosition
		dir = Quaternion.AngleAxis(andle, origin) * dir; // rotate it 
		direction = dir + origin; // calculate global pivotPosition
 		return direction; // return it
	}

	public static float AngleIn360(float angle)
	{
		// The C# remainder keeps the dividend's sign, so 370 gives 10 but -30 stays -30.
		return angle % 360.0f;
	}

	public static bool AreVector3NotEqual(Vector3 v1, Vector3 v2)
	{
		if (MathHelper.AreFloatsNotEqual(v1.x, v2.x) || MathHelper.AreFloatsNotEqual(v1.y, v2.y) || MathHelper.AreFloatsNotEqual(v1.z, v2.z))
		{
			return true;
		}
		return false;
	}

		// Swap logic
	public static void Swap<T>(ref T a, ref T b)
	{
		T c = b;
		b = a;
		a = c;
	}

	// Index of first set bit in value (from left to right)
	public static int BitIndexOf(int value)
	{
		// Casting the base 2 logarithm to int truncates it for positive values: 12 gives about
		// 3.58, so 3.
		return (int)Mathf.Log(value, 2);
	}

	public static float Pow(float value, int degree)
	{
		if (degree == 2)
		{
			return value * value;
		}
		else
		{
			return Mathf.Pow(value, degree);
		}
	}

	/// <summary>
	/// Builds a flat ribbon of half width lineThickness at y 0. Each of the iterations + 1 samples,
	/// shifted by -offset in x and z, becomes a vertex pair, and consecutive pairs form two
	/// triangles. iterations must be at least 1, since points[1] is read.
	/// </summary>
	public static Mesh GenerateSplineMesh(Spline spline, Spline prevSpline, Vector3 offset, float lineThickness, int iterations = 10, bool addEndsOffset = false)
	{
		Mesh mesh = new Mesh();
		List<Vector3> points = new List<Vector3>();

		float endsOffsetLength = addEndsOffset ? lineThickness : 0;

		// Add points and remove centermass offset from points
		for (int i = 0; i <= iterations; i++)
		{
			float segment = i / (float)iterations;
			Vector3 point = spline.Evaluate(segment);
			point.y = 0;
			points.Add(new Vector3(point.x - offset.x, 0, point.z - offset.z));
		}

		// Add spline prev to avoid light gaps between splines
		float lastDist = 0;
		Vector3 direction = (points[0] - points[1]).normalized;
		if (prevSpline != null)
		{
			// The UV distance starts at the previous spline's length so it runs on across the
			// join. That spline's end direction, read the same backward way, replaces the start
			// direction when the two are within 90 degrees.
			float prevSplineDist = prevSpline.Length();
			Vector3 second = prevSpline.Evaluate((iterations - 1) / (float)iterations);
			Vector3 firstPrev = prevSpline.Evaluate(1);
			Vector3 prevDirecton = second - firstPrev;

			lastDist = prevSplineDist;

			Vector3 dir = prevDirecton.normalized;
			if (Vector3.Dot(direction, dir) > 0)
			{
				direction = dir;
			}
		}

		// Add points for mesh create
		int currentVertex = 0;

		Vector3[] vertex = new Vector3[points.Count * 2];
		Vector2[] uvs = new Vector2[points.Count * 2];

		var point1 = points[0] + direction * endsOffsetLength + new Vector3(direction.z, 0, -direction.x) * lineThickness;

			AddPoint(ref currentVertex, vertex, uvs, point1, lastDist);

		point1 = points[0] + direction * endsOffsetLength + new Vector3(-direction.z, 0, direction.x) * lineThickness;
		
		AddPoint(ref currentVertex, vertex, uvs, point1, lastDist);

		// Interior samples use a miter join. direction points back from the next sample and
		// backNormal forward along the incoming segment, so on a straight run the dot is -1 and
		// the plain perpendicular is used. Otherwise the offset follows their bisector at
		// lineThickness / sin(half angle): a 90 degree bend gives about 1.414·lineThickness.
		for (int i = 1; i < points.Count - 1; i++)
		{
			direction = (points[i] - points[i + 1]).normalized;

			var back = points[i] - points[i - 1];
			var backNormal = back.normalized;
			lastDist += back.magnitude;

			Vector3 rawOffset;
			float distOffset;

			var angle = Vector3.Dot(direction, backNormal);

			if (angle - 0.00001 <= -1)
			{
				rawOffset = new Vector3(direction.z, 0, -direction.x);
				distOffset = lineThickness;
			}
			else
			{
				rawOffset = new Vector3((direction.x + backNormal.x) / 2.0f, 0, (direction.z + backNormal.z) / 2.0f).normalized;
				float offsetAngle = Mathf.Acos(Vector3.Dot(direction, backNormal));
				distOffset = lineThickness / Mathf.Sin(offsetAngle / 2.0f);
			}

			// The sign flip puts the first vertex of each pair left of the incoming segment and
			// the second right, as at the start cap.
			var rightside = Vector3.Dot(new Vector3(backNormal.z, 0, -backNormal.x), rawOffset) > 0;

			var pointOffset = rawOffset * distOffset * (rightside ? 1 : -1);

			AddPoint(ref currentVertex, vertex, uvs, points[i] - pointOffset, lastDist);
			AddPoint(ref currentVertex, vertex, uvs, points[i] + pointOffset, lastDist);
		}

		// first points from the last sample back, so subtracting it pushes the end cap outward.
		var first = points[points.Count - 2] - points[points.Count - 1];
		direction = first.normalized;

		lastDist += first.magnitude;

		point1 = points[points.Count - 1] - direction * endsOffsetLength + new Vector3(direction.z, 0, -direction.x) * lineThickness;

		AddPoint(ref currentVertex, vertex, uvs, point1, lastDist);

		point1 = points[points.Count - 1] - direction * endsOffsetLength + new Vector3(-direction.z, 0, direction.x) * lineThickness;

		AddPoint(ref currentVertex, vertex, uvs, point1, lastDist);

		// Create mesh
		mesh.vertices = vertex;
		mesh.uv = uvs;

		// Each segment gets two triangles over its four vertices: segment 0 uses (2, 1, 0) and (3,
		// 1, 2).
		int faceCount = (points.Count - 1) * 2 * 3;
		int[] faces = new int[faceCount];
		for (int i = 0; i < points.Count - 1; i++)
		{
			faces[i * 6] = i * 2 + 2;
			faces[i * 6 + 1] = i * 2 + 1;
			faces[i * 6 + 2] = i * 2;

			faces[i * 6 + 3] = i * 2 + 3;
			faces[i * 6 + 4] = i * 2 + 1;
			faces[i * 6 + 5] = i * 2 + 2;
		}

		mesh.triangles = faces;

		// Calculate other mesh arguments
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		mesh.Optimize();

		return mesh;
	}

	/// <summary>
	/// Writes one vertex and UV and advances the shared counter, so callers must add vertices in
	/// pair order.
	/// </summary>
	private static void AddPoint(ref int currentVertex, Vector3[] vertexContainer, Vector2[] uvContainer, Vector3 value, float lastDistance)
	{
		// Add to points container
		vertexContainer[currentVertex] = value;

		// Add to uvs uv1.x - distance from first point, uv1.y - isFront (0 or 1)
		Vector2 uv = new Vector2(lastDistance, currentVertex % 2);

		uvContainer[currentVertex] = uv;

		currentVertex++;
	}

	/// <summary>
	/// Moves the point into the ellipse frame on the x-z plane, then tests the ellipse equation
	/// with the axles as semi-axes, boundary included. Axles (2, 1), angle 0 and offset (1.5, 0.5)
	/// give 0.5625 + 0.25 = 0.8125, inside.
	/// </summary>
	public static bool CheckEntryToEllipse(Vector2 ellipseAxles, Vector3 ellipseCenterPos, float ellipseAngleY, Vector3 pointPos)
	{
		// Объект конвертации x,y позиции точки, которая расчитывается
		float pointX = pointPos.x;
		float pointY = pointPos.z;

		// Объект конвертации угла ellipseAngleY для эллипса
		float angleR = ellipseAngleY * Mathf.Deg2Rad;
		float angleSin = Mathf.Sin(angleR);
		float angleCos = Mathf.Cos(angleR);

		// Применить смещение
		pointX = pointX - ellipseCenterPos.x;
		pointY = pointY - ellipseCenterPos.z;

		// Перевести точку объекта pointX, pointY в объект эллипса ellipseAngle
		float pointXRot = (pointX * angleCos) - (pointY * angleSin);
		float pointYRot = (pointY * angleCos) + (pointX * angleSin);

		// Ширина и высота эллипса
		float width = ellipseAxles.x;
		float height = ellipseAxles.y;

		// Рассчитать позицию в эллипсе точки
		float calc = ((pointXRot * pointXRot) / (width * width)) + ((pointYRot * pointYRot) / (height * height));

		// Результат
		bool result = (calc <= 1);
		return result;
	}

	/// <summary>
	/// Расчитывает координаты точек вдоль окружности
	/// </summary>
	public static void Ellipse(Vector2 ellipseAxles, Vector3[] pointList, Vector3 center, Quaternion rotation)
	{
		// Плоскость основания окружности для того, чтобы рисовать её перпендикулярно фронту луча
		Quaternion planeRotation = new Quaternion();
		planeRotation.SetLookRotation(Vector3.up);

		// Итоговый поворот плоскости основания с переданным поворотом
		Quaternion quat = rotation * planeRotation;

		int point = 0;
		// The last index maps to 2π, the same spot as index 0, so the outline closes on itself.
		int pointMax = pointList.Length - 1;

		// Перебор точек основания для отображения луча
		for (; point <= pointMax; point++)
		{
            // Процент перемещения точки по траектории
			float pointPercent = (float)point / (float)pointMax;

            // Вычислить угол для точки, указав область радиуса сектора в двуих координатах
			float angle = pointPercent * (2 * Mathf.PI);

			pointList[point].x = ellipseAxles.x * Mathf.Cos(angle);
			pointList[point].y = ellipseAxles.y * Mathf.Sin(angle);
			pointList[point].z = 0.0f;

			// Translate line point to cone direction (orient point in point to shoot direction)
			pointList[point] = (quat * pointList[point]) + center;
		}
	}

	/// <summary>
	/// Makes Count random swaps, each between indices rounded from Game.random.Value times the last
	/// index. A pass whose indices coincide changes nothing.
	/// </summary>
	public static void RndPermutation(this IList dataList)
    {        
        for (int i = 0, count = dataList.Count; i < count; i++)
        {
            int maxIndex = dataList.Count - 1;
            int index1 = (int)MathHelper.Round(Game.random.Value * maxIndex, 0);
            int index2 = (int)MathHelper.Round(Game.random.Value * maxIndex, 0);

            if (index1 != index2)
            {
                object temp = dataList[index1];
                dataList[index1] = dataList[index2];
                dataList[index2] = temp;
            }

        }
    }

	public static TimeSpan GetTimeSpanWithSpread(TimeSpan baseTime, TimeSpan spreadTime)
	{
		 return baseTime + new TimeSpan((long)(spreadTime.Ticks * Game.random.Value));
	}

	public static System.TimeSpan GetTimeSpanWithSpread(DateTimeUnityEditorSpan baseTime, DateTimeUnityEditorSpan spreadTime)
	{
		return GetTimeSpanWithSpread(baseTime.SystemTimeSpan, spreadTime.SystemTimeSpan);
	}

	/// <summary>
	/// int plus string concatenates with no separator or zero padding, so month 1 adds one digit
	/// and month 10 two.
	/// </summary>
	public static string YearMonthToStringKey(DateTime date)
	{
		return date.Year + date.Month.ToString();
	}

	/// <summary>
	/// Day 15 of a 30-day month gives 0.5, and the last day gives 1.
	/// </summary>
	public static float GetPassedDaysInMonth(DateTime date)
	{
		float daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);
		float passedDays = date.Day / daysInMonth;
		return passedDays;
	}

	/// <summary>
	/// Both ends of the span count as inside.
	/// </summary>
	public static bool IsDateIncluded(DateTimeUnityEditor date, DateTimeUnityEditorSpan span, DateTime testDate)
	{
		DateTime startTime = date.SystemDateTime;
		DateTime finishTime = startTime + span.SystemTimeSpan;

		if (startTime <= testDate && testDate <= finishTime)
		{
			return true;
		}
		return false;
	}

	public static float GetValueWithRndSpread(float baseVal, float spread)
	{
		return baseVal + Game.random.Value * spread;
	}
}
