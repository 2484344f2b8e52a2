namespace TSS
{
    partial class PrivacyForm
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
            this.lblIntro = new System.Windows.Forms.Label();
            this.txtAgreement = new System.Windows.Forms.TextBox();
            this.btnRemind = new System.Windows.Forms.Button();
            this.nudRemindDays = new System.Windows.Forms.NumericUpDown();
            this.lblDays = new System.Windows.Forms.Label();
            this.btnAccept = new System.Windows.Forms.Button();
            this.btnDecline = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudRemindDays)).BeginInit();
            this.SuspendLayout();
            // 
            // lblIntro
            // 
            this.lblIntro.Location = new System.Drawing.Point(12, 9);
            this.lblIntro.Name = "lblIntro";
            this.lblIntro.Size = new System.Drawing.Size(496, 32);
            // 
            // txtAgreement
            // 
            this.txtAgreement.Location = new System.Drawing.Point(12, 44);
            this.txtAgreement.Multiline = true;
            this.txtAgreement.Name = "txtAgreement";
            this.txtAgreement.ReadOnly = true;
            this.txtAgreement.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtAgreement.Size = new System.Drawing.Size(496, 296);
            this.txtAgreement.TabIndex = 5;
            // 
            // btnRemind
            // 
            this.btnRemind.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.btnRemind.Location = new System.Drawing.Point(12, 352);
            this.btnRemind.Name = "btnRemind";
            this.btnRemind.Size = new System.Drawing.Size(110, 26);
            this.btnRemind.TabIndex = 3;
            // 
            // nudRemindDays
            // 
            this.nudRemindDays.Location = new System.Drawing.Point(128, 355);
            this.nudRemindDays.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.nudRemindDays.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudRemindDays.Name = "nudRemindDays";
            this.nudRemindDays.Size = new System.Drawing.Size(45, 20);
            this.nudRemindDays.TabIndex = 4;
            this.nudRemindDays.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lblDays
            // 
            this.lblDays.AutoSize = true;
            this.lblDays.Location = new System.Drawing.Point(179, 358);
            this.lblDays.Name = "lblDays";
            // 
            // btnAccept
            // 
            this.btnAccept.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnAccept.Location = new System.Drawing.Point(352, 352);
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.Size = new System.Drawing.Size(75, 26);
            this.btnAccept.TabIndex = 1;
            // 
            // btnDecline
            // 
            this.btnDecline.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnDecline.Location = new System.Drawing.Point(433, 352);
            this.btnDecline.Name = "btnDecline";
            this.btnDecline.Size = new System.Drawing.Size(75, 26);
            this.btnDecline.TabIndex = 2;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(433, 352);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 26);
            this.btnClose.TabIndex = 0;
            // 
            // PrivacyForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(520, 390);
            this.Controls.Add(this.lblIntro);
            this.Controls.Add(this.txtAgreement);
            this.Controls.Add(this.btnRemind);
            this.Controls.Add(this.nudRemindDays);
            this.Controls.Add(this.lblDays);
            this.Controls.Add(this.btnAccept);
            this.Controls.Add(this.btnDecline);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PrivacyForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ((System.ComponentModel.ISupportInitialize)(this.nudRemindDays)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblIntro;
        private System.Windows.Forms.TextBox txtAgreement;
        private System.Windows.Forms.Button btnRemind;
        private System.Windows.Forms.NumericUpDown nudRemindDays;
        private System.Windows.Forms.Label lblDays;
        private System.Windows.Forms.Button btnAccept;
        private System.Windows.Forms.Button btnDecline;
        private System.Windows.Forms.Button btnClose;
    }
}
