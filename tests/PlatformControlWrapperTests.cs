/*
 * Tests that PlatformControlWrapper.CommitChanges reaches the root visual only when that visual
 * implements ICommitableControl. With a null root visual, or one that does not implement the
 * interface, the call does nothing and throws nothing.
 */
using System.Windows.Controls;
using PlatformExtension;
using Xunit;

namespace Tests
{
    public class PlatformControlWrapperTests
    {
        /// <summary>
        /// Counts CommitChanges calls so that the test can see the wrapper reached it exactly once.
        /// </summary>
        private class CommitCounter : UserControl, ICommitableControl
        {
            public int Commits;

            public void CommitChanges()
            {
                Commits++;
            }
        }

        [Fact]
        public void CommitChangesReachesCommitableRootVisual()
        {
            var client = new CommitCounter();
            var wrapper = new PlatformControlWrapper();
            wrapper.ControlRootVisual = client;
            wrapper.CommitChanges();
            Assert.Equal(1, client.Commits);
        }

        [Fact]
        public void CommitChangesIgnoresOtherRootVisual()
        {
            var wrapper = new PlatformControlWrapper();
            // The first call runs with no root visual set and the second with a plain UserControl;
            // the test passes as long as neither call throws.
            wrapper.CommitChanges();
            wrapper.ControlRootVisual = new UserControl();
            wrapper.CommitChanges();
        }
    }
}
