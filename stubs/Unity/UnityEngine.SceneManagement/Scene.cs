// Stand-in for UnityEngine.SceneManagement.Scene: a loaded scene's handle.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly Lifecycle.SceneData data;

        internal Scene(Lifecycle.SceneData data) { this.data = data; }

        public string name { get { return data != null ? data.name : null; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        /// <summary>
        /// Equal when both wrap the same SceneData object; Unity compares scene handles.
        /// </summary>
        public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
        public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
        public override bool Equals(object o) { return o is Scene s && s.data == data; }
        public override int GetHashCode() { return data != null ? data.GetHashCode() : 0; }
    }
}
