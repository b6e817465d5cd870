// Stand-in for the Poly3dModelViewer namespace (3D model viewer asset): PackAuthManager imports it and calls nothing in it.
namespace Poly3dModelViewer { }
