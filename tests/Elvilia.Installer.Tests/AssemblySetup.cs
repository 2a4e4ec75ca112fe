using Xunit;

// The tests share the user's registry keys, the temporary MSI path and environment variables, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
