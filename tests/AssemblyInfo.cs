using Xunit;

// The tests share the panel's COM3 link, the environment and the program's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
