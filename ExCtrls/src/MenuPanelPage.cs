/*
 * Shows a wizard page with up to nine menu buttons on the left and a settings area beside them.
 * MenuInfos supplies each button's text, tooltip and display number. Panels holds MenuPanel
 * controls, and they are added to pnlSetting the first time one of them is needed. When a button
 * is clicked, its entry's display number is passed to every panel. Panels whose IsDisplay matches
 * are shown with the page's Data, and the rest are hidden.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ExCtrls
{
    public partial class MenuPanelPage : WizardControl
    {
        private MenuInfoList		m_Infos;
        private Button[]			m_Buttons;
        private MenuPanelList		m_Panels;

        public MenuPanelPage()
        {
            InitializeComponent();

            // The order here matches the Tag values "0" to "8" set in the designer. So a button's
            // Tag is both its index in this array and its index in MenuInfos.
            m_Buttons = new Button[]{
                rbtnMenu1,rbtnMenu2,rbtnMenu3,rbtnMenu4,rbtnMenu5,rbtnMenu6,rbtnMenu7,rbtnMenu8,rbtnMenu9
            };
            this.m_Infos = new MenuInfoList();
			this.m_Panels = new MenuPanelList();
        }

        public MenuInfoList MenuInfos
		{
			get
			{
				return this.m_Infos;
			}
		}
		public MenuPanelList Panels
		{
			get
			{
				return this.m_Panels;
			}
		}
        /// <summary>
        /// Buttons beyond the number of menu entries are hidden. At least one entry is required,
        /// because the first entry is always selected and shown afterwards.
        /// </summary>
        public override void Show(int no)
        {
            // Clearing tooltips first stops comments from an earlier Show staying on buttons whose
            // entry now has none.
            this.toolTip1.RemoveAll();
            for (int j = 0; j < this.m_Buttons.Length; j++)
            {
                if (j < this.m_Infos.Count)
                {
                    this.m_Buttons[j].Text = this.m_Infos[j].Text;
                    if (!string.IsNullOrEmpty(this.m_Infos[j].Comment))
                    {
                        this.toolTip1.SetToolTip(this.m_Buttons[j], this.m_Infos[j].Comment);
                    }
                    this.m_Buttons[j].Visible = true;
                }
                else
                {
                    this.m_Buttons[j].Visible = false;
                }
            }
            base.Show(no);
            this.SetButtonColor(0);
            this.ShowControl(this.m_Infos[0].DispNo);
            this.m_Buttons[0].Focus();
        }
        /// <summary>
        /// Several panels may match the same number, and each of them is shown. A panel is added to
        /// pnlSetting only once and then reused.
        /// </summary>
        private void ShowControl(int no)
        {
            for (int j = 0; j < this.m_Panels.Count; j++)
            {
                MenuPanel menuPanel = this.m_Panels[j];
                if (menuPanel.IsDisplay(no))
                {
                    if (!this.pnlSetting.Controls.Contains(menuPanel))
                    {
                        this.SuspendLayout();
                        this.pnlSetting.Controls.Add(menuPanel);
                        menuPanel.Dock = DockStyle.Fill;
						// The panel starts hidden so that it only appears through Show(no) below.
						menuPanel.Visible = false;
                        this.ResumeLayout(true);
                    }
                    // The page's current Data is passed on each time, so panels see any change
                    // made since their last display.
                    menuPanel.Data = base.Data;
                    menuPanel.Show(no);
                }
                else
                {
                    menuPanel.Hide();
                }
            }
        }

        /// <summary>
        /// For example, with no = 2 the third button turns salmon and all others turn light green,
        /// including hidden ones.
        /// </summary>
        private void SetButtonColor(int no)
		{
			for (int i = 0; i < this.m_Buttons.Length; i++)
			{
				// 押されたボタンを変更。今回は押したら色を変えてみる。
				if (i == no)
				{
					this.m_Buttons[i].BackColor = Color.LightSalmon;
				}
				else
				{
					this.m_Buttons[i].BackColor = Color.LightGreen;
				}
			}
		}
        private void rbtnMenu_Click(object sender, EventArgs e)
        {
            // An index with no menu entry is ignored.
            int index = int.Parse((sender as Button).Tag.ToString());
            if (index < this.m_Infos.Count)
            {
                this.SetButtonColor(index);
                this.toolTip1.Hide(sender as Button);
                this.ShowControl(this.m_Infos[index].DispNo);
            }
        }
    }
}
