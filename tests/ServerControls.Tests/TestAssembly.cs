// The library keeps its state in statics (ServerApplication, LocalStorage, HttpContext.Current): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
