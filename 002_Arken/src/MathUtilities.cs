using System.Collections.Generic;
using UnityEngine;

public class MathUtilities {

	/// <summary>
	/// Rounds a number to the next lowest division of a number
	/// </summary>
	/// <param name="number">The number to round</param>
	/// <param name="nextLowest">What dictates the separation - for instance, 0.5 would give you the following 1.32 -> 1, 1.67 -> 1.5</param>
	/// <returns>The rounded number</returns>
	/// 
	public static float RoundToNextLowest(float number, float nextLowest) {
		// Floors to a multiple of nextLowest, negatives included: with 0.5, 1.67 gives 1.5 and
		// -1.2 gives -1.5.
		float r = mod(number, nextLowest);
		return number - r;

	}

	/// <summary>
	/// Rounds to the next highest - see RoundToNextLowest for example
	/// </summary>
	/// <param name="number">Number</param>
	/// <param name="nextLowest">Separation dictator</param>
	/// <returns></returns>
	public static float RoundToNextHighest(float number, float nextLowest) {
		// An exact multiple still moves up a full step: with 0.5, 1.32 gives 1.5 but 1.5 gives
		// 2.0.
		var r = nextLowest - mod(number, nextLowest);
		return number + r;
	}

	/// <summary>
	/// Gets the closest point given a list of points.
	/// </summary>
	/// <param name="testPoint">The point to compare all points to</param>
	/// <param name="points">An array of unit vectors to compare against</param>
	/// <returns>The closest point</returns>
	public static Vector2 GetClosestPoint(Vector2 testPoint, Vector2[] points) {
		// An empty array returns testPoint. On ties, the first point found wins.
		float minDist = float.PositiveInfinity;
		Vector2 minPoint = testPoint;
		for (int i = 0; i < points.Length; i++) {
			float dist = Vector2.Distance(points[i], testPoint);
			if (dist < minDist) {
				minDist = dist;
				minPoint = points[i];
			}
		}

		return minPoint;
	}

	/// <summary>
	/// Mod that works with negatives - so -3 % 2 = 1, instead of -1
	/// </summary>
	/// <param name="x">Number</param>
	/// <param name="m">Mod of </param>
	/// <returns></returns>
	///
	public static float mod(float x, float m) {
		// The result takes the sign of m: (-3 % 2 + 2) % 2 = (-1 + 2) % 2 = 1. m = 0 gives NaN.
		return (x % m + m) % m;
	}

	/// <summary>
	/// Converts a linear number to dB
	/// </summary>
	/// <param name="linear">A linear number</param>
	/// <returns>dB</returns>
	public static float LinearToDecibel(float linear)
	{
		float dB;
		// Zero maps to -144 dB instead of negative infinity. 1 gives 0 dB and 0.5 about -6 dB.
		// Negative input gives NaN.
		if (linear != 0)
			dB = 20.0f * Mathf.Log10(linear);
		else
			dB = -144.0f;

		return dB;
	}

	/// <summary>
	/// Converts decibel to linear
	/// </summary>
	/// <param name="dB">Decibel to convert</param>
	/// <returns>Linearized version</returns>
	public static float DecibelToLinear(float dB)
	{
		// 0 dB gives 1. -144 dB gives about 6.3e-8, not exactly 0.
		return Mathf.Pow(10.0f, dB / 20.0f);
	}


	/// <summary>
	/// Returns the perpendicular distance from p to line ab, or float.MaxValue when p is farther
	/// from either end than the segment is long. a=(0,0,0), b=(2,0,0), p=(1,1,0) gives 1.
	/// </summary>
	public static float DistanceLineSegmentPoint(Vector3 a, Vector3 b, Vector3 p) {
		if (a == b) {
			return Vector3.Distance(a, p);
		}
		float d1 = Vector3.Distance(a, p);
		float d2 = Vector3.Distance(b, p);
		float lineLen = Vector3.Distance(a,b);
		if (d1 > lineLen || d2 > lineLen)
			return float.MaxValue;

		Vector3 line = (b-a);
		Vector3 v = (a - p);
		// Subtracting v's projection onto the line leaves its perpendicular part.
		Vector3 cross = (v - line * (Vector3.Dot(v, line) / Vector3.Dot(line, line)));

		return cross.magnitude;
	}

	/// <summary>
	/// Gets the vector on line closest to point
	/// </summary>
	/// <param name="p">The test point</param>
	/// <param name="a">The end poitn of the line</param>
	/// <param name="b">The other endpoint of the line</param>
	/// <returns>The closest point to point p on line ab</returns>
	public static Vector3 GetPointOnLine(Vector3 p, Vector3 a, Vector3 b) {
		// Not clamped: the result can lie beyond a or b.
		return a + Vector3.Project(p - a, b - a);

	}

	/// <summary>
	/// Positive degrees turn counterclockwise: (1,0) by 90 gives about (0,1).
	/// </summary>
	public static Vector2 RotateVector(Vector2 v, float degrees) {
		 var sin = Mathf.Sin(degrees*Mathf.Deg2Rad);
		 var cos = Mathf.Cos(degrees*Mathf.Deg2Rad);

		 float tx = v.x;
		 float ty = v.y;
		 v.x = (cos * tx) - (sin * ty);
		 v.y = (sin * tx) + (cos * ty);
		 return v;
	}


	/// <summary>
	/// Converts RGB to HLS
	/// </summary>
	/// <returns>Vector3, with x = hue, y = light, z = saturation</returns>
	/// <param name="r">Red value from 0-255</param>
	/// <param name="g">Green value from 0-255</param>
	/// <param name="b">Blue value from 0-255.</param>
	public static Vector3 RgbToHls(int r, int g, int b){
		// Hue is in degrees from 0 up to 360; lightness and saturation run 0 to 1. (255,0,0) gives
		// (0, 0.5, 1).
		float NORMALIZE = 255.0f;
		float h, l, s;
		float rNorm = (r / NORMALIZE), gNorm = (g / NORMALIZE), bNorm = (b / NORMALIZE);
		float maxColor = rNorm, minColor = rNorm;

		// Finds the maximum of the three values
		if (maxColor < gNorm)
			maxColor = gNorm;
		if (maxColor < bNorm)
			maxColor = bNorm;

		// Finds the minimum of the three values
		if (minColor > gNorm)
			minColor = gNorm;
		if (minColor > bNorm)
			minColor = bNorm;

		// The difference in min and max
		float delta = maxColor - minColor;

		// Calculate Lightning value
		l = (maxColor + minColor) / 2f;

		// Grey has no hue. Both are set to 0, which also avoids dividing by delta below.
		if (Mathf.Abs(delta) < 0.00001) {
			h = 0.0f;
			s = 0.0f;
		}
		else {
			if (l <= 0.5) {
				s = delta / (maxColor + minColor);
			}
			else {
				s = delta / (2 - maxColor - minColor);
			}
			float deltaR = ((maxColor - rNorm) / delta);
			float deltaG = ((maxColor - gNorm) / delta);
			float deltaB = ((maxColor - bNorm) / delta);

			// Calculate Hue value
			if (rNorm == maxColor)
				h = deltaB - deltaG;
			else if (gNorm == maxColor)
				h = 2.0f + deltaR - deltaB;
			else
				h = 4.0f + deltaG - deltaR;
			// Until here h counts 60-degree sectors (red 0, green 2, blue 4).
			h *= 60.0f;

			if (h < 0)
				h += 360.0f;
		}
		return new Vector3(h, l, s);
	}

	/// <summary>
	/// Converts HLS to RGB.
	/// </summary>
	/// <returns>The color as a Vector3.</returns>
	/// <param name="h">Hue</param>
	/// <param name="l">Light</param>
	/// <param name="s">Saturation</param>
	public static Vector3 HlsToRgb(float h, float l, float s) {
		// Expects h in degrees and l, s from 0 to 1. The result is truncated, not rounded, so
		// 0.999 gives 254. (0, 0.5, 1) gives q = 1, p = 0 and returns (255, 0, 0).
		float q;
		if (l <= 0.5)
			q = l * (1 + s);
		else
			q = l + s - (l * s);

		float p = 2 * l - q;

		double tr, tg, tb;

		// If saturation is 0, the colour is a shade of grey
		if (s == 0) {
			tr = l;
			tg = l;
			tb = l;
		}
		else {
			// Calculate the r, g, and b values
			tr = QqhToRgb(p, q, h + 120);
			tg = QqhToRgb(p, q, h);
			tb = QqhToRgb(p, q, h - 120);
		}

		// Normalize
		float r = (int)(tr * 255f);
		float g = (int)(tg * 255f);
		float b = (int)(tb * 255f);

		return new Vector3(r, g, b);
	}

	/// <summary>
	/// Helper function to calculate the Rgb colour based on Hls parameters
	/// </summary>
	/// <returns>The rgb colour based on hls.</returns>
	/// <param name="q1">The first parameter.</param>
	/// <param name="q2">The second parameter.</param>
	/// <param name="hue">Hue.</param>
	private static float QqhToRgb(float q1, float q2, float hue){
		// Increment or decremenet hue if the value is below 0 or greater than 360
		if (hue > 360.0f)
			hue = hue -= 360.0f;
		else if (hue < 0.0f)
			hue += 360.0f;

		// If hue is less than 60
		if (hue < 60f) {
			// hue is wrapped by 360 only once above, so it must lie within -360 to 720. The value
			// rises from q1 to q2 over 0–60, holds q2 until 180, falls back to q1 by 240, then
			// stays q1.
			return q1 + (q2 - q1) * hue / 60f;
		}
		// If hue is less than 180
		else if (hue < 180f) {
			return q2;
		}
		// If hue is less than 240
		else if (hue < 240) {
			return q1 + (q2 - q1) * (240 - hue) / 60f;
		}
		// Greater than 240
		else
			return q1;
	}
	/// <summary>
	/// Compares r, g, b truncated to thousandths; alpha is ignored. 0.4999 and 0.5 differ (499 vs
	/// 500).
	/// </summary>
	public static bool IsSameColour(Color c1, Color c2) {
		return (int)(c1.r * 1000) == (int)(c2.r * 1000) && (int)(c1.g * 1000) == (int)(c2.g*1000) && (int)(c1.b*1000) == (int)(c2.b*1000);
	}

	/// <summary>
	/// Radians from (0,1) toward target, not wrapped. Straight up gives 0 and (1,0) gives -π/2; the
	/// range is -3π/2 to π/2.
	/// </summary>
	public static float GetArcAngle(Vector2 target, Vector2 origin) {
		 //  Compare the position of the player (lookTarget) and
		// the selected item, and get the angle in radians that
		// it would take to rotate from (0,1) to the position of the player
		Vector2 moveToward = target - origin;
		Vector2 rotateFrom = new Vector2(0, 1);
		// 0,1, rotating towards moveToward
		var radianAngleDiff = Mathf.Atan2(moveToward.y, moveToward.x) - Mathf.Atan2(rotateFrom.y, rotateFrom.x);

		return radianAngleDiff;

	}

	/// <summary>
	/// The centre is where the perpendicular bisectors of ab and bc meet. (0,0), (2,0), (0,2) give
	/// centre (1,1) and radius √2. Collinear points give centre zero and radius -1.
	/// </summary>
	public static void FindCircle(Vector2 a, Vector2 b, Vector2 c, out Vector2 center, out float radius)
	{
		// Middle of a and b
		float mid_ab_x = (a.x + b.x) / 2;
		float mid_ab_y = (a.y + b.y) / 2;
		// Direction perpendicular to a-b
		float dx_ab = b.x - a.x;
		float dy_ab = -(b.y - a.y);

		// Middle of b and c
		float mid_bc_x = (b.x + c.x) / 2;
		float mid_bc_y = (b.y + c.y) / 2;
		// Direction perpendicular to b-c
		float dx_bc = c.x - b.x;
		float dy_bc = -(c.y - b.y);

		bool lines_intersect, segments_intersect;
		Vector2 _center, close_p1, close_p2;
		// Each bisector is passed as its midpoint and the midpoint plus (-dy, dx), which is
		// perpendicular to the chord.
		FindIntersection(
						new Vector2(mid_ab_x, mid_ab_y),
						new Vector2(mid_ab_x + dy_ab, mid_ab_y + dx_ab),
						new Vector2(mid_bc_x, mid_bc_y),
						new Vector2(mid_bc_x + dy_bc, mid_bc_y + dx_bc),
						out lines_intersect,
						out segments_intersect,
						out _center, out close_p1, out close_p2);

		if (lines_intersect) {
			center = _center;

			// Get the radius
			float dx = center.x - a.x;
			float dy = center.y - a.y;

			radius = Mathf.Sqrt(dx * dx + dy * dy);
		}
		else {
			center = Vector2.zero;
			radius = -1;
		}
	}

	// See whether two segments intersect
	private static void FindIntersection(
	 Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4,
	 out bool lines_intersect, out bool segments_intersect,
	 out Vector2 intersection,
	 out Vector2 close_p1, out Vector2 close_p2) 
	 {

		float dx12 = p2.x - p1.x;
		float dy12 = p2.y - p1.y;
		float dx34 = p4.x - p3.x;
		float dy34 = p4.y - p3.y;
  
		float denominator = (dy12 * dx34 - dx12 * dy34);

		// t1 and t2 are positions along p1→p2 and p3→p4, with 0 and 1 at the ends. A zero
		// denominator gives infinity in float division instead of throwing, which marks parallel
		// lines.
		float t1 = ((p1.x - p3.x) * dy34 + (p3.y - p1.y) * dx34) / denominator;
		if (float.IsInfinity(t1)) {
			// The lines are parallel(or close enough)
			lines_intersect = false;
			segments_intersect = false;
			intersection = new Vector2(float.NaN, float.NaN);
			close_p1 = new Vector2(float.NaN, float.NaN);
			close_p2 = new Vector2(float.NaN, float.NaN);
			return;
		}
		lines_intersect = true;

		float t2 = ((p3.x - p1.x) * dy12 + (p1.y - p3.y) * dx12) / -denominator;

		// Find the point of intersection.
		intersection = new Vector2(p1.x + dx12 * t1, p1.y + dy12 * t1);

		// The segments intersect if t1 and t2 are between 0 and 1.
		segments_intersect =
			((t1 >= 0d) && (t1 <= 1d) &&
			 (t2 >= 0d) && (t2 <= 1d));

		// Find the closest points on the segments.
		if (t1 < 0) {
			t1 = 0;
		} else if (t1 > 1) {
			t1 = 1;
		}
		if (t2 < 0) {
			t2 = 0;
		} else if (t2 > 1) {
			t2 = 1;
		}

		// t1 and t2 were clamped to 0–1, so these points stay on the segments even when the lines
		// cross outside them.
		close_p1 = new Vector2(p1.x + dx12 * t1, p1.y + dy12 * t1);
		close_p2 = new Vector2(p3.x + dx34 * t2, p3.y + dy34 * t2);
	}


	/// <summary>
	/// Casts a ray, getting all the colliders it hits. Similar to Physics2D.RaycastAll, but
	/// it doesn't stop at the first hit - it continues RayCasting after being pushed away
	/// a bit into the collider. Only works on 2D.
	/// </summary>
	/// <param name="origin">The Ray's origin</param>
	/// <param name="direction">The raycasts direction</param>
	/// <param name="maxDistance">How far should the ray carry</param>
	/// <param name="layerMask">What layers should the ray be cast for</param>
	/// <returns>All RaycastHit2Ds the ray hits</returns>

	public static List<RaycastHit2D> RaycastAllColliders(Vector2 origin, Vector2 direction, float maxDistance = Mathf.Infinity, int layerMask = Physics2D.DefaultRaycastLayers) {

		// Normalized so the 0.01 steps below are in world units.
		direction = direction.normalized;

		// Keep the original distance
		var maxDis = maxDistance;

		List<RaycastHit2D> hits = new List<RaycastHit2D>();

		while(true) {
			// determine if we hit a Collider
			RaycastHit2D hit = Physics2D.Raycast(origin, direction, maxDistance, layerMask);
			if(!hit) {
				break;
			}
			// we hit a Collider, change the ray origin to exclude it
			Vector2 ofs = hit.point + (direction / 100f);
			// The next cast starts 0.01 past this hit point.
			origin = ofs;
			maxDistance -= hit.distance;

			// We need to adjust the raycastdistance, which lets us know the real distance
			// between when it started and the hit object
			hit.distance = maxDis - maxDistance;

			hits.Add(hit);
			// This accounts for the 0.01 step. With maxDistance 10, a hit at 3 and then one 2
			// further: reported distances are 3 and 5.01.
			maxDistance -= 0.01f;
		}

		return hits;
	}

	/// <summary>
	/// Compares 2 floats to a certain number of decimal places
	/// </summary>
	/// <param name="v1">Number 1</param>
	/// <param name="v2">Number 2</param>
	/// <param name="decimalPlaces">How many decimal places to compare to</param>
	/// <returns></returns>
	public static bool CompareCloseFloats(float v1, float v2, int decimalPlaces = 3) {
		// Move the decimal point x places to the right
		float fv1 = v1 * Mathf.Pow(10f, decimalPlaces);
		// Both values are floored, so near values across a boundary differ: 1.2349 and 1.2351 at 3
		// places give 1234 and 1235.
		float fv2 = v2 * Mathf.Pow(10f, decimalPlaces);
		// Round down, then check equality
		return Mathf.FloorToInt(fv1) == Mathf.FloorToInt(fv2);
	}

	/// <summary>
	/// Average of a list of floats
	/// </summary>
	/// <param name="values">The list of floats</param>
	/// <returns></returns>
	public static float AverageMean(List<float> values) {
		float total = 0;
		for (int i = 0; i < values.Count; i++) {
			total += values[i];
		}	
		Debug.Log("Value total: "+ total + " -- "+values.Count +" -- "+(total / values.Count));
		// An empty list gives 0/0 = NaN.
		return total / values.Count;
	}

	/// <summary>
	/// Checks if a point is inside of a polygon
	/// </summary>
	/// <param name="p">Point</param>
	/// <param name="polygon">Polygon</param>
	/// <returns></returns>
	public static bool IsPointInPolygon(Vector2 p, Vector2[] polygon) {
		// Needs at least one vertex. The bounding box rejects outside points before the even-odd
		// crossing test.
		float minX = polygon[0].x;
		float maxX = polygon[0].x;
		float minY = polygon[0].y;
		float maxY = polygon[0].y;
		for (int i = 1; i < polygon.Length; i++) {
		    Vector2 q = polygon[i];
		    minX = Mathf.Min(q.x, minX);
		    maxX = Mathf.Max(q.x, maxX);
		    minY = Mathf.Min(q.y, minY);
		    maxY = Mathf.Max(q.y, maxY);
		}

		if (p.x < minX || p.x > maxX || p.y < minY || p.y > maxY) {
		    return false;
		}

		bool inside = false;
		for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++) {
		    // The y test skips horizontal edges, so the division never has a zero denominator.
		    if ((polygon[i].y > p.y) != (polygon[j].y > p.y) &&
		        p.x < (polygon[j].x - polygon[i].x) * (p.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x) {
		        inside = !inside;
		    }
		}
		return inside;

    }

	/// <summary>
	/// Rotates by degrees about the origin, not the centroid, then returns the axis-aligned box. An
	/// empty array leaves infinite bounds.
	/// </summary>
	public static Rect Extents(Vector2[] positions, float rotation) {

        float x_min = Mathf.Infinity;
        float x_max = Mathf.NegativeInfinity;
        float y_min = Mathf.Infinity;
        float y_max = Mathf.NegativeInfinity;
        Vector2[] rotPositions = new Vector2[positions.Length];

        // Rotate if needed
        if (rotation != 0) {
            for (int i = 0; i < positions.Length; i++) {
                rotPositions[i] = MathUtilities.RotateVector(positions[i], rotation);
            }
        }
        else {
            rotPositions = positions;
        }

        foreach (var p in rotPositions) {
            if (p.x < x_min) {
                x_min = p.x;
            }
            if (p.x > x_max) {
                x_max = p.x;
            }
            if (p.y < y_min) {
                y_min = p.y;
            }
            if (p.y > y_max) {
                y_max = p.y;
            }
        }

        return new Rect(x_min, y_min, x_max-x_min, y_max-y_min);
	}

}
