// Stand-in for the SimpleFileBrowser asset's namespace: files import it and call nothing in it.
namespace SimpleFileBrowser { }
