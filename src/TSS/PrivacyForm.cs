using System;
using System.Windows.Forms;

namespace TSS
{
    /// <summary>
    /// Shows the access agreement. Accept gives Yes, Decline gives No, "Remind me later" gives
    /// Retry with RemindMeDays, and Close or the window's close box gives Cancel.
    /// </summary>
    public partial class PrivacyForm : Form
    {
        /// <summary>
        /// Days chosen for "remind me later", 1 to 30.
        /// </summary>
        public int RemindMeDays { get { return (int)nudRemindDays.Value; } }

        public PrivacyForm(bool bAccepted, string sRegion, bool bOOBEActivated)
        {
            InitializeComponent();

            // A regional text such as AccessAgreementText_EU replaces the default text when the
            // resources hold one for the region.
            string sText = null;
            if (!String.IsNullOrEmpty(sRegion))
            {
                sText = TSS.Properties.Resources.ResourceManager.GetString("AccessAgreementText_" + sRegion, TSS.Properties.Resources.Culture);
            }
            txtAgreement.Text = sText ?? TSS.Properties.Resources.AccessAgreementText;

            this.Text = bOOBEActivated ? TSS.Properties.Resources.PrivacyForm_Title_OE : TSS.Properties.Resources.PrivacyForm_Title;
            lblIntro.Text = bOOBEActivated ? TSS.Properties.Resources.PrivacyForm_Intro_OE : TSS.Properties.Resources.PrivacyForm_Intro;
            btnAccept.Text = TSS.Properties.Resources.PrivacyForm_Accept;
            btnDecline.Text = TSS.Properties.Resources.PrivacyForm_Decline;
            btnRemind.Text = TSS.Properties.Resources.PrivacyForm_RemindMe;
            lblDays.Text = TSS.Properties.Resources.PrivacyForm_Days;
            btnClose.Text = TSS.Properties.Resources.PrivacyForm_Close;

            // Once accepted, the agreement can only be withdrawn (Decline) or left as it is (Close).
            btnAccept.Visible = !bAccepted;
            btnRemind.Visible = !bAccepted;
            nudRemindDays.Visible = !bAccepted;
            lblDays.Visible = !bAccepted;
            btnClose.Visible = bAccepted;
            if (bAccepted)
            {
                btnDecline.Location = btnAccept.Location;
                this.CancelButton = btnClose;
            }
        }
    }
}
