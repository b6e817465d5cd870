// Stand-in for the CSTGames.Utility.Serialization namespace (CST Games serialization asset): DrasavoTilePresetText imports it and calls nothing in it.
namespace CSTGames.Utility.Serialization { }
