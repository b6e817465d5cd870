// Stand-in for the RuinerDefines namespace (Ruiner defines asset): NewMapPanel imports it and calls nothing in it.
namespace RuinerDefines { }
