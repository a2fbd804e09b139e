/*
 * Hosts a sequence of WizardControl pages in one form, with shared Prev and Next buttons. Pages
 * must be added to Pages before the form is shown. When the form appears, each page is docked into
 * pnlPage, hidden, and its Notify event is wired up. The first display number then comes from
 * InitialDispNo. After that, pages drive the form through Notify: they change the display, set
 * button text or enabled state, and send commands. Button clicks are routed back to the current
 * page. The Data object is handed to every page that is shown.
 */
using System;
using System.Windows.Forms;

namespace ExCtrls
{
	public partial class WizardForm : Form
	{
		private object m_Data;
		private string m_Title;
		/// <summary>
		/// Holds the page last shown by ChangeDisplay. It is null before the first display, or when
		/// no page matched.
		/// </summary>
		private WizardControl m_Current;
		private WizardControlList m_Pages;

		public WizardForm()
		{
			InitializeComponent();
			this.m_Pages = new WizardControlList();
		}

		public WizardControlList Pages
		{
			get { return this.m_Pages; }
		}
		public object Data
		{
			get { return this.m_Data; }
			set { this.m_Data = value; }
		}
		public string FormTitle
		{
			get { return this.m_Title; }
			set { this.m_Title = value; }
		}
		protected virtual void OnNotifyCommand(object command)
		{
		}
		/// <summary>
		/// Subclasses override this to choose the display number shown first.
		/// </summary>
		protected virtual int InitialDispNo
		{
			get
			{
				return 0;
			}
		}
		/// <summary>
		/// An index of -1 closes the form. Otherwise every page is checked: matching pages are
		/// shown and the rest are hidden. If several match, the last one becomes current and sets
		/// the title. For example, title "Tool" and TitleText "Setup" give "Tool - Setup". Button
		/// texts are not updated here; pages must send text-change notifications.
		/// </summary>
		protected void ChangeDisplay(int index)
		{
			if (index == -1)
			{
				this.Close();
				return;
			}
			// Reset first, so that if no page matches, Prev and Next clicks do nothing.
			this.m_Current = null;
			this.SuspendLayout();
			int i = 0;
			if (0 < this.m_Pages.Count)
			{
				do
				{
					if (this.m_Pages[i].IsDisplay(index))
					{
						WizardControl wizardControl = this.m_Pages[i];
						this.m_Current = wizardControl;
						wizardControl.Data = this.m_Data;
						this.m_Current.Show(index);
						this.m_Current.Focus();
						string titleText = this.m_Current.TitleText;
						if (string.IsNullOrEmpty(titleText))
						{
							this.Text = this.m_Title;
						}
						else
						{
							this.Text = string.Format("{0} - {1}", this.m_Title, titleText);
						}
					}
					else
					{
						this.m_Pages[i].Hide();
					}
					i++;
				}
				while (i < this.m_Pages.Count);
			}
			this.ResumeLayout(true);
		}
		/// <summary>
		/// Empty text hides the button. Nothing happens while there is no current page.
		/// </summary>
		protected void SetPrevBtnText()
		{
			WizardControl current = this.m_Current;
			if (current != null)
			{
				string prevBtnText = current.PrevBtnText;
				if (string.IsNullOrEmpty(prevBtnText))
				{
					this.btnPrev.Visible = false;
				}
				else
				{
					this.btnPrev.Visible = true;
					this.btnPrev.Text = prevBtnText;
				}
			}
		}
		protected void SetNextBtnText()
		{
			WizardControl current = this.m_Current;
			if (current != null)
			{
				string nextBtnText = current.NextBtnText;
				if (string.IsNullOrEmpty(nextBtnText))
				{
					this.btnNext.Visible = false;
				}
				else
				{
					this.btnNext.Visible = true;
					this.btnNext.Text = nextBtnText;
				}
			}
		}
		private void btnPrev_Click(object sender, EventArgs e)
		{
			WizardControl current = this.m_Current;
			if (current != null)
			{
				current.PrevBtnClick();
			}
		}
		private void btnNext_Click(object sender, EventArgs e)
		{
			WizardControl current = this.m_Current;
			if (current != null)
			{
				current.NextBtnClick();
			}
		}
		/// <summary>
		/// The type of obj depends on the notification: an int for DisplayChange and a bool for the
		/// enable changes. Any other type makes the cast throw.
		/// </summary>
		private void WizardControl_Notify(object Sender, WizardControl.ENotifyType type, object obj)
		{
			switch (type)
			{
			case WizardControl.ENotifyType.DisplayChange:
				{
					this.ChangeDisplay((int)obj);
					return;
				}
			case WizardControl.ENotifyType.PrevBtnTextChange:
				{
					this.SetPrevBtnText();
					return;
				}
			case WizardControl.ENotifyType.NextBtnTextChange:
				{
					this.SetNextBtnText();
					return;
				}
			case WizardControl.ENotifyType.PrevBtnEnableChange:
				{
					this.btnPrev.Enabled = (bool)obj;
					return;
				}
			case WizardControl.ENotifyType.NextBtnEnableChange:
				{
					this.btnNext.Enabled = (bool)obj;
					return;
				}
			case WizardControl.ENotifyType.NotifyCommand:
				{
					this.OnNotifyCommand(obj);
					return;
				}
			default:
				{
					return;
				}
			}
		}
		private void WizardForm_Shown(object sender, EventArgs e)
		{
			this.SuspendLayout();
			// Clearing first leaves pnlPage holding only the pages currently in Pages.
			this.pnlPage.Controls.Clear();
			WizardControlList wizardControlList = this.m_Pages;
			for (int i = 0; i < wizardControlList.Count; i++)
			{
				WizardControl wizardControl = wizardControlList[i];
				this.pnlPage.Controls.Add(wizardControl);
				wizardControl.Dock = DockStyle.Fill;
				// Pages stay hidden until ChangeDisplay selects them.
				wizardControl.Visible = false;
				// Only pages present at this point are wired. Pages added to Pages later never
				// reach WizardControl_Notify.
				wizardControl.Notify += new WizardControl.NotifyEventHandler(this.WizardControl_Notify);
			}
			this.ResumeLayout(true);
			this.ChangeDisplay(this.InitialDispNo);
		}
	}
}
