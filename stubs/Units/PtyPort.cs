// Stand-in for the serial line between the programs and a unit: a pseudo-terminal whose slave is
// linked as COMn in the current folder (Mono opens a port name as a path), registered in
// serial-devices.txt for the device-query stand-in (stubs/SystemManagement). The programs must
// run with stubs/serial/ptyline.so preloaded, which answers the modem-line ioctls on the pty.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Stubs
{
	/// <summary>
	/// The unit's end of a serial port: the master side of a pty, COMn linked to its slave.
	/// </summary>
	public sealed class PtyPort : IDisposable
	{
		public const string DeviceList = "serial-devices.txt";

		private readonly string m_PortName;
		private readonly string m_DeviceId;
		private readonly string m_DeviceName;
		private int m_Master = -1;
		private string m_Slave;
		private static readonly object s_ListLock = new object();

		public PtyPort(string portName, string deviceId, string deviceName)
		{
			m_PortName = portName;
			m_DeviceId = deviceId;
			m_DeviceName = deviceName + " (" + portName + ")";
		}

		public string PortName { get { return m_PortName; } }

		/// <summary>
		/// Opens a new pty, links COMn to it and registers the device.
		/// </summary>
		public void Open()
		{
			int fd = posix_openpt(O_RDWR | O_NOCTTY);
			// ptsname_r, since ptsname's one buffer is shared by units opened at the same time.
			StringBuilder slave = new StringBuilder(64);
			if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0 || ptsname_r(fd, slave, (IntPtr)slave.Capacity) != 0)
			{
				throw new IOException("cannot open a pseudo-terminal");
			}
			m_Slave = slave.ToString();
			m_Master = fd;
			ResetLine();
			if (File.Exists(m_PortName) || IsLink(m_PortName))
			{
				File.Delete(m_PortName);
			}
			if (symlink(m_Slave, m_PortName) != 0)
			{
				throw new IOException("cannot link " + m_PortName + " to " + m_Slave);
			}
			Register(true);
		}

		/// <summary>
		/// Puts the line in raw mode at 38400 baud, as a new pty is: before a program opens it, and
		/// after it closed it, since Mono refuses to open a port again at the speed it already has.
		/// </summary>
		public void ResetLine()
		{
			int s = open(m_Slave, O_RDWR | O_NOCTTY);
			if (s >= 0)
			{
				byte[] tio = new byte[256];
				if (tcgetattr(s, tio) == 0)
				{
					cfmakeraw(tio);
					cfsetspeed(tio, B38400);
					tcsetattr(s, 0, tio);
				}
				close(s);
			}
		}

		/// <summary>
		/// Unregisters the device, removes COMn and closes the pty.
		/// </summary>
		public void Close()
		{
			Register(false);
			if (IsLink(m_PortName))
			{
				File.Delete(m_PortName);
			}
			if (m_Master >= 0)
			{
				close(m_Master);
				m_Master = -1;
			}
		}

		public void Dispose()
		{
			Close();
		}

		/// <summary>
		/// True while a program has the port open.
		/// </summary>
		public bool HostConnected
		{
			get
			{
				PollFd p = new PollFd { fd = m_Master, events = POLLIN };
				PollFd[] fds = { p };
				poll(fds, 1, 0);
				return (fds[0].revents & POLLHUP) == 0;
			}
		}

		/// <summary>
		/// Reads what has arrived, waiting at most timeoutMs; an empty array when nothing came.
		/// </summary>
		public byte[] Read(int timeoutMs)
		{
			PollFd[] fds = { new PollFd { fd = m_Master, events = POLLIN } };
			if (m_Master < 0 || poll(fds, 1, timeoutMs) <= 0 || (fds[0].revents & POLLIN) == 0)
			{
				if (m_Master >= 0 && (fds[0].revents & POLLHUP) != 0)
				{
					Thread.Sleep(Math.Min(timeoutMs, 50));
				}
				return new byte[0];
			}
			byte[] buf = new byte[4096];
			int n = read(m_Master, buf, (IntPtr)buf.Length);
			if (n <= 0)
			{
				return new byte[0];
			}
			Array.Resize(ref buf, n);
			return buf;
		}

		public void Write(byte[] data)
		{
			int done = 0;
			while (done < data.Length && m_Master >= 0)
			{
				byte[] rest = new byte[data.Length - done];
				Array.Copy(data, done, rest, 0, rest.Length);
				int n = write(m_Master, rest, (IntPtr)rest.Length);
				if (n <= 0)
				{
					Thread.Sleep(5);
					continue;
				}
				done += n;
			}
		}

		/// <summary>
		/// Adds or removes this device's line in the device list ("DeviceID&lt;TAB&gt;Name").
		/// </summary>
		private void Register(bool add)
		{
			// The other unit's stand-in may run in another process: its first byte is locked
			// (an fcntl lock, dropped if the process dies) while the list is changed.
			lock (s_ListLock)
			using (FileStream file = new FileStream(DeviceList, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
			{
				while (true)
				{
					try
					{
						file.Lock(0, 1);
						break;
					}
					catch (IOException)
					{
						Thread.Sleep(10);
					}
				}
				StringBuilder sb = new StringBuilder();
				foreach (string line in new StreamReader(file).ReadToEnd().Split('\n'))
				{
					if (line.Length > 0 && !line.EndsWith("(" + m_PortName + ")"))
					{
						sb.Append(line).Append('\n');
					}
				}
				if (add)
				{
					sb.Append(m_DeviceId).Append('\t').Append(m_DeviceName).Append('\n');
				}
				byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
				file.SetLength(0);
				file.Position = 0;
				file.Write(bytes, 0, bytes.Length);
				file.Unlock(0, 1);
			}
		}

		private static bool IsLink(string path)
		{
			try
			{
				return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
			}
			catch (IOException)
			{
				return false;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int fd;
			public short events;
			public short revents;
		}

		private const int O_RDWR = 2;
		private const int O_NOCTTY = 0x100;
		private const short POLLIN = 1;
		private const short POLLHUP = 0x10;
		private const uint B38400 = 0xF;

		[DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
		[DllImport("libc")] private static extern int grantpt(int fd);
		[DllImport("libc")] private static extern int unlockpt(int fd);
		[DllImport("libc")] private static extern int ptsname_r(int fd, StringBuilder buf, IntPtr buflen);
		[DllImport("libc")] private static extern int open(string path, int flags);
		[DllImport("libc")] private static extern int close(int fd);
		[DllImport("libc")] private static extern int read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc")] private static extern int write(int fd, byte[] buf, IntPtr count);
		[DllImport("libc")] private static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);
		[DllImport("libc")] private static extern int symlink(string target, string linkpath);
		[DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
		[DllImport("libc")] private static extern int tcsetattr(int fd, int action, byte[] termios);
		[DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
		[DllImport("libc")] private static extern int cfsetspeed(byte[] termios, uint speed);
	}
}
