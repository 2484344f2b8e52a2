/*
 * Tests of how plugins are found, ordered and shown. Class names are derived from the plugin file
 * name, and the compare class sorts plugins by DisplayOrder. Pages are switched by a page's own
 * Details button, by the plugin's button and by the tray menu. OrderedPlugin is a minimal plugin
 * used only for the sort.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using PluginLib;
using Xunit;

namespace TSS.Tests
{
    public class PluginTests : TssFixture
    {
        [Fact]
        public void PluginsLoadByTheNamingRuleInDisplayOrder()
        {
            Accepted();
            Start(false);

            // The class name is the file name without extension, used as namespace and as class
            // prefix: StandIn.dll gives StandIn.StandInPlugin. Backslashes, forward slashes and
            // mixed paths all give the same result.
            Assert.Equal("StandIn.StandInPlugin", Call("CalcPluginClassName", BaseDir + @"\Plugins/StandIn.dll"));
            Assert.Equal("StandIn.StandInPlugin", Call("CalcPluginClassName", @"C:\TSS\Plugins\StandIn.dll"));
            Assert.Equal("StandIn", StandIn.Name);

            // The plugins are added in the order 3, 1, 2, and the sort puts them in ascending
            // DisplayOrder: 1, 2, 3.
            ArrayList plugins = new ArrayList { new OrderedPlugin(3), new OrderedPlugin(1), new OrderedPlugin(2) };
            plugins.Sort(new TSSForm.myPluginCompareClass());
            Assert.Equal(new uint[] { 1, 2, 3 }, Array.ConvertAll(plugins.ToArray(), p => ((Plugin)p).DisplayOrder));
        }

        [Fact]
        public void PagesSwitchByPluginButtonTrayMenuAndSwitchPlugin()
        {
            Accepted();
            Start(false);
            Label heading = (Label)Find("labelPluginHeading");

            // The first page's Details button asks the container for the second page.
            ((ListBox)Find("lbItems")).SelectedIndex = 1;
            ((Button)Find("btnDetails")).PerformClick();
            Assert.Equal("Updates (Update details)", heading.Text);
            Assert.Equal("Audio driver 6.0.1", Find("lblDetails").Text);

            ((Button)Find("StandIn")).PerformClick();
            Assert.Equal("Updates (Available updates)", heading.Text);

            ((Button)Find("btnDetails")).PerformClick();
            Form.Hide();
            ContextMenuStrip menu = Get<ContextMenuStrip>("mnuNotify");
            // The tray menu holds one item per plugin caption, then a separator, Restore and Exit.
            // The separator's null Text is mapped to an empty string for the compare.
            Assert.Equal(new[] { "Updates", "", "Restore", "Exit" }, Array.ConvertAll(ItemsOf(menu), i => i.Text ?? ""));
            menu.Items[0].PerformClick();
            Assert.True(Form.Visible);
            // The plugin's tray item shows the window on the plugin's first page, although the
            // Details page was open before the window was hidden.
            Assert.Equal("Updates (Available updates)", heading.Text);
        }

        /// <summary>
        /// The items are copied to an array so that Array.ConvertAll can map them to their texts.
        /// </summary>
        private static ToolStripItem[] ItemsOf(ContextMenuStrip menu)
        {
            ToolStripItem[] items = new ToolStripItem[menu.Items.Count];
            menu.Items.CopyTo(items, 0);
            return items;
        }

        /// <summary>
        /// Apart from Name, Caption and DisplayOrder, every member returns zero, an empty value or
        /// nothing.
        /// </summary>
        private class OrderedPlugin : Plugin
        {
            private readonly uint m_nOrder;
            public OrderedPlugin(uint nOrder) { m_nOrder = nOrder; }
            public override string Name { get { return "P" + m_nOrder; } }
            public override string Caption { get { return Name; } }
            public override Bitmap TabImage { get { return null; } }
            public override uint DisplayOrder { get { return m_nOrder; } }
            public override uint Init(IPluginContainer container) { return 0; }
            public override PluginPage[] GetPluginPages() { return new PluginPage[0]; }
            public override uint Start() { return 0; }
            public override uint Stop() { return 0; }
            public override uint ProcessServerData(string sServerData) { return 0; }
            public override void Save() { }
            public override void CheckForCriticalItems() { }
            public override void RefreshUI() { }
            public override void NotificationMessageClicked() { }
            public override uint GetActiveItemCount() { return 0; }
            public override string ErrorCodeToString(uint nErrorCode) { return ""; }
        }
    }
}
