using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OMRON;
using Xunit;
using Xunit.Abstractions;

// The stand-ins link their ports in the current folder, and the forms share one UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// A fresh working folder with unit stand-ins on their ports, where the programs find them, and
	/// a watcher that records and closes the message boxes and dialogs the program opens.
	/// </summary>
	sealed class Bench : IDisposable
	{
		private static int s_NextPort = 10;
		public readonly string Dir;
		public readonly Stubs.D2Unit D2;
		public readonly Stubs.M2Unit M2;
		/// <summary>Texts of the message boxes shown so far.</summary>
		public readonly List<string> Messages = new List<string>();
		/// <summary>Lines the stand-ins printed (one a request).</summary>
		public readonly List<string> Requests = new List<string>();
		/// <summary>Called with each modal dialog other than a message box; it is closed when this returns true.</summary>
		public Func<Form, bool> OnDialog = f => true;
		private readonly System.Windows.Forms.Timer m_Watch;
		private readonly List<Kpcm2Data> m_Data = new List<Kpcm2Data>();

		public Bench(ITestOutputHelper log, bool d2 = true, bool m2 = false)
		{
			Dir = Path.Combine(Path.GetTempPath(), "bench" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(Dir);
			Environment.CurrentDirectory = Dir;
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			if (d2)
			{
				D2 = new Stubs.D2Unit("COM" + s_NextPort++);
				D2.Log = s => { log.WriteLine(s); lock (Requests) Requests.Add(s); };
				D2.Start();
			}
			if (m2)
			{
				M2 = new Stubs.M2Unit("COM" + s_NextPort++);
				M2.Log = s => { log.WriteLine(s); lock (Requests) Requests.Add(s); };
				M2.Start();
			}
			m_Watch = new System.Windows.Forms.Timer { Interval = 100 };
			m_Watch.Tick += delegate { CloseDialogs(); };
			m_Watch.Start();
		}

		private void CloseDialogs()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && f.IsHandleCreated).ToArray())
			{
				var text = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				if (text != null)
				{
					Messages.Add((string)text.GetValue(f));
				}
				else if (!OnDialog(f))
				{
					continue;
				}
				f.Close();
			}
		}

		/// <summary>Kpcm2Data connected to a stand-in, as the connect page opens it.</summary>
		public Kpcm2Data Connect(EMode mode, EUnitType unit)
		{
			Kpcm2Data data = new Kpcm2Data(mode);
			m_Data.Add(data);
			data.SelectUnit = unit;
			if (unit == EUnitType.D2)
			{
				data.ComD2.PortName = D2.PortName;
				data.ComD2.Open();
			}
			else
			{
				data.ComM2.PortName = M2.PortName;
				data.ComM2.Open();
			}
			Assert.True(Ui.Pump(() => data.IsConnect, 30000), "not connected");
			return data;
		}

		/// <summary>Pumps until the job's progress reaches 100, or an error is reported.</summary>
		public static void WaitDone(Kpcm2Data data, int ms)
		{
			bool error = false;
			data.ErrorNotify += delegate { error = true; };
			Assert.True(Ui.Pump(() => data.Progress == 100 || error, ms), "no end");
			Assert.False(error, "error reported");
		}

		public void Dispose()
		{
			m_Watch.Stop();
			foreach (Kpcm2Data data in m_Data)
			{
				data.ComD2.Close();
				data.ComM2.Close();
			}
			Ui.Pump(() => m_Data.All(d => !d.ComD2.IsOpen && !d.ComM2.IsOpen), 10000);
			if (D2 != null)
			{
				D2.Dispose();
			}
			if (M2 != null)
			{
				M2.Dispose();
			}
			Environment.CurrentDirectory = Path.GetTempPath();
			try
			{
				Directory.Delete(Dir, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
