// Stand-in for a vendor plugin of TSS. TSS loads it from Plugins\StandIn.dll as
// StandIn.StandInPlugin. It lists the update items of the server's update XML on its first page and
// shows the chosen item on its second; each critical item becomes a user message.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using PluginLib;

namespace StandIn
{
    public class StandInPlugin : Plugin
    {
        public const string DetailsPageName = "Details";
        private const string m_csTsuNamespace = "urn:solvimex:tsu";

        private IPluginContainer m_container;
        private PluginPage m_pageItems;
        private PluginPage m_pageDetails;
        private ListBox m_lbItems;
        private Label m_lblDetails;
        private List<string> m_lstCritical = new List<string>();
        private bool m_bStarted;
        private readonly Bitmap m_bmpTab = new Bitmap(16, 16);

        public override string Name { get { return "StandIn"; } }
        public override string Caption { get { return "Updates"; } }
        public override Bitmap TabImage { get { return m_bmpTab; } }
        public override uint DisplayOrder { get { return 1; } }

        public override uint Init(IPluginContainer container)
        {
            m_container = container;

            m_pageItems = new PluginPage { Caption = "Available updates", PageName = "Items" };
            m_lbItems = new ListBox { Name = "lbItems", Dock = DockStyle.Fill };
            Button btnDetails = new Button { Name = "btnDetails", Text = "Details", Dock = DockStyle.Bottom };
            btnDetails.Click += delegate { ShowDetails(); };
            m_pageItems.Controls.Add(m_lbItems);
            m_pageItems.Controls.Add(btnDetails);

            m_pageDetails = new PluginPage { Caption = "Update details", PageName = DetailsPageName };
            m_lblDetails = new Label { Name = "lblDetails", Dock = DockStyle.Fill };
            m_pageDetails.Controls.Add(m_lblDetails);
            return (uint)PluginReturnCode.SUCCESS;
        }

        public override PluginPage[] GetPluginPages()
        {
            return new PluginPage[] { m_pageItems, m_pageDetails };
        }

        public override uint Start()
        {
            m_bStarted = true;
            if (m_lbItems.Items.Count > 0)
            {
                m_container.PluginReady(this);
            }
            return (uint)PluginReturnCode.SUCCESS;
        }

        public override uint Stop()
        {
            m_bStarted = false;
            return (uint)PluginReturnCode.SUCCESS;
        }

        /// <summary>
        /// Reads the tsu:item elements of the update XML: their text is the item, critical="true"
        /// marks a critical one.
        /// </summary>
        public override uint ProcessServerData(string sServerData)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(sServerData);
            }
            catch (XmlException)
            {
                return (uint)PluginReturnCode.INVALID_SERVER_DATA;
            }

            XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
            nsManager.AddNamespace("tsu", m_csTsuNamespace);

            m_lbItems.Items.Clear();
            m_lstCritical.Clear();
            foreach (XmlElement item in xmlDoc.SelectNodes("//tsu:item", nsManager))
            {
                m_lbItems.Items.Add(item.InnerText);
                if (item.GetAttribute("critical") == "true")
                {
                    m_lstCritical.Add(item.InnerText);
                }
            }
            return (uint)PluginReturnCode.SUCCESS;
        }

        public override void Save() { }

        public override void CheckForCriticalItems()
        {
            foreach (string sItem in m_lstCritical)
            {
                m_container.ShowUserMessage(this, "Critical update", sItem, UserMessageFlags.IMMEDIATE, SeverityLevel.WARNING);
            }
        }

        public override void RefreshUI() { }

        public override void NotificationMessageClicked() { }

        public override uint GetActiveItemCount()
        {
            return m_bStarted ? (uint)m_lbItems.Items.Count : 0;
        }

        public override string ErrorCodeToString(uint nErrorCode)
        {
            switch ((PluginReturnCode)nErrorCode)
            {
                case PluginReturnCode.SUCCESS:             return "Success";
                case PluginReturnCode.INVALID_SERVER_DATA: return "The server data is not valid XML.";
                default:                                   return "Failure " + nErrorCode;
            }
        }

        private void ShowDetails()
        {
            m_lblDetails.Text = (m_lbItems.SelectedItem ?? "No update chosen.").ToString();
            m_container.SwitchPlugin(this, DetailsPageName);
        }
    }
}
