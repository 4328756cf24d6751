using Xunit;

// The profile database is one static connection.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
