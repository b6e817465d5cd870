/// <summary>
/// Converts lengths and times between the units the map, display and audio settings use.
/// </summary>
public static class UnitConversion
{
    /// <summary>
    /// The int values are stored (MeasurementUnit in config), so members must keep their order.
    /// "unity" is the scene's world unit.
    /// </summary>
    public enum DistanceUnit
    {
        unity,
        inch,
        centimeter,
        foot,
        meter
    }

    /// <summary>
    /// Saved inside ambience tracks, so members must keep their order.
    /// </summary>
    public enum TimeUnit
    {
        second,
        minute,
        hour
    }

    /// <summary>
    /// One map grid square is 2.56 world units (TileGhostTile sizes a tile 2.56 x 2.56 and
    /// StraightMeasurementPlacement counts 2.56 units per square), and one square is one inch (a
    /// battle map's 1-inch grid: DisplayManager turns screen inches into squares, and
    /// LightRadiusSquares reads world units as inches). So one world unit is 1 / 2.56 inch.
    /// </summary>
    private const float UnityUnitsPerInch = 2.56f;

    /// <summary>
    /// For example 1 inch gives 2.54 centimeter, 0.0254 meter or 2.56 unity.
    /// </summary>
    public static float ConvertDistanceUnit(float value, DistanceUnit from, DistanceUnit to)
    {
        if (from == to)
        {
            return value;
        }

        return value * InchesPer(from) / InchesPer(to);
    }

    private static float InchesPer(DistanceUnit unit)
    {
        switch (unit)
        {
            case DistanceUnit.unity:
                return 1f / UnityUnitsPerInch;
            case DistanceUnit.centimeter:
                return 1f / 2.54f;
            case DistanceUnit.foot:
                return 12f;
            case DistanceUnit.meter:
                return 100f / 2.54f;
            default:
                return 1f;
        }
    }

    /// <summary>
    /// For example 2 minute gives 120 second, and 90 minute gives 1.5 hour.
    /// </summary>
    public static float ConvertTimeUnit(float value, TimeUnit from, TimeUnit to)
    {
        if (from == to)
        {
            return value;
        }

        return value * SecondsPer(from) / SecondsPer(to);
    }

    private static float SecondsPer(TimeUnit unit)
    {
        switch (unit)
        {
            case TimeUnit.minute:
                return 60f;
            case TimeUnit.hour:
                return 3600f;
            default:
                return 1f;
        }
    }
}
