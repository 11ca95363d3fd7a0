using Interrogator;
using Xunit;

namespace Interrogator.Tests
{
    /// <summary>
    /// The expansion behind every toolset path (%BREWMP_TOOLSET%\bin, the platforms' BMPIds.xml).
    /// </summary>
    public class UtilitiesTests
    {
        [Fact]
        public void AVariableDefinedNowhereIsLeftInThePath()
        {
            Assert.Equal("%INTERROGATOR_TEST_UNDEFINED%\\bin",
                Utilities.ExpandEnvironmentVariables("%INTERROGATOR_TEST_UNDEFINED%\\bin"));
        }
    }
}
