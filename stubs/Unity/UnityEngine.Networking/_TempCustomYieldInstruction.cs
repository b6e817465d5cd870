// TEMP: removed at merge; the core stand-in declares CustomYieldInstruction
using System.Collections;

namespace UnityEngine
{
    /// <summary>TEMP: what WWW needs of the core's CustomYieldInstruction: an overridable keepWaiting.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
}
