/*
 * Checks firmware and software updates against devices simulated by the bench, and checks that the
 * update screens refuse bad files. Each test builds a file with BackupRestoreTest.WriteBackup,
 * attaches it to an update slot with BackupRestoreTest.Select, and runs data.ExecUpdate. It then
 * inspects the bench's recorded request log and the bytes the simulated unit stored, keyed by
 * request code. The D2 test checks the content and the order of the requests. The M2 tests check
 * the hex framing and the loader path. The screen test drives the maintenance wizard and expects
 * the file error message with no update requests sent.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using OMRON;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>Update of the D2 (OS, firmware, GUI), against its stand-in.</summary>
	public class D2UpdateTest
	{
		private readonly ITestOutputHelper m_Log;

		public D2UpdateTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		[Fact]
		public void OsFirmwareAndGuiGoInOrderAndTheUnitEndsWithItsReset()
		{
			using (Bench bench = new Bench(m_Log, ui: false))
			{
				Kpcm2Data data = bench.Connect(EMode.Maintenance, EUnitType.D2);
				// Three payloads of different sizes: 100 bytes, 1500 bytes where i*7 wraps within
				// a byte, and 3 bytes. They are distinct, so any mix-up between slots shows in the
				// byte comparisons below.
				byte[][] files = { Enumerable.Range(0, 100).Select(i => (byte)i).ToArray(), Enumerable.Range(0, 1500).Select(i => (byte)(i * 7)).ToArray(), new byte[] { 9, 8, 7 } };
				// Each type code goes into its file's header and matches the slot index i of
				// data.D2.Updates.
				string[] types = { "D2OS", "D2FW", "D2GU" };
				for (int i = 0; i < 3; i++)
				{
					string file = Path.Combine(bench.Dir, types[i] + ".bin");
					BackupRestoreTest.WriteBackup(file, types[i], files[i]);
					BackupRestoreTest.Select(data.D2.Updates[i], file);
				}
				Assert.True(data.ExecUpdate());
				// ExecUpdate returning true is not enough, so the UI is pumped until a request
				// 0x35 appears; the failure message treats that request as the reset.
				Assert.True(Ui.Pump(() => bench.Requests.Any(r => r.Contains("request 0x35")), 400000), "no reset");

				// The bench keys received data by request code, so each slot's file must land
				// under its own code: slot 0 under 0x3E, slot 1 under 0x40, slot 2 under 0x44.
				Assert.Equal(files[0], bench.D2.Updates[0x3E]);
				Assert.Equal(files[1], bench.D2.Updates[0x40]);
				Assert.Equal(files[2], bench.D2.Updates[0x44]);
				string[] order = bench.Requests.Where(r => r.Contains("request 0x46") || r.Contains("request 0x3E") || r.Contains("request 0x40") || r.Contains("request 0x44")).ToArray();
				// Substring takes four characters from the first "0x", e.g. "request 0x46 ..."
				// gives "0x46". The order must be 0x46 first, then the three slots in sequence.
				Assert.Equal(new[] { "0x46", "0x3E", "0x40", "0x44" }, order.Select(r => r.Substring(r.IndexOf("0x"), 4)));
			}
		}
	}

	/// <summary>Update of the M2 firmware, against its stand-in.</summary>
	public class M2FirmwareTest
	{
		private readonly ITestOutputHelper m_Log;

		public M2FirmwareTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		/// <summary>
		/// Shared by both M2 tests. It runs a whole update and waits up to 120 s for completion. It
		/// then checks the first data request, that the stored firmware matches, and that the unit
		/// has left the loader.
		/// </summary>
		private static void Update(Bench bench, Kpcm2Data data, byte[] firmware)
		{
			string file = Path.Combine(bench.Dir, "m2fw.bin");
			BackupRestoreTest.WriteBackup(file, "M2FW", firmware);
			BackupRestoreTest.Select(data.M2.Updates[0], file);
			Assert.True(data.ExecUpdate());
			Bench.WaitDone(data, 120000);
			// The firmware goes as hex text, one word a byte, padded to whole 4 bytes, in blocks of 256 words.
			string hex = string.Concat(firmware.Select(b => b.ToString("X2")));
			// The block length is the full 256 words (0100) when more than 256 bytes are sent.
			// Otherwise it is the byte count rounded up to 4: 5 bytes gives (5+3)/4*4 = 8, so
			// "0008". The first 10 hex characters are the first 5 bytes.
			Assert.Contains(bench.Requests, r => r.Contains("request 0102 00810000" + "00" + (firmware.Length > 256 ? "0100" : ((firmware.Length + 3) / 4 * 4).ToString("X4")) + hex.Substring(0, 10)));
			// Padding is (4 - length % 4) % 4 zero bytes: 5 bytes gets 3, while 300 bytes (300 % 4
			// = 0) gets (4-0)%4 = 0.
			Assert.Equal(firmware.Concat(new byte[(4 - firmware.Length % 4) % 4]), bench.M2.Firmware);
			Assert.False(bench.M2.Loader);
		}

		[Fact]
		public void FirmwareGoesThroughTheLoaderAsHexText()
		{
			using (Bench bench = new Bench(m_Log, d2: false, m2: true, ui: false))
			{
				Kpcm2Data data = bench.Connect(EMode.Maintenance, EUnitType.M2);
				// At 300 bytes the payload spans more than one 256-word block, which exercises the
				// "0100" branch.
				Update(bench, data, Enumerable.Range(0, 300).Select(i => (byte)(i * 13)).ToArray());
				Assert.Contains(bench.Requests, r => r.Contains("request 3005 0B00"));
				Assert.Contains(bench.Requests, r => r.Contains("EventRes"));
			}
		}

		[Fact]
		public void AUnitInTheLoaderReportsItAndIsUpdatedWithoutAModeChange()
		{
			using (Bench bench = new Bench(m_Log, d2: false, m2: true, ui: false))
			{
				// The bench's M2 starts in its loader, so opening the port must report OpenLoder
				// rather than a normal connection.
				bench.M2.Loader = true;
				ENotifyComStatus? status = null;
				Kpcm2Data data = new Kpcm2Data(EMode.Maintenance);
				data.SelectUnit = EUnitType.M2;
				data.ComStatusNotify += (s, e) => status = e;
				data.ComM2.PortName = bench.M2.PortName;
				data.ComM2.Open();
				Assert.True(Ui.Pump(() => status != null, 30000));
				Assert.Equal(ENotifyComStatus.OpenLoder, status);

				Update(bench, data, new byte[] { 1, 2, 3, 4, 5 });
				// The unit is already in the loader, so the 3005 0B00 request seen in the other
				// test must not be sent here.
				Assert.DoesNotContain(bench.Requests, r => r.Contains("request 3005 0B00"));
				data.ComM2.Close();
				// The return value is ignored; the pump only waits for the disconnect to settle
				// before the bench is disposed.
				Ui.Pump(() => !data.IsConnect, 10000);
			}
		}
	}

	/// <summary>The update screens refuse a file of the wrong type or with a bad sum.</summary>
	[Collection("UI")]
	public class UpdatePagesTest
	{
		private readonly ITestOutputHelper m_Log;

		public UpdatePagesTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		[Fact]
		public void AFileOfTheWrongTypeOrWithABadSumEndsInTheFileError()
		{
			using (Bench bench = new Bench(m_Log))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				ConnectTest.ConnectFromMenu(form, EUnitType.D2, bench.D2.PortName);
				MainMenuPage menu = form.Pages.OfType<MainMenuPage>().Single();
				// Two files that should both be refused: a GUI-type file offered in slot 1, and an
				// OS file whose contents are altered after writing.
				string wrongType = Path.Combine(bench.Dir, "gui.bin"), badSum = Path.Combine(bench.Dir, "os.bin");
				BackupRestoreTest.WriteBackup(wrongType, "D2GU", new byte[10]);
				BackupRestoreTest.WriteBackup(badSum, "D2OS", new byte[10]);
				byte[] raw = File.ReadAllBytes(badSum);
				// Changing one byte after WriteBackup leaves the header's recorded sum out of step
				// with the contents.
				raw[20] = 1;
				File.WriteAllBytes(badSum, raw);

				foreach (string file in new[] { wrongType, badSum })
				{
					bench.Messages.Clear();
					menu.btnMenu4.PerformClick();
					Control page = Ui.Shown(form);
					((CheckBox)page.Controls.Find("chkItem1", true).Single()).Checked = true;
					page.Controls.Find("lblNameItem1", true).Single().Text = file;
					Ui.Button(form, "btnNext").PerformClick();
					Ui.Button(form, "btnNext").PerformClick();
					// The refusal must bring the wizard back to the main menu with the form
					// re-enabled before the message is checked.
					Assert.True(Ui.Pump(() => Ui.Shown(form) is MainMenuPage && form.Enabled, 5000));
					Assert.Contains(ResMng.Resource.GetString("MSG_File_Header_Error"), bench.Messages);
				}
				// Neither refused file may start the update sequence, whose first requests are
				// 0x46 and 0x3E.
				Assert.DoesNotContain(bench.Requests, r => r.Contains("0x46") || r.Contains("0x3E"));
			}
		}
	}
}
