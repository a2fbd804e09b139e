// Stand-in for the D2 unit (the device is not on this machine). It answers the binary requests
// of Kpcm2ComD2 over a pty: request STX, command, body, ETX, BCC; reply STX, command, status 0x30,
// payload, ETX, BCC (BCC is the XOR from STX through ETX). It keeps its memory while it runs:
// versions, the 128-byte settings backup whose first 80 bytes are the settings block, the
// 85,928-byte data image (logs at the addresses of Kpcm2ComD2.GetDataRanges) and what the
// updates sent. It starts from plain contents of its own making.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Stubs
{
	public class D2Unit : UnitStub
	{
		public const string DeviceId = @"USB\VID_0590&PID_00A5\D2STUB";
		public const int DataSize = 85928;
		private const int Block = 1020;
		private const byte STX = 0x02, ETX = 0x03, OK = 0x30, NG = 0x20;

		// 記憶
		public byte[] Version = { 0x01, 0x02, 0x03 };
		public byte[] VersionOs = { 0x02, 0x00, 0x01 };
		public byte[] VersionGui = { 0x03, 0x01, 0x00 };
		public byte[] Settings = InitialSettings();
		public byte[] Data = InitialData();
		/// <summary>What each update sent, by its start command (0x3E OS, 0x40 firmware, 0x44 GUI, 0x57 image).</summary>
		public Dictionary<byte, byte[]> Updates = new Dictionary<byte, byte[]>();

		// 更新の受信中
		private byte m_UpdateStart;
		private uint m_UpdateSize, m_UpdateSum;
		private byte[] m_UpdateData = new byte[0];
		private DateTime m_BackAt = DateTime.MaxValue;

		public D2Unit(string portName)
			: base(new PtyPort(portName, DeviceId, "D2 USB Serial"))
		{
		}

		/// <summary>The factory settings: the 80-byte block at the head of the 128-byte backup.</summary>
		public static byte[] InitialSettings()
		{
			byte[] s = new byte[128];
			byte[] block = {
				1, 1, 0,                    // LCD
				1, 0, 0, 0, 1, 1,           // display, event, control display
				1,                          // buzzer
				0, 0x90, 0x01,              // power saving: mode, 400
				0x49, 0x0C, 0xE3, 0x00,     // units: 3145, 227
				5, 3, 8,                    // graph
				3, 3, 3, 3, 3, 3, 3, 0, 0, 0, 1, 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 3 // time zone of each hour
			};
			Array.Copy(block, s, block.Length);
			return s;
		}

		/// <summary>An erased image (0xFF) with a few records of each log.</summary>
		public static byte[] InitialData()
		{
			byte[] d = new byte[DataSize];
			for (int i = 0; i < d.Length; i++)
			{
				d[i] = 0xFF;
			}
			Array.Copy(new byte[] { 0, 0, 0, 0, 0xFF, 0, 0, 0 }, d, 8);
			// エラー履歴 (0x10, 16 bytes): number, node, code, y m d h m s
			Put(d, 0x10, Le(1), new byte[] { 1, 5, 24, 6, 1, 9, 15, 0, 0xFF, 0xFF, 0xFF, 0xFF });
			Put(d, 0x20, Le(2), new byte[] { 2, 27, 24, 6, 2, 18, 40, 30, 0xFF, 0xFF, 0xFF, 0xFF });
			// 省エネログ (0x330, 24 bytes): y m d h, count, seconds, energy, voltage, max voltage, min sec kind
			Put(d, 0x330, new byte[] { 24, 6, 1, 10 }, Le(1), Le(120), Le(15), new byte[] { 0x33, 0x04, 0x44, 0x04, 30, 0, 1, 0 });
			Put(d, 0x348, new byte[] { 24, 6, 2, 13 }, Le(2), Le(300), Le(42), new byte[] { 0x35, 0x04, 0x4A, 0x04, 5, 10, 1, 0 });
			// 日 (0xBD48, 20 bytes, running totals): yy mm dd 0, generation, consumption, sold, bought
			Put(d, 0xBD48, new byte[] { 24, 6, 1, 0 }, Le(100), Le(80), Le(40), Le(20));
			Put(d, 0xBD5C, new byte[] { 24, 6, 2, 0 }, Le(250), Le(170), Le(100), Le(40));
			Put(d, 0xBD70, new byte[] { 24, 6, 3, 0 }, Le(380), Le(260), Le(150), Le(60));
			// 月 (0xF948) と 年 (0x12BA8), 32 bytes: date, generation, zones A-D, sold, bought
			Put(d, 0xF948, new byte[] { 24, 6, 1, 0 }, Le(3000), Le(500), Le(600), Le(700), Le(800), Le(1200), Le(900));
			Put(d, 0x12BA8, new byte[] { 23, 1, 1, 0 }, Le(36000), Le(6000), Le(7000), Le(8000), Le(9000), Le(15000), Le(11000));
			return d;
		}

		private static byte[] Le(int v)
		{
			return BitConverter.GetBytes(v);
		}

		private static void Put(byte[] d, int at, params byte[][] parts)
		{
			foreach (byte[] p in parts)
			{
				Array.Copy(p, 0, d, at, p.Length);
				at += p.Length;
			}
		}

		protected override byte[] CutFrame(List<byte> buf)
		{
			while (buf.Count > 0)
			{
				if (buf[0] != STX)
				{
					buf.RemoveAt(0);
					continue;
				}
				if (buf.Count < 4)
				{
					return null;
				}
				int len = RequestLength(buf);
				if (len < 0)
				{
					buf.RemoveAt(0);
					continue;
				}
				if (buf.Count < len)
				{
					return null;
				}
				if (buf[len - 2] != ETX || Xor(buf, 0, len - 2) != buf[len - 1])
				{
					buf.RemoveAt(0);
					continue;
				}
				byte[] frame = buf.GetRange(0, len).ToArray();
				buf.RemoveRange(0, len);
				return frame;
			}
			return null;
		}

		/// <summary>Whole length of a request by its command; -1 for an unknown command.</summary>
		private static int RequestLength(List<byte> f)
		{
			switch (f[1])
			{
				case 0x10: return 36;
				case 0x21: case 0x23: case 0x24: case 0x30: case 0x35: case 0x38: case 0x39: case 0x3A: case 0x46: return 4;
				case 0x3B: return 132;
				case 0x3C: case 0x51: case 0x52: case 0x54: case 0x71: return 6;
				case 0x3E: case 0x40: case 0x44: case 0x57: return 12;
				case 0x3D: case 0x3F: case 0x41: case 0x45: case 0x58: return f[2] + (f[3] << 8) + 6;
				case 0x72: return f[3] + 6;
				case 0x73: return 9;
			}
			return -1;
		}

		protected override void Answer(byte[] f)
		{
			byte cmd = f[1];
			Log(string.Format("D2 {0}: request 0x{1:X2}, {2} bytes", Port.PortName, cmd, f.Length));
			switch (cmd)
			{
				case 0x10: Reply(cmd, OK, Sub(f, 2, 32)); break;          // Echo
				case 0x30: Reply(cmd, OK); break;                            // TestMode
				case 0x21: Reply(cmd, OK, Version); break;
				case 0x23: Reply(cmd, OK, VersionOs); break;
				case 0x24: Reply(cmd, OK, VersionGui); break;
				case 0x35: break;                                            // SWReset: restarts, no reply
				case 0x38: Settings = InitialSettings(); Reply(cmd, OK); break;   // InitSet
				case 0x39: Data = InitialData(); Reply(cmd, OK); break;           // InitData
				case 0x3A: Reply(cmd, OK, Settings); break;                        // BackupSet
				case 0x3B: Settings = Sub(f, 2, 128); Reply(cmd, OK); break;      // RestoreSet
				case 0x3C: BackupBlock(f[2] | f[3] << 8); break;
				case 0x3D: RestoreBlock(f); break;
				case 0x3E: case 0x40: case 0x44: case 0x57: UpdateStart(f); break;
				case 0x3F: case 0x41: case 0x45: case 0x58: UpdateBlock(f); break;
				case 0x46:                                                   // UpdateMode
					Reply(cmd, OK);
					m_BackAt = DateTime.Now.AddSeconds(3);
					break;
				case 0x51: LogAll(cmd, f[2] | f[3] << 8, 0xBD48, 20, 768, 22); break;
				case 0x52: ErrorLogAll(f[2] | f[3] << 8); break;
				case 0x54: LogAll(cmd, f[2] | f[3] << 8, 0x330, 24, 1985, 26); break;
				case 0x71: Reply(cmd, OK, Sub(Settings, 0, f[3])); break;          // GetSetting
				case 0x72: Array.Copy(f, 4, Settings, 0, f[3]); Reply(cmd, OK); break; // SetSetting
				case 0x73:                                                   // GetData
					{
						int addr = (int)(BitConverter.ToUInt32(f, 2) - 0xE20000);
						Reply(cmd, OK, Sub(Data, addr, f[6]));
					}
					break;
			}
		}

		/// <summary>After UpdateMode the unit leaves the line and comes back on a new one.</summary>
		protected override void Idle()
		{
			if (DateTime.Now < m_BackAt)
			{
				return;
			}
			m_BackAt = DateTime.MaxValue;
			Thread.Sleep(500);
			Port.Close();
			Log("D2 " + Port.PortName + ": restarting in update mode");
			Thread.Sleep(2000);
			Port.Open();
		}

		private void BackupBlock(int index)
		{
			int total = (DataSize + Block - 1) / Block;
			int from = (index - 1) * Block;
			int n = Math.Max(0, Math.Min(Block, DataSize - from));
			byte[] p = new byte[6 + n];
			BitConverter.GetBytes((ushort)(4 + n)).CopyTo(p, 0);
			BitConverter.GetBytes((ushort)total).CopyTo(p, 2);
			BitConverter.GetBytes((ushort)index).CopyTo(p, 4);
			if (n > 0)
			{
				Array.Copy(Data, from, p, 6, n);
			}
			Reply(0x3C, OK, p);
		}

		/// <summary>Block: size(2) total(2) index(2) data; the index is acknowledged.</summary>
		private void RestoreBlock(byte[] f)
		{
			int size = f[2] | f[3] << 8, index = f[6] | f[7] << 8;
			int from = (index - 1) * Block;
			Array.Copy(f, 8, Data, from, Math.Min(size - 4, DataSize - from));
			Reply(0x3D, OK, new byte[] { f[6], f[7] });
		}

		private void UpdateStart(byte[] f)
		{
			m_UpdateStart = f[1];
			m_UpdateSize = BitConverter.ToUInt32(f, 2);
			m_UpdateSum = BitConverter.ToUInt32(f, 6);
			m_UpdateData = new byte[0];
			Reply(f[1], OK);
		}

		/// <summary>
		/// Update block: kept in order; the last one is checked against the length and sum of the
		/// start command (status 0x20 when they differ).
		/// </summary>
		private void UpdateBlock(byte[] f)
		{
			int size = f[2] | f[3] << 8, total = f[4] | f[5] << 8, index = f[6] | f[7] << 8;
			int from = (index - 1) * Block;
			if (m_UpdateData.Length < from + size - 4)
			{
				Array.Resize(ref m_UpdateData, from + size - 4);
			}
			Array.Copy(f, 8, m_UpdateData, from, size - 4);
			byte status = OK;
			if (index == total)
			{
				uint sum = 0;
				foreach (byte b in m_UpdateData)
				{
					sum += b;
				}
				if (m_UpdateData.Length == m_UpdateSize && sum == m_UpdateSum)
				{
					Updates[m_UpdateStart] = m_UpdateData;
				}
				else
				{
					status = NG;
				}
				Log(string.Format("D2 {0}: update 0x{1:X2} {2}, {3} bytes", Port.PortName, m_UpdateStart, status == OK ? "kept" : "refused", m_UpdateData.Length));
			}
			Reply(f[1], status, new byte[] { f[6], f[7] });
		}

		/// <summary>
		/// One record a request: total(2) index(2) then the record after a 2-byte head; only the
		/// records with a valid date are counted.
		/// </summary>
		private void LogAll(byte cmd, int index, int start, int size, int count, int recordLen)
		{
			List<int> valid = new List<int>();
			for (int i = 0; i < count; i++)
			{
				int at = start + i * size;
				if (Data[at] != 0xFF)
				{
					valid.Add(at);
				}
			}
			byte[] p = new byte[4 + recordLen];
			BitConverter.GetBytes((ushort)valid.Count).CopyTo(p, 0);
			BitConverter.GetBytes((ushort)index).CopyTo(p, 2);
			if (index >= 1 && index <= valid.Count)
			{
				Array.Copy(Data, valid[index - 1], p, 6, size);
			}
			Reply(cmd, OK, p);
		}

		/// <summary>
		/// Error history (0x10, 50 × 16 bytes) as 14-byte records: yyMMddHHmmss in ASCII, node, code.
		/// </summary>
		private void ErrorLogAll(int index)
		{
			List<int> valid = new List<int>();
			for (int i = 0; i < 50; i++)
			{
				if (Data[0x10 + i * 16 + 6] != 0xFF)
				{
					valid.Add(0x10 + i * 16);
				}
			}
			byte[] p = new byte[18];
			BitConverter.GetBytes((ushort)valid.Count).CopyTo(p, 0);
			BitConverter.GetBytes((ushort)index).CopyTo(p, 2);
			if (index >= 1 && index <= valid.Count)
			{
				int at = valid[index - 1];
				string date = string.Format("{0:00}{1:00}{2:00}{3:00}{4:00}{5:00}", Data[at + 6], Data[at + 7], Data[at + 8], Data[at + 9], Data[at + 10], Data[at + 11]);
				Encoding.ASCII.GetBytes(date).CopyTo(p, 4);
				p[16] = Data[at + 4];
				p[17] = Data[at + 5];
			}
			Reply(0x52, OK, p);
		}

		private void Reply(byte cmd, byte status, byte[] payload = null)
		{
			payload = payload ?? new byte[0];
			byte[] r = new byte[payload.Length + 5];
			r[0] = STX;
			r[1] = cmd;
			r[2] = status;
			payload.CopyTo(r, 3);
			r[r.Length - 2] = ETX;
			r[r.Length - 1] = Xor(r, 0, r.Length - 2);
			Port.Write(r);
		}

		private static byte[] Sub(byte[] a, int from, int len)
		{
			byte[] r = new byte[len];
			Array.Copy(a, from, r, 0, len);
			return r;
		}
	}
}
