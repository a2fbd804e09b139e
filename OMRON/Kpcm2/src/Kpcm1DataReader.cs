using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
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

		/// <summary>
		/// The whole 20-bit address space of the ;HISTORY_ lines (0x00000 to 0xFFFFF).
		/// </summary>
		private static byte[] data = new byte[0x100000];

		// KPCM1 memory map of the history area inside data (20-bit addresses of the ;HISTORY_
		// lines). It is not documented anywhere: the addresses are those of the KPCM1 unit, and
		// the record counts are the loop limits of the *FormatConvert methods.
		//   0x00000  error history summary     100 records x 20 bytes
		//   0x01000  voltage rise history      806 records x 30 bytes
		//   0x07000  yearly summary            120 records x 40 bytes
		//   0x09000  monthly summary           744 records x 40 bytes
		//   0x11000  daily summary            1488 records x 40 bytes
		private const int ErrorhistAddress = 0x00000;
		private const int ErrorhistCount = 100;
		private const int VolthistAddress = 0x01000;
		private const int VolthistCount = 806;
		private const int YearlyAddress = 0x07000;
		private const int YearlyCount = 120;
		private const int MonthlyAddress = 0x09000;
		private const int MonthlyCount = 744;
		private const int DailyAddress = 0x11000;
		private const int DailyCount = 1488;

		/// <summary>
		/// Size of the D2 data image, the KPCM2_RESTORE_DATA without its 16-byte header.
		/// </summary>
		private const int D2DataSize = 85928;

		private unsafe delegate int RecordComparator(void* a, void* b);

		public Kpcm1DataReader()
		{
		}

		/// <summary>
		/// Reads an old-format (KPCM1) text data file and converts it into the D2 data image.
		/// Returns the 85928-byte image, or null when the file is not in the old format, a line
		/// is rejected, or kind is not "data". I/O exceptions are passed to the caller.
		/// </summary>
		public unsafe byte[] DataRead(string file, string kind)
		{
			if (kind != "data")
			{
				return null;
			}
			// Unwritten KPCM1 records stay 0x00, so they are never flagged EntryValid.
			Array.Clear(setting, 0, setting.Length);
			Array.Clear(data, 0, data.Length);
			using (StreamReader sr = new StreamReader(file, Encoding.ASCII))
			{
				if (!CheckFileFormat(sr) || !ReadSetting(sr) || !ReadData(sr))
				{
					return null;
				}
			}
			// Valid records ascending by their key, invalid ones last, as the converters expect.
			SortRecords(ErrorhistAddress, ErrorhistCount, sizeof(KPCM1_ERRORHIST_SUMMARY), error_log_comparator);
			SortRecords(VolthistAddress, VolthistCount, sizeof(KPCM1_VOLTHIST_SUMMARY), volt_log_comparator);
			SortRecords(YearlyAddress, YearlyCount, sizeof(KPCM1_YEARLY_SUMMARY), yearly_log_comparator);
			SortRecords(MonthlyAddress, MonthlyCount, sizeof(KPCM1_MONTHLY_SUMMARY), monthly_log_comparator);
			SortRecords(DailyAddress, DailyCount, sizeof(KPCM1_DAILY_SUMMARY), daily_log_comparator);
			// Slots the converters do not write keep 0xFF, the erased state of the unit's memory.
			byte[] image = new byte[sizeof(KPCM2_RESTORE_DATA)];
			for (int i = 0; i < image.Length; i++)
			{
				image[i] = 0xFF;
			}
			fixed (byte* dst = image, src = data)
			{
				KPCM2_RESTORE_DATA* restore = (KPCM2_RESTORE_DATA*)dst;
				ErrorhistFormatConvert((D2ST_ERRHIST*)restore->ErrHist, (KPCM1_ERRORHIST_SUMMARY*)(src + ErrorhistAddress));
				VolthistFormatConvert((D2ST_VOLTRISEHIST*)restore->VoltHist, (KPCM1_VOLTHIST_SUMMARY*)(src + VolthistAddress));
				YearlyFormatConvert((D2ST_PASTLIST_MONTH*)restore->YearList, (KPCM1_YEARLY_SUMMARY*)(src + YearlyAddress));
				MonthlyFormatConvert((D2ST_PASTLIST_MONTH*)restore->MonthList, (KPCM1_MONTHLY_SUMMARY*)(src + MonthlyAddress));
				DailyFormatConvert((D2ST_PASTLIST_DAY*)restore->DayList, (KPCM1_DAILY_SUMMARY*)(src + DailyAddress));
				OtherDataSet(restore);
			}
			byte[] body = new byte[D2DataSize];
			Buffer.BlockCopy(image, 16, body, 0, D2DataSize);
			return body;
		}

		/// <summary>
		/// Sorts count records of size bytes at offset in data with a qsort-style comparator
		/// (insertion sort, stable).
		/// </summary>
		private static unsafe void SortRecords(int offset, int count, int size, RecordComparator comparator)
		{
			byte[] record = new byte[size];
			fixed (byte* p = data)
			{
				byte* first = p + offset;
				for (int i = 1; i < count; i++)
				{
					int j = i;
					while (j > 0 && comparator(first + (j - 1) * size, first + i * size) > 0)
					{
						j--;
					}
					if (j < i)
					{
						// Record i moves to slot j, and records j to i-1 move up by one.
						Array.Copy(data, offset + i * size, record, 0, size);
						Array.Copy(data, offset + j * size, data, offset + (j + 1) * size, (i - j) * size);
						Array.Copy(record, 0, data, offset + j * size, size);
					}
				}
			}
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
			*(int*)(ptr + 8) = D2DataSize;
			uint sum = 0u;
			byte* body = ptr + 16;
			// The checksum is a plain byte sum over the 85928 bytes that start at offset 16, kept
			// modulo 2^32 and stored at offset 12. The fields at offsets 16 to 23 are written
			// before this loop because they fall inside the summed range.
			for (int i = 0; i < D2DataSize; i++)
			{
				sum += body[i];
			}
			*(int*)(ptr + 12) = (int)sum;
		}

		private unsafe void ErrorhistFormatConvert(D2ST_ERRHIST* kpcm2_sum, KPCM1_ERRORHIST_SUMMARY* kpcm1_sum)
		{
			byte* src = (byte*)kpcm1_sum;
			int index = 0;
			for (int count = 0; count < ErrorhistCount; count++)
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
			for (int count = 0; count < VolthistCount; count++)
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
			for (int count = 0; count < YearlyCount; count++)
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
			for (int count = 0; count < MonthlyCount; count++)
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
			for (int count = 0; count < DailyCount; count++)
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
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// D2 error history record (16 bytes).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct D2ST_ERRHIST
	{
		public fixed byte Data[16];
	}

	/// <summary>
	/// D2 voltage rise history record (24 bytes).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct D2ST_VOLTRISEHIST
	{
		public fixed byte Data[24];
	}

	/// <summary>
	/// D2 day list record (20 bytes).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct D2ST_PASTLIST_DAY
	{
		public fixed byte Data[20];
	}

	/// <summary>
	/// D2 month and year list record (32 bytes).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct D2ST_PASTLIST_MONTH
	{
		public fixed byte Data[32];
	}

	/// <summary>
	/// KPCM1 error history summary record (20 bytes, EntryValid at +18).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct KPCM1_ERRORHIST_SUMMARY
	{
		public fixed byte Data[20];
	}

	/// <summary>
	/// KPCM1 voltage rise history record (30 bytes, EntryValid at +28).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct KPCM1_VOLTHIST_SUMMARY
	{
		public fixed byte Data[30];
	}

	/// <summary>
	/// KPCM1 yearly summary record (40 bytes, EntryValid at +38).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct KPCM1_YEARLY_SUMMARY
	{
		public fixed byte Data[40];
	}

	/// <summary>
	/// KPCM1 monthly summary record (40 bytes, EntryValid at +38).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct KPCM1_MONTHLY_SUMMARY
	{
		public fixed byte Data[40];
	}

	/// <summary>
	/// KPCM1 daily summary record (40 bytes, EntryValid at +38).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct KPCM1_DAILY_SUMMARY
	{
		public fixed byte Data[40];
	}

	/// <summary>
	/// KPCM2 restore data: the 16-byte header and the 85928-byte D2 data image (85944 bytes).
	/// The list addresses are those of Kpcm2ComD2.GetDataRanges, counted from the image start.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct KPCM2_RESTORE_DATA
	{
		public int Id;                          // "KPCM"
		public int Type;                        // "D2DT"
		public int Size;                        // 85928
		public int Sum;                         // byte sum of the image
		public fixed byte Info[8];              // image 0x00000, written by OtherDataSet
		public fixed byte Reserved1[8];         // image 0x00008
		public fixed byte ErrHist[50 * 16];     // image 0x00010, 50 x D2ST_ERRHIST
		public fixed byte VoltHist[1985 * 24];  // image 0x00330, 1985 x D2ST_VOLTRISEHIST
		public fixed byte DayList[768 * 20];    // image 0x0BD48, 768 x D2ST_PASTLIST_DAY
		public fixed byte MonthList[403 * 32];  // image 0x0F948, 403 x D2ST_PASTLIST_MONTH
		public fixed byte YearList[192 * 32];   // image 0x12BA8, 192 x D2ST_PASTLIST_MONTH
		public fixed byte Reserved2[3072];      // image 0x143A8 up to 0x14FA8 (85928)
	}
}
