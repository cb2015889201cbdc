/*
 * Checks that LOWORD keeps only the low 16 bits, including for a negative int.
 */
using ProjectPlugin.Utils;
using Xunit;

namespace Tests
{
    public class ProjectPluginTests
    {
        [Theory]
        [InlineData(0x12345678, 0x5678)]
        [InlineData(-1, 0xFFFF)]
        public void LowordKeepsTheLow16Bits(int number, int expected)
        {
            Assert.Equal(expected, number.LOWORD());
        }
    }
}
