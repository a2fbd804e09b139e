using System;
using System.Linq;
using System.Windows.Forms;
using ExCtrls;
using OMRON;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>The settings change of the D2 and of the M2, through the setting panels.</summary>
	[Collection("UI")]
	public class SettingsTest
	{
		private readonly ITestOutputHelper m_Log;

		public SettingsTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		private static DataGridView Grid(MenuPanel panel)
		{
			return (DataGridView)panel.Controls.Find("dgvData", true).Single();
		}

		/// <summary>Opens panel n (its menu button) and returns its grid.</summary>
		private static DataGridView Panel(SettingPage page, int button)
		{
			new[] { page.rbtnMenu1, page.rbtnMenu2, page.rbtnMenu3, page.rbtnMenu4, page.rbtnMenu5, page.rbtnMenu6, page.rbtnMenu7, page.rbtnMenu8, page.rbtnMenu9 }[button - 1].PerformClick();
			return Grid(page.Panels.Cast<MenuPanel>().Single(p => p.Visible));
		}

		/// <summary>Settings screen → confirm → progress, until the completion message and the menu.</summary>
		private static void Write(Bench bench, MaintWizardForm form, int ms)
		{
			Ui.Button(form, "btnNext").PerformClick();
			Assert.IsType<ConfirmPage>(Ui.Shown(form));
			Ui.Button(form, "btnNext").PerformClick();
			Assert.True(Ui.Pump(() => bench.Messages.Contains(ResMng.Resource.GetString("MSG_SetChg_Complete")), ms), "not written");
			Assert.IsType<MainMenuPage>(Ui.Shown(form));
		}

		[Fact]
		public void D2SettingsChangedOnThePanelsAreWrittenAndReadBack()
		{
			using (Bench bench = new Bench(m_Log))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				ConnectTest.ConnectFromMenu(form, EUnitType.D2, bench.D2.PortName);
				Kpcm2Data data = (Kpcm2Data)form.Data;
				MainMenuPage menu = form.Pages.OfType<MainMenuPage>().Single();
				menu.btnMenu3.PerformClick();
				SettingPage page = (SettingPage)Ui.Shown(form);
				Assert.True(Ui.Pump(() => bench.Requests.Any(r => r.Contains("0x71")) && data.D2.Setting.Units[0] == 3145, 10000));

				Panel(page, 1).Rows[0].Cells[1].Value = 2;                 // LCD
				Panel(page, 5).Rows[0].Cells[1].Value = 9;                 // graph: the 10th entry
				// Unit conversion: the number editor starts at the cell's value, what is typed there is kept
				// when the next cell is clicked, and that cell's edit ends with its own panel.
				DataGridView units = Panel(page, 7);
				units.CurrentCell = units.Rows[0].Cells[1];            // the grid edits on enter
				NumericUpDown editor = (NumericUpDown)units.EditingControl;
				Assert.Equal(314.5m, editor.Value);
				editor.Value = 123.4m;
				units.CurrentCell = units.Rows[1].Cells[1];
				Panel(page, 8).Rows[1].Cells[5 + 1].Value = true;          // 5 o'clock in zone B

				Ui.Button(form, "btnNext").PerformClick();
				Control con1 = Ui.Shown(form).Controls.Find("lblCon1", true).Single();
				Assert.Contains(ItemLists.LCD1Items[2], con1.Text);
				Assert.True(con1.Right <= Ui.Shown(form).Controls.Find("lblCon2", true).Single().Left, "the columns overlap");
				Ui.Button(form, "btnPrev").PerformClick();
				Assert.Equal(2, Panel(page, 1).Rows[0].Cells[1].Value);
				Write(bench, form, 90000);

				byte[] written = bench.D2.Settings;
				Assert.Equal(2, written[0]);
				Assert.Equal(10, written[17]);
				Assert.Equal(1234, BitConverter.ToUInt16(written, 13));
				Assert.Equal(1, written[20 + 5]);

				// Opened again from the menu, the page reads the unit again and shows what it now holds.
				data.D2.Setting.SetLcds(0, 0);
				int reads = bench.Requests.Count(r => r.Contains("0x71"));
				menu.btnMenu3.PerformClick();
				DataGridView lcd = Panel(page, 1);
				Assert.True(Ui.Pump(() => bench.Requests.Count(r => r.Contains("0x71")) > reads && Equals(lcd.Rows[0].Cells[1].Value, 2), 10000));
			}
		}

		[Fact]
		public void M2SettingsRefuseADuplicatedUnitNumberAndAreWritten()
		{
			using (Bench bench = new Bench(m_Log, d2: false, m2: true))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				ConnectTest.ConnectFromMenu(form, EUnitType.M2, bench.M2.PortName);
				form.Pages.OfType<MainMenuPage>().Single().btnMenu3.PerformClick();
				SettingPage page = (SettingPage)Ui.Shown(form);
				Assert.True(Ui.Pump(() => bench.Requests.Count(r => r.Contains("request 0101 4000")) == 8, 40000));
				Ui.Pump(() => false, 500);

				DataGridView power = Panel(page, 1);
				for (int row = 0; row < 2; row++)
				{
					power.Rows[row].Cells[1].Value = true;
					power.Rows[row].Cells[2].Value = "7";
				}
				Ui.Button(form, "btnNext").PerformClick();
				Assert.Equal(ResMng.Resource.GetString("MNT_M2_Setting_PowConError"), bench.Messages.Last());
				Assert.IsType<SettingPage>(Ui.Shown(form));
				power.Rows[1].Cells[2].Value = "8";

				DataGridView display = Panel(page, 2);
				display.Rows[0].Cells[1].Value = ItemLists.DispConnectItems[1];
				display.Rows[0].Cells[2].Value = "5";
				Panel(page, 3).Rows[0].Cells[1].Value = "C";
				Write(bench, form, 90000);

				byte[] p = bench.M2.Params;
				Assert.Equal(new byte[] { 0x03, 7, 8 }, p.Skip(0x70).Take(3));
				Assert.Equal(new byte[] { 1, 5 }, p.Skip(0x80).Take(2));
				Assert.Equal(new byte[] { 3, 3 }, p.Skip(0xD0).Take(2));
			}
		}
	}
}
