using Xunit;

// The tests share the user's registry and the machine's process list, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
