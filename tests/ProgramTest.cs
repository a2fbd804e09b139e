using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using OMRON;
using Xunit;

namespace Tests
{
	/// <summary>The maintenance tool started as a program (its own runtime copy, under the test's display).</summary>
	[Collection("UI")]
	public class ProgramTest
	{
		private static readonly string Bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(ProgramTest).Assembly.CodeBase).LocalPath), "../../../../OMRON/Maintenance/bin/Debug/net48"));

		private static Process Start(string dir)
		{
			ProcessStartInfo info = new ProcessStartInfo(Path.Combine(Bin, "Maintenance"), Path.Combine(Bin, "Maintenance.exe"));
			info.UseShellExecute = false;
			info.WorkingDirectory = dir;
			return Process.Start(info);
		}

		/// <summary>Windows with the tool's title, by xdotool.</summary>
		private static int MainWindows()
		{
			ProcessStartInfo info = new ProcessStartInfo("xdotool", "search --onlyvisible --name . getwindowname %@");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process p = Process.Start(info))
			{
				string found = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return found.Split('\n').Count(l => l == ResMng.Resource.GetString("MNT_Title"));
			}
		}

		[Fact]
		public void ASecondStartOpensNoSecondWindow()
		{
			string dir = Path.GetTempPath();
			// Lets windows of forms closed by earlier tests in this process go away first.
			Ui.Pump(() => false, 2000);
			int before = MainWindows();
			using (Process first = Start(dir))
			{
				Process second = null;
				try
				{
					Assert.True(Ui.Pump(() => MainWindows() == before + 1, 30000), "the tool did not open");
					second = Start(dir);
					Thread.Sleep(6000);
					// The second one waits at its message and opens no window of its own.
					Assert.False(second.HasExited);
					int windows = MainWindows();
					Assert.Equal(before + 1, windows);
				}
				finally
				{
					first.Kill();
					first.WaitForExit();
					if (second != null)
					{
						second.Kill();
						second.WaitForExit();
					}
				}
			}
		}
	}
}
