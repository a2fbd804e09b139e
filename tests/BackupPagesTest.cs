using System.IO;
using System.Linq;
using System.Windows.Forms;
using OMRON;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>The backup and restore screens of the maintenance tool, with a connected D2.</summary>
	[Collection("UI")]
	public class BackupPagesTest
	{
		private readonly ITestOutputHelper m_Log;

		public BackupPagesTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		/// <summary>Menu line → select screen with the items ticked and the files named → Next.</summary>
		private static FileSelectPage Select(MaintWizardForm form, Button line, string file1, string file2)
		{
			line.PerformClick();
			FileSelectPage page = (FileSelectPage)Ui.Shown(form);
			Ui.Find<CheckBox>(page, "chkItem1").Checked = file1 != null;
			Ui.Find<CheckBox>(page, "chkItem2").Checked = file2 != null;
			// A null name leaves its item unticked; an empty name ticks it but keeps the name the
			// screen already proposes, which the backup test relies on by passing "".
			if (file1 != null && file1.Length > 0)
			{
				Ui.Find<Label>(page, "lblNameItem1").Text = file1;
			}
			if (file2 != null && file2.Length > 0)
			{
				Ui.Find<Label>(page, "lblNameItem2").Text = file2;
			}
			Ui.Button(form, "btnNext").PerformClick();
			// The backup test finds this same page's DispNo at BackupConfirm after Next, so one
			// page object serves both screens.
			return page;
		}

		[Fact]
		public void BackupOfTheSettingsGoesThroughConfirmAndProgressToTheMenu()
		{
			using (Bench bench = new Bench(m_Log))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				ConnectTest.ConnectFromMenu(form, EUnitType.D2, bench.D2.PortName);
				((Kpcm2Data)form.Data).D2.BackupDir = bench.Dir;
				MainMenuPage menu = form.Pages.OfType<MainMenuPage>().Single();

				menu.btnMenu1.PerformClick();
				// The proposed name lies in bench.Dir because BackupDir was set just above; the
				// test goes back to the menu and reruns the path through Select, keeping that
				// name.
				string file = Ui.Find<Label>(Ui.Shown(form), "lblNameItem1").Text;
				Assert.StartsWith(bench.Dir, file);
				Ui.Button(form, "btnPrev").PerformClick();
				FileSelectPage page = Select(form, menu.btnMenu1, "", null);
				Assert.Equal((int)EDispNo.BackupConfirm, page.DispNo);
				Ui.Button(form, "btnNext").PerformClick();
				Assert.IsType<ProgressPage>(Ui.Shown(form));
				// Bench's watcher records and closes the completion box; up to 20 s is allowed.
				Assert.True(Ui.Pump(() => bench.Messages.Contains(Ui.Res("MSG_BkPrgs_Complete")), 20000));
				Assert.IsType<MainMenuPage>(Ui.Shown(form));
				Assert.Equal(bench.D2.Settings, BackupRestoreTest.Payload(file, "D2ST"));
			}
		}

		[Fact]
		public void SelectScreensRefuseNothingTickedOrNoFile()
		{
			using (Bench bench = new Bench(m_Log, d2: false))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				MainMenuPage menu = form.Pages.OfType<MainMenuPage>().Single();
				// No D2 is connected here; with nothing ticked the select screen stays, with its
				// error.
				Select(form, menu.btnMenu1, null, null);
				Assert.Equal((int)EDispNo.BackupSelect, Ui.Shown(form).DispNo);
				Assert.Equal(Ui.Res("MNT_Backup_SelectError"), bench.Messages.Last());
				Ui.Button(form, "btnPrev").PerformClick();

				Select(form, menu.btnMenu2, Path.Combine(bench.Dir, "none.bin"), null);
				Assert.Equal((int)EDispNo.RestoreSelect, Ui.Shown(form).DispNo);
				Assert.Equal(Ui.Res("MNT_Restore_FileError"), bench.Messages.Last());
			}
		}

		[Fact]
		public void RestoreOfABadFileEndsInTheFileErrorAndTheMenu()
		{
			using (Bench bench = new Bench(m_Log))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				ConnectTest.ConnectFromMenu(form, EUnitType.D2, bench.D2.PortName);
				MainMenuPage menu = form.Pages.OfType<MainMenuPage>().Single();
				// otherUnit is tagged M2ST on a D2 connection; badSum keeps D2ST but has one byte
				// changed after writing.
				string otherUnit = Path.Combine(bench.Dir, "m2.bin"), badSum = Path.Combine(bench.Dir, "set.bin");
				BackupRestoreTest.WriteBackup(otherUnit, "M2ST", new byte[128]);
				BackupRestoreTest.WriteBackup(badSum, "D2ST", new byte[128]);
				byte[] raw = File.ReadAllBytes(badSum);
				raw[100] = 1;
				File.WriteAllBytes(badSum, raw);

				foreach (string file in new[] { otherUnit, badSum })
				{
					// Cleared for each file, so the header error found below comes from that file.
					bench.Messages.Clear();
					Select(form, menu.btnMenu2, file, null);
					Ui.Button(form, "btnNext").PerformClick();
					Assert.True(Ui.Pump(() => Ui.Shown(form) is MainMenuPage && form.Enabled, 5000));
					Assert.Contains(Ui.Res("MSG_File_Header_Error"), bench.Messages);
				}
				// Neither bad file led to a request logged with 0x3B.
				Assert.DoesNotContain(bench.Requests, r => r.Contains("0x3B"));
			}
		}
	}
}
