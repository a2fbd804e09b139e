using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ExCtrls
{
	/// <summary>
	/// MenuPage の概略の説明です。
	/// </summary>
	public class MenuPage : ExCtrls.WizardControl
	{
        public System.Windows.Forms.Button btnMenu5;
        public System.Windows.Forms.Button btnMenu4;
        public System.Windows.Forms.Button btnMenu3;
        public System.Windows.Forms.Button btnMenu2;
        public System.Windows.Forms.Button btnMenu1;
        public Button btnMenu6;
		private Panel panel1;
        public Label lblExplanation;
        private ToolTip toolTip1;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;
        MenuInfoList m_Infos;
        Button[] m_Buttons;

		public MenuPage()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
            // Array order must match each button's Tag ("0" to "5"), because the click handler
            // turns the Tag into an index into m_Infos and the same index selects the caption
            // here.
            m_Buttons = new Button[] { btnMenu1, btnMenu2, btnMenu3, btnMenu4, btnMenu5, btnMenu6 };
            m_Infos = new MenuInfoList();

		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region コンポーネント デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.btnMenu1 = new System.Windows.Forms.Button();
            this.btnMenu2 = new System.Windows.Forms.Button();
            this.btnMenu3 = new System.Windows.Forms.Button();
            this.btnMenu4 = new System.Windows.Forms.Button();
            this.btnMenu5 = new System.Windows.Forms.Button();
            this.btnMenu6 = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblExplanation = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnMenu1
            // 
            this.btnMenu1.Location = new System.Drawing.Point(35, 30);
            this.btnMenu1.Name = "btnMenu1";
            this.btnMenu1.Size = new System.Drawing.Size(200, 40);
            this.btnMenu1.TabIndex = 0;
            this.btnMenu1.Tag = "0";
            this.btnMenu1.Click += new System.EventHandler(this.btnMenu_Click);
            // 
            // btnMenu2
            // 
            this.btnMenu2.Location = new System.Drawing.Point(35, 85);
            this.btnMenu2.Name = "btnMenu2";
            this.btnMenu2.Size = new System.Drawing.Size(200, 40);
            this.btnMenu2.TabIndex = 1;
            this.btnMenu2.Tag = "1";
            this.btnMenu2.UseVisualStyleBackColor = true;
            this.btnMenu2.Click += new System.EventHandler(this.btnMenu_Click);
            // 
            // btnMenu3
            // 
            this.btnMenu3.Location = new System.Drawing.Point(35, 140);
            this.btnMenu3.Name = "btnMenu3";
            this.btnMenu3.Size = new System.Drawing.Size(200, 40);
            this.btnMenu3.TabIndex = 2;
            this.btnMenu3.Tag = "2";
            this.btnMenu3.UseVisualStyleBackColor = true;
            this.btnMenu3.Click += new System.EventHandler(this.btnMenu_Click);
            // 
            // btnMenu4
            // 
            this.btnMenu4.Location = new System.Drawing.Point(35, 195);
            this.btnMenu4.Name = "btnMenu4";
            this.btnMenu4.Size = new System.Drawing.Size(200, 40);
            this.btnMenu4.TabIndex = 3;
            this.btnMenu4.Tag = "3";
            this.btnMenu4.UseVisualStyleBackColor = true;
            this.btnMenu4.Click += new System.EventHandler(this.btnMenu_Click);
            // 
            // btnMenu5
            // 
            this.btnMenu5.Location = new System.Drawing.Point(35, 250);
            this.btnMenu5.Name = "btnMenu5";
            this.btnMenu5.Size = new System.Drawing.Size(200, 40);
            this.btnMenu5.TabIndex = 4;
            this.btnMenu5.Tag = "4";
            this.btnMenu5.UseVisualStyleBackColor = true;
            this.btnMenu5.Click += new System.EventHandler(this.btnMenu_Click);
            // 
            // btnMenu6
            // 
            this.btnMenu6.Location = new System.Drawing.Point(35, 305);
            this.btnMenu6.Name = "btnMenu6";
            this.btnMenu6.Size = new System.Drawing.Size(200, 40);
            this.btnMenu6.TabIndex = 5;
            this.btnMenu6.Tag = "5";
            this.btnMenu6.UseVisualStyleBackColor = true;
            this.btnMenu6.Click += new System.EventHandler(this.btnMenu_Click);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.lblExplanation);
            this.panel1.Location = new System.Drawing.Point(262, 30);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(340, 320);
            this.panel1.TabIndex = 8;
            // 
            // lblExplanation
            // 
            this.lblExplanation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblExplanation.Location = new System.Drawing.Point(0, 0);
            this.lblExplanation.Name = "lblExplanation";
            this.lblExplanation.Padding = new System.Windows.Forms.Padding(10);
            this.lblExplanation.Size = new System.Drawing.Size(336, 316);
            this.lblExplanation.TabIndex = 0;
            // 
            // toolTip1
            // 
            this.toolTip1.IsBalloon = true;
            // 
            // MenuPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnMenu6);
            this.Controls.Add(this.btnMenu5);
            this.Controls.Add(this.btnMenu4);
            this.Controls.Add(this.btnMenu3);
            this.Controls.Add(this.btnMenu2);
            this.Controls.Add(this.btnMenu1);
            this.Name = "MenuPage";
            this.Size = new System.Drawing.Size(632, 386);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        public MenuInfoList MenuInfos
        {
            get { return m_Infos; }
        }

        public override void Show(int no)
        {
            if (m_Infos != null)
            {
                // Clears earlier tips first, so a button whose entry now has no Comment does not
                // keep a tooltip from a previous Show.
                toolTip1.RemoveAll();

                // Entries beyond the sixth are never shown; buttons without an entry are hidden.
                for (int i = 0; i < m_Buttons.Length; ++i)
                {
                    if (i < m_Infos.Count)
                    {
                        m_Buttons[i].Text = m_Infos[i].Text;
                        if (!string.IsNullOrEmpty(m_Infos[i].Comment))
                        {
                            toolTip1.SetToolTip(m_Buttons[i], m_Infos[i].Comment);
                        }
                   
                        m_Buttons[i].Visible = true;
                    }
                    else
                        m_Buttons[i].Visible = false;
                }
            }
            base.Show(no);
            // Focuses the first button even when m_Infos is empty and that button is hidden.
            m_Buttons[0].Focus();
        }

        public override string TitleText
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// nIndex must be below m_Infos.Count; the click handler checks this before calling.
        /// </summary>
        public virtual void OnMenuClick(int nIndex)
        {
            Notify(this, ENotifyType.DisplayChange, m_Infos[nIndex].DispNo);
        }
        private void btnMenu_Click(object sender, EventArgs e)
        {
            int nIndex = int.Parse((sender as Button).Tag.ToString());
            // Clicks on buttons with no matching entry are ignored.
            if (nIndex < m_Infos.Count)
            {
                toolTip1.Hide(sender as Button);
              
                OnMenuClick(nIndex);
            }
        }
    }
}
