/*
 * Wizard page where the operator picks a port and starts the connection, with two radio buttons
 * each paired with a drop-down list. Show fills both lists from Kpcm2.ComD2 and Kpcm2.ComM2,
 * selects the port stored in Kpcm2.D2 or Kpcm2.M2, and lays the page out by mode. In user mode
 * only the D2 list shows and the D2 unit is forced. NextBtnClick reads the checked radio button's
 * selection, so Show must have run first; it then writes the port back to the matching Com object
 * and opens it.
 */
#pragma warning disable 1591

namespace OMRON
{
    public class ConnectPage : ExCtrls.WizardControl
    {
        private System.Windows.Forms.Label lblComment;
        private System.Windows.Forms.RadioButton rbD2;
        private System.Windows.Forms.RadioButton rbM2;
        private System.Windows.Forms.ComboBox cmbD2;
        private System.Windows.Forms.ComboBox cmbM2;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Holds the designer position of cmbD2, so the user-mode offset in Show is applied from
        /// this fixed origin and does not add 20 more on each call.
        /// </summary>
        int m_nCmbD2LocationTop;

        public ConnectPage()
        {
            InitializeComponent();
            // The designer leaves both lists disabled; checking rbD2 here raises
            // rbD2_CheckedChanged, which enables cmbD2, while cmbM2 stays disabled.
            rbD2.Checked = true;
            rbM2.Checked = false;
            m_nCmbD2LocationTop = cmbD2.Top;
            return;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblComment = new System.Windows.Forms.Label();
            this.rbD2 = new System.Windows.Forms.RadioButton();
            this.rbM2 = new System.Windows.Forms.RadioButton();
            this.cmbD2 = new System.Windows.Forms.ComboBox();
            this.cmbM2 = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.Location = new System.Drawing.Point(249, 68);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(133, 12);
            this.lblComment.TabIndex = 0;
            this.lblComment.Text = "接続先を選択してください。";
            // 
            // rbD2
            // 
            this.rbD2.AutoSize = true;
            this.rbD2.Location = new System.Drawing.Point(198, 110);
            this.rbD2.Name = "rbD2";
            this.rbD2.Size = new System.Drawing.Size(81, 16);
            this.rbD2.TabIndex = 1;
            this.rbD2.TabStop = true;
            this.rbD2.Text = "表示ユニット";
            this.rbD2.UseVisualStyleBackColor = true;
            this.rbD2.CheckedChanged += new System.EventHandler(this.rbD2_CheckedChanged);
            // 
            // rbM2
            // 
            this.rbM2.AutoSize = true;
            this.rbM2.Location = new System.Drawing.Point(198, 206);
            this.rbM2.Name = "rbM2";
            this.rbM2.Size = new System.Drawing.Size(81, 16);
            this.rbM2.TabIndex = 2;
            this.rbM2.TabStop = true;
            this.rbM2.Text = "計測ユニット";
            this.rbM2.UseVisualStyleBackColor = true;
            this.rbM2.CheckedChanged += new System.EventHandler(this.rbM2_CheckedChanged);
            // 
            // cmbD2
            // 
            this.cmbD2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbD2.Enabled = false;
            this.cmbD2.FormattingEnabled = true;
            this.cmbD2.Location = new System.Drawing.Point(216, 146);
            this.cmbD2.Name = "cmbD2";
            this.cmbD2.Size = new System.Drawing.Size(200, 20);
            this.cmbD2.Sorted = true;
            this.cmbD2.TabIndex = 3;
            this.cmbD2.DropDown += new System.EventHandler(this.cmbMD2_DropDown);
            // 
            // cmbM2
            // 
            this.cmbM2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbM2.Enabled = false;
            this.cmbM2.FormattingEnabled = true;
            this.cmbM2.Location = new System.Drawing.Point(216, 242);
            this.cmbM2.Name = "cmbM2";
            this.cmbM2.Size = new System.Drawing.Size(200, 20);
            this.cmbM2.Sorted = true;
            this.cmbM2.TabIndex = 3;
            this.cmbM2.DropDown += new System.EventHandler(this.cmbMD2_DropDown);
            // 
            // ConnectPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.cmbM2);
            this.Controls.Add(this.cmbD2);
            this.Controls.Add(this.rbM2);
            this.Controls.Add(this.rbD2);
            this.Controls.Add(this.lblComment);
            this.Name = "ConnectPage";
            this.Size = new System.Drawing.Size(632, 386);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Yields null when Data is not a Kpcm2Data, and every member that reads Kpcm2 would then
        /// throw.
        /// </summary>
        Kpcm2Data Kpcm2 { get { return Data as Kpcm2Data; } }

        public override bool IsDisplay(int no)
        {
            // The page answers to ConnectSelect only.
            if (no != (int)EDispNo.ConnectSelect) { return false; }

            return true;
        }

        public override void Show(int no)
        {
            System.Collections.ArrayList alCom = null;

            alCom = new System.Collections.ArrayList();
            Kpcm2.ComD2.GetComDeviceList(ref alCom);
            cmbD2.DataSource = alCom;
            cmbD2.DisplayMember = "Display";
            if (alCom.Count > 0)
            {
                cmbD2.ValueMember = "Value";
            }

            // In user mode cmbM2 is not refilled, so it keeps whatever it was given before and
            // stays hidden.
            if (Kpcm2.Mode == EMode.Maintenance)
            {
                // The M2 box gets a list of its own, so the D2 box keeps the D2 ports.
                alCom = new System.Collections.ArrayList();
                Kpcm2.ComM2.GetComDeviceList(ref alCom);
                cmbM2.DataSource = alCom;
                cmbM2.DisplayMember = "Display";
                if (alCom.Count > 0)
                {
                    cmbM2.ValueMember = "Value";
                }
            }

            // The boxes start at the port used last (read from the settings file), else at the
            // first entry.
            int IndexD2 = IndexOfPort(cmbD2, Kpcm2.D2.PortName);
            // A stored port missing from the list falls back to index 0. For example, if the list
            // holds only the ports after the saved one, the first entry is shown.
            if (IndexD2 == -1) { IndexD2 = 0; }
            // Setting SelectedIndex to 0 on an empty list throws, so selection is skipped when no
            // ports were found.
            if (cmbD2.Items.Count > 0)
            {
                cmbD2.SelectedIndex = IndexD2;
            }

            int IndexM2 = IndexOfPort(cmbM2, Kpcm2.M2.PortName);
            if (IndexM2 == -1) { IndexM2 = 0; }
            if (cmbM2.Items.Count > 0)
            {
                cmbM2.SelectedIndex = IndexM2;
            }

            // With the radio buttons hidden, rbD2 is checked and SelectUnit is set to D2, so
            // NextBtnClick always takes the D2 branch.
            if (Kpcm2.Mode == EMode.User)
            {
                cmbM2.Visible = false;
                rbD2.Visible = false;
                rbM2.Visible = false;
                rbD2.Checked = true;
                Kpcm2.SelectUnit = EUnitType.D2;
                lblComment.Text = ResMng.Resource.GetString("USR_Connect_Comment");
            }
            else
            {
                cmbM2.Visible = true;
                rbD2.Visible = true;
                rbM2.Visible = true;
                lblComment.Text = ResMng.Resource.GetString("MNT_Connect_Comment");
            }
            rbD2.Text = ResMng.Resource.GetString("CMN_D2_UnitName");
            rbM2.Text = ResMng.Resource.GetString("CMN_M2_UnitName");

            if (Kpcm2.Mode == EMode.User)
            {
                cmbD2.Top = m_nCmbD2LocationTop + 20;
                // Puts the label's bottom edge at y=120 in user mode and at y=80 otherwise. With a
                // height of 12, Top becomes 108 or 68.
                lblComment.Top = 120 - lblComment.Height;
            }
            else
            {
                lblComment.Top = 80 - lblComment.Height;
            }

            // Centres the label but never lets it start right of rbD2. With width 632 and label
            // 133, the centre is (632-133)/2=249, but rbD2.Left is 198, so Left becomes 198. The
            // radio buttons' position still applies in user mode, when they are hidden.
            int nLabelLeft = (this.Width - lblComment.Width) / 2;
            lblComment.Left = (rbD2.Left > nLabelLeft) ? nLabelLeft : rbD2.Left;
            base.Show(no);
        }

        public override string TitleText
        {
            get
            {
                return ResMng.Resource.GetString("CMN_Connect_Title");
            }
        }

        public override string PrevBtnText
        {
            get
            {
                return ResMng.Resource.GetString("CMN_Connect_BtnPrev");
            }
        }

        public override string NextBtnText
        {
            get
            {
                return ResMng.Resource.GetString("CMN_Connect_BtnNext");
            }
        }

        public override void PrevBtnClick()
        {
            // Goes back to the menu that matches the current mode.
            if (Kpcm2.Mode == EMode.User)
            {
                OnNotify(this, ENotifyType.DisplayChange, EDispNo.UserMenu);
            }
            else
            {
                OnNotify(this, ENotifyType.DisplayChange, EDispNo.MainteMenu);
            }
        }

        public override void NextBtnClick()
        {
            if (rbM2.Checked)
            {
                // With no port selected, a warning is shown and the page stays put.
                if (cmbM2.SelectedItem == null)
                {
                    ResMng.ShowMsg(EMsgType.Warning, ResMng.Resource.GetString("MSG_SelectPortError"));
                    return;
                }
                Kpcm2.SelectUnit = EUnitType.M2;
                // SelectUnit and PortName are set before Open, and the form is disabled before
                // ConnectStart is sent, so no input arrives while connecting.
                Kpcm2.ComM2.PortName = (cmbM2.SelectedItem as ItemData).Value;

                FindForm().Enabled = false;
                OnNotify(this, ENotifyType.NotifyCommand, ENotifyCommand.ConnectStart);
                Kpcm2.ComM2.Open();
            }
            else
            {
                if (cmbD2.SelectedItem == null)
                {
                    ResMng.ShowMsg(EMsgType.Warning, ResMng.Resource.GetString("MSG_SelectPortError"));
                    return;
                }
                Kpcm2.SelectUnit = EUnitType.D2;
                Kpcm2.ComD2.PortName = (cmbD2.SelectedItem as ItemData).Value;

                FindForm().Enabled = false;
                OnNotify(this, ENotifyType.NotifyCommand, ENotifyCommand.ConnectStart);
                Kpcm2.ComD2.Open();
            }
        }

        /// <summary>
        /// ポート名が一致する項目の位置（なければ -1）
        /// </summary>
        private static int IndexOfPort(System.Windows.Forms.ComboBox cmb, string port)
        {
            // Linear scan with case-sensitive string equality; the first match wins when ports
            // repeat. Every item must be an ItemData, or the null from the as cast throws.
            for (int i = 0; i < cmb.Items.Count; i++)
            {
                if ((cmb.Items[i] as ItemData).Value == port)
                {
                    return i;
                }
            }
            return -1;
        }

        private void rbD2_CheckedChanged(object sender, System.EventArgs e)
        {
            // Radio buttons on the same parent are mutually exclusive, so at most one list is
            // enabled at a time.
            if (rbD2.Checked)
            {
                cmbD2.Enabled = true;
            }
            else
            {
                cmbD2.Enabled = false;
            }
        }

        private void rbM2_CheckedChanged(object sender, System.EventArgs e)
        {
            if (rbM2.Checked)
            {
                cmbM2.Enabled = true;
            }
            else
            {
                cmbM2.Enabled = false;
            }
        }

        /// <summary>
        /// Shared by both lists. It widens the drop-down to fit the longest Display text, plus the
        /// scroll bar width when items exceed MaxDropDownItems. Because it starts from the current
        /// DropDownWidth, it never shrinks. For example, a width of 200, text measuring 230 and a
        /// 17-pixel scroll bar give 247.
        /// </summary>
        private void cmbMD2_DropDown(object sender, System.EventArgs e)
        {
            System.Windows.Forms.ComboBox cmb = (System.Windows.Forms.ComboBox)sender;
            System.Drawing.Graphics gra = cmb.CreateGraphics();
            System.Drawing.Font font = cmb.Font;

            //ドロップダウンリストの幅
            int dropDownWidth = cmb.DropDownWidth;

            //ドロップダウンリストの幅に対するスクロールバーのサイズ
            int vertScrollBarWidth = (cmb.Items.Count > cmb.MaxDropDownItems)
                ? System.Windows.Forms.SystemInformation.VerticalScrollBarWidth
                : 0;

            //項目の文字列の幅の最大値を調べる
            int newWidth;
            for (int i = 0; i < cmb.Items.Count; i++)
            {
                // The direct cast throws InvalidCastException if an item is not an ItemData.
                string txt = ((ItemData)cmb.Items[i]).Display;
                System.Drawing.SizeF size = gra.MeasureString(txt, font);
                newWidth = (int)size.Width + vertScrollBarWidth;
                if (dropDownWidth < newWidth)
                {
                    dropDownWidth = newWidth;
                }
            }
            cmb.DropDownWidth = dropDownWidth;
            gra.Dispose();
        }
    }
}

#pragma warning restore 1591
