/*
 * Builds KPCM1 text files with VER, TOOLVER, SETTING and HISTORY sections, each opened by ;NAME_
 * and closed by ;_NAME. It passes them to Kpcm1DataReader.DataRead and checks where each record
 * lands in the D2 image. The helpers are internal because OldFormatRestoreTest uses them too, and
 * both classes sit in the Kpcm1 collection.
 */
using System;
using System.IO;
using System.Text;
using OMRON;
using Xunit;

namespace Tests
{
	[Collection("Kpcm1")]
	public class Kpcm1DataReaderTest
	{
		/// <summary>
		/// Written at a record's flag offset to mark the record valid.
		/// </summary>
		const ushort EntryValid = 0x7EFE;

		/// <summary>
		/// One ;HISTORY_ line: 8 address digits, ':' and 1024 bytes as 2048 hex digits.
		/// </summary>
		internal static string HistoryLine(int address, byte[] bytes)
		{
			StringBuilder sb = new StringBuilder(address.ToString("X8") + ":");
			for (int i = 0; i < 1024; i++)
			{
				// Pads with zeros up to 1024 bytes. Anything past 1024 is dropped.
				sb.Append((i < bytes.Length ? bytes[i] : (byte)0).ToString("X2"));
			}
			return sb.ToString();
		}

		internal static string OldFile(params string[] history)
		{
			return ";VER_\r\n1.00\r\n;_VER\r\n;TOOLVER_\r\n1.00\r\n;_TOOLVER\r\n;SETTING_\r\n1A:BEEF\r\n;_SETTING\r\n"
				+ ";HISTORY_\r\n" + string.Join("\r\n", history) + "\r\n;_HISTORY\r\n";
		}

		/// <summary>
		/// A KPCM1 record: BCD date bytes at 0, ints from intOffset on, EntryValid at flagOffset.
		/// </summary>
		internal static byte[] Record(int size, int flagOffset, byte[] head, int intOffset, params int[] values)
		{
			byte[] r = new byte[size];
			head.CopyTo(r, 0);
			for (int i = 0; i < values.Length; i++)
			{
				BitConverter.GetBytes(values[i]).CopyTo(r, intOffset + i * 4);
			}
			// Written little-endian, as FE 7E. It overwrites any head bytes at that place.
			BitConverter.GetBytes(EntryValid).CopyTo(r, flagOffset);
			return r;
		}

		static byte[] Read(string text)
		{
			// A unique temp file. It is deleted in finally even when DataRead throws.
			string file = Path.Combine(Path.GetTempPath(), "kpcm1_" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, text, Encoding.ASCII);
			try
			{
				using (Kpcm1DataReader reader = new Kpcm1DataReader())
				{
					return reader.DataRead(file, "data");
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		static byte[] Slice(byte[] b, int offset, int count)
		{
			byte[] r = new byte[count];
			Array.Copy(b, offset, r, 0, count);
			return r;
		}

		[Fact]
		public void OldFormatFileTurnsIntoD2Image()
		{
			// Error: 3 and 1 at +0/+2, BCD date 24-06-15 at +7..+5, time 12:34:56 at +11..+9, key 0x1234 at +14.
			byte[] error = Record(20, 18, new byte[] { 3, 0, 1, 0, 0, 0x15, 0x06, 0x24, 0, 0x56, 0x34, 0x12, 0, 0, 0x34, 0x12 }, 20);
			byte[] day = Record(40, 38, new byte[] { 0x00, 0x15, 0x06, 0x24 }, 4, 100, 200, 300, 400);
			byte[] month = Record(40, 38, new byte[] { 0x00, 0x01, 0x06, 0x24 }, 4, 1, 2, 3, 4, 5, 6, 7);

			// The history lines give each record the address the reader takes it from. The last
			// line is empty.
			byte[] image = Read(OldFile(HistoryLine(0x00000, error), HistoryLine(0x09000, month), HistoryLine(0x11000, day), HistoryLine(0xFFC00, new byte[0])));

			// The image is 85928 bytes however few records the file holds.
			Assert.Equal(85928, image.Length);
			Assert.Equal(new byte[] { 0, 0, 0, 0, 0xFF, 0, 0, 0 }, Slice(image, 0, 8));
			Assert.Equal(0x1234, BitConverter.ToInt32(image, 16));
			// The error record becomes 3, 1, then the BCD date and time turned into plain bytes in
			// year-to-second order.
			Assert.Equal(new byte[] { 3, 1, 24, 6, 15, 12, 34, 56 }, Slice(image, 20, 8));
			Assert.Equal(new byte[] { 24, 6, 15, 0 }, Slice(image, 0xBD48, 4));
			// The day ints start at +4, so the fourth value, 400, sits at +16, followed by a 0xFF
			// byte at +20.
			Assert.Equal(400, BitConverter.ToInt32(image, 0xBD48 + 16));
			Assert.Equal(0xFF, image[0xBD48 + 20]);
			Assert.Equal(new byte[] { 24, 6, 1, 0 }, Slice(image, 0xF948, 4));
			// The seventh month value, 7, is at +4 + 6 * 4 = +28, followed by 0xFF at +32.
			Assert.Equal(7, BitConverter.ToInt32(image, 0xF948 + 28));
			Assert.Equal(0xFF, image[0xF948 + 32]);
		}

		[Fact]
		public void FileNotInOldFormatGivesNull()
		{
			// Without the ;_HISTORY end marker the file is not taken as old format.
			string text = OldFile(HistoryLine(0, new byte[0])).Replace(";_HISTORY\r\n", "");
			Assert.Null(Read(text));
		}
	}
}
