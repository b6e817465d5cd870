// Stand-in for the StandaloneFileBrowser asset's namespace (SFB): files import it and call nothing in it.
namespace SFB { }
