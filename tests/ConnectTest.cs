/*
 * Drives MaintWizardForm through connecting to a D2 or M2 unit, disconnecting, showing version
 * info and exiting. The tests press btnPrev and btnNext with PerformClick and check the page
 * shown. They also check the Kpcm2Data behind form.Data and the requests and messages that Bench
 * logs. The UI collection keeps these tests from running beside the other form tests.
 * ConnectFromMenu is shared with InitializeTest.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OMRON;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>The maintenance tool's connect, disconnect, version info and exit, against the stand-ins.</summary>
	[Collection("UI")]
	public class ConnectTest
	{
		private readonly ITestOutputHelper m_Log;

		public ConnectTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		/// <summary>Connect page → unit box → Next, until the menu shows the connection.</summary>
		internal static void ConnectFromMenu(MaintWizardForm form, EUnitType unit, string port)
		{
			// From the menu, btnPrev opens ConnectPage while no unit is connected.
			Ui.Button(form, "btnPrev").PerformClick();
			ConnectPage page = (ConnectPage)Ui.Shown(form);
			RadioButton rb = (RadioButton)page.Controls.Find(unit == EUnitType.D2 ? "rbD2" : "rbM2", true).Single();
			ComboBox box = (ComboBox)page.Controls.Find(unit == EUnitType.D2 ? "cmbD2" : "cmbM2", true).Single();
			rb.Checked = true;
			// Picks the combo item whose Value is the port. If the port is missing, FindIndex
			// gives -1 and the selection is cleared.
			box.SelectedIndex = box.Items.Cast<ItemData>().ToList().FindIndex(i => i.Value == port);
			Ui.Button(form, "btnNext").PerformClick();
			// The form is disabled while connecting. A failed connect also ends back on the menu,
			// so this wait alone does not prove a connection.
			Assert.True(Ui.Pump(() => form.Enabled && Ui.Shown(form) is MainMenuPage, 40000), "no menu");
		}

		[Fact]
		public void ConnectPageListsEachUnitAndConnectsToTheD2ThenDisconnects()
		{
			using (Bench bench = new Bench(m_Log, d2: true, m2: true))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				Ui.Button(form, "btnPrev").PerformClick();
				ConnectPage page = (ConnectPage)Ui.Shown(form);
				ComboBox d2 = (ComboBox)page.Controls.Find("cmbD2", true).Single();
				ComboBox m2 = (ComboBox)page.Controls.Find("cmbM2", true).Single();
				// Other tests' stand-ins may be registered too.
				Assert.Contains(bench.D2.PortName, d2.Items.Cast<ItemData>().Select(i => i.Value));
				Assert.DoesNotContain(bench.M2.PortName, d2.Items.Cast<ItemData>().Select(i => i.Value));
				Assert.Contains(bench.M2.PortName, m2.Items.Cast<ItemData>().Select(i => i.Value));
				Assert.DoesNotContain(bench.D2.PortName, m2.Items.Cast<ItemData>().Select(i => i.Value));
				// Returns to the menu, because ConnectFromMenu starts from there.
				Ui.Button(form, "btnPrev").PerformClick();

				ConnectFromMenu(form, EUnitType.D2, bench.D2.PortName);
				Kpcm2Data data = (Kpcm2Data)form.Data;
				Assert.True(data.ComD2.IsOpen);
				Assert.NotNull(((PictureBox)form.Controls.Find("pbUnit", true).Single()).Image);
				// While connected, btnPrev carries the BtnPrev2 text and means disconnect.
				Assert.Equal(Ui.Res("CMN_MainMenu_BtnPrev2"), Ui.Button(form, "btnPrev").Text);
				Assert.DoesNotContain(Application.OpenForms.OfType<MessageDlg>(), f => f.Visible);

				// Prev while connected: the D2 gets its software reset and the line closes.
				Ui.Button(form, "btnPrev").PerformClick();
				Assert.True(Ui.Pump(() => form.Enabled && !data.IsConnect, 10000));
				Assert.Contains(bench.Requests, r => r.Contains("request 0x35"));
				Assert.Equal(Ui.Res("CMN_MainMenu_BtnPrev1"), Ui.Button(form, "btnPrev").Text);
				Assert.Null(((PictureBox)form.Controls.Find("pbUnit", true).Single()).Image);
			}
		}

		[Fact]
		public void ConnectsToTheM2AndDisconnects()
		{
			using (Bench bench = new Bench(m_Log, d2: false, m2: true))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				ConnectFromMenu(form, EUnitType.M2, bench.M2.PortName);
				Kpcm2Data data = (Kpcm2Data)form.Data;
				Assert.True(data.ComM2.IsOpen);
				Assert.Equal(Ui.Res("CMN_MainMenu_BtnPrev2"), Ui.Button(form, "btnPrev").Text);

				Ui.Button(form, "btnPrev").PerformClick();
				Assert.True(Ui.Pump(() => form.Enabled && !data.IsConnect, 10000));
				// Disconnecting the M2 sends 3005 0300.
				Assert.Contains(bench.Requests, r => r.Contains("request 3005 0300"));
			}
		}

		[Fact]
		public void APortWhereNoUnitAnswersEndsInTheConnectErrorAndTheMenu()
		{
			using (Bench bench = new Bench(m_Log, d2: false))
			using (Stubs.PtyPort silent = new Stubs.PtyPort("COM9", Stubs.D2Unit.DeviceId, "D2 USB Serial"))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				silent.Open();
				Ui.ShowAndWait(form);
				ConnectFromMenu(form, EUnitType.D2, "COM9");
				Assert.False(((Kpcm2Data)form.Data).IsConnect);
				// The message is MSG_CannotConnect formatted with the D2 unit name.
				Assert.Contains(string.Format(Ui.Res("MSG_CannotConnect"), Ui.Res("CMN_D2_UnitName")), bench.Messages);
			}
		}

		[Fact]
		public void VersionInfoShowsTheToolsVersionAndTheUnits()
		{
			using (Bench bench = new Bench(m_Log, d2: true))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				MainMenuPage menu = form.Pages.OfType<MainMenuPage>().Single();
				string[] shown = null;
				// Records the four labels each time a dialog comes up. It returns true once
				// lblGuiVer has text, or when no unit is connected.
				bench.OnDialog = f =>
				{
					shown = new[] { "lblPCVer", "lblUnitVer", "lblOsVer", "lblGuiVer" }.Select(n => f.Controls.Find(n, true).Single().Text).ToArray();
					return shown[3] != "" || !((Kpcm2Data)form.Data).IsConnect;
				};
				menu.btnMenu6.PerformClick();
				// Without a connection only the tool's own version is filled in.
				Assert.Equal(new[] { "Ver. 03.00.00", "", "", "" }, shown);

				ConnectFromMenu(form, EUnitType.D2, bench.D2.PortName);
				menu.btnMenu6.PerformClick();
				Assert.Equal(new[] { "Ver. 03.00.00", "Ver. 01.02.03", "Ver. 02.00.01", "Ver. 03.01.00" }, shown);
			}
		}

		[Fact]
		public void ExitResetsTheD2AndTheNextStartReadsThePortAndFoldersUsedLast()
		{
			// Maintenance.xml keeps the port and folders used last. It is deleted in finally so
			// later tests start without it.
			string xml = Path.Combine(Application.StartupPath, "Maintenance.xml");
			using (Bench bench = new Bench(m_Log, d2: true))
			{
				try
				{
					// Not in a using block: btnNext on the menu exits, and that disposes the form.
					MaintWizardForm form = new MaintWizardForm();
					Ui.ShowAndWait(form);
					ConnectFromMenu(form, EUnitType.D2, bench.D2.PortName);
					((Kpcm2Data)form.Data).D2.BackupDir = bench.Dir;
					Ui.Button(form, "btnNext").PerformClick();
					Assert.True(form.IsDisposed);
					Assert.Contains(bench.Requests, r => r.Contains("request 0x35"));

					using (MaintWizardForm again = new MaintWizardForm())
					{
						// The port and backup folder are already loaded in the constructor, before
						// the form is shown.
						Kpcm2Data data = (Kpcm2Data)again.Data;
						Assert.Equal(bench.D2.PortName, data.D2.PortName);
						Assert.Equal(bench.Dir, data.D2.BackupDir);
						Ui.ShowAndWait(again);
						Ui.Button(again, "btnPrev").PerformClick();
						ComboBox box = (ComboBox)Ui.Shown(again).Controls.Find("cmbD2", true).Single();
						// The connect page preselects the port that was saved.
						Assert.Equal(bench.D2.PortName, ((ItemData)box.SelectedItem).Value);
					}
				}
				finally
				{
					File.Delete(xml);
				}
			}
		}
	}
}
