/*
 * Drives the user tool's wizard against a simulated D2 on the bench: connecting, period log
 * saving, background image sending, settings change and version display. Most tests begin with
 * Start, which writes pctool.xml naming the bench's port. The form then connects by itself and
 * opens on the user menu. From there, Line picks one of the four menu buttons. Results are checked
 * through the bench's message list, its request log and the values stored in the simulated unit.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OMRON;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>The user tool's jobs against the D2 stand-in.</summary>
	[Collection("UI")]
	public class UserToolTest
	{
		private readonly ITestOutputHelper m_Log;

		public UserToolTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		private static Button Line(UserWizardForm form, int n)
		{
			MainMenuPage menu = form.Pages.OfType<MainMenuPage>().Single();
			// n counts from 1, so Line(form, 1) is btnMenu1; n outside 1 to 4 throws.
			return new[] { menu.btnMenu1, menu.btnMenu2, menu.btnMenu3, menu.btnMenu4 }[n - 1];
		}

		/// <summary>The tool started with pctool.xml naming the stand-in's port: it connects at start.</summary>
		private static UserWizardForm Start(Bench bench)
		{
			File.WriteAllText(Path.Combine(Application.StartupPath, "pctool.xml"), "<OMRON><D2><PortName>" + bench.D2.PortName + "</PortName></D2></OMRON>");
			UserWizardForm form = new UserWizardForm();
			Ui.ShowAndWait(form);
			// The connection is accepted only once the data reports it, the form is re-enabled and
			// the connected message has appeared, all within 20 s.
			Assert.True(Ui.Pump(() => ((Kpcm2Data)form.Data).IsConnect && form.Enabled && bench.Messages.Contains(Ui.Res("MSG_Connected")), 20000), "not connected at start");
			Assert.Equal((int)EDispNo.UserMenu, Ui.Shown(form).DispNo);
			return form;
		}

		[Fact]
		public void ConnectsFromTheConnectPageAndAtTheNextStartFromPctoolXml()
		{
			string xml = Path.Combine(Application.StartupPath, "pctool.xml");
			// With no pctool.xml, the first start has no port to use and must be connected by hand
			// from the connect page.
			File.Delete(xml);
			using (Bench bench = new Bench(m_Log))
			{
				try
				{
					UserWizardForm form = new UserWizardForm();
					Ui.ShowAndWait(form);
					Assert.Equal(new[] { "USR_MainMenu_Item1", "USR_MainMenu_Item2", "USR_MainMenu_Item3", "USR_MainMenu_Item4" }.Select(Ui.Res), Enumerable.Range(1, 4).Select(i => Line(form, i).Text));
					Ui.Button(form, "btnPrev").PerformClick();
					ConnectPage page = (ConnectPage)Ui.Shown(form);
					// The user tool shows only the D2 port choice; the M2 combo stays hidden.
					Assert.False(page.Controls.Find("cmbM2", true).Single().Visible);
					ComboBox d2 = (ComboBox)page.Controls.Find("cmbD2", true).Single();
					// The index is found by matching each item's Value to the bench port; if the
					// port is absent, FindIndex gives -1 and nothing is selected.
					d2.SelectedIndex = d2.Items.Cast<ItemData>().ToList().FindIndex(i => i.Value == bench.D2.PortName);
					Ui.Button(form, "btnNext").PerformClick();
					Assert.True(Ui.Pump(() => ((Kpcm2Data)form.Data).IsConnect && Ui.Shown(form) is MainMenuPage, 20000));
					Kpcm2Data data = (Kpcm2Data)form.Data;
					// Next on the main menu closes the tool. Closing disposes the form, closes the
					// D2 port and saves the chosen port into pctool.xml.
					Ui.Button(form, "btnNext").PerformClick();
					Assert.True(form.IsDisposed);
					Assert.True(Ui.Pump(() => !data.ComD2.IsOpen, 5000));
					Assert.Contains("<PortName>" + bench.D2.PortName + "</PortName>", File.ReadAllText(xml));

					bench.Messages.Clear();
					using (UserWizardForm again = Start(bench))
					{
						// A start that connected from pctool.xml labels the Prev button with the
						// CMN_MainMenu_BtnPrev2 text.
						Assert.Equal(Ui.Res("CMN_MainMenu_BtnPrev2"), Ui.Button(again, "btnPrev").Text);
					}
				}
				finally
				{
					// Deleting pctool.xml in finally keeps the other tests, which rewrite it
					// through Start, from seeing a stale port.
					File.Delete(xml);
				}
			}
		}

		[Fact]
		public void PeriodDataSaveWritesTheTickedLogsAsCsvFiles()
		{
			using (Bench bench = new Bench(m_Log))
			using (UserWizardForm form = Start(bench))
			{
				Kpcm2Data data = (Kpcm2Data)form.Data;
				data.D2.SaveDataDir = bench.Dir;
				Line(form, 1).PerformClick();
				PeriodSavePage page = (PeriodSavePage)Ui.Shown(form);
				foreach (string box in new[] { "cbxPower", "cbxSave", "cbxError" })
				{
					((CheckBox)page.Controls.Find(box, true).Single()).Checked = false;
				}
				// With all three boxes unticked there is nothing to save, so Next is disabled;
				// ticking any one box enables it again.
				Assert.False(Ui.Button(form, "btnNext").Enabled);
				((CheckBox)page.Controls.Find("cbxError", true).Single()).Checked = true;
				Assert.True(Ui.Button(form, "btnNext").Enabled);
				Ui.Button(form, "btnNext").PerformClick();
				Assert.Equal((int)EDispNo.DataSaveFileSelect, Ui.Shown(form).DispNo);
				Ui.Button(form, "btnNext").PerformClick();
				Assert.Equal((int)EDispNo.DataSaveConfirm, Ui.Shown(form).DispNo);
				Ui.Button(form, "btnNext").PerformClick();
				Assert.True(Ui.Pump(() => bench.Messages.Contains(Ui.Res("MSG_DataSave_Complete")), 30000));
				Assert.IsType<MainMenuPage>(Ui.Shown(form));

				// Slot 4 of SaveData holds the error log. Its file holds the resource header line
				// followed by one CSV line per record kept by the bench.
				string[] lines = File.ReadAllLines(data.D2.SaveData[4].FileName, System.Text.Encoding.Default);
				Assert.Equal(new[] { Ui.Res("USR_DataSaveFile_Error_Fmt"), "1,E5-2,2024/06/01,09:15:00", "2,E1-1,2024/06/02,18:40:30" }, lines);
				Assert.StartsWith(Path.Combine(bench.Dir, "Error_"), data.D2.SaveData[4].FileName.Replace('\\', '/'));
			}
		}

		[Fact]
		public void BackgroundImageIsChosenPreviewedAndSent()
		{
			using (Bench bench = new Bench(m_Log))
			using (UserWizardForm form = Start(bench))
			{
				string picture = Path.Combine(bench.Dir, "picture.png");
				using (Bitmap bmp = new Bitmap(64, 48))
				{
					using (Graphics g = Graphics.FromImage(bmp))
					{
						// A uniform fill lets the preview be checked at a single pixel whatever
						// scaling is applied.
						g.Clear(Color.FromArgb(200, 40, 40));
					}
					bmp.Save(picture, ImageFormat.Png);
				}
				Line(form, 4).PerformClick();
				Assert.IsType<BackImagePage>(Ui.Shown(form));
				bench.OnDialog = f => Ui.ChooseFile(f, picture);
				Ui.Button(Ui.Shown(form), "btnSelect").PerformClick();
				Ui.Button(form, "btnNext").PerformClick();

				PreviewPage preview = (PreviewPage)Ui.Shown(form);
				Bitmap shown = (Bitmap)preview.Controls.Find("pbPreview", true).Single().BackgroundImage;
				// The 64x48 picture is shown at 640x480. The centre pixel must stay within 20 of
				// the fill's red and green values.
				Assert.Equal(new Size(640, 480), shown.Size);
				Color pixel = shown.GetPixel(320, 240);
				Assert.InRange(pixel.R, 180, 220);
				Assert.InRange(pixel.G, 20, 60);

				Ui.Button(form, "btnNext").PerformClick();
				Assert.True(Ui.Pump(() => bench.Messages.Contains(Ui.Res("MSG_BkImgChg_Complete")), 60000));
				Assert.IsType<MainMenuPage>(Ui.Shown(form));
				// The bytes the bench received under 0x57 must equal the stream the tool prepared
				// from the picture.
				Assert.Equal(((Kpcm2Data)form.Data).D2.ChangeImageStream.ToArray(), bench.D2.Updates[0x57]);
			}
		}

		[Fact]
		public void SettingsChangeAndVersionInfoInUserMode()
		{
			using (Bench bench = new Bench(m_Log))
			using (UserWizardForm form = Start(bench))
			{
				Line(form, 2).PerformClick();
				SettingPage page = (SettingPage)Ui.Shown(form);
				Assert.True(Ui.Pump(() => bench.Requests.Any(r => r.Contains("0x71")), 10000));
				// The pump's condition is never true, so this only waits 300 ms to let the
				// settings page finish filling before it is edited.
				Ui.Pump(() => false, 300);
				page.rbtnMenu2.PerformClick();
				((DataGridView)page.Panels.Cast<ExCtrls.MenuPanel>().Single(p => p.Visible).Controls.Find("dgvData", true).Single()).Rows[0].Cells[1].Value = 0;
				Ui.Button(form, "btnNext").PerformClick();
				Ui.Button(form, "btnNext").PerformClick();
				Assert.True(Ui.Pump(() => bench.Messages.Contains(Ui.Res("MSG_SetChg_Complete")), 90000));
				Assert.Equal((int)EDispNo.UserMenu, Ui.Shown(form).DispNo);
				// Zero written into row 0, column 1 of the second panel must reach the unit as
				// setting 9.
				Assert.Equal(0, bench.D2.Settings[9]);

				string unitVersion = null;
				// The dialog hook records the version label and answers true only when the label
				// is not empty.
				bench.OnDialog = f => (unitVersion = f.Controls.Find("lblUnitVer", true).Single().Text) != "";
				Line(form, 3).PerformClick();
				Assert.Equal("Ver. 01.02.03", unitVersion);
			}
		}
	}
}
