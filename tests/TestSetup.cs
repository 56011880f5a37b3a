using Xunit;

// The library keeps its settings in static fields of sGlobals, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
