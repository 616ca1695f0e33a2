// The engine stand-in is one static world (player loop, scenes, objects): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
