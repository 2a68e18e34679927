/*
 * Stateless static helpers for range checks, percentages, time conversion, ordinal suffixes,
 * rectangle and circle overlap, bit flags and NaN checks. None reads or writes shared state, so
 * they can be called in any order without an instance of the component.
 */
using System;
using UnityEngine; // Needed for Rect and Vector3.

public class MathHelper : MonoBehaviour {
	// -------------------------------------------------------------------
	#region Constants.
	private const float SECONDS_PER_MINUTE = 60.0f;
	private const float SECONDS_PER_HOUR   = 3600.0f;
	#endregion // Constants.

	// -------------------------------------------------------------------
	#region Public Static Functions.
	public static bool within(int   index, int   min_var, int   max_var) { return ((index >= min_var) && (index < max_var)); }
	public static bool within(float index, float min_var, float max_var) { return ((index >= min_var) && (index < max_var)); }
	public static bool within_inclusive(int index, int min_var, int max_var) { return ((index >= min_var) && (index <= max_var)); }

	public static Vector3 comp_mult(Vector3 left, Vector3 right) {
		return new Vector3(left.x * right.x, left.y * right.y, left.z * right.z);
	}

	public static float compute_percent(float current_value, float current_max) {
		// A zero or negative maximum returns 0 instead of dividing.
		if (current_max > 0)
			return (current_value / current_max);
		else
			return 0.0f;
	}

	public static float hours_to_seconds(float hours) {
		return (hours * SECONDS_PER_HOUR);
	}

	public static float minutes_to_seconds(float minutes) {
		return (minutes * SECONDS_PER_MINUTE);
	}

	public static string make_ordinal(int val) {
		// Values up to 20 keep their whole value, so 11, 12 and 13 fall through to "th".
		int last_digits = val;
		if (val > 20) {
			// Above 20 the last two digits decide; if those exceed 20 only the last digit does:
			// 112 gives 12 and "th", 123 gives 23, then 3 and "rd".
			last_digits = val % 100;
			if (last_digits > 20) {
				last_digits = last_digits % 10;
			}
		}

		switch (last_digits) {
			case 1: return val + "st";
			case 2: return val + "nd";
			case 3: return val + "rd";
		}

		return val + "th";
	}

	public static bool aabb_intersection(Rect A,Rect B) {
		float[] Asize_half = {A.width / 2.0f,A.height / 2.0f};
		float[] Bsize_half = {B.width / 2.0f,B.height / 2.0f};
		// Each side compares the distance between the two centres with the sum of the half sizes;
		// edges that only touch do not count, e.g. x 0 and 2 with width 2 gives 2, not below 2.
		return (Math.Abs(A.x - B.x + Asize_half[0] - Bsize_half[0]) < (Asize_half[0] + Bsize_half[0])
			&& Math.Abs(A.y - B.y + Asize_half[1] - Bsize_half[1]) < (Asize_half[1] + Bsize_half[1]));
	}

	/// Given an angle in degrees [0,360], find the angle with the same position 
	/// in the range [-180,180]. -1 = 359. and 181 = -179. and so on.
	public static float convert_360_degrees_to_180_degrees(float in_angle) {
		// For example 181 % 360 is 181, which is not below 180, so -179 is returned.
		float answer = in_angle % 360;
		return (answer < 180 ? answer : answer - 360);
	}

	/// Is the point [x1,y1] inside the circle of origin [x2,y2] with radius r?
	public static bool is_point_in_circle(float x1, float y1, float x2, float y2, float r) {
		float dx = x1 - x2, dy = y1 - y2;
		// Squared distances avoid a square root; a point exactly on the edge is outside.
		return (((dx * dx) + (dy * dy)) < (r*r));
	}

	public static uint bitwise_value_set(uint value, int index, bool on_off) {
		if (on_off) {
			// The index wraps modulo 32, so index 33 sets bit 1.
			value |= (uint)(1 << (index % 32));
		} else {
			value &= ~((uint)(1 << (index % 32)));
		}
		return value;
	}

	public static bool bitwise_value_get(uint value, int index) {
		return (((int)value & (1 << index)) != 0);
	}

	public static bool is_vector3_nan(Vector3 vect) {
		return (float.IsNaN(vect.x) || float.IsNaN(vect.y) || float.IsNaN(vect.z));
	}
	public static bool is_quaternion_nan(Quaternion quat) {
		return (float.IsNaN(quat.w) || float.IsNaN(quat.x) || float.IsNaN(quat.y) || float.IsNaN(quat.z));
	}
	#endregion // Public Static Functions.
}
