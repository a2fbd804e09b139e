// Common part of the unit stand-ins (D2Unit.cs, M2Unit.cs): a thread that reads the requests a
// program sends over the pty, cuts them into frames and answers each one.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Stubs
{
	public abstract class UnitStub : IDisposable
	{
		protected readonly PtyPort Port;
		private readonly List<byte> m_Received = new List<byte>();
		private Thread m_Thread;
		private volatile bool m_Stop;
		private bool m_Connected;

		protected UnitStub(PtyPort port)
		{
			Port = port;
		}

		public string PortName { get { return Port.PortName; } }

		/// <summary>Writes one line a request, so a run shows what the program sent.</summary>
		public Action<string> Log = Console.WriteLine;

		public void Start()
		{
			Port.Open();
			m_Thread = new Thread(Run);
			m_Thread.IsBackground = true;
			m_Thread.Start();
		}

		public void Dispose()
		{
			m_Stop = true;
			if (m_Thread != null)
			{
				m_Thread.Join(2000);
			}
			Port.Close();
		}

		private void Run()
		{
			while (!m_Stop)
			{
				bool connected = Port.HostConnected;
				if (connected != m_Connected)
				{
					m_Connected = connected;
					if (connected)
					{
						HostOpened();
					}
					else
					{
						Port.ResetLine();
					}
				}
				Idle();
				byte[] data = Port.Read(50);
				m_Received.AddRange(data);
				byte[] frame;
				while ((frame = CutFrame(m_Received)) != null)
				{
					Answer(frame);
				}
			}
		}

		/// <summary>Called when a program has opened the port.</summary>
		protected virtual void HostOpened()
		{
		}

		/// <summary>Called between reads (unsolicited frames, leaving and coming back to the line).</summary>
		protected virtual void Idle()
		{
		}

		/// <summary>
		/// Takes one whole, checked frame off the front of the buffer; null when more bytes are
		/// needed. Bytes that do not start a good frame are dropped.
		/// </summary>
		protected abstract byte[] CutFrame(List<byte> buffer);

		protected abstract void Answer(byte[] frame);

		/// <summary>XOR of frame[from..to].</summary>
		protected static byte Xor(IList<byte> frame, int from, int to)
		{
			byte x = 0;
			for (int i = from; i <= to; i++)
			{
				x ^= frame[i];
			}
			return x;
		}
	}
}
