// Stand-in for the GameDataEditor namespace (Game Data Editor asset): DraggedContent imports it and calls nothing in it.
namespace GameDataEditor { }
