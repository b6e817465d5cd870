// Stand-in for the Michsky.UI.ModernUIPack namespace (Modern UI Pack asset): T3CollapsibleBtn and Launcher each imports it and calls nothing in it.
namespace Michsky.UI.ModernUIPack { }
