// Stand-in for the MHLab PATCH asset's MHLab.PATCH.Extensions namespace: imported, nothing in it is called.
namespace MHLab.PATCH.Extensions { }
