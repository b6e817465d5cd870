/// <summary>
/// Preset values an import stamps on a new tile.
/// </summary>
public static class DrasavoTilePresetMask
{
    public static class ColliderMode
    {
        /// <summary>
        /// An imported map or map tile blocks movement along its whole box (collider mode 2), not
        /// along a traced outline of a large image.
        /// </summary>
        public const int LineOfMovement = MapOptions.ColliderMode.Tangible;
    }
}
