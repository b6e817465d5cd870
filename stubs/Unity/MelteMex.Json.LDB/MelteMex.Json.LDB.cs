// Stand-in for the MelteMex.Json.LDB namespace: DrasavoFolderHierarchyButton imports it and calls nothing in it.
namespace MelteMex.Json.LDB { }
