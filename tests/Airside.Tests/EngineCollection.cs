using Xunit;

namespace Airside.Tests
{
    // The engine stand-in is one static world: tests that drive it run one at a time.
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }
}
