namespace ExCtrls
{
    partial class MenuPanelPage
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MenuPanelPage));
            this.rbtnMenu1 = new ExCtrls.RoundButton();
            this.rbtnMenu2 = new ExCtrls.RoundButton();
            this.rbtnMenu3 = new ExCtrls.RoundButton();
            this.rbtnMenu4 = new ExCtrls.RoundButton();
            this.rbtnMenu5 = new ExCtrls.RoundButton();
            this.rbtnMenu6 = new ExCtrls.RoundButton();
            this.rbtnMenu7 = new ExCtrls.RoundButton();
            this.pnlSetting = new System.Windows.Forms.Panel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.rbtnMenu8 = new ExCtrls.RoundButton();
            this.rbtnMenu9 = new ExCtrls.RoundButton();
            this.SuspendLayout();
            // 
            // rbtnMenu1
            // 
            this.rbtnMenu1.BackColor = System.Drawing.Color.LightSalmon;
            this.rbtnMenu1.DisableBackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.rbtnMenu1, "rbtnMenu1");
            this.rbtnMenu1.Name = "rbtnMenu1";
            this.rbtnMenu1.Round = 26;
            this.rbtnMenu1.Tag = "0";
            this.rbtnMenu1.UseVisualStyleBackColor = false;
            this.rbtnMenu1.Click += new System.EventHandler(this.rbtnMenu_Click);
            // 
            // rbtnMenu2
            // 
            this.rbtnMenu2.BackColor = System.Drawing.Color.PaleGreen;
            this.rbtnMenu2.DisableBackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.rbtnMenu2, "rbtnMenu2");
            this.rbtnMenu2.Name = "rbtnMenu2";
            this.rbtnMenu2.Round = 26;
            this.rbtnMenu2.Tag = "1";
            this.rbtnMenu2.UseVisualStyleBackColor = false;
            this.rbtnMenu2.Click += new System.EventHandler(this.rbtnMenu_Click);
            // 
            // rbtnMenu3
            // 
            this.rbtnMenu3.BackColor = System.Drawing.Color.LightGreen;
            this.rbtnMenu3.DisableBackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.rbtnMenu3, "rbtnMenu3");
            this.rbtnMenu3.Name = "rbtnMenu3";
            this.rbtnMenu3.Round = 26;
            this.rbtnMenu3.Tag = "2";
            this.rbtnMenu3.UseVisualStyleBackColor = false;
            this.rbtnMenu3.Click += new System.EventHandler(this.rbtnMenu_Click);
            // 
            // rbtnMenu4
            // 
            this.rbtnMenu4.BackColor = System.Drawing.SystemColors.Control;
            this.rbtnMenu4.DisableBackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.rbtnMenu4, "rbtnMenu4");
            this.rbtnMenu4.Name = "rbtnMenu4";
            this.rbtnMenu4.Round = 26;
            this.rbtnMenu4.Tag = "3";
            this.rbtnMenu4.UseVisualStyleBackColor = false;
            this.rbtnMenu4.Click += new System.EventHandler(this.rbtnMenu_Click);
            // 
            // rbtnMenu5
            // 
            this.rbtnMenu5.BackColor = System.Drawing.SystemColors.Control;
            this.rbtnMenu5.DisableBackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.rbtnMenu5, "rbtnMenu5");
            this.rbtnMenu5.Name = "rbtnMenu5";
            this.rbtnMenu5.Round = 26;
            this.rbtnMenu5.Tag = "4";
            this.rbtnMenu5.UseVisualStyleBackColor = false;
            this.rbtnMenu5.Click += new System.EventHandler(this.rbtnMenu_Click);
            // 
            // rbtnMenu6
            // 
            this.rbtnMenu6.BackColor = System.Drawing.SystemColors.Control;
            this.rbtnMenu6.DisableBackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.rbtnMenu6, "rbtnMenu6");
            this.rbtnMenu6.Name = "rbtnMenu6";
            this.rbtnMenu6.Round = 26;
            this.rbtnMenu6.Tag = "5";
            this.rbtnMenu6.UseVisualStyleBackColor = false;
            this.rbtnMenu6.Click += new System.EventHandler(this.rbtnMenu_Click);
            // 
            // rbtnMenu7
            // 
            this.rbtnMenu7.BackColor = System.Drawing.SystemColors.Control;
            this.rbtnMenu7.DisableBackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.rbtnMenu7, "rbtnMenu7");
            this.rbtnMenu7.Name = "rbtnMenu7";
            this.rbtnMenu7.Round = 26;
            this.rbtnMenu7.Tag = "6";
            this.rbtnMenu7.UseVisualStyleBackColor = false;
            this.rbtnMenu7.Click += new System.EventHandler(this.rbtnMenu_Click);
            // 
            // pnlSetting
            // 
            resources.ApplyResources(this.pnlSetting, "pnlSetting");
            this.pnlSetting.Name = "pnlSetting";
            // 
            // toolTip1
            // 
            this.toolTip1.IsBalloon = true;
            // 
            // rbtnMenu8
            // 
            this.rbtnMenu8.BackColor = System.Drawing.SystemColors.Control;
            this.rbtnMenu8.DisableBackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.rbtnMenu8, "rbtnMenu8");
            this.rbtnMenu8.Name = "rbtnMenu8";
            this.rbtnMenu8.Round = 26;
            this.rbtnMenu8.Tag = "7";
            this.rbtnMenu8.UseVisualStyleBackColor = false;
            this.rbtnMenu8.Click += new System.EventHandler(this.rbtnMenu_Click);
            // 
            // rbtnMenu9
            // 
            this.rbtnMenu9.BackColor = System.Drawing.SystemColors.Control;
            this.rbtnMenu9.DisableBackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.rbtnMenu9, "rbtnMenu9");
            this.rbtnMenu9.Name = "rbtnMenu9";
            this.rbtnMenu9.Round = 26;
            this.rbtnMenu9.Tag = "8";
            this.rbtnMenu9.UseVisualStyleBackColor = false;
            this.rbtnMenu9.Click += new System.EventHandler(this.rbtnMenu_Click);
            // 
            // MenuPanelPage
            // 
            this.Controls.Add(this.pnlSetting);
            this.Controls.Add(this.rbtnMenu9);
            this.Controls.Add(this.rbtnMenu8);
            this.Controls.Add(this.rbtnMenu7);
            this.Controls.Add(this.rbtnMenu6);
            this.Controls.Add(this.rbtnMenu5);
            this.Controls.Add(this.rbtnMenu4);
            this.Controls.Add(this.rbtnMenu3);
            this.Controls.Add(this.rbtnMenu2);
            this.Controls.Add(this.rbtnMenu1);
            this.Name = "MenuPanelPage";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
        }

        public ExCtrls.RoundButton rbtnMenu1;
        public ExCtrls.RoundButton rbtnMenu2;
        public ExCtrls.RoundButton rbtnMenu3;
        public ExCtrls.RoundButton rbtnMenu4;
        public ExCtrls.RoundButton rbtnMenu5;
        public ExCtrls.RoundButton rbtnMenu6;
        public ExCtrls.RoundButton rbtnMenu7;
        public System.Windows.Forms.Panel pnlSetting;
        private System.Windows.Forms.ToolTip toolTip1;
        public ExCtrls.RoundButton rbtnMenu8;
        public ExCtrls.RoundButton rbtnMenu9;
    }
}
