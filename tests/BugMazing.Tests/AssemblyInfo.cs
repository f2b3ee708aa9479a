// The stand-in's world is static, as Unity's is: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
