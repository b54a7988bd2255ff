using Xunit;

// The engine stand-in is static: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
