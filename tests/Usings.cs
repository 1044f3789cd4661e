global using Xunit;

// The discovery tests share UDP ports 50505 and 7070, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
