// Stand-in for UnityEngine.Canvas and CanvasGroup: SKELETON declarations, completed by the UI helper.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour { }
    public sealed class CanvasGroup : Behaviour { }
}
