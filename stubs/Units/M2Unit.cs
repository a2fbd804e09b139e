// Stand-in for the M2 unit (the device is not on this machine). It answers the CompoWay/F frames
// of Kpcm2ComM2 over a pty: request STX, node "01", sub-address "00", SID "0", MRC SRC, data, ETX,
// BCC; reply STX, node, sub-address, end code "00", MRC SRC, response code "0000", data, ETX, BCC
// (BCC is the XOR of the bytes after STX through ETX; one word is two hex characters). It sends
// nothing unsolicited but EventReq ("4001"), once after a program opens the port and once after a
// firmware run, and exactly one reply to every request. It keeps its memory while it runs: the
// parameter area (ReadParam/WriteParam, kind "4000"), the general area (ReadGeneral/WriteGeneral,
// kind "00": version at 0x100F0, firmware at 0x810000) and its mode (normal, or loader "02").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Stubs
{
	public class M2Unit : UnitStub
	{
		public const string DeviceId = @"FTDIBUS\VID_0403+PID_6001+M2STUB\0000";
		public const int FirmwareAddr = 0x810000;
		private const byte STX = 0x02, ETX = 0x03;

		// 記憶
		public byte[] Params = InitialParams();
		public Dictionary<int, byte> General = InitialGeneral();
		public bool Loader;

		private DateTime m_EventAt = DateTime.MaxValue;

		public M2Unit(string portName)
			: base(new PtyPort(portName, DeviceId, "USB Serial Port"))
		{
		}

		/// <summary>Parameters 0x000-0x1FF, a byte a word: settings from 0x070 (channel 1 at 0x0D0/0x0D1).</summary>
		public static byte[] InitialParams()
		{
			byte[] p = new byte[0x200];
			for (int i = 0x30; i < 0x70; i++)
			{
				p[i] = (byte)i;
			}
			p[0xD0] = 1;
			p[0xD1] = 1;
			return p;
		}

		/// <summary>General area: version 01.02.05 and some data words.</summary>
		public static Dictionary<int, byte> InitialGeneral()
		{
			Dictionary<int, byte> g = new Dictionary<int, byte>();
			g[0x100F0] = 0x01;
			g[0x100F1] = 0x02;
			g[0x100F2] = 0x05;
			for (int i = 0; i < 8; i++)
			{
				g[0x010 + i] = (byte)(0xA0 + i);
			}
			return g;
		}

		/// <summary>The firmware written at 0x810000, up to the first word never written.</summary>
		public byte[] Firmware
		{
			get
			{
				List<byte> f = new List<byte>();
				byte b;
				while (General.TryGetValue(FirmwareAddr + f.Count, out b))
				{
					f.Add(b);
				}
				return f.ToArray();
			}
		}

		protected override byte[] CutFrame(List<byte> buf)
		{
			while (buf.Count > 0 && buf[0] != STX)
			{
				buf.RemoveAt(0);
			}
			int etx = buf.IndexOf(ETX);
			if (etx < 0 || buf.Count < etx + 2)
			{
				return null;
			}
			byte[] frame = buf.GetRange(0, etx + 2).ToArray();
			buf.RemoveRange(0, etx + 2);
			return Xor(frame, 1, etx) == frame[etx + 1] ? frame : null;
		}

		/// <summary>EventReq once the port is opened, and when a firmware run has ended.</summary>
		protected override void HostOpened()
		{
			m_EventAt = DateTime.Now.AddMilliseconds(500);
		}

		protected override void Idle()
		{
			if (DateTime.Now >= m_EventAt)
			{
				m_EventAt = DateTime.MaxValue;
				Log("M2 " + Port.PortName + ": EventReq");
				Port.Write(Frame("01000" + "4001"));
			}
		}

		protected override void Answer(byte[] frame)
		{
			string body = Encoding.ASCII.GetString(frame, 1, frame.Length - 3);
			if (body.Length == 14 && body.Substring(6, 4) == "4001")
			{
				Log("M2 " + Port.PortName + ": EventRes");
				return;
			}
			if (body.Length < 9)
			{
				return;
			}
			string code = body.Substring(5, 4);
			string data = body.Substring(9);
			Log(string.Format("M2 {0}: request {1} {2}", Port.PortName, code, data.Length > 24 ? data.Substring(0, 24) + "..." : data));
			string answer = "";
			switch (code)
			{
				case "0101":                                  // ReadParam / ReadGeneral
					{
						bool param;
						int addr = Address(data, out param), words = Hex(data.Substring(10, 4));
						StringBuilder sb = new StringBuilder();
						for (int i = 0; i < words; i++)
						{
							sb.Append(Read(param, addr + i).ToString("X2"));
						}
						answer = sb.ToString();
					}
					break;
				case "0102":                                  // WriteParam / WriteGeneral
					{
						bool param;
						int addr = Address(data, out param), words = Hex(data.Substring(10, 4));
						for (int i = 0; i < words; i++)
						{
							Write(param, addr + i, (byte)Hex(data.Substring(14 + i * 2, 2)));
						}
					}
					break;
				case "0601":                                  // ReadCtrl
					answer = (Loader ? "02" : "00") + "01";
					break;
				case "0801":                                  // Echo
					answer = data;
					break;
				case "3005":                                  // ModeChange
					ModeChange(data);
					break;
				case "3006":                                  // Operation
					Operation(data);
					break;
			}
			Port.Write(Frame("010000" + code + "0000" + answer));
		}

		private void ModeChange(string kind)
		{
			switch (kind)
			{
				case "0B00":
					Loader = true;
					break;
				case "0500":                                  // 設定の初期化
					Array.Copy(InitialParams(), 0x70, Params, 0x70, Params.Length - 0x70);
					break;
				case "0600":                                  // データの初期化
				case "0700":
					Array.Copy(InitialParams(), 0x30, Params, 0x30, 0x40);
					break;
			}
		}

		private void Operation(string kind)
		{
			switch (kind)
			{
				case "11":                                    // 書き換えたファームウェアで起動
					Loader = false;
					m_EventAt = DateTime.Now.AddSeconds(1);
					break;
				case "20":
				case "21":
				case "22":                                    // データの初期化
					foreach (int addr in new List<int>(General.Keys))
					{
						if (addr < FirmwareAddr && addr != 0x100F0 && addr != 0x100F1 && addr != 0x100F2)
						{
							General.Remove(addr);
						}
					}
					break;
			}
		}

		/// <summary>Kind "4000" and a 4-digit address (parameters), or kind "00" and a 6-digit one.</summary>
		private static int Address(string data, out bool param)
		{
			param = data.StartsWith("4000");
			return param ? Hex(data.Substring(4, 4)) : Hex(data.Substring(2, 6));
		}

		private byte Read(bool param, int addr)
		{
			byte b;
			if (param)
			{
				return addr < Params.Length ? Params[addr] : (byte)0;
			}
			return General.TryGetValue(addr, out b) ? b : (byte)0;
		}

		private void Write(bool param, int addr, byte value)
		{
			if (param)
			{
				if (addr < Params.Length)
				{
					Params[addr] = value;
				}
			}
			else
			{
				General[addr] = value;
			}
		}

		private static int Hex(string s)
		{
			return int.Parse(s, NumberStyles.HexNumber);
		}

		private static byte[] Frame(string body)
		{
			byte[] f = new byte[body.Length + 3];
			f[0] = STX;
			Encoding.ASCII.GetBytes(body).CopyTo(f, 1);
			f[f.Length - 2] = ETX;
			f[f.Length - 1] = Xor(f, 1, f.Length - 2);
			return f;
		}
	}
}
