// Stand-in for the Cupboard namespace (Cupboard asset): MapActions imports it and calls nothing in it.
namespace Cupboard { }
