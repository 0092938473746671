using Xunit;

// The engine stand-in is static state: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
