// The program's error handling, translations and services are process-wide: test classes run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
