using Xunit;

// The product keeps process-wide singletons (settings, local database), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
