using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace OMRON
{
	public class Kpcm1DataReader : IDisposable
	{
		private const ushort EntryValid = 32510;

		/// <summary>
		/// These buffers are static, so every instance shares and overwrites them.
		/// </summary>
		private static byte[] setting = new byte[512];

		private static byte[] data = new byte[1048575];

		public Kpcm1DataReader()
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool CheckFileFormat(StreamReader sr)
		{
			// Each marker is searched for only after the previous one, so the sections must appear
			// in this order. The result is true only when ";_HISTORY" is reached.
			bool result = false;
			// Buffered text must be discarded before rewinding the base stream. Otherwise ReadLine
			// returns data from the old position.
			sr.DiscardBufferedData();
			sr.BaseStream.Position = 0L;
			if (!sr.EndOfStream)
			{
				string text;
				do
				{
					text = sr.ReadLine();
				}
				while (text != ";VER_" && !sr.EndOfStream);
			}
			if (!sr.EndOfStream)
			{
				string text;
				do
				{
					text = sr.ReadLine();
				}
				while (text != ";_VER" && !sr.EndOfStream);
			}
			if (!sr.EndOfStream)
			{
				string text;
				do
				{
					text = sr.ReadLine();
				}
				while (text != ";TOOLVER_" && !sr.EndOfStream);
			}
			if (!sr.EndOfStream)
			{
				string text;
				do
				{
					text = sr.ReadLine();
				}
				while (text != ";_TOOLVER" && !sr.EndOfStream);
			}
			if (!sr.EndOfStream)
			{
				string text;
				do
				{
					text = sr.ReadLine();
				}
				while (text != ";SETTING_" && !sr.EndOfStream);
			}
			if (!sr.EndOfStream)
			{
				string text;
				do
				{
					text = sr.ReadLine();
				}
				while (text != ";_SETTING" && !sr.EndOfStream);
			}
			if (!sr.EndOfStream)
			{
				string text;
				do
				{
					text = sr.ReadLine();
				}
				while (text != ";HISTORY_" && !sr.EndOfStream);
			}
			if (!sr.EndOfStream)
			{
				while (true)
				{
					string text = sr.ReadLine();
					if (text == ";_HISTORY")
					{
						break;
					}
					// End of stream is tested after the comparison, so a ";_HISTORY" on the final
					// line still counts.
					if (sr.EndOfStream)
					{
						return result;
					}
				}
				result = true;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool ReadSetting(StreamReader sr)
		{
			Regex regex = new Regex("[0-9a-fA-F]{2}:[0-9a-fA-F]{4}$");
			sr.DiscardBufferedData();
			sr.BaseStream.Position = 0L;
			while (sr.ReadLine() != ";SETTING_")
			{
			}
			string text = sr.ReadLine();
			if (text != ";_SETTING")
			{
				do
				{
					Match match = regex.Match(text);
					if (!match.Success)
					{
						return false;
					}
					// The two hex digits give a word index, and shifting left by 1 turns it into a
					// byte offset. "1A:BEEF" stores 0xBE at 52 and 0xEF at 53. The largest index,
					// 0xFF, reaches byte 511 of the 512-byte buffer.
					uint address = uint.Parse(match.Value.Substring(0, 2), NumberStyles.HexNumber) << 1;
					int offset = 0;
					int position = 3;
					do
					{
						setting[offset + (int)address] = byte.Parse(match.Value.Substring(position, 2), NumberStyles.HexNumber);
						offset++;
						position += 2;
					}
					while (position < 7);
					text = sr.ReadLine();
				}
				while (text != ";_SETTING");
			}
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool ReadData(StreamReader sr)
		{
			Regex regex = new Regex("[0-9a-fA-F]{8}:[0-9a-fA-F]{2048}$");
			sr.DiscardBufferedData();
			sr.BaseStream.Position = 0L;
			while (sr.ReadLine() != ";HISTORY_")
			{
			}
			string text = sr.ReadLine();
			if (text != ";_HISTORY")
			{
				do
				{
					Match match = regex.Match(text);
					if (!match.Success)
					{
						return false;
					}
					// The address is masked to 20 bits. Each line carries 2048 hex digits, which
					// is 1024 bytes, read from position 9 up to 2055.
					uint address = uint.Parse(match.Value.Substring(0, 8), NumberStyles.HexNumber) & 0xFFFFFu;
					int offset = 0;
					int position = 9;
					do
					{
						data[offset + (int)address] = byte.Parse(match.Value.Substring(position, 2), NumberStyles.HexNumber);
						offset++;
						position += 2;
					}
					while (position < 2057);
					text = sr.ReadLine();
				}
				while (text != ";_HISTORY");
			}
			return true;
		}

		private unsafe void OtherDataSet(KPCM2_RESTORE_DATA* restore)
		{
			byte* ptr = (byte*)restore;
			*(int*)(ptr + 16) = 0;
			ptr[21] = 0;
			ptr[22] = 0;
			ptr[23] = 0;
			ptr[20] = 0xFF;
			*(int*)ptr = 1296257099;
			*(int*)(ptr + 4) = 1413755460;
			*(int*)(ptr + 8) = 85928;
			uint sum = 0u;
			byte* body = ptr + 16;
			// The checksum is a plain byte sum over the 85928 bytes that start at offset 16, kept
			// modulo 2^32 and stored at offset 12. The fields at offsets 16 to 23 are written
			// before this loop because they fall inside the summed range.
			for (int i = 0; i < 85928; i++)
			{
				sum += body[i];
			}
			*(int*)(ptr + 12) = (int)sum;
		}

		private unsafe void ErrorhistFormatConvert(D2ST_ERRHIST* kpcm2_sum, KPCM1_ERRORHIST_SUMMARY* kpcm1_sum)
		{
			byte* src = (byte*)kpcm1_sum;
			int index = 0;
			for (int count = 0; count < 100; count++)
			{
				// Slots wrap after 50, so later source records overwrite earlier slots.
				if (index >= 50)
				{
					index = 0;
				}
				byte* dst = (byte*)kpcm2_sum + index * 16;
				// Conversion stops at the first record not flagged EntryValid, so records after a
				// gap are never copied.
				if (*(ushort*)(src + 18) != EntryValid)
				{
					break;
				}
				dst[5] = (byte)*(ushort*)(src + 2);
				dst[4] = (byte)*(ushort*)src;
				*(int*)dst = *(ushort*)(src + 14);
				dst[6] = BcdToHex(src[7]);
				dst[7] = BcdToHex(src[6]);
				dst[8] = BcdToHex(src[5]);
				dst[9] = BcdToHex(src[11]);
				dst[10] = BcdToHex(src[10]);
				dst[11] = BcdToHex(src[9]);
				index++;
				src += 20;
			}
		}

		private unsafe void VolthistFormatConvert(D2ST_VOLTRISEHIST* kpcm2_sum, KPCM1_VOLTHIST_SUMMARY* kpcm1_sum)
		{
			uint total = 0u;
			byte* src = (byte*)kpcm1_sum;
			int index = 0;
			for (int count = 0; count < 806; count++)
			{
				if (index >= 1985)
				{
					index = 0;
				}
				byte* dst = (byte*)kpcm2_sum + index * 24;
				if (*(ushort*)(src + 28) != EntryValid)
				{
					break;
				}
				*(int*)(dst + 4) = *(int*)(src + 6) + (int)total;
				*(int*)(dst + 8) = *(int*)(src + 10);
				*(int*)(dst + 12) = *(int*)(src + 14);
				*(ushort*)(dst + 16) = *(ushort*)(src + 18);
				*(ushort*)(dst + 18) = *(ushort*)(src + 20);
				dst[22] = (byte)*(ushort*)src;
				dst[0] = BcdToHex(src[5]);
				dst[1] = BcdToHex(src[4]);
				dst[2] = BcdToHex(src[3]);
				dst[3] = BcdToHex(src[2]);
				dst[20] = BcdToHex(src[23]);
				dst[21] = BcdToHex(src[22]);
				total = (uint)*(int*)(dst + 4);
				// The slot index advances by 5, so consecutive records land 120 bytes apart, and
				// the index wraps to 0 once it reaches 1985.
				index += 5;
				src += 30;
			}
		}

		private unsafe void YearlyFormatConvert(D2ST_PASTLIST_MONTH* kpcm2_sum, KPCM1_YEARLY_SUMMARY* kpcm1_sum)
		{
			byte* src = (byte*)kpcm1_sum;
			int index = 0;
			for (int count = 0; count < 120; count++)
			{
				if (index >= 192)
				{
					index = 0;
				}
				byte* dst = (byte*)kpcm2_sum + index * 32;
				if (*(ushort*)(src + 38) != EntryValid)
				{
					break;
				}
				*(int*)(dst + 4) = *(int*)(src + 4);
				*(int*)(dst + 8) = *(int*)(src + 8);
				*(int*)(dst + 12) = *(int*)(src + 12);
				*(int*)(dst + 16) = *(int*)(src + 16);
				*(int*)(dst + 20) = *(int*)(src + 20);
				*(int*)(dst + 24) = *(int*)(src + 24);
				*(int*)(dst + 28) = *(int*)(src + 28);
				dst[0] = BcdToHex(src[3]);
				dst[1] = BcdToHex(src[2]);
				dst[2] = BcdToHex(src[1]);
				dst[3] = BcdToHex(src[0]);
				index++;
				src += 40;
			}
		}

		private unsafe void MonthlyFormatConvert(D2ST_PASTLIST_MONTH* kpcm2_sum, KPCM1_MONTHLY_SUMMARY* kpcm1_sum)
		{
			byte* src = (byte*)kpcm1_sum;
			int index = 0;
			for (int count = 0; count < 744; count++)
			{
				if (index >= 403)
				{
					index = 0;
				}
				byte* dst = (byte*)kpcm2_sum + index * 32;
				if (*(ushort*)(src + 38) != EntryValid)
				{
					break;
				}
				*(int*)(dst + 4) = *(int*)(src + 4);
				*(int*)(dst + 8) = *(int*)(src + 8);
				*(int*)(dst + 12) = *(int*)(src + 12);
				*(int*)(dst + 16) = *(int*)(src + 16);
				*(int*)(dst + 20) = *(int*)(src + 20);
				*(int*)(dst + 24) = *(int*)(src + 24);
				*(int*)(dst + 28) = *(int*)(src + 28);
				dst[0] = BcdToHex(src[3]);
				dst[1] = BcdToHex(src[2]);
				dst[2] = BcdToHex(src[1]);
				dst[3] = BcdToHex(src[0]);
				index++;
				src += 40;
			}
		}

		private unsafe void DailyFormatConvert(D2ST_PASTLIST_DAY* kpcm2_sum, KPCM1_DAILY_SUMMARY* kpcm1_sum)
		{
			uint total1 = 0u;
			uint total2 = 0u;
			uint total3 = 0u;
			uint total4 = 0u;
			byte* src = (byte*)kpcm1_sum;
			int index = 0;
			for (int count = 0; count < 1488; count++)
			{
				if (index >= 768)
				{
					index = 0;
				}
				byte* dst = (byte*)kpcm2_sum + index * 20;
				if (*(ushort*)(src + 38) != EntryValid)
				{
					break;
				}
				*(int*)(dst + 4) = *(int*)(src + 4) + (int)total1;
				*(int*)(dst + 8) = *(int*)(src + 8) + (int)total2;
				*(int*)(dst + 12) = *(int*)(src + 12) + (int)total3;
				*(int*)(dst + 16) = *(int*)(src + 16) + (int)total4;
				dst[0] = BcdToHex(src[3]);
				dst[1] = BcdToHex(src[2]);
				dst[2] = BcdToHex(src[1]);
				dst[3] = BcdToHex(src[0]);
				total1 = (uint)*(int*)(dst + 4);
				total2 = (uint)*(int*)(dst + 8);
				total3 = (uint)*(int*)(dst + 12);
				total4 = (uint)*(int*)(dst + 16);
				index++;
				src += 40;
			}
		}

		/// <summary>
		/// Converts packed BCD to binary, so 0x25 becomes 25. Nibbles above 9 are not rejected.
		/// </summary>
		private byte BcdToHex(byte c)
		{
			return (byte)((c >> 4) * 10 + (c & 0xF));
		}

		private static unsafe int daily_log_comparator(void* _a, void* _b)
		{
			// Entries not flagged EntryValid sort after valid ones, and two such entries compare
			// equal. Valid entries are ordered ascending by the int at offset 0.
			ushort flag = *(ushort*)((byte*)_a + 38);
			if (flag != EntryValid && *(ushort*)((byte*)_b + 38) != EntryValid)
			{
				return 0;
			}
			if (flag != EntryValid)
			{
				return 1;
			}
			if (*(ushort*)((byte*)_b + 38) != EntryValid)
			{
				return -1;
			}
			return *(int*)_a - *(int*)_b;
		}

		private static unsafe int monthly_log_comparator(void* _a, void* _b)
		{
			ushort flag = *(ushort*)((byte*)_a + 38);
			if (flag != EntryValid && *(ushort*)((byte*)_b + 38) != EntryValid)
			{
				return 0;
			}
			if (flag != EntryValid)
			{
				return 1;
			}
			if (*(ushort*)((byte*)_b + 38) != EntryValid)
			{
				return -1;
			}
			return *(int*)_a - *(int*)_b;
		}

		private static unsafe int yearly_log_comparator(void* _a, void* _b)
		{
			ushort flag = *(ushort*)((byte*)_a + 38);
			if (flag != EntryValid && *(ushort*)((byte*)_b + 38) != EntryValid)
			{
				return 0;
			}
			if (flag != EntryValid)
			{
				return 1;
			}
			if (*(ushort*)((byte*)_b + 38) != EntryValid)
			{
				return -1;
			}
			return *(int*)_a - *(int*)_b;
		}

		private static unsafe int volt_log_comparator(void* _a, void* _b)
		{
			ushort flag = *(ushort*)((byte*)_a + 28);
			if (flag != EntryValid && *(ushort*)((byte*)_b + 28) != EntryValid)
			{
				return 0;
			}
			if (flag != EntryValid)
			{
				return 1;
			}
			if (*(ushort*)((byte*)_b + 28) != EntryValid)
			{
				return -1;
			}
			// The key is the int at offset 2, the bytes that VolthistFormatConvert turns into
			// dst[0..3].
			return *(int*)((byte*)_a + 2) - *(int*)((byte*)_b + 2);
		}

		private static unsafe int error_log_comparator(void* _a, void* _b)
		{
			ushort flag = *(ushort*)((byte*)_a + 18);
			if (flag != EntryValid && *(ushort*)((byte*)_b + 18) != EntryValid)
			{
				return 0;
			}
			if (flag != EntryValid)
			{
				return 1;
			}
			if (*(ushort*)((byte*)_b + 18) != EntryValid)
			{
				return -1;
			}
			// The key is the ushort at offset 14, the same field copied to dst[0..3] in
			// ErrorhistFormatConvert.
			return *(ushort*)((byte*)_a + 14) - *(ushort*)((byte*)_b + 14);
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize((object)this);
		}
	}
}
