using Xunit;

// The native-messaging host's pipe name and mutex, Mvx.IoCProvider and Json.NET's defaults are machine- or
// process-wide: the test classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
