/*
 * Saves the D2's power log and power-saving log as CSV through ExecSaveLog in user mode. Slots
 * 0..2 are the day, month and year files and slot 3 is the saving file. Each test waits for its
 * last file and Progress 100, then compares every line, starting with the heading taken from the
 * resources.
 */
using System.IO;
using OMRON;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>The period data save of the power log (day, month and year CSV files) from the D2 stand-in's data.</summary>
	public class PowerLogSaveTest
	{
		private readonly ITestOutputHelper m_Log;

		public PowerLogSaveTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		[Fact]
		public void PowerLogIsWrittenPerDayMonthAndYear()
		{
			using (Bench bench = new Bench(m_Log, ui: false))
			{
				Kpcm2Data data = bench.Connect(EMode.User, EUnitType.D2);
				for (int i = 0; i < 3; i++)
				{
					BackupRestoreTest.Select(data.D2.SaveData[i], Path.Combine(bench.Dir, "power" + i + ".csv"));
				}
				Assert.True(data.ExecSaveLog(DataSaveType.PowerLog));
				// Slot 2, the year file, is waited on as the last one written.
				Assert.True(Ui.Pump(() => File.Exists(data.D2.SaveData[2].FileName) && data.Progress == 100, 300000));

				Assert.Equal(new[] { ResMng.Resource.GetString("USR_DataSaveFile_PwrDay_Fmt"), "2024/06/01,10.0,8.0,4.0,2.0", "2024/06/02,15.0,9.0,6.0,2.0", "2024/06/03,13.0,9.0,5.0,2.0" },
					File.ReadAllLines(data.D2.SaveData[0].FileName, System.Text.Encoding.Default));
				Assert.Equal(new[] { ResMng.Resource.GetString("USR_DataSaveFile_PwrMonth_Fmt"), "2024/06,300.0,50.0,60.0,70.0,80.0,120.0,90.0" },
					File.ReadAllLines(data.D2.SaveData[1].FileName, System.Text.Encoding.Default));
				Assert.Equal(new[] { ResMng.Resource.GetString("USR_DataSaveFile_PwrYear_Fmt"), "2023,3600.0,600.0,700.0,800.0,900.0,1500.0,1100.0" },
					File.ReadAllLines(data.D2.SaveData[2].FileName, System.Text.Encoding.Default));
			}
		}
	}

	/// <summary>The period data save of the power-saving log from the D2 stand-in's data.</summary>
	public class SavingLogSaveTest
	{
		private readonly ITestOutputHelper m_Log;

		public SavingLogSaveTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		[Fact]
		public void SavingLogIsWritten()
		{
			using (Bench bench = new Bench(m_Log, ui: false))
			{
				Kpcm2Data data = bench.Connect(EMode.User, EUnitType.D2);
				BackupRestoreTest.Select(data.D2.SaveData[3], Path.Combine(bench.Dir, "saving.csv"));
				Assert.True(data.ExecSaveLog(DataSaveType.PowerSaveLog));
				Assert.True(Ui.Pump(() => File.Exists(data.D2.SaveData[3].FileName) && data.Progress == 100, 300000));

				Assert.Equal(new[] { ResMng.Resource.GetString("USR_DataSaveFile_Saving_Fmt"), "2024/06/01,10:30:00,1,120,1.5,107.5,109.2", "2024/06/02,13:05:10,1,300,4.2,107.7,109.8" },
					File.ReadAllLines(data.D2.SaveData[3].FileName, System.Text.Encoding.Default));
			}
		}
	}
}
