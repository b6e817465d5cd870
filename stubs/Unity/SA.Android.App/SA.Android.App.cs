// Stand-in for the SA.Android.App namespace (Android native asset): Launcher imports it and calls nothing in it.
namespace SA.Android.App { }
