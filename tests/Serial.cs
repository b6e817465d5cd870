// The engine stand-in keeps one frame loop, scene list and resource table per process, so tests
// that run frames must not overlap: the assembly's tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
