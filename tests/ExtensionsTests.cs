/*
 * Checks the SYRATO.Utilities helpers: ToNumber gives 0 for text that is not a number and for
 * null, StringValue gives the fallback only for an empty string, and FindConsecutiveGroups returns
 * overlapping windows in which every item passes the test.
 */
using SYRATO.Utilities;
using System.Linq;
using Xunit;

namespace CricApp.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void Text_and_null_helpers()
        {
            Assert.Equal(12, "12".ToNumber());
            Assert.Equal(0, "twelve".ToNumber());
            Assert.Equal(0, ((string)null).ToNumber());
            Assert.Equal("none", "".StringValue("none"));
            Assert.Equal("x", "x".StringValue("none"));
            Assert.True(((string)null).IsNullOrEmpty());
            // A single space counts as not empty.
            Assert.False(" ".IsNullOrEmpty());
            Assert.True(((object)null).IsNull());
            Assert.True(new object().IsNotNull());
        }

        [Fact]
        public void Consecutive_groups_overlap_and_need_every_item_to_match()
        {
            var run = new[] { true, true, true, true, true };
            // Five matches with a window of 3 give three groups, starting at items 0, 1 and 2.
            Assert.Equal(3, run.FindConsecutiveGroups(b => b, 3).Count());

            var broken = new[] { true, true, false, true, true, true };
            // The false at index 2 spoils every window that covers it. Only the window over items
            // 3 to 5 is left.
            Assert.Equal(new[] { 3 }, broken.FindConsecutiveGroups(b => b, 3).Select(g => g.Count()));
            Assert.Empty(new[] { true, true }.FindConsecutiveGroups(b => b, 3));
        }
    }
}
