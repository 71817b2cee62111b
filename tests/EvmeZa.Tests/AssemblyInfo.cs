using Xunit;

// The app keeps its session, settings and server address in process-wide state, as on a phone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
