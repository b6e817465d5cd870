// The engine stand-in keeps one frame loop, scene list and resource table per process, so tests
// that run frames must not overlap: the assembly's tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Every request the code under test makes goes to this machine: unless a test starts a server of its own and points
    /// ARKEN_WEB_BASE at it, requests go to a closed loopback port and fail, never to the addresses the code names.
    /// </summary>
    static class WebBase
    {
        public const string None = "http://127.0.0.1:9";

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void PointAtThisMachine() { System.Environment.SetEnvironmentVariable("ARKEN_WEB_BASE", None); }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}
