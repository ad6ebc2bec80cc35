/*
 * Checks that SR.GetString fills the Project_UpgradeImport message with both file-name arguments
 * it is given.
 */
using Microsoft.VisualStudio.Silverlight;
using Xunit;

namespace Tests
{
    public class ResourceTests
    {
        [Fact]
        public void FormattedMessageCarriesItsArguments()
        {
            string text = SR.GetString(SR.Project_UpgradeImport, "old.targets", "new.targets");
            Assert.Contains("old.targets", text);
            Assert.Contains("new.targets", text);
        }
    }
}
