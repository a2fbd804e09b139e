/*
 * Walks the maintenance menu with no unit connected. Each of the first five buttons must open its
 * screen, and btnPrev must return to the menu. The sixth brings up VersionForm, seen through
 * Bench.OnDialog. btnPrev moves from the menu to ConnectPage and back, and btnNext closes the
 * tool.
 */
using System.Linq;
using System.Windows.Forms;
using ExCtrls;
using OMRON;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>The maintenance tool's menu routes (no unit connected).</summary>
	[Collection("UI")]
	public class MenuRoutesTest
	{
		private readonly ITestOutputHelper m_Log;

		public MenuRoutesTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		[Fact]
		public void EachLineOpensItsScreenAndPrevReturns()
		{
			using (Bench bench = new Bench(m_Log, d2: false))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				MainMenuPage menu = form.Pages.OfType<MainMenuPage>().Single();
				Button[] lines = { menu.btnMenu1, menu.btnMenu2, menu.btnMenu3, menu.btnMenu4, menu.btnMenu5, menu.btnMenu6 };
				Assert.Equal((int)EDispNo.MainteMenu, Ui.Shown(form).DispNo);
				Assert.All(lines, l => Assert.True(l.Visible));
				Assert.Equal(Ui.Res("MNT_MainMenu_Item3"), menu.btnMenu3.Text);

				// In the same order as the first five buttons in lines.
				EDispNo[] screens = { EDispNo.BackupSelect, EDispNo.RestoreSelect, EDispNo.SettingMenu, EDispNo.UpdateSelect, EDispNo.InitializeSelect };
				for (int i = 0; i < screens.Length; i++)
				{
					lines[i].PerformClick();
					Assert.Equal((int)screens[i], Ui.Shown(form).DispNo);
					Ui.Button(form, "btnPrev").PerformClick();
					Assert.Equal((int)EDispNo.MainteMenu, Ui.Shown(form).DispNo);
				}
				// The settings screen reads the unit's settings, which needs a connection.
				Assert.Contains(string.Format(Ui.Res("MSG_CannotConnect"), Ui.Res("CMN_D2_UnitName")), bench.Messages);

				Form dialog = null;
				// Records the dialog and returns true.
				bench.OnDialog = f => (dialog = f) != null;
				menu.btnMenu6.PerformClick();
				Assert.IsType<VersionForm>(dialog);

				Ui.Button(form, "btnPrev").PerformClick();
				Assert.IsType<ConnectPage>(Ui.Shown(form));
				Ui.Button(form, "btnPrev").PerformClick();
				Assert.IsType<MainMenuPage>(Ui.Shown(form));

				Ui.Button(form, "btnNext").PerformClick();
				// Next on the menu exits, so the form must stop being visible.
				Assert.True(Ui.Pump(() => !form.Visible, 5000));
			}
		}
	}
}
