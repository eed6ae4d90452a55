using System.Windows.Forms;
using Xunit;

namespace Tests.Build
{
    public class StartTests
    {
        [Fact]
        public void MainWindowIsAnMdiContainerWithMenu()
        {
            using (var frm = new ZalveRix.GUI.frmMain())
            {
                Assert.True(frm.IsMdiContainer);
                Assert.NotNull(frm.MainMenuStrip);
            }
        }
    }
}
