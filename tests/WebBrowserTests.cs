/*
 * Tests WebBrowser.TryParseVersionString over sample strings. Trailing text after the numbers, as
 * in "4.0b3pre", does not stop a parse from succeeding, and "7" reads as 7.0. A failed parse can
 * still leave a major value, as "3.5pre" does with 3.
 */
using PlatformExtension;
using Xunit;

namespace Tests
{
    public class WebBrowserTests
    {
        [Theory]
        [InlineData("4.0b3pre", true, 4, 0)]
        [InlineData("7", true, 7, 0)]
        [InlineData("", false, 0, 0)]
        [InlineData("3.5pre", false, 3, 0)]
        public void TryParseVersionString(string version, bool ok, int major, int minor)
        {
            int actualMajor;
            int actualMinor;
            // Both out values are checked even when the parse fails: the empty string yields 0 and
            // 0, and "3.5pre" yields 3 and 0.
            Assert.Equal(ok, WebBrowser.TryParseVersionString(version, out actualMajor, out actualMinor));
            Assert.Equal(major, actualMajor);
            Assert.Equal(minor, actualMinor);
        }
    }
}
