// ContentItem.cs imports this namespace; nothing is declared in it.
namespace ark { }
