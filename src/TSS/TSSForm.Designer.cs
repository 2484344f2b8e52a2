namespace TSS
{
    partial class TSSForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TSSForm));
            this.lblModel = new System.Windows.Forms.Label();
            this.lblSerial = new System.Windows.Forms.Label();
            this.lblModelValue = new System.Windows.Forms.Label();
            this.lblSerialValue = new System.Windows.Forms.Label();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.mnuNotify = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.restoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panelPlugin = new System.Windows.Forms.Panel();
            this.panelBreadcrumbs = new System.Windows.Forms.Panel();
            this.timerBgCheck = new System.Windows.Forms.Timer(this.components);
            this.lblLastUpdate = new System.Windows.Forms.Label();
            this.lblLastUpdateValue = new System.Windows.Forms.Label();
            this.toolTipGeneral = new System.Windows.Forms.ToolTip(this.components);
            this.pboxSolvimexLogo = new System.Windows.Forms.PictureBox();
            this.tlpHeader = new System.Windows.Forms.TableLayoutPanel();
            this.lblOsName = new System.Windows.Forms.Label();
            this.lbllPartNum = new System.Windows.Forms.Label();
            this.lblOsVer = new System.Windows.Forms.Label();
            this.lblPartNumValue = new System.Windows.Forms.Label();
            this.lblOSServicePack = new System.Windows.Forms.Label();
            this.linkAccessAgreement = new System.Windows.Forms.LinkLabel();
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.pnlSolvimexLogo = new System.Windows.Forms.Panel();
            this.tlbBottom = new System.Windows.Forms.TableLayoutPanel();
            this.tlpPlugin = new System.Windows.Forms.TableLayoutPanel();
            this.tlpTabArea = new System.Windows.Forms.TableLayoutPanel();
            this.flpTabs = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlLastUpdate = new System.Windows.Forms.Panel();
            this.labelPluginHeading = new System.Windows.Forms.Label();
            this.mnuNotify.SuspendLayout();
            this.panelBreadcrumbs.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pboxSolvimexLogo)).BeginInit();
            this.tlpHeader.SuspendLayout();
            this.tlpMain.SuspendLayout();
            this.pnlSolvimexLogo.SuspendLayout();
            this.tlbBottom.SuspendLayout();
            this.tlpPlugin.SuspendLayout();
            this.tlpTabArea.SuspendLayout();
            this.pnlLastUpdate.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblModel
            // 
            resources.ApplyResources(this.lblModel, "lblModel");
            this.lblModel.BackColor = System.Drawing.Color.Transparent;
            this.lblModel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblModel.Name = "lblModel";
            // 
            // lblSerial
            // 
            resources.ApplyResources(this.lblSerial, "lblSerial");
            this.lblSerial.BackColor = System.Drawing.Color.Transparent;
            this.lblSerial.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblSerial.Name = "lblSerial";
            // 
            // lblModelValue
            // 
            resources.ApplyResources(this.lblModelValue, "lblModelValue");
            this.lblModelValue.BackColor = System.Drawing.Color.Transparent;
            this.lblModelValue.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblModelValue.Name = "lblModelValue";
            // 
            // lblSerialValue
            // 
            resources.ApplyResources(this.lblSerialValue, "lblSerialValue");
            this.lblSerialValue.BackColor = System.Drawing.Color.Transparent;
            this.lblSerialValue.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblSerialValue.Name = "lblSerialValue";
            // 
            // btnUpdate
            // 
            this.btnUpdate.BackColor = System.Drawing.Color.Transparent;
            this.btnUpdate.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
            this.btnUpdate.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(182)))), ((int)(((byte)(177)))), ((int)(((byte)(158)))));
            this.btnUpdate.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(223)))), ((int)(((byte)(213)))));
            resources.ApplyResources(this.btnUpdate, "btnUpdate");
            this.btnUpdate.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnUpdate.Image = global::TSS.Properties.Resources.DataTransmission;
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.mnuNotify;
            resources.ApplyResources(this.notifyIcon, "notifyIcon");
            this.notifyIcon.BalloonTipClosed += new System.EventHandler(this.BubbleMessageClosed);
            this.notifyIcon.BalloonTipClicked += new System.EventHandler(this.BubbleMessageClicked);
            this.notifyIcon.DoubleClick += new System.EventHandler(this.SysTrayRestore);
            this.notifyIcon.BalloonTipShown += new System.EventHandler(this.BubbleMessageShown);
            // 
            // mnuNotify
            // 
            this.mnuNotify.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.restoreToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.mnuNotify.Name = "notifyMenu";
            this.mnuNotify.ShowImageMargin = false;
            resources.ApplyResources(this.mnuNotify, "mnuNotify");
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // restoreToolStripMenuItem
            // 
            this.restoreToolStripMenuItem.Name = "restoreToolStripMenuItem";
            resources.ApplyResources(this.restoreToolStripMenuItem, "restoreToolStripMenuItem");
            this.restoreToolStripMenuItem.Click += new System.EventHandler(this.SysTrayRestore);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.SysTrayExit);
            // 
            // panelPlugin
            // 
            this.panelPlugin.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.panelPlugin, "panelPlugin");
            this.panelPlugin.Name = "panelPlugin";
            // 
            // panelBreadcrumbs
            // 
            this.panelBreadcrumbs.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(223)))), ((int)(((byte)(213)))));
            resources.ApplyResources(this.panelBreadcrumbs, "panelBreadcrumbs");
            this.panelBreadcrumbs.Controls.Add(this.labelPluginHeading);
            this.panelBreadcrumbs.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.panelBreadcrumbs.Name = "panelBreadcrumbs";
            // 
            // timerBgCheck
            // 
            this.timerBgCheck.Interval = 10000;
            this.timerBgCheck.Tick += new System.EventHandler(this.timerBgCheck_Tick);
            // 
            // lblLastUpdate
            // 
            resources.ApplyResources(this.lblLastUpdate, "lblLastUpdate");
            this.lblLastUpdate.BackColor = System.Drawing.Color.Transparent;
            this.lblLastUpdate.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblLastUpdate.Name = "lblLastUpdate";
            // 
            // lblLastUpdateValue
            // 
            resources.ApplyResources(this.lblLastUpdateValue, "lblLastUpdateValue");
            this.lblLastUpdateValue.BackColor = System.Drawing.Color.Transparent;
            this.lblLastUpdateValue.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblLastUpdateValue.Name = "lblLastUpdateValue";
            // 
            // pboxSolvimexLogo
            // 
            resources.ApplyResources(this.pboxSolvimexLogo, "pboxSolvimexLogo");
            this.pboxSolvimexLogo.BackColor = System.Drawing.Color.Black;
            this.pboxSolvimexLogo.Name = "pboxSolvimexLogo";
            this.pboxSolvimexLogo.TabStop = false;
            // 
            // tlpHeader
            // 
            this.tlpHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(182)))), ((int)(((byte)(177)))), ((int)(((byte)(158)))));
            resources.ApplyResources(this.tlpHeader, "tlpHeader");
            this.tlpHeader.Controls.Add(this.lblOsName, 3, 1);
            this.tlpHeader.Controls.Add(this.lbllPartNum, 0, 1);
            this.tlpHeader.Controls.Add(this.lblModelValue, 1, 0);
            this.tlpHeader.Controls.Add(this.lblOsVer, 2, 1);
            this.tlpHeader.Controls.Add(this.lblPartNumValue, 1, 1);
            this.tlpHeader.Controls.Add(this.lblSerial, 2, 0);
            this.tlpHeader.Controls.Add(this.lblSerialValue, 3, 0);
            this.tlpHeader.Controls.Add(this.lblOSServicePack, 3, 2);
            this.tlpHeader.Controls.Add(this.lblModel, 0, 0);
            this.tlpHeader.Name = "tlpHeader";
            // 
            // lblOsName
            // 
            resources.ApplyResources(this.lblOsName, "lblOsName");
            this.lblOsName.BackColor = System.Drawing.Color.Transparent;
            this.lblOsName.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblOsName.Name = "lblOsName";
            // 
            // lbllPartNum
            // 
            resources.ApplyResources(this.lbllPartNum, "lbllPartNum");
            this.lbllPartNum.BackColor = System.Drawing.Color.Transparent;
            this.lbllPartNum.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbllPartNum.Name = "lbllPartNum";
            // 
            // lblOsVer
            // 
            resources.ApplyResources(this.lblOsVer, "lblOsVer");
            this.lblOsVer.BackColor = System.Drawing.Color.Transparent;
            this.lblOsVer.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblOsVer.Name = "lblOsVer";
            // 
            // lblPartNumValue
            // 
            resources.ApplyResources(this.lblPartNumValue, "lblPartNumValue");
            this.lblPartNumValue.BackColor = System.Drawing.Color.Transparent;
            this.lblPartNumValue.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblPartNumValue.Name = "lblPartNumValue";
            // 
            // lblOSServicePack
            // 
            resources.ApplyResources(this.lblOSServicePack, "lblOSServicePack");
            this.lblOSServicePack.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblOSServicePack.Name = "lblOSServicePack";
            // 
            // linkAccessAgreement
            // 
            this.linkAccessAgreement.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.linkAccessAgreement.AutoEllipsis = true;
            resources.ApplyResources(this.linkAccessAgreement, "linkAccessAgreement");
            this.linkAccessAgreement.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.linkAccessAgreement.Name = "linkAccessAgreement";
            this.linkAccessAgreement.TabStop = true;
            this.linkAccessAgreement.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkAccessAgreement_LinkClicked);
            // 
            // tlpMain
            // 
            resources.ApplyResources(this.tlpMain, "tlpMain");
            this.tlpMain.Controls.Add(this.pnlSolvimexLogo, 0, 0);
            this.tlpMain.Controls.Add(this.tlpHeader, 0, 1);
            this.tlpMain.Controls.Add(this.tlbBottom, 0, 2);
            this.tlpMain.Name = "tlpMain";
            // 
            // pnlSolvimexLogo
            // 
            this.pnlSolvimexLogo.BackColor = System.Drawing.Color.Black;
            this.pnlSolvimexLogo.Controls.Add(this.pboxSolvimexLogo);
            resources.ApplyResources(this.pnlSolvimexLogo, "pnlSolvimexLogo");
            this.pnlSolvimexLogo.Name = "pnlSolvimexLogo";
            // 
            // tlbBottom
            // 
            resources.ApplyResources(this.tlbBottom, "tlbBottom");
            this.tlbBottom.Controls.Add(this.tlpPlugin, 1, 0);
            this.tlbBottom.Controls.Add(this.tlpTabArea, 0, 0);
            this.tlbBottom.Name = "tlbBottom";
            // 
            // tlpPlugin
            // 
            resources.ApplyResources(this.tlpPlugin, "tlpPlugin");
            this.tlpPlugin.Controls.Add(this.panelBreadcrumbs, 0, 0);
            this.tlpPlugin.Controls.Add(this.panelPlugin, 0, 1);
            this.tlpPlugin.Name = "tlpPlugin";
            // 
            // tlpTabArea
            // 
            resources.ApplyResources(this.tlpTabArea, "tlpTabArea");
            this.tlpTabArea.Controls.Add(this.flpTabs, 0, 0);
            this.tlpTabArea.Controls.Add(this.btnUpdate, 0, 1);
            this.tlpTabArea.Controls.Add(this.pnlLastUpdate, 0, 2);
            this.tlpTabArea.Controls.Add(this.linkAccessAgreement, 0, 3);
            this.tlpTabArea.Name = "tlpTabArea";
            // 
            // flpTabs
            // 
            resources.ApplyResources(this.flpTabs, "flpTabs");
            this.flpTabs.Name = "flpTabs";
            // 
            // pnlLastUpdate
            // 
            resources.ApplyResources(this.pnlLastUpdate, "pnlLastUpdate");
            this.pnlLastUpdate.Controls.Add(this.lblLastUpdate);
            this.pnlLastUpdate.Controls.Add(this.lblLastUpdateValue);
            this.pnlLastUpdate.Name = "pnlLastUpdate";
            // 
            // labelPluginHeading
            // 
            resources.ApplyResources(this.labelPluginHeading, "labelPluginHeading");
            this.labelPluginHeading.Name = "labelPluginHeading";
            // 
            // TSSForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.tlpMain);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Name = "TSSForm";
            this.Load += new System.EventHandler(this.TSSForm_Load);
            this.Shown += new System.EventHandler(this.TSSForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TSSForm_FormClosing);
            this.mnuNotify.ResumeLayout(false);
            this.panelBreadcrumbs.ResumeLayout(false);
            this.panelBreadcrumbs.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pboxSolvimexLogo)).EndInit();
            this.tlpHeader.ResumeLayout(false);
            this.tlpHeader.PerformLayout();
            this.tlpMain.ResumeLayout(false);
            this.pnlSolvimexLogo.ResumeLayout(false);
            this.tlbBottom.ResumeLayout(false);
            this.tlpPlugin.ResumeLayout(false);
            this.tlpTabArea.ResumeLayout(false);
            this.tlpTabArea.PerformLayout();
            this.pnlLastUpdate.ResumeLayout(false);
            this.pnlLastUpdate.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label lblModel;
        private System.Windows.Forms.Label lblSerial;
        private System.Windows.Forms.Label lblModelValue;
        private System.Windows.Forms.Label lblSerialValue;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.Panel panelPlugin;
        private System.Windows.Forms.ContextMenuStrip mnuNotify;
        private System.Windows.Forms.ToolStripMenuItem restoreToolStripMenuItem;
        private System.Windows.Forms.Panel panelBreadcrumbs;
        private System.Windows.Forms.Timer timerBgCheck;
        private System.Windows.Forms.Label lblLastUpdate;
        private System.Windows.Forms.Label lblLastUpdateValue;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolTip toolTipGeneral;
        private System.Windows.Forms.PictureBox pboxSolvimexLogo;
        private System.Windows.Forms.LinkLabel linkAccessAgreement;
        private System.Windows.Forms.Label lbllPartNum;
        private System.Windows.Forms.Label lblOsName;
        private System.Windows.Forms.Label lblOsVer;
        private System.Windows.Forms.Label lblPartNumValue;
        private System.Windows.Forms.TableLayoutPanel tlpHeader;
        private System.Windows.Forms.Label lblOSServicePack;
        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private System.Windows.Forms.Panel pnlSolvimexLogo;
        private System.Windows.Forms.TableLayoutPanel tlbBottom;
        private System.Windows.Forms.TableLayoutPanel tlpPlugin;
        private System.Windows.Forms.TableLayoutPanel tlpTabArea;
        private System.Windows.Forms.Panel pnlLastUpdate;
        private System.Windows.Forms.FlowLayoutPanel flpTabs;
        private System.Windows.Forms.Label labelPluginHeading;
    }
}
