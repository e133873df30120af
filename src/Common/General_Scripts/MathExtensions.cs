using System.IO;
using UnityEngine;

public static class MathExtensions
{
	// Quantisation of the three smallest quaternion components: 10 bits each over [-1/sqrt(2), 1/sqrt(2)]
	const int COMPRESSED_ROTATION_BITS = 10;
	/// <summary>
	/// 1023. Three 10-bit fields plus a 2-bit index fill one 32-bit word.
	/// </summary>
	const int COMPRESSED_ROTATION_MAX = (1 << COMPRESSED_ROTATION_BITS) - 1;
	/// <summary>
	/// In a unit quaternion, no component other than the largest can be bigger than 1/sqrt(2).
	/// </summary>
	const float COMPRESSED_ROTATION_RANGE = 0.70710678f;

	// Signed angle in degrees from 'from' to 'to', seen around the axis 'normal'
	public static float AngleSigned(Vector3 from, Vector3 to, Vector3 normal)
	{
		// The cosine part (dot) and the sine part (cross along normal) scale together, so 'from'
		// and 'to' need not be unit length. The result lies in -180..180.
		return Mathf.Atan2(Vector3.Dot(normal, Vector3.Cross(from, to)), Vector3.Dot(from, to)) * Mathf.Rad2Deg;
	}

	public static float SmoothDamp(float current, float target, ref float currentVelocity, SmoothDampProps props)
	{
		return Mathf.SmoothDamp(current, target, ref currentVelocity, props.SmoothTime, props.MaxSpeed);
	}

	public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, SmoothDampProps props)
	{
		return new Vector3(
			Mathf.SmoothDamp(current.x, target.x, ref currentVelocity.x, props.SmoothTime, props.MaxSpeed),
			Mathf.SmoothDamp(current.y, target.y, ref currentVelocity.y, props.SmoothTime, props.MaxSpeed),
			Mathf.SmoothDamp(current.z, target.z, ref currentVelocity.z, props.SmoothTime, props.MaxSpeed));
	}

	// Counts the timer down to zero; true once it is at zero
	public static bool TimerTowardsZero(ref float timer)
	{
		// Clamped so it never goes below zero. It returns true on every frame it stays at zero.
		timer = Mathf.Max(0.0f, timer - Time.deltaTime);

		return timer == 0.0f;
	}

	// Counts a running timer down to zero; true only on the frame it reaches zero, a timer already at zero is left alone
	public static bool TimerTowardsZeroLazy(ref float timer)
	{
		if (timer <= 0.0f)
			return false;

		timer -= Time.deltaTime;

		if (timer > 0.0f)
			return false;

		timer = 0.0f;
		return true;
	}

	// Counts down without stopping at zero, so the overshoot carries into the next period; true while it is at or below zero
	public static bool TimerTowardsZeroLazyRepeat(ref float timer)
	{
		timer -= Time.deltaTime;

		return timer <= 0.0f;
	}

	public static Vector3 GetBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1.0f - t;

		// Cubic Bezier in Bernstein form: t = 0 gives p0 and t = 1 gives p3.
		return p0 * (u * u * u) + p1 * (3.0f * u * u * t) + p2 * (3.0f * u * t * t) + p3 * (t * t * t);
	}

	/// <summary>
	/// Sums 'steps' straight chords, so the result is a little short of the true length and gets
	/// closer as steps grows. With steps of zero or less it returns 0.
	/// </summary>
	public static float GetBezierLength(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, int steps)
	{
		float length = 0.0f;
		Vector3 previous = p0;

		for (int i = 1; i <= steps; i++)
		{
			Vector3 point = GetBezierPoint(p0, p1, p2, p3, (float)i / steps);
			length += Vector3.Distance(previous, point);
			previous = point;
		}

		return length;
	}

	// Writes the rotation as its three smallest components (10 bits each) and the index of the largest one, then the flags byte
	public static void WriteCompressedRotation(BinaryWriter bw, Quaternion rotation, byte flags)
	{
		float[] components = new float[] { rotation.x, rotation.y, rotation.z, rotation.w };

		int largest = 0;
		for (int i = 1; i < 4; i++)
		{
			if (Mathf.Abs(components[i]) > Mathf.Abs(components[largest]))
				largest = i;
		}

		// q and -q are the same rotation: keep the largest component positive so it can be rebuilt from the others
		float sign = components[largest] < 0.0f ? -1.0f : 1.0f;

		// The index sits in bits 30-31. The other components follow in index order, the first one
		// in the highest bits. With w largest, x is in bits 20-29, y in 10-19 and z in 0-9.
		uint packed = (uint)largest;
		for (int i = 0; i < 4; i++)
		{
			if (i == largest)
				continue;

			// Maps -range..range onto 0..1. A component of 0 becomes 0.5 and then 512.
			float normalised = (components[i] * sign / COMPRESSED_ROTATION_RANGE + 1.0f) * 0.5f;
			packed = (packed << COMPRESSED_ROTATION_BITS) | (uint)Mathf.Clamp(Mathf.RoundToInt(normalised * COMPRESSED_ROTATION_MAX), 0, COMPRESSED_ROTATION_MAX);
		}

		bw.Write(packed);
		// Five bytes in all. ReadCompressedRotation reads them back in this same order.
		bw.Write(flags);
	}

	public static Quaternion ReadCompressedRotation(BinaryReader br, out byte flags)
	{
		uint packed = br.ReadUInt32();
		flags = br.ReadByte();

		int largest = (int)(packed >> (COMPRESSED_ROTATION_BITS * 3));
		float[] components = new float[4];
		float sumSquares = 0.0f;

		// Reads from the lowest bits while walking the indices downwards, the reverse of the write
		// order, so each value returns to its own index.
		for (int i = 3, shift = 0; i >= 0; i--)
		{
			if (i == largest)
				continue;

			uint quantised = (packed >> shift) & COMPRESSED_ROTATION_MAX;
			// One step is about 2 * 0.707 / 1023, roughly 0.0014 per component.
			components[i] = ((float)quantised / COMPRESSED_ROTATION_MAX * 2.0f - 1.0f) * COMPRESSED_ROTATION_RANGE;
			sumSquares += components[i] * components[i];
			shift += COMPRESSED_ROTATION_BITS;
		}

		// The largest component is always rebuilt as positive, so the result may be -q of what was
		// written, which is the same rotation. Max stops rounding from pushing the square root's
		// argument below zero.
		components[largest] = Mathf.Sqrt(Mathf.Max(0.0f, 1.0f - sumSquares));

		return new Quaternion(components[0], components[1], components[2], components[3]);
	}

	// Finds the time (0..1) at which the curve reaches 'value', to within 'tolerance'; 'descending' for curves that fall over time
	public static float AnimCurveBinSearch(AnimationCurve curve, bool descending, float value, float tolerance)
	{
		float low = 0.0f;
		float high = 1.0f;
		float time = 0.5f;

		// 32 halvings go past float precision. The curve must only rise, or only fall, over 0..1.
		// If no time comes within tolerance, the last midpoint is returned.
		for (int i = 0; i < 32; i++)
		{
			time = (low + high) * 0.5f;
			float current = curve.Evaluate(time);

			if (Mathf.Abs(current - value) <= tolerance)
				break;

			// On a rising curve, a value below the target means the answer lies later, so low
			// moves up. 'descending' flips this.
			if ((current < value) != descending)
				low = time;
			else
				high = time;
		}

		return time;
	}

	// Weighted average: 'weight' is the share of a, the rest is b's
	public static float Average(float a, float b, float weight = 0.5f)
	{
		return a * weight + b * (1.0f - weight);
	}

	// Scales the value by 'factor' per second, whatever the frame rate
	public static float FactorDown(float value, float factor)
	{
		// A factor of 0.5 halves the value over one second, however many frames that takes. A
		// factor of 1 leaves it unchanged.
		return value * Mathf.Pow(factor, Time.deltaTime);
	}

	// The midpoint of a and b, and a rotation whose forward (z) runs from a to b
	public static void GetOrientationBetweenTwoPoints(Vector3 a, Vector3 b, out Vector3 position, out Quaternion rotation)
	{
		position = (a + b) * 0.5f;
		rotation = Quaternion.LookRotation(b - a);
	}

	// The point of segment a-b closest to 'point'
	public static Vector2 ClosestPointOnLine(this Vector2 a, Vector2 b, Vector2 point)
	{
		Vector2 ba = b - a;

		// When a equals b, the direction and length are zero, so a is returned.
		return a.ClosestPointOnLine(b, ba.normalized, ba.magnitude, point);
	}

	// As above, with the segment's direction (a to b, normalised) and length worked out beforehand
	public static Vector2 ClosestPointOnLine(this Vector2 a, Vector2 b, Vector2 baNorm, float distance, Vector2 point)
	{
		Vector2 ap = point - a;
		// baNorm must be unit length. The projection is clamped so that points beyond either end
		// snap to that end.
		float along = Mathf.Clamp(ap.x * baNorm.x + ap.y * baNorm.y, 0.0f, distance);

		return a + baNorm * along;
	}
}
