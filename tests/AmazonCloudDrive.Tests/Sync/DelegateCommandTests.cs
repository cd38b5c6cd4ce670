using Amazon.CloudDrive.UI.Commands;
using Xunit;

namespace AmazonCloudDrive.Tests.Sync
{
    // The command the view models build from lambdas: without a run check it can always run;
    // with one, the check decides, and Execute hands the parameter on.
    public class DelegateCommandTests
    {
        [Fact]
        public void RunsWithOrWithoutARunCheck()
        {
            object received = null;
            var always = new DelegateCommand(p => received = p);
            var never = new DelegateCommand(_ => { }, _ => false);

            always.Execute("folder");

            Assert.True(always.CanExecute(null));
            Assert.False(never.CanExecute(null));
            Assert.Equal("folder", received);
        }
    }
}
