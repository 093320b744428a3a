using Xunit;

// The tests share one process with WinForms windows on their own threads, remoting channels and
// the settings that System.Web takes over: they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
