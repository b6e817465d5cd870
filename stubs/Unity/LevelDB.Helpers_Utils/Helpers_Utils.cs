// Stand-in for the LevelDB.Helpers_Utils namespace: DrasavoFolderHierarchyButton imports it and calls nothing in it.
namespace LevelDB.Helpers_Utils { }
