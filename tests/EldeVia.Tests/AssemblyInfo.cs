// The app is one process-wide whole (Application.Current, Settings, the main thread): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
