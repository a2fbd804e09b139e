using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OMRON;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>The tests that show forms run one at a time, on this collection.</summary>
	[CollectionDefinition("UI")]
	public class UiCollection
	{
	}

	/// <summary>
	/// Unit stand-ins on their own ports in the tests' working folder, where the programs find them,
	/// and a watcher that records and closes the message boxes and dialogs the program opens.
	/// With ui false the program's notifications are delivered by a plain queue, so tests that show
	/// no form can run beside the others.
	/// </summary>
	sealed class Bench : IDisposable
	{
		private static int s_NextPort = 10;
		/// <summary>The one working folder (the ports are paths relative to it).</summary>
		public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wizard-tests")).FullName;
		/// <summary>This bench's own folder for files.</summary>
		public readonly string Dir;
		public readonly Stubs.D2Unit D2;
		public readonly Stubs.M2Unit M2;
		/// <summary>Texts of the message boxes shown so far.</summary>
		public readonly List<string> Messages = new List<string>();
		/// <summary>Lines the stand-ins printed so far (one a request).</summary>
		public List<string> Requests
		{
			get { lock (m_Requests) return new List<string>(m_Requests); }
		}
		private readonly List<string> m_Requests = new List<string>();
		/// <summary>Called with each modal dialog other than a message box; it is closed when this returns true.</summary>
		public Func<Form, bool> OnDialog = f => true;
		private readonly System.Windows.Forms.Timer m_Watch;
		private readonly List<Kpcm2Data> m_Data = new List<Kpcm2Data>();

		public Bench(ITestOutputHelper log, bool d2 = true, bool m2 = false, bool ui = true)
		{
			Environment.CurrentDirectory = Folder;
			Dir = Directory.CreateDirectory(Path.Combine(Folder, Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
			Action<string> print = s => { log.WriteLine(s); lock (m_Requests) m_Requests.Add(s); };
			if (d2)
			{
				D2 = new Stubs.D2Unit("COM" + Interlocked.Increment(ref s_NextPort));
				D2.Log = print;
				D2.Start();
			}
			if (m2)
			{
				M2 = new Stubs.M2Unit("COM" + Interlocked.Increment(ref s_NextPort));
				M2.Log = print;
				M2.Start();
			}
			if (ui)
			{
				SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
				m_Watch = new System.Windows.Forms.Timer { Interval = 100 };
				m_Watch.Tick += delegate { CloseDialogs(); };
				m_Watch.Start();
			}
			else
			{
				SynchronizationContext.SetSynchronizationContext(new QueueContext());
			}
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

		/// <summary>Pumps until the job's progress reaches 100; fails on an error report.</summary>
		public static void WaitDone(Kpcm2Data data, int ms)
		{
			EErrorNotifyStatus? error = null;
			data.ErrorNotify += (s, e) => error = e;
			Assert.True(Ui.Pump(() => data.Progress == 100 || error != null, ms), "no end");
			Assert.Null(error);
		}

		public void Dispose()
		{
			if (m_Watch != null)
			{
				m_Watch.Stop();
			}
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
			try
			{
				Directory.Delete(Dir, true);
			}
			catch (IOException)
			{
			}
		}
	}

	/// <summary>Delivers posted callbacks when the test thread pumps them (Ui.Pump).</summary>
	sealed class QueueContext : SynchronizationContext
	{
		private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> m_Queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

		public override void Post(SendOrPostCallback d, object state)
		{
			m_Queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}

		public void Run(int waitMs)
		{
			KeyValuePair<SendOrPostCallback, object> item;
			while (m_Queue.TryTake(out item, waitMs))
			{
				item.Key(item.Value);
				waitMs = 0;
			}
		}
	}
}
