using Xunit;

// The library keeps its session (server address, token, error flags) in static fields, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
