/*
 * Builds request frames for one M2 command and checks the replies. CreateCommand puts together the
 * node, sub-address, SID and command code, adds the part each command type needs, and Frame wraps
 * the result with STX, ETX and BCC. ChkRcvData uses Body to check the framing and checksum, then
 * compares the end code, command code and response code, and checks the data length for each type.
 * The rep argument picks which chunk of a repeated read or write is built or checked, and the
 * address moves forward by the word count each time.
 */
using System;
using System.Text;

namespace OMRON
{
	/// <summary>
	/// M2 の CompoWay/F 電文（1 コマンド分）の作成と応答チェック
	/// </summary>
	/// <remarks>
	/// 要求: STX, ノード番号(2), サブアドレス(2), SID(1), MRC SRC(4), データ, ETX, BCC
	/// 応答: STX, ノード番号(2), サブアドレス(2), 終了コード(2), MRC SRC(4), 応答コード(4), データ, ETX, BCC
	/// BCC は STX の次から ETX までの排他的論理和。1 ワードは 16 進 2 文字。
	/// 読込・書込のデータ部: 種別 + アドレス(種別と合わせて 8 文字) + ビット位置"00" + ワード数(4) [+ 書込データ]
	/// </remarks>
	public class Kpcm2CmdM2
	{
		public const byte STX = 0x02;
		public const byte ETX = 0x03;
		public const string Node = "01";
		public const string SubAddr = "00";
		public const string Sid = "0";
		/// <summary>疎通確認で送って返ってくるテストデータ</summary>
		public const string EchoText = "0123456789";
		/// <summary>応答のデータ部の開始位置</summary>
		public const int DataPos = 15;

		private ECmdTypeM2 m_Type;
		private string m_Kind;
		private int m_Addr;
		/// <summary>
		/// Word count for each repetition; both the area address and the write-data offset move
		/// forward by this amount per rep.
		/// </summary>
		private int m_Words;
		/// <summary>
		/// Character offset of this command's write data inside the data buffer; the shorter
		/// constructors set it to -1.
		/// </summary>
		private int m_DataAddr;
		private int m_Times;

		public Kpcm2CmdM2(ECmdTypeM2 type)
			: this(type, "", 0, 0, -1, 1)
		{
		}

		public Kpcm2CmdM2(ECmdTypeM2 type, string kind)
			: this(type, kind, 0, 0, -1, 1)
		{
		}

		public Kpcm2CmdM2(ECmdTypeM2 type, string kind, int addr, int words, int dataAddr)
			: this(type, kind, addr, words, dataAddr, 1)
		{
		}

		public Kpcm2CmdM2(ECmdTypeM2 type, string kind, int addr, int words, int dataAddr, int times)
		{
			m_Type = type;
			m_Kind = kind;
			m_Addr = addr;
			m_Words = words;
			m_DataAddr = dataAddr;
			m_Times = times;
		}

		public ECmdTypeM2 Type
		{
			get { return m_Type; }
		}

		public string Kind
		{
			get { return m_Kind; }
		}

		public int DataAddr
		{
			get { return m_DataAddr; }
		}

		public int Times
		{
			get { return m_Times; }
		}

		/// <summary>
		/// コマンド種別ごとの MRC SRC
		/// </summary>
		public static string CommandCode(ECmdTypeM2 type)
		{
			switch (type)
			{
				case ECmdTypeM2.ReadParam:
				case ECmdTypeM2.ReadGeneral:
					return "0101";
				case ECmdTypeM2.WriteParam:
				case ECmdTypeM2.WriteGeneral:
					return "0102";
				case ECmdTypeM2.ReadCtrl:
					return "0601";
				case ECmdTypeM2.Echo:
					return "0801";
				case ECmdTypeM2.ModeChange:
					return "3005";
				case ECmdTypeM2.Operation:
					return "3006";
				// Every type not listed above, EventReq and EventRes among them, gets this code.
				default:
					// EventReq（スレーブからの要求）と EventRes（その応答）
					return "4001";
			}
		}

		/// <summary>
		/// repetition 回目の送信電文を作る。data は書込コマンドのみ使う（16 進文字のバイト列）。
		/// </summary>
		public byte[] CreateCommand(int rep, byte[] data)
		{
			StringBuilder sb = new StringBuilder();
			string code = CommandCode(m_Type);
			// EventRes is a reply to a request from the slave, so it has no SID and carries end
			// code "00" and response code "0000" in their place.
			if (m_Type == ECmdTypeM2.EventRes)
			{
				// 応答形式：終了コード + MRC SRC + 応答コード
				sb.Append(Node).Append(SubAddr).Append("00").Append(code).Append("0000");
				return Frame(sb.ToString());
			}
			sb.Append(Node).Append(SubAddr).Append(Sid).Append(code);
			switch (m_Type)
			{
				case ECmdTypeM2.ReadParam:
				case ECmdTypeM2.ReadGeneral:
					AppendArea(sb, rep, m_Words);
					break;
				case ECmdTypeM2.WriteParam:
				case ECmdTypeM2.WriteGeneral:
					{
						// repetition i は DataAddr + i・2・ワード数 から 2・ワード数 文字（最後は残り）
						int offset = m_DataAddr + rep * 2 * m_Words;
						// Example: 4 words, 20 bytes of data, DataAddr 0 and rep 2 give offset 16
						// and len 4, so the last request carries 2 words.
						int len = Math.Max(0, Math.Min(2 * m_Words, data.Length - offset));
						AppendArea(sb, rep, len / 2);
						sb.Append(Encoding.ASCII.GetString(data, offset, len));
					}
					break;
				case ECmdTypeM2.Echo:
					sb.Append(EchoText);
					break;
				case ECmdTypeM2.ModeChange:
				case ECmdTypeM2.Operation:
					sb.Append(m_Kind);
					break;
			}
			return Frame(sb.ToString());
		}

		/// <summary>
		/// 種別 + アドレス + ビット位置 + ワード数。repetition ごとにアドレスはワード数ずつ進む。
		/// </summary>
		private void AppendArea(StringBuilder sb, int rep, int words)
		{
			// The kind and the address together take 8 characters, with at least 4 hex digits for
			// the address. Example: kind "C0", m_Addr 0x10, m_Words 4 and rep 1 give "C0000014".
			int addrLen = Math.Max(4, 8 - m_Kind.Length);
			sb.Append(m_Kind);
			sb.Append((m_Addr + rep * m_Words).ToString("X" + addrLen));
			sb.Append("00");
			sb.Append(words.ToString("X4"));
		}

		/// <summary>
		/// STX + 本文 + ETX + BCC
		/// </summary>
		public static byte[] Frame(string body)
		{
			byte[] frame = new byte[body.Length + 3];
			frame[0] = STX;
			Encoding.ASCII.GetBytes(body, 0, body.Length, frame, 1);
			frame[frame.Length - 2] = ETX;
			// The checksum runs from the byte after STX through the ETX, and Body checks the same
			// range.
			frame[frame.Length - 1] = Bcc(frame, 1, frame.Length - 2);
			return frame;
		}

		/// <summary>
		/// start から end（ETX）までの排他的論理和
		/// </summary>
		public static byte Bcc(byte[] frame, int start, int end)
		{
			byte bcc = 0;
			for (int i = start; i <= end; i++)
			{
				bcc ^= frame[i];
			}
			return bcc;
		}

		/// <summary>
		/// 受信電文の形式と BCC を確かめ、本文（STX と ETX の間）を返す。不正なら null。
		/// </summary>
		public static string Body(byte[] frame)
		{
			// Frames shorter than 4 bytes are rejected before the ETX and BCC positions are read.
			if (frame == null || frame.Length < 4 || frame[0] != STX || frame[frame.Length - 2] != ETX)
			{
				return null;
			}
			if (Bcc(frame, 1, frame.Length - 2) != frame[frame.Length - 1])
			{
				return null;
			}
			// Length - 3 leaves out STX, ETX and BCC.
			return Encoding.ASCII.GetString(frame, 1, frame.Length - 3);
		}

		/// <summary>
		/// 受信電文がこのコマンドの正常応答か確かめる。back には応答のデータ部を返す。
		/// EventReq はスレーブからの要求電文を確かめる。
		/// </summary>
		public bool ChkRcvData(byte[] frame, int rep, ref byte[] back)
		{
			string body = Body(frame);
			string code = CommandCode(m_Type);
			if (body == null || !body.StartsWith(Node + SubAddr))
			{
				return false;
			}
			if (m_Type == ECmdTypeM2.EventReq)
			{
				// An event request must match exactly and carry no data.
				return body == Node + SubAddr + Sid + code;
			}
			// 終了コード "00"、MRC SRC 一致、応答コード "0000"
			if (body.Length < DataPos - 1 || body.Substring(4, 2) != "00"
				|| body.Substring(6, 4) != code || body.Substring(10, 4) != "0000")
			{
				return false;
			}
			string data = body.Substring(DataPos - 1);
			switch (m_Type)
			{
				case ECmdTypeM2.ReadParam:
				case ECmdTypeM2.ReadGeneral:
					if (data.Length != 2 * m_Words)
					{
						return false;
					}
					break;
				case ECmdTypeM2.ReadCtrl:
					// 種別は期待する状態（空白は任意）
					if (data.Length != 4)
					{
						return false;
					}
					// Only the first four characters of the kind are compared, one position at a
					// time; a blank accepts any status character.
					for (int i = 0; i < m_Kind.Length && i < 4; i++)
					{
						if (m_Kind[i] != ' ' && m_Kind[i] != data[i])
						{
							return false;
						}
					}
					break;
				case ECmdTypeM2.Echo:
					if (data != EchoText)
					{
						return false;
					}
					break;
			}
			// back is set only on success; on false the caller's array is left as it was.
			back = Encoding.ASCII.GetBytes(data);
			return true;
		}
	}
}
