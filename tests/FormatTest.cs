/*
 * Checks the data formats of the unit code without any Bench. It covers the backup file header and
 * sum, the M2 and D2 frame checksums and reply checks, where fields sit in the D2 settings block,
 * and the CSV line of each log kind. Private methods are called by name through Ui.Call. Errors
 * come back through the ErrorNotify event.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using OMRON;
using Xunit;

namespace Tests
{
	/// <summary>Rules of the unit data part: backup files, frames, settings block, CSV lines.</summary>
	public class FormatTest
	{
		[Fact]
		public void BackupFileKeepsItsHeaderAndRefusesABadSumOrAnotherType()
		{
			Kpcm2Data data = new Kpcm2Data(EMode.Maintenance);
			EErrorNotifyStatus? error = null;
			// Keeps the last status raised through ErrorNotify.
			data.ErrorNotify += (s, e) => error = e;
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
			byte[] payload = { 1, 2, 3, 250 };
			try
			{
				Assert.True((bool)Ui.Call(data, "BinaryFileWrite", file, payload, "D2ST"));
				byte[] raw = File.ReadAllBytes(file);
				Assert.Equal("KPCMD2ST", Encoding.ASCII.GetString(raw, 0, 8));
				// Size 4 and sum 1 + 2 + 3 + 250 = 256, both as little-endian ints.
				Assert.Equal(new byte[] { 4, 0, 0, 0, 0, 1, 0, 0 }, raw.Skip(8).Take(8));
				Assert.Equal(payload, (byte[])Ui.Call(data, "BinaryFileRead", file, "D2ST"));
				Assert.Null(error);

				// A type other than the one in the header gives null and FileHeaderError.
				Assert.Null(Ui.Call(data, "BinaryFileRead", file, "M2ST"));
				Assert.Equal(EErrorNotifyStatus.FileHeaderError, error);

				// Byte 16 is the first payload byte. 9 instead of 1 makes the sum 264, which no
				// longer matches the 256 in the header.
				raw[16] = 9;
				File.WriteAllBytes(file, raw);
				error = null;
				Assert.Null(Ui.Call(data, "BinaryFileRead", file, "D2ST"));
				Assert.Equal(EErrorNotifyStatus.FileHeaderError, error);
			}
			finally
			{
				File.Delete(file);
			}
		}

		private static byte[] M2Frame(string body)
		{
			// STX, the body, ETX, and a last byte that is filled below.
			byte[] f = Encoding.ASCII.GetBytes("\x02" + body + "\x03_");
			// The checksum is the XOR of every byte after STX up to and including ETX.
			f[f.Length - 1] = (byte)f.Skip(1).Take(f.Length - 2).Aggregate(0, (x, b) => x ^ b);
			return f;
		}

		[Fact]
		public void M2FrameAndItsReply()
		{
			Kpcm2CmdM2 read = new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00", 0x310, 21, -1, 0x300);
			// Repetition 2 of a 21-word read from 0x310 starts at 0x310 + 2 * 21 = 0x33A, and the
			// count goes out as 0015.
			Assert.Equal(M2Frame("01000" + "0101" + "00" + "00033A" + "00" + "0015"), read.CreateCommand(2, null));

			string words = string.Concat(Enumerable.Repeat("A5", 21));
			byte[] back = null;
			// A good reply yields only the word characters in back.
			Assert.True(read.ChkRcvData(M2Frame("0100" + "00" + "0101" + "0000" + words), 0, ref back));
			Assert.Equal(words, Encoding.ASCII.GetString(back));

			byte[] corrupt = M2Frame("0100" + "00" + "0101" + "0000" + words);
			corrupt[corrupt.Length - 1] ^= 1;
			Assert.False(read.ChkRcvData(corrupt, 0, ref back));
			// A reply with 1001 where a good one has 0000 is refused.
			Assert.False(read.ChkRcvData(M2Frame("0100" + "00" + "0101" + "1001" + words), 0, ref back));

			// A write of repetition i takes 2 * words characters at DataAddr + i * 2 * words.
			Kpcm2CmdM2 write = new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000", 0x080, 2, 4);
			// With 2 words and DataAddr 4, repetition 0 takes the 4 characters from offset 4,
			// skipping xxxx, and the count goes out as 0002.
			Assert.Equal(M2Frame("01000" + "0102" + "4000" + "0080" + "00" + "0002" + "CDEF"), write.CreateCommand(0, Encoding.ASCII.GetBytes("xxxxCDEF")));
		}

		[Fact]
		public void D2FrameAndItsReply()
		{
			Kpcm2ComD2 com = new Kpcm2ComD2(EMode.Maintenance);
			byte[] request = (byte[])Ui.Call(com, "CreateCommand", Kpcm2ComD2.ECommand.GetSetting, (byte)0x30, (byte)80);
			// The D2 checksum is the XOR of all bytes from STX through ETX, STX included, unlike
			// the M2 frame.
			Assert.Equal(new byte[] { 0x02, 0x71, 0x30, 80, 0x03, 0x02 ^ 0x71 ^ 0x30 ^ 80 ^ 0x03 }, request);

			// An 85-byte GetSetting reply: STX, 0x71, 0x30, 80 data bytes, ETX at 83 and the XOR
			// at 84.
			byte[] reply = new byte[85];
			reply[0] = 0x02;
			reply[1] = 0x71;
			reply[2] = 0x30;
			reply[83] = 0x03;
			reply[84] = (byte)reply.Take(84).Aggregate(0, (x, b) => x ^ b);
			Assert.True((bool)Ui.Call(com, "ChkRcvData", reply, Kpcm2ComD2.ECommand.GetSetting));
			reply[84] ^= 0x40;
			Assert.False((bool)Ui.Call(com, "ChkRcvData", reply, Kpcm2ComD2.ECommand.GetSetting));
		}

		[Fact]
		public void SettingsBlockPutsEachFieldAtItsPlaceAndKeepsTheRest()
		{
			// 80 bytes from 100 to 179, so every position holds a distinct value.
			byte[] block = Enumerable.Range(0, 80).Select(i => (byte)(100 + i)).ToArray();
			SettingD2 setting = new SettingD2();
			Assert.True(setting.SetData(block));
			Assert.Equal(block, setting.GetData());
			// Units[0] is bytes 13 and 14, little-endian: 113 + 114 * 256.
			Assert.Equal(114 * 256 + 113, setting.Units[0]);

			setting.SetUnits(0, 3145);
			setting[23] = 2;
			byte[] changed = setting.GetData();
			// 3145 = 0x0C49, stored low byte first.
			Assert.Equal(new byte[] { 0x49, 0x0C }, changed.Skip(13).Take(2));
			// Index 23 of the indexer is byte 20 + 23 = 43.
			Assert.Equal(2, changed[20 + 23]);
			Assert.Equal(block.Skip(44), changed.Skip(44));
			// SetData refuses a block that is not 80 bytes long.
			Assert.False(setting.SetData(new byte[10]));
		}

		[Fact]
		public void CsvLineOfEachLogKind()
		{
			byte[] day1 = { 24, 6, 1, 0, 100, 0, 0, 0, 80, 0, 0, 0, 40, 0, 0, 0, 20, 0, 0, 0 };
			byte[] day2 = { 24, 6, 2, 0, 250, 0, 0, 0, 170, 0, 0, 0, 100, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF };
			PowerLog first = new PowerLog(PowerLog.EPowerLogType.Day, day1, 0);
			PowerLog second = new PowerLog(PowerLog.EPowerLogType.Day, day2, 0);
			// A day line is the change from the previous day in tenths: (250 - 100) / 10 = 15.0.
			// The 0xFFFFFFFF field prints as --.
			Assert.Equal("2024/06/02,15.0,9.0,6.0,--", second.ToCsvString(PowerLog.EPowerLogType.Day, first));
			// A record given itself as the previous one gives null.
			Assert.Null(second.ToCsvString(PowerLog.EPowerLogType.Day, second));

			byte[] month = new byte[32];
			new byte[] { 23, 11, 1, 0 }.CopyTo(month, 0);
			for (int i = 0; i < 7; i++)
			{
				// The seven ints 10..70 print as 1.0..7.0. The month and year lines use the values
				// as they are, with no previous record.
				BitConverter.GetBytes(10 * (i + 1)).CopyTo(month, 4 + i * 4);
			}
			Assert.Equal("2023/11,1.0,2.0,3.0,4.0,5.0,6.0,7.0", new PowerLog(PowerLog.EPowerLogType.Month, month, 0).ToCsvString(PowerLog.EPowerLogType.Month));
			Assert.Equal("2023,1.0,2.0,3.0,4.0,5.0,6.0,7.0", new PowerLog(PowerLog.EPowerLogType.Year, month, 0).ToCsvString(PowerLog.EPowerLogType.Year));

			byte[] saving = { 24, 6, 1, 10, 1, 0, 0, 0, 120, 0, 0, 0, 15, 0, 0, 0, 0x33, 0x04, 0x44, 0x04, 30, 5, 1, 0 };
			// Byte 3 is the hour and bytes 20 and 21 are minute and second, giving 10:30:05. The
			// ints 1, 120 and 15 give 1, 120 and 1.5. The shorts 0x0433 = 1075 and 0x0444 = 1092
			// give 107.5 and 109.2.
			Assert.Equal("2024/06/01,10:30:05,1,120,1.5,107.5,109.2", new SavingLog(saving, 0).ToCsvString());
			byte[] unset = { 24, 6, 1, 0, 0xFF, 0xFF, 0xFF, 0, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0, 0 };
			// A time of 0xFF bytes prints as --:--:--.
			Assert.StartsWith("2024/06/01,--:--:--", new SavingTimeLog(unset, 0).ToCsvString(default(SavingTimeLog)));

			// Twelve ASCII digits give the date and time. Bytes 12 and 13, set to 1 and 5, give
			// the leading columns 1,E5-2.
			byte[] error = Encoding.ASCII.GetBytes("240601091500__");
			error[12] = 1;
			error[13] = 5;
			Assert.Equal("1,E5-2,2024/06/01,09:15:00", new ErrorLog(error, 0).ToCsvString());
		}
	}
}
