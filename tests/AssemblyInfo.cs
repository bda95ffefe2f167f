using Xunit;

// The programs' screens and their static settings are not made for parallel use.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
