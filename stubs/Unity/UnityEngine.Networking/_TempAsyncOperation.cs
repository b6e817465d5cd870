// TEMP: removed at merge; the core stand-in declares AsyncOperation
using System;

namespace UnityEngine
{
    /// <summary>TEMP: what the networking stand-in needs of the core's AsyncOperation: isDone and progress it can override.</summary>
    public class AsyncOperation
    {
        public virtual bool isDone { get { return false; } }
        public virtual float progress { get { return 0f; } }
        public event Action<AsyncOperation> completed;
    }
}
