/*
 * Tests the wizard base classes with two small local pages and form subclasses. Each test page
 * accepts only its own number and asks for a page change through OnNotify. The first test checks
 * that the form swaps the visible page, title and button texts. The second renders RoundButton
 * text into a bitmap and checks where the dark pixels fall.
 */
using System.Drawing;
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
			/// <summary>
			/// Each page claims exactly one display number, so the form has only one candidate to
			/// show for any number.
			/// </summary>
			public override bool IsDisplay(int no) { return no == m_No; }
			public override string TitleText { get { return "Page" + m_No; } }
			/// <summary>
			/// A null Prev text on page 1 is expected to hide the Prev button.
			/// </summary>
			public override string PrevBtnText { get { return m_No == 1 ? null : "Back" + m_No; } }
			public override string NextBtnText { get { return "Next" + m_No; } }
			/// <summary>
			/// Raises the DisplayChange notification that the form handles to switch pages.
			/// </summary>
			public void Go(int no) { OnNotify(this, ENotifyType.DisplayChange, no); }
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
				// The window title is the form title and the page title joined by " - ".
				Assert.Equal("Tool - Page2", form.Text);
				Assert.True(prev.Visible);
				Assert.Equal("Back2", prev.Text);
				Assert.Equal("Next2", next.Text);
			}
		}

		[Fact]
		public void RoundButtonTextSitsWhereItsAlignmentPlacesIt()
		{
			// Draws "WW" in black on a 200x100 white bitmap and returns the bounding box of all
			// pixels whose red value is under 128. If no pixel is dark, Min throws.
			Rectangle Ink(ContentAlignment align)
			{
				using (Bitmap bmp = new Bitmap(200, 100))
				using (Graphics gr = Graphics.FromImage(bmp))
				{
					gr.Clear(Color.White);
					RoundButton.DrawButtonText(gr, new Rectangle(0, 0, 200, 100), "WW", SystemFonts.DefaultFont, align, false, Color.Black);
					var dark = (from x in Enumerable.Range(0, 200) from y in Enumerable.Range(0, 100)
						where bmp.GetPixel(x, y).R < 128 select new Point(x, y)).ToList();
					return Rectangle.FromLTRB(dark.Min(p => p.X), dark.Min(p => p.Y), dark.Max(p => p.X), dark.Max(p => p.Y));
				}
			}
			Rectangle top = Ink(ContentAlignment.TopCenter), left = Ink(ContentAlignment.MiddleLeft);
			// Top alignment must keep the ink within 30 px of the top, and centring keeps it
			// inside 60 to 140 of the 200 px width.
			Assert.True(top.Top < 30 && top.Left > 60 && top.Right < 140, "TopCenter at " + top);
			// Left alignment starts the ink within 30 px of the left, and middle alignment keeps
			// it inside 25 to 75 of the 100 px height.
			Assert.True(left.Left < 30 && left.Top > 25 && left.Bottom < 75, "MiddleLeft at " + left);
		}
	}
}
