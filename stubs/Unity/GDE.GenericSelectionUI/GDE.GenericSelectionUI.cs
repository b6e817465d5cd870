// Stand-in for the GDE.GenericSelectionUI namespace (Game Data Editor asset): the TileShape*Tileable files each imports it and calls nothing in it.
namespace GDE.GenericSelectionUI { }
