// Tests touch static state (the session, GameData, the engine stand-in), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
