using Xunit;

// One main window and one command manager per process: the tests share them and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
