/*
 * Plain serializable copies of Unity's Vector2 and Vector3 that convert back, with value equality
 * on exact float comparison, plus two string comparers for ascending and descending sorts.
 * SVector2 turns NaN into zero both after deserialization and when it converts back, so a bad
 * stored value comes out as a finite vector.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable()]
public class SVector2 {
    public float x;
    public float y;

    public SVector2(Vector2 vector) {
        this.x = vector.x;
        this.y = vector.y;
    }
    public SVector2(float X, float Y) {
        this.x = X;
        this.y = Y;
    }
    /// <summary>
    /// If either component is NaN, the whole result is (0,0), not just the NaN component.
    /// </summary>
    public Vector2 ToVector2() {
        if(float.IsNaN(x) || float.IsNaN(y)) {
            return new Vector2(0,0);
        }
        return new Vector2(x, y);
    }
    /// <summary>
    /// z is always 0.
    /// </summary>
    public Vector3 ToVector3 {
        get {
            if (float.IsNaN(x) || float.IsNaN(y)) {
                return new Vector3(0, 0, 0);
            }
            return new Vector3(x, y);
        }
    }

    public override string ToString()
    {
        return (x.ToString() + " , " + y.ToString());
    }

    public static bool operator ==(SVector2 s1, SVector2 s2)
    {
        if ((object)s1 == null) {
            return ((object)s2 == null);
        }
        if ((object)s2 == null) {
            return false;
        }
        return s1.x == s2.x && s1.y == s2.y;

    }

    public static bool operator !=(SVector2 s1, SVector2 s2) {
        return !(s1 == s2);
    }

    public override bool Equals(object obj) {
        if (obj == null || obj.GetType() != this.GetType()) {
            return false;
        }
        return this == (SVector2)obj;
    }

    /// <summary>
    /// Hashes x+y and adds 1 when x &gt; y so mirrored pairs differ: (1,2) gives 3 and (2,1) gives
    /// 4. Equal vectors have equal sums, so they hash alike.
    /// </summary>
    public override int GetHashCode() {
        return ((x + y) + (x > y ? 1 : 0)).GetHashCode();
    }

    /// <summary>
    /// Runs after deserialization and replaces each NaN component with 0 separately.
    /// </summary>
    [OnDeserialized()]
    public void SetCorrectProperties(StreamingContext context)
    {
        if (float.IsNaN(x)) {
            x = 0;
        }

        if (float.IsNaN(y)) {
            y = 0;
        }
    }
}
[Serializable()]
public class SVector3 {
    public float x;
    public float y;
    public float z;

    public SVector3(Vector3 vector) {
        this.x = vector.x;
        this.y = vector.y;
        this.z = vector.z;
    }
    public SVector3(float xVal, float yVal, float zVal) {
        this.x = xVal;
        this.y = yVal;
        this.z = zVal;
    }
    public Vector3 ToVector3() {
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Reads x, y and z as red, green and blue; Unity's three-argument Color sets alpha to 1.
    /// </summary>
    public Color ToColor => new Color(x, y, z);

    /// <summary>
    /// The colour's alpha is dropped.
    /// </summary>
    public static SVector3 FromColor(Color c) {
        return new SVector3(c.r, c.g, c.b);
    }

    public static bool operator ==(SVector3 s1, SVector3 s2)
    {
        if ((object)s1 == null) {
            return ((object)s2 == null);
        }
        if ((object)s2 == null) {
            return false;
        }
        return s1.x == s2.x && s1.y == s2.y && s1.z == s2.z;

    }

    public static bool operator !=(SVector3 s1, SVector3 s2) {
        return !(s1 == s2);
    }

    public override bool Equals(object obj) {
        if (obj == null || obj.GetType() != this.GetType()) {
            return false;
        }
        return this == (SVector3)obj;
    }

    /// <summary>
    /// Hashes the formatted text of the three components.
    /// </summary>
    public override int GetHashCode() => $"{x},{y},{z}".GetHashCode();
}
/// <summary>
/// string.Compare compares by the current culture.
/// </summary>
public class AscendingStringComparer : System.Collections.Generic.IComparer<string>
{
   public int Compare(string x, string y)
   {
      return string.Compare(x, y);
   }
}

public class DescendingStringComparer : System.Collections.Generic.IComparer<string>
{
   public int Compare(string x, string y)
   {
      // Negates the ascending result so sorts run in descending order.
      return string.Compare(x, y) * -1;
   }
}
