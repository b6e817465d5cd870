// Stand-in for the lower-case namespace crosstales.FB that SelectedContentImage imports; nothing in it is called.
namespace crosstales.FB { }
