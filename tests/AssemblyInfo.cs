using Xunit;

// Several parts keep process-wide singletons (the analytics queue, the settings stores), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
