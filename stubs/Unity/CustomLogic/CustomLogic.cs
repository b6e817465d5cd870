// Stand-in for the CustomLogic namespace (CustomLogic asset): TileManager imports it and calls nothing in it.
namespace CustomLogic { }
