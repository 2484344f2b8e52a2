using System.Windows.Forms;
using Xunit;

namespace TSS.Tests
{
    public class StartTests : TssFixture
    {
        [Fact]
        public void VisibleStartShowsTheMachineAndThePlugin()
        {
            Accepted();
            Start(false);

            Assert.True(Form.Visible);
            Assert.Equal("Solvimex Satera T40", Find("lblModelValue").Text);
            Assert.Equal("7C123456H", Find("lblSerialValue").Text);
            Assert.Equal("PST4A-01U00F", Find("lblPartNumValue").Text);
            Assert.EndsWith(" 2.4.0", Form.Text);
            Assert.Equal("Updates", Find("StandIn").Text);
            Assert.Equal("Updates (Available updates)", Find("labelPluginHeading").Text);
            Assert.Equal(3, ((ListBox)Find("lbItems")).Items.Count);
        }
    }
}
