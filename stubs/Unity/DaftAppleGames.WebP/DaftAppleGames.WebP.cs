// Stand-in for the DaftAppleGames.WebP namespace: TileManager imports it and calls nothing in it.
namespace DaftAppleGames.WebP { }
