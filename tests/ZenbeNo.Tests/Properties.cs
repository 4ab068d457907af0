using Xunit;

// The add-in and the Excel stand-in keep their state in statics, and dialogs need one thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
