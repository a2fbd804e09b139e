using System.Linq;
using System.Windows.Forms;
using ExCtrls;
using Xunit;

namespace Tests
{
	[Collection("UI")]
	public class WizardFormTest
	{
		class Page : WizardControl
		{
			readonly int m_No;
			public Page(int no) { m_No = no; }
			public override bool IsDisplay(int no) { return no == m_No; }
			public override string TitleText { get { return "Page" + m_No; } }
			public override string PrevBtnText { get { return m_No == 1 ? null : "Back" + m_No; } }
			public override string NextBtnText { get { return "Next" + m_No; } }
			public void Go(int no) { raise_Notify(this, ENotifyType.ChangeDisp, no); }
		}

		class Form1 : WizardForm
		{
			protected override int InitialDispNo { get { return 1; } }
		}

		[Fact]
		public void PageRequestSwitchesPageTitleAndButtons()
		{
			Page p1 = new Page(1), p2 = new Page(2);
			using (Form1 form = new Form1())
			{
				form.FormTitle = "Tool";
				form.Pages.Add(p1);
				form.Pages.Add(p2);
				Ui.ShowAndWait(form);
				Button prev = Ui.Button(form, "btnPrev"), next = Ui.Button(form, "btnNext");
				Assert.True(p1.Visible);
				Assert.False(prev.Visible);
				Assert.Equal("Next1", next.Text);

				p1.Go(2);

				Assert.True(p2.Visible);
				Assert.False(p1.Visible);
				Assert.Equal(2, p2.DispNo);
				Assert.Equal("Tool - Page2", form.Text);
				Assert.True(prev.Visible);
				Assert.Equal("Back2", prev.Text);
				Assert.Equal("Next2", next.Text);
			}
		}
	}
}
