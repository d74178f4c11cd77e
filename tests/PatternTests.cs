using Xunit;

namespace LDSymbolic.Tests
{
    /// <summary>ismatch: a condition holds when the weakest relation between its two labels is its own.</summary>
    public class PatternTests
    {
        /// <summary>
        /// Labels may be given in either order, and ≡ is stronger than ≍, which is stronger than ～;
        /// an unknown relation sign never matches.
        /// </summary>
        [Theory]
        [InlineData("1≍3", "H_1≡H_2≍H_3", true)]
        [InlineData("3≍1", "H_1≡H_2≍H_3", true)]
        [InlineData("1≍2", "H_1≍H_2～H_3", true)]
        [InlineData("1≍3", "H_1≍H_2～H_3", false)]
        [InlineData("1≡3", "H_1≡H_2≍H_3", false)]
        [InlineData("1～3", "H_1≡H_2～H_3", true)]
        [InlineData("1?2", "H_1≍H_2", false)]
        public void WeakestRelationBetweenTheLabelsDecides(string cond, string pattern, bool expected)
        {
            using (var w = new Window())
            {
                Assert.Equal(expected, (bool)w.Call("ismatch", cond, pattern));
            }
        }

        [Fact]
        public void EveryConditionMustHoldInOneAlternative()
        {
            using (var w = new Window())
            {
                const string patterns = "H_1≡H_2≍H_3, H_1≡H_3≍H_2";
                // Both conditions hold only in the first alternative, and "2≍3" holds in both,
                // which gives 1/2 and 2/2.
                Assert.Equal("2 1/2\r\n", w.Call("ismatch", new[] { "1≡2", "1≍3" }, patterns, 2));
                Assert.Equal("2 2/2\r\n", w.Call("ismatch", new[] { "2≍3" }, patterns, 2));
                // Each condition holds in some alternative but never both in one, so the result is
                // empty.
                Assert.Equal("", w.Call("ismatch", new[] { "1≡2", "1≡3" }, patterns, 2));
            }
        }
    }
}
