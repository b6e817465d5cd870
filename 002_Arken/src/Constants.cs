/// <summary>
/// Shared constants; imported with `using static` (AudioTrack). Nothing is read from it yet.
/// </summary>
public static class Constants
{
}
