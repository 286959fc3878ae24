using Xunit;

// WinForms under parallel tests crashes Mono.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
