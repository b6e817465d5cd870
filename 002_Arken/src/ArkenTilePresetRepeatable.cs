/*
 * Holds the editable data of a line-shaped map tile: an ordered list of local points plus width,
 * taper, texture, fade and loop settings layered on the base preset. Constructors build the points
 * from defaults, from another preset, or from several older map objects (walls, circles, freeform
 * and polygon shapes, invisible walls). Arcs are usually resampled to 51 points, and the pivot is
 * then set to the points' middle. Editing methods insert, remove, cull, reverse or mirror points;
 * edits that change geometry call ShapeUpdateRequired, while look-only edits call
 * RendererUpdateRequired. After deserialization, a pivot offset is folded into the position and
 * the points are shifted to match.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ItemUpgrades;
using System.Runtime.Serialization;

[System.Serializable]
public class ArkenTilePresetRepeatable : DrasavoTilePresetBase
{
    /// <summary>
    /// Points are relative to the tile's position. SVector2 is a reference type, since its fields
    /// are changed through foreach variables below, so entries stay shared with whoever supplied
    /// them unless they are copied.
    /// </summary>
    private List<SVector2> _points;

    private float _width;
    private bool _worldSpaceTexture;
	private float _tileScale;
	private float _scrollPos;
	private float _startTaper = 1f;
	private float _endTaper = 1f;
    private bool _fadeLine;
    private bool _fadeLineFlipDirection;
    private float _fadeStartPoint = 0.5f;

    private bool _loop;

    public ArkenTilePresetRepeatable(DrasavoTileUpgrade tile) : base(tile)
    {
        SetExtraDefaultParameters();
    }
    /// <summary>
    /// The line settings are copied only when the source is a DrasavoTilePresetRepeatable; any
    /// other preset gets the defaults instead.
    /// </summary>
    public ArkenTilePresetRepeatable(DrasavoTilePresetBase copy, bool copySortOrder = false) : base(copy, copySortOrder)
    {
        if (copy is DrasavoTilePresetRepeatable)
        {
            DrasavoTilePresetRepeatable temp = copy as DrasavoTilePresetRepeatable;

            this._width = temp._width;
            // Each point is rebuilt as a new SVector2, so editing this preset's points cannot move
            // the source's points.
            this._points = new List<SVector2>();
            for (int i = 0; i < temp._points.Count; i++)
            {
                this._points.Add(new SVector2(temp._points[i].x, temp._points[i].y));
            }
            this._worldSpaceTexture = temp.WorldSpaceTexture;
			this._tileScale = temp._tileScale;
			this._startTaper = temp._startTaper;
			this._endTaper = temp._endTaper;
			this._scrollPos = temp._scrollPos;
			this._fadeLine = temp._fadeLine;
			this._fadeLineFlipDirection = temp._fadeLineFlipDirection;
			this._fadeStartPoint = temp._fadeStartPoint;
			this._loop = temp._loop;
        }
        else
        {
            SetExtraDefaultParameters();
        }
    }
    public ArkenTilePresetRepeatable(bool barrier, float width) : base("", "", "", DrasavoTile.TileType.Barrier, DrasavoTileUpgrade.TileCategory.Image)
    {
        // With barrier false, the name fields keep the empty strings passed to the base
        // constructor.
        if (barrier)
        {
            _tileName = "Barrier";
            _name = "Barrier";
            _tilePack = "MastersToolkit";
            _tileCreator = "Quavobex";
            _blocksLight = false;
        }
        SetExtraDefaultParameters();
        // This must follow SetExtraDefaultParameters, which resets width to 0.1875 and would
        // overwrite the argument.
        this._width = width;
    }
    public ArkenTilePresetRepeatable(DrasavoTileMeta meta) : base(meta)
    {
        SetExtraDefaultParameters();
    }

    public override void CopyValuesFromOtherPreset(DrasavoTilePresetBase other, bool copyBaseTile, bool copySortOrder)
    {
        DrasavoTilePresetRepeatable temp = other as DrasavoTilePresetRepeatable;

        // The base copy runs even when other is not the repeatable type; in that case the early
        // return leaves this preset's points and line settings untouched.
        base.CopyValuesFromOtherPreset(other, copyBaseTile, copySortOrder);
        if (temp == null) return;

        this._width = temp._width;
        // The list is replaced and then filled with fresh copies in the loop below, so no point
        // instance is shared with other.
        this._points = new List<SVector2>();
		this._worldSpaceTexture = temp.WorldSpaceTexture;
		this._startTaper = temp._startTaper;
		this._endTaper = temp._endTaper;
		this._scrollPos = temp._scrollPos;
		this._fadeLine = temp._fadeLine;
		this._fadeStartPoint = temp._fadeStartPoint;
		this._fadeLineFlipDirection = temp._fadeLineFlipDirection;
		this._loop = temp._loop;

        for (int i = 0; i < temp._points.Count; i++)
        {
            this._points.Add(new SVector2(temp._points[i].x, temp._points[i].y));
        }
    }

    /// <summary>
    /// Rebuilds the point list from three samples: the first point, the one at index Count / 2 and
    /// the last. For 7 points these are indices 0, 3 and 6. At least one point is required, because
    /// _points[0] is read unconditionally.
    /// </summary>
    public void RecalculateLinePoints()
    {
        Vector2 center = Vector2.zero;
        float radius = 0;

        MathUtilities.FindCircle(_points[0].ToVector2(), _points[_points.Count / 2].ToVector2(), _points[_points.Count - 1].ToVector2(), out center, out radius);
        // If FindCircle reports -1, NaN or a radius over 100000, the input is treated as
        // collinear, and the line collapses to its two ends plus their exact midpoint.
        if (radius == -1 || float.IsNaN(radius) || radius > 100000) //Straight Line
        {
            SVector2 firstPoint = _points[0];
            SVector2 lastPoint = _points[_points.Count - 1];
            SVector2 midPoint = new SVector2((firstPoint.x + lastPoint.x) / 2, (firstPoint.y + lastPoint.y) / 2);

            this._points = new List<SVector2>();

            this._points.Add(firstPoint);
            this._points.Add(midPoint);
            this._points.Add(lastPoint);
        }
        else //Circle Line
        {
            // With 51 samples, the middle sample sits at index 25 (51 / 2) and the last at index
            // 50.
            int no_points = 51;

            float angleFirst = MathUtilities.GetArcAngle(_points[0].ToVector2(), center) * Mathf.Rad2Deg;
            float angleLast = MathUtilities.GetArcAngle(_points[_points.Count / 2].ToVector2(), center) * Mathf.Rad2Deg;
            float angleEnd = MathUtilities.GetArcAngle(_points[_points.Count - 1].ToVector2(), center) * Mathf.Rad2Deg;

            SVector2 firstPoint;
            SVector2 midPoint;
            SVector2 lastPoint;

            if (_points.Count == 3)
            {
                firstPoint = _points[0];
                midPoint = _points[1];
                lastPoint = _points[2];
            }
            else
            {
                firstPoint = _points[0];
                midPoint = _points[_points.Count / 2];
                lastPoint = _points[_points.Count - 1];
            }

            // The three anchors are captured above because the list is replaced here, before the
            // loop needs them.
            this._points = new List<SVector2>();
            for (int i = 0; i < no_points; i++)
            {
                // Indices 0, 25 and 50 reuse the original anchor points unchanged, so the arc
                // passes exactly through them even though the other samples are rounded.
                if (i == 0)
                {
                    _points.Add(firstPoint);
                }
                else if (i == no_points / 2)
                {
                    _points.Add(midPoint);
                }
                else if (i == no_points - 1)
                {
                    _points.Add(lastPoint);
                }
                else
                {
                    float tempAngle = 0;
                    // Samples 1 to 24 interpolate from the first angle to the middle angle with t
                    // = i / 25. Samples 26 to 49 go from the middle angle to the end angle with t
                    // = (i - 25) / 25; for example, i = 10 gives t = 0.4. LerpAngle takes the
                    // shorter way round between each pair of angles.
                    if (i < no_points / 2)
                    {
                        tempAngle = Mathf.LerpAngle(angleFirst, angleLast, (float)i / (float)(no_points / 2)) + 90;
                    }
                    else
                    {
                        tempAngle = Mathf.LerpAngle(angleLast, angleEnd, (float)(i - (no_points / 2)) / (float)(no_points / 2)) + 90;
                    }

                    Vector3 pointPos = new Vector3(radius * Mathf.Cos(tempAngle * Mathf.Deg2Rad), radius * Mathf.Sin(tempAngle * Mathf.Deg2Rad), 0);
                    // Offsets from the center are floored to three decimals before the center is
                    // added: 1.23456 becomes 1.234, and -0.0001 becomes -0.001.
                    pointPos = new Vector3((Mathf.Floor(pointPos.x * 1000) / 1000), (Mathf.Floor(pointPos.y * 1000) / 1000), 0);
                    this._points.Add(new SVector2(pointPos + (Vector3)center));
                }
            }
            Debug.Log("No of points: " + _points.Count);
            Debug.Log("First: " + _points[0] + " -- Mid: " + _points[_points.Count / 2] + " -- Last: " + _points[_points.Count - 1]);
        }
    }

    public ArkenTilePresetRepeatable(PresetTile legacy) : base(legacy)
    {
        SetExtraDefaultParameters();
    }
    /// <summary>
    /// SetExtraDefaultParameters must run first, because it creates the empty _points list this
    /// constructor appends to, and it resets width before the legacy width is applied.
    /// </summary>
    public ArkenTilePresetRepeatable(DrasavoMapTileWall legacy) : base(legacy)
    {
        SetExtraDefaultParameters();

        this._width = legacy.Width;

        // When handle 1 lies within 0.25 units of the midpoint of handles 2 and 3, the wall
        // becomes a two-point line from handle 1 to handle 3.
        if (Vector3.Distance(legacy.GetHandlePosition(1), (legacy.GetHandlePosition(3) + legacy.GetHandlePosition(2)) / 2) < 0.25f)
        {
            this._points.Add(new SVector2(legacy.GetHandlePosition(1)));
            this._points.Add(new SVector2(legacy.GetHandlePosition(3)));

            this._pivot = UIUtilities.TrueMiddlePoint(_points);
        }
        else
        {
            Vector2 center = Vector2.zero;
            float radius = 0;

            MathUtilities.FindCircle(legacy.GetHandlePosition(1), legacy.GetHandlePosition(2), legacy.GetHandlePosition(3), out center, out radius);

            // This is the same collinear test as in RecalculateLinePoints. A straight wall gets
            // handle 1, the midpoint of handles 1 and 3, and handle 3.
            if (radius == -1 || float.IsNaN(radius) || radius > 100000)
            {
                SVector2 midPoint = new SVector2((legacy.GetHandlePosition(1).x + legacy.GetHandlePosition(3).x) / 2, (legacy.GetHandlePosition(1).y + legacy.GetHandlePosition(3).y) / 2);
                this._points.Add(new SVector2(legacy.GetHandlePosition(1)));
                this._points.Add(midPoint);
                this._points.Add(new SVector2(legacy.GetHandlePosition(3)));

                this._pivot = UIUtilities.TrueMiddlePoint(_points);
            }
            else
            {
                int no_points = 51; //Line resolution

                float angleFirst = MathUtilities.GetArcAngle(legacy.GetHandlePosition(1), center) * Mathf.Rad2Deg;
                float angleMid = MathUtilities.GetArcAngle(legacy.GetHandlePosition(2), center) * Mathf.Rad2Deg;
                float angleEnd = MathUtilities.GetArcAngle(legacy.GetHandlePosition(3), center) * Mathf.Rad2Deg;

                // Unlike RecalculateLinePoints, every sample here, the ends included, is computed
                // from angles rather than copied from the handles, and no rounding is applied. i =
                // 50 reaches t = 1 in the second branch.
                for (int i = 0; i < no_points; i++)
                {
                    float tempAngle = 0;
                    if (i < no_points / 2)
                    {
                        tempAngle = Mathf.LerpAngle(angleFirst, angleMid, (float)i / (float)(no_points / 2)) + 90;
                    }
                    else
                    {
                        tempAngle = Mathf.LerpAngle(angleMid, angleEnd, (float)(i - (no_points / 2)) / (float)(no_points / 2)) + 90;
                    }
                    Vector3 pointPos = new Vector3(radius * Mathf.Cos(tempAngle * Mathf.Deg2Rad), radius * Mathf.Sin(tempAngle * Mathf.Deg2Rad), 0);
                    this._points.Add(new SVector2(pointPos + (Vector3)center));
                }
                this._pivot = UIUtilities.TrueMiddlePoint(_points);
            }

        }
    }
    /// <summary>
    /// Loop is left false here, unlike in SetCircularPoints.
    /// </summary>
    public ArkenTilePresetRepeatable(DrasavoMapRepeatableCircle legacy) : base(legacy)
    {
        SetExtraDefaultParameters();
        this._width = legacy.Width;

        this._points = new List<SVector2>();
        float x;
        float y;
        float angle = 0f;
        // 51 points spaced 7.2 degrees apart run from 0 to 360 degrees, so the last point repeats
        // the first. Sine drives x and cosine drives y, so the first point is CenterPos plus (0,
        // Radius), and at 90 degrees the point is CenterPos plus (Radius, 0).
        for (int i = 0; i < 51; i++)
        {
            x = Mathf.Sin(Mathf.Deg2Rad * angle) * legacy.Radius;
            y = Mathf.Cos(Mathf.Deg2Rad * angle) * legacy.Radius;
            angle += 7.2f;
            this._points.Add(new SVector2(x + legacy.CenterPos.x, y + legacy.CenterPos.y));
        }
        this._pivot = UIUtilities.TrueMiddlePoint(_points);
    }
    public ArkenTilePresetRepeatable(DrasavoMapRepeatableFreeform legacy) : base(legacy)
    {
        SetExtraDefaultParameters();
        this._width = legacy.Width;

        List<Vector2> tempPoints = legacy.GetHandlePositions();

        this._points = new List<SVector2>();
        // Each Vector2 handle is widened to a Vector3 with z = 0 by the foreach before the
        // SVector2 is built.
        foreach (Vector3 pos in tempPoints)
        {
            this._points.Add(new SVector2(pos));
        }

        this._pivot = UIUtilities.TrueMiddlePoint(_points);

    }
    public ArkenTilePresetRepeatable(DrasavoMapRepeatablePolygon legacy) : base(legacy)
    {
        SetExtraDefaultParameters();
        this._width = legacy.Width;

        // This works the same way as the freeform constructor; the handle order becomes the point
        // order, and loop stays false.
        List<Vector2> tempPoints = legacy.GetHandlePositions();

        this._points = new List<SVector2>();
        foreach (Vector3 pos in tempPoints)
        {
            this._points.Add(new SVector2(pos));
        }

        this._pivot = UIUtilities.TrueMiddlePoint(_points);
    }
    /// <summary>
    /// This constructor skips SetExtraDefaultParameters, so the placement type is not switched to
    /// Line and the drop-shadow overrides are not applied. Other fields keep their initial values.
    /// </summary>
    public ArkenTilePresetRepeatable(DrasavoMapInvisibleWall legacy) : base("", "", "", DrasavoTile.TileType.Barrier, DrasavoTileUpgrade.TileCategory.Image)
    {
        this._points = new List<SVector2>();
        for (int i = 0; i < legacy.Points.Length; i++)
        {
            // The legacy point instances are stored as they are, not copied, so they are shared
            // with legacy.Points.
            this._points.Add(legacy.Points[i]);
        }
        this._width = 0.05f;

        this._pivot = UIUtilities.TrueMiddlePoint(_points);
    }

    /// <summary>
    /// Restores every line setting to its default and empties the point list. Custom points or
    /// width must be set after this call, or they are lost.
    /// </summary>
    private void SetExtraDefaultParameters()
    {
        // Only Normal placement is promoted to Line; any other placement type is kept.
        if (_defaultPlacementType == MapOptions.ObjectPlacementType.Normal)
        {
            _defaultPlacementType = MapOptions.ObjectPlacementType.Line;
        }

        this._width = 0.1875f; //New Default width

        this._points = new List<SVector2>();

        this._worldSpaceTexture = false;

		this._startTaper = 1f;
		this._endTaper = 1f;
		this._scrollPos = 0f;
		this._fadeLine = false;
		this._fadeLineFlipDirection = false;
		this._fadeStartPoint = 0.5f;

		this._loop = false;

        // The drop shadow is pinned to strength 1 and distance 0 instead of following the map
        // defaults.
        this.DropShadowProperties._shadowStrengthUsesMapDefault = false;
        this.DropShadowProperties._shadowStrength = 1.0f;

        this.DropShadowProperties._shadowDistanceUsesMapDefault = false;
        this.DropShadowProperties._shadowDistance = 0.0f;
    }
    public override void SetScale(SVector2 size, bool update = true)
    {
        base.SetScale(this._scale, false); //Not allowed to be changed, width is its scale
    }

    /// <summary>
    /// Inserts a copy at index pos and shifts later points up. pos may equal Count to append, and
    /// NextPointAtPosition returns a suitable index for inserting between the two nearest points.
    /// </summary>
    public void AddPoint(SVector2 point, int pos)
    {
        _points.Insert(pos, new SVector2(point.x, point.y));

        ShapeUpdateRequired();
    }
    public void RemovePoint(int point)
    {
        // An index outside 0..Count - 1 throws from List.RemoveAt.
        _points.RemoveAt(point);

        ShapeUpdateRequired();
    }
    /// <summary>
    /// Returns the live list, not a copy, so changes made through it raise no update flag.
    /// </summary>
    public List<SVector2> Points { get => _points; }
    public void SetPoint(int pointID, SVector2 pointPos)
    {
        // Stores the given instance itself and raises no update flag.
        _points[pointID] = pointPos;
    }
    /// <summary>
    /// Scans each segment (i - 1, i) and returns its end index i, which is where AddPoint inserts
    /// between the two points. A segment replaces the best so far only if three conditions hold. It
    /// must be no farther from pos. One of its ends must be no farther than, or nearly equal to,
    /// the nearest end seen so far. On an exact line-distance tie, its two end distances must sum
    /// to no more.
    /// </summary>
    public int NextPointAtPosition(Vector2 pos)
    {
        float shortestDistance = float.PositiveInfinity;
        float shortestPointDistance = float.PositiveInfinity;
        float shortestAggregateDistance = float.PositiveInfinity;
        int pointID = -1;
        for (int i = 1; i < _points.Count; i++)
        {
            float distToLine = MathUtilities.DistanceLineSegmentPoint(_points[i].ToVector2(), _points[i - 1].ToVector2(), pos);
            float distTo2 = Vector2.Distance(pos, _points[i].ToVector2());
            float distTo1 = Vector2.Distance(pos, _points[i - 1].ToVector2());
            if (distToLine <= shortestDistance && (distTo2 <= shortestPointDistance || MathUtilities.CompareCloseFloats(distTo2, shortestPointDistance) || distTo1 <= shortestPointDistance || MathUtilities.CompareCloseFloats(distTo1, shortestPointDistance)) && (distToLine != shortestDistance || distTo2 + distTo1 <= shortestAggregateDistance))
            {
                shortestDistance = distToLine;
                pointID = i;
                shortestPointDistance = Mathf.Min(distTo2, distTo1);
                shortestAggregateDistance = distTo2 + distTo1;
            }
        }
        // With fewer than two points, no segment is scanned, and the -1 is clamped to 0.
        return Mathf.Clamp(pointID, 0, _points.Count);
    }
    public Vector2 DirectionAtPosition(Vector2 pos)
    {
        int nextPoint = this.NextPointAtPosition(pos);
        int curPoint = nextPoint - 1;
        // Zero is returned when no segment was found (index 0) or the index is past the last
        // point.
        if (nextPoint == 0 || this._points.Count <= nextPoint)
        {
            return Vector2.zero;
        }
        else
        {
            // The direction is the unit vector from the segment's start to its end, rotated by the
            // tile's own rotation.
            return MathUtilities.RotateVector((this._points[nextPoint].ToVector2() - this._points[curPoint].ToVector2()).normalized, this._rotation);
        }
    }
    /// <summary>
    /// Replaces the list with new SVector2s built from the array; null yields an empty list.
    /// Neither overload raises a shape update.
    /// </summary>
    public void SetPoints(Vector2[] points)
    {
        if (points == null)
        {
            this._points = new List<SVector2>();
            return;
        }
        List<SVector2> optimisedPoints = new List<SVector2>();
        foreach(Vector2 point in points)
        {
            optimisedPoints.Add(new SVector2(point));
        }
        this._points = optimisedPoints;
    }
    public void SetPoints(Vector3[] points)
    {
        if (points == null)
        {
            this._points = new List<SVector2>();
            return;
        }
        List<SVector2> optimisedPoints = new List<SVector2>();
        foreach (Vector3 point in points)
        {
            optimisedPoints.Add(new SVector2(point));
        }
        this._points = optimisedPoints;
    }
    /// <summary>
    /// Keeps points 0..index inclusive; for example, 5 points and index 2 leave points 0, 1 and 2.
    /// The index is clamped first, so index 10 on 5 points keeps all of them.
    /// </summary>
    public void CullToPointIndex(int index)
    {
        List<SVector2> newList = new List<SVector2>();
        index = Mathf.Clamp(index, 0, _points.Count - 1);
        for (int i = 0; i <= index; i++)
        {
            newList.Add(_points[i]);
        }
        _points = newList;
        ShapeUpdateRequired();
    }
    /// <summary>
    /// Keeps points index..end; with 5 points and index 2, points 2, 3 and 4 remain. The point at
    /// index therefore survives both culls.
    /// </summary>
    public void CullFromPointIndex(int index)
    {
        List<SVector2> newList = new List<SVector2>();
        index = Mathf.Clamp(index, 0, _points.Count - 1);
        for (int i = index; i < _points.Count; i++)
        {
            newList.Add(_points[i]);
        }
        _points = newList;
        ShapeUpdateRequired();
    }
    /// <summary>
    /// The same instances are kept in reverse order, so the line runs from its old end to its old
    /// start.
    /// </summary>
    public void ReversePoints()
    {
        List<SVector2> newList = new List<SVector2>();
        for (int i = _points.Count-1; i >= 0; i--)
        {
            newList.Add(_points[i]);
        }
        _points = newList;
        ShapeUpdateRequired();
    }
    /// <summary>
    /// Mirrors across the local y axis by negating x. New instances are made, so point objects
    /// shared elsewhere keep their values.
    /// </summary>
    public void FlipPointsX()
    {
        List<SVector2> newList = new List<SVector2>();
        for (int i = 0; i < _points.Count; i++)
        {
            SVector2 inverted = new SVector2(-_points[i].x, _points[i].y);
            newList.Add(inverted);
        }
        _points = newList;
        ShapeUpdateRequired();
    }
    public void FlipPointsY()
    {
        List<SVector2> newList = new List<SVector2>();
        for (int i = 0; i < _points.Count; i++)
        {
            SVector2 inverted = new SVector2(_points[i].x, -_points[i].y);
            newList.Add(inverted);
        }
        _points = newList;
        ShapeUpdateRequired();
    }
    /// <summary>
    /// Moves the points' middle onto the local origin and shifts _position by that offset rotated
    /// into the tile's orientation, so the drawn line stays where it was. Points are edited in
    /// place, and no update flag is raised.
    /// </summary>
    public void UpdateCorrectPosition()
    {
        Vector2 originCorrection = UIUtilities.TrueMiddlePoint(Points).ToVector2();
        Vector2 correctedOriginCorrection = MathUtilities.RotateVector(originCorrection, Rotation);
        foreach (SVector2 point in _points)
        {
            point.x -= originCorrection.x;
            point.y -= originCorrection.y;
        }
        _position = new SVector2(_position.x + correctedOriginCorrection.x, _position.y + correctedOriginCorrection.y);
    }
    public float Width { get => _width; }
    /// <summary>
    /// Width acts as the line's thickness, so changing it requests a shape rebuild.
    /// </summary>
    public void SetWidth(float value)
    {
        this._width = value;
        ShapeUpdateRequired();
    }

    public bool WorldSpaceTexture { get => _worldSpaceTexture; }

    public void SetWorldSpaceTexture(bool value)
	{
		this._worldSpaceTexture = value;

		RendererUpdateRequired();
    }

	public float WorldTextureScale {
		get => _tileScale;
	}

	/// <summary>
	/// Stores the scale without raising any update flag.
	/// </summary>
	public void SetWorldSpaceTextureScale(float value) {
		_tileScale = value;
	}

    public void ToggleWorldspaceTexture()
    {
        this.SetWorldSpaceTexture(!this._worldSpaceTexture);
    }

	/// <summary>
	/// Tapers, width and loop change the geometry and request a shape update. Scroll and fade
	/// settings below only request a renderer update.
	/// </summary>
	public float StartTaper { get => _startTaper; }
	public void SetStartTaper(float value)
    {
        this._startTaper = value;
        ShapeUpdateRequired();
    }

	public float EndTaper { get => _endTaper; }
	public void SetEndTaper(float value)
    {
        this._endTaper = value;
        ShapeUpdateRequired();
    }

	public float ScrollPosition { get => _scrollPos; }
	public void SetScrollPosition(float value)
    {
        this._scrollPos = value;
        RendererUpdateRequired();
    }

	public bool FadeLineOut { get => _fadeLine; }
	public void SetFadeLine(bool value)
    {
        this._fadeLine = value;
        RendererUpdateRequired();
    }

    public bool FadeLineDirectionFlipped { get => _fadeLineFlipDirection; }
    public void SetFadeLineDirectionFlipped(bool value)
    {
        this._fadeLineFlipDirection = value;
        RendererUpdateRequired();
    }

    public float FadeStartPoint { get => _fadeStartPoint; }
    public void SetFadeStartPoint(float value)
    {
        this._fadeStartPoint = value;
        RendererUpdateRequired();
    }

	public bool Loop { get => _loop; }
    public void SetLoop(bool val)
    {
        this._loop = val;
        ShapeUpdateRequired();
    }

    /// <summary>
    /// Acts only when the position is exactly (0, 0). The pivot becomes the position, the pivot is
    /// zeroed, and every point is shifted back by it. For pivot (3, 4), the position becomes (3, 4)
    /// and a point at (5, 4) becomes (2, 0). Points are changed in place.
    /// </summary>
    public void CorrectPivotOffset()
    {
        if (_position.x == 0 && _position.y == 0)
        {
            _position.x += _pivot.x;
            _position.y += _pivot.y;
            _pivot = new SVector2(0, 0);
            foreach (SVector2 point in _points)
            {
                point.x -= _position.x;
                point.y -= _position.y;
            }
        }
    }

    /// <summary>
    /// Builds the same 51-point ring as the circle constructor around the given center, and also
    /// marks the line as looped. No shape update is raised.
    /// </summary>
    public void SetCircularPoints(Vector3 center, float radius)
    {
        this._points = new List<SVector2>();
        float x;
        float y;
        float angle = 0f;
        for (int i = 0; i < 51; i++)
        {
            x = Mathf.Sin(Mathf.Deg2Rad * angle) * radius;
            y = Mathf.Cos(Mathf.Deg2Rad * angle) * radius;
            angle += 7.2f;
            this._points.Add(new SVector2(x + center.x, y + center.y));
        }
        this._pivot = UIUtilities.TrueMiddlePoint(_points);
        this._loop = true;
    }

    //Equatable
    public static bool operator ==(DrasavoTilePresetRepeatable s1, DrasavoTilePresetRepeatable s2)
    {
        // Two nulls compare equal, and a single null compares unequal.
        if (s1 is null)
        {
            return s2 is null;
        }
        else if (s2 is null) return false;

        // Only naming, type, category, sort order, position, map level and placement type are
        // compared; width, points and the other line settings play no part.
        return ((s1._name == s2._name) &&
            (s1._tileName == s2._tileName) &&
            (s1._tilePack == s2._tilePack) &&
            (s1._tileCreator == s2._tileCreator) &&
            (s1._tilePath == s2._tilePath) &&
            (s1._tileType == s2._tileType) &&
            (s1._category == s2._category) &&
            (s1._sortingOrder == s2._sortingOrder) &&
            (s1._position == s2._position) &&
            (s1._mapLevel == s2._mapLevel) &&
            (s1._defaultPlacementType == s2._defaultPlacementType));
    }
    //Unequatable
    public static bool operator !=(DrasavoTilePresetRepeatable s1, DrasavoTilePresetRepeatable s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        // Accepts an object of this exact type or of DrasavoTilePresetBase. A null obj throws
        // here.
        if (obj.GetType() != base.GetType() && obj.GetType() != typeof(DrasavoTilePresetBase))
        {
            return false;
        }

        // An exact DrasavoTilePresetBase is compared through == with both operands typed as
        // DrasavoTilePresetBase. Any other accepted object goes through the repeatable == above.
        if (obj.GetType() == typeof(DrasavoTilePresetBase)) return (DrasavoTilePresetBase)this == (DrasavoTilePresetBase)obj;

        return this == (DrasavoTilePresetRepeatable)obj;
    }

	[OnDeserializing]
	public void SetCorrectValues(StreamingContext context)
	{
		// This runs before stored fields are read, so these values remain only for fields the
		// stored data lacks; saved values overwrite them.
		this._worldSpaceTexture = false;
		this._startTaper = 1f;
		this._endTaper = 1f;
        this._loop = false;
	}

	[OnDeserialized]
	public void SetWallPositionCorrectly(StreamingContext context)
	{
		// Once loading completes, a leftover pivot offset is folded into the position.
		CorrectPivotOffset();
	}
}
