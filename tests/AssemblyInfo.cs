using Xunit;

// The engine stand-in is one static world: tests that run the game must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
