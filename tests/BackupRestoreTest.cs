/*
 * Runs the D2 and M2 backup and restore jobs of Kpcm2Data against a Bench without the wizard UI.
 * Each test picks files in the DataSelectFile slots, starts ExecBackup or ExecRestore, and pumps
 * messages until the transfer reports Progress 100 or Bench.WaitDone returns. It then compares
 * file payloads with the memory of the bench's units. Restore input files are made by the
 * program's own BinaryFileWrite, so their header and sum match what backup produces. Payload reads
 * that header back and checks it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using OMRON;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>
	/// Backup and restore of the D2 and M2 settings and data, against the stand-ins. Each job is a
	/// class of its own, so the long transfers run beside each other.
	/// </summary>
	static class BackupRestoreTest
	{
		/// <summary>
		/// Marks a backup, restore or save slot as chosen and gives it the file to write or read.
		/// </summary>
		internal static void Select(DataSelectFile slot, string file)
		{
			slot.Select = true;
			slot.FileName = file;
		}

		/// <summary>A backup file as the program writes it ("KPCM", type, size, sum, payload).</summary>
		internal static void WriteBackup(string file, string type, byte[] payload)
		{
			// Calls the program's BinaryFileWrite by name on a fresh maintenance-mode Kpcm2Data,
			// so the file carries the header and sum the program itself computes. A false return
			// stops the test here.
			Assert.True((bool)Ui.Call(new Kpcm2Data(EMode.Maintenance), "BinaryFileWrite", file, payload, type));
		}

		internal static byte[] Payload(string file, string type)
		{
			byte[] raw = File.ReadAllBytes(file);
			// Bytes 0..7 must read KPCM followed by the four-letter type, such as KPCMD2ST. Bytes
			// 8..15 hold the size and the sum, which are not checked here, so the payload starts
			// at byte 16.
			Assert.Equal("KPCM" + type, Encoding.ASCII.GetString(raw, 0, 8));
			return raw.Skip(16).ToArray();
		}

	}

	public class D2BackupTest
	{
		private readonly ITestOutputHelper m_Log;

		public D2BackupTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		[Fact]
		public void D2BackupWritesTheSettingsAndTheDataWithTheirHeader()
		{
			// With ui: false the test calls Kpcm2Data directly instead of driving MaintWizardForm.
			using (Bench bench = new Bench(m_Log, ui: false))
			{
				Kpcm2Data data = bench.Connect(EMode.Maintenance, EUnitType.D2);
				string settings = Path.Combine(bench.Dir, "set.bin"), image = Path.Combine(bench.Dir, "data.bin");
				BackupRestoreTest.Select(data.D2.Backups[0], settings);
				BackupRestoreTest.Select(data.D2.Backups[1], image);
				// ExecBackup only starts the job. The transfer goes on while Ui.Pump processes
				// messages, until the data file of slot 1 exists and Progress is 100.
				Assert.True(data.ExecBackup());
				Assert.True(Ui.Pump(() => File.Exists(image) && data.Progress == 100, 300000));

				Assert.Equal(bench.D2.Settings, BackupRestoreTest.Payload(settings, "D2ST"));
				Assert.Equal(bench.D2.Data, BackupRestoreTest.Payload(image, "D2DT"));
				// After a backup, restore slot 1 already names the data file just written.
				Assert.Equal(image, data.D2.Restores[1].FileName);
			}
		}

	}

	public class D2RestoreTest
	{
		private readonly ITestOutputHelper m_Log;

		public D2RestoreTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		[Fact]
		public void D2RestoreSendsTheSettingsThenTheData()
		{
			using (Bench bench = new Bench(m_Log, ui: false))
			{
				Kpcm2Data data = bench.Connect(EMode.Maintenance, EUnitType.D2);
				// 128 settings bytes of i * 3 and an 85928-byte data image of i % 251, so a block
				// that lands at the wrong offset shows up as a mismatch.
				byte[] settings = Enumerable.Range(0, 128).Select(i => (byte)(i * 3)).ToArray();
				byte[] image = Enumerable.Range(0, 85928).Select(i => (byte)(i % 251)).ToArray();
				string settingsFile = Path.Combine(bench.Dir, "set.bin"), imageFile = Path.Combine(bench.Dir, "data.bin");
				BackupRestoreTest.WriteBackup(settingsFile, "D2ST", settings);
				BackupRestoreTest.WriteBackup(imageFile, "D2DT", image);
				BackupRestoreTest.Select(data.D2.Restores[0], settingsFile);
				BackupRestoreTest.Select(data.D2.Restores[1], imageFile);
				Assert.True(data.ExecRestore());
				// Progress is 100 after the settings, and again after the last of the 85 data blocks.
				Assert.True(Ui.Pump(() => bench.Requests.Count(r => r.Contains("request 0x3D")) == 85 && data.Progress == 100, 300000));

				// The bench's D2 must now hold exactly the two payloads read back from the files.
				Assert.Equal(settings, bench.D2.Settings);
				Assert.Equal(image, bench.D2.Data);
			}
		}

	}

	/// <summary>
	/// Shares the Kpcm1 collection with Kpcm1DataReaderTest, whose helpers build the old-format
	/// file, so xunit does not run the two classes at the same time.
	/// </summary>
	[Collection("Kpcm1")]
	public class OldFormatRestoreTest
	{
		private readonly ITestOutputHelper m_Log;

		public OldFormatRestoreTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		[Fact]
		public void D2RestoreReadsAnOldFormatDataFile()
		{
			using (Bench bench = new Bench(m_Log, ui: false))
			{
				Kpcm2Data data = bench.Connect(EMode.Maintenance, EUnitType.D2);
				// A 40-byte day record with its valid flag at 38, BCD date bytes 00 15 06 24, and
				// the ints 100, 200, 300 and 400 from byte 4 on.
				byte[] day = Kpcm1DataReaderTest.Record(40, 38, new byte[] { 0x00, 0x15, 0x06, 0x24 }, 4, 100, 200, 300, 400);
				string file = Path.Combine(bench.Dir, "old.txt");
				// The history line at 0x11000 is where the reader takes day records from.
				// Kpcm1DataReaderTest shows such a record ending up at 0xBD48 of the image.
				File.WriteAllText(file, Kpcm1DataReaderTest.OldFile(Kpcm1DataReaderTest.HistoryLine(0x11000, day)), Encoding.ASCII);
				BackupRestoreTest.Select(data.D2.Restores[1], file);
				Assert.True(data.ExecRestore());
				Bench.WaitDone(data, 300000);

				// The restore sends whatever Kpcm1DataReader makes of the file. Reading the same
				// file again must give the bytes the D2 now holds.
				Assert.Equal(new Kpcm1DataReader().DataRead(file, "data"), bench.D2.Data);
				// The first int of the day record, 100, sits 4 bytes after the record start at
				// 0xBD48.
				Assert.Equal(100, BitConverter.ToInt32(bench.D2.Data, 0xBD48 + 4));
			}
		}

	}

	public class M2SettingsBackupTest
	{
		private readonly ITestOutputHelper m_Log;

		public M2SettingsBackupTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		[Fact]
		public void M2BackupAndRestoreOfTheSettings()
		{
			// Only the M2 unit is set up on this bench.
			using (Bench bench = new Bench(m_Log, d2: false, m2: true, ui: false))
			{
				Kpcm2Data data = bench.Connect(EMode.Maintenance, EUnitType.M2);
				string file = Path.Combine(bench.Dir, "m2set.bin");
				BackupRestoreTest.Select(data.M2.Backups[0], file);
				// With the D2 selected and not connected, nothing goes to the M2.
				data.SelectUnit = EUnitType.D2;
				Assert.False(data.ExecBackup());
				// Ui.Pump returns false when its condition never holds within the time given. Here
				// that means no such M2 read was logged.
				Assert.False(Ui.Pump(() => bench.Requests.Any(r => r.Contains("request 0101 4000")), 4000));
				data.SelectUnit = EUnitType.M2;
				Assert.True(data.ExecBackup());
				Bench.WaitDone(data, 120000);
				string hex = Encoding.ASCII.GetString(BackupRestoreTest.Payload(file, "M2ST"));
				// 266 hex characters, two per register byte.
				Assert.Equal(266, hex.Length);
				// Each table reads 15 of its 16 registers, so register 0x0D0 starts table 6.
				Assert.Equal(bench.M2.Params[0xD0].ToString("X2"), hex.Substring(6 * 30, 2));

				// The file goes back with one word changed: register 0x075 (unit number of node 5).
				byte[] changed = Encoding.ASCII.GetBytes(hex.Substring(0, 10) + "2A" + hex.Substring(12));
				// Written through BinaryFileWrite again, so the header sum fits the changed
				// payload and the restore does not reject the file.
				BackupRestoreTest.WriteBackup(file, "M2ST", changed);
				// Progress still holds the backup's final 100. Clearing it lets the wait below
				// follow the restore.
				data.Progress = 0;
				BackupRestoreTest.Select(data.M2.Restores[0], file);
				Assert.True(data.ExecRestore());
				Bench.WaitDone(data, 120000);
				// Characters 10..11 are the sixth word of table 0. Table 6 starts at 0x0D0, so
				// table 0 starts at 0x070, and that word is register 0x075.
				Assert.Equal(0x2A, bench.M2.Params[0x75]);
			}
		}

	}

	public class M2DataTablesTest
	{
		private readonly ITestOutputHelper m_Log;

		public M2DataTablesTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		[Fact]
		public void M2DataTablesOfBackupAndRestoreAgreeAndAShortFileIsRestored()
		{
			// Restore takes each table's words from where the backup put them.
			Func<string, Kpcm2CmdM2[]> table = name => (Kpcm2CmdM2[])typeof(Kpcm2ComM2).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			// Characters 10..17 of a built frame hold the area code and start address. That pair
			// names a table in both lists. The 0x10000-byte buffer gives write commands data to
			// build from.
			Func<Kpcm2CmdM2, string> key = c => Encoding.ASCII.GetString(c.CreateCommand(0, new byte[0x10000]), 10, 8);
			var offsets = new System.Collections.Generic.Dictionary<string, int>();
			int at = 0;
			foreach (Kpcm2CmdM2 c in table("BackupDataCmds"))
			{
				offsets[key(c)] = at;
				// Characters 20..23 are the hex word count. Each word takes 2 characters, so a
				// 21-word table read once moves the offset on by 42.
				at += 2 * Convert.ToInt32(Encoding.ASCII.GetString(c.CreateCommand(0, null), 20, 4), 16) * c.Times;
			}
			foreach (Kpcm2CmdM2 c in table("RestoreDataCmds"))
			{
				// A restore command's DataAddr must be the character offset at which the backup
				// stored the same table.
				Assert.Equal(offsets[key(c)], c.DataAddr);
			}

			using (Bench bench = new Bench(m_Log, d2: false, m2: true, ui: false))
			{
				Kpcm2Data data = bench.Connect(EMode.Maintenance, EUnitType.M2);
				string file = Path.Combine(bench.Dir, "m2data.bin");
				// 60 words, 0xC0 + i % 0x30 as hex, which is far fewer than a full data backup
				// holds.
				BackupRestoreTest.WriteBackup(file, "M2DT", Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 60).Select(i => (0xC0 + i % 0x30).ToString("X2")))));
				BackupRestoreTest.Select(data.M2.Restores[1], file);
				Assert.True(data.ExecRestore());
				Bench.WaitDone(data, 120000);
				Assert.Equal(0xC0, bench.M2.Params[0x30]);
				// The 60th word, 0xC0 + 59 % 0x30 = 0xCB, must reach register 0x6E.
				Assert.Equal(0xC0 + 59 % 0x30, bench.M2.Params[0x6E]);
			}
		}
	}
}
