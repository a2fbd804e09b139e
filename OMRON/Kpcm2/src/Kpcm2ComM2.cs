/*
 * Drives a command-and-reply exchange with a device over a serial port. Each public Send* method
 * queues only the first frame of a fixed command table, and a BackgroundWorker loop started by
 * Open reads the port, cuts out STX…ETX frames and writes the head of the queue up to three times,
 * 3 seconds apart. In Normal mode a reply goes to the Response* handler for that command. The
 * handler checks the reply, queues the next step with its table index, repeat index and collected
 * data, and lets the answered entry be removed. In WaitSlave mode a device event request is
 * answered directly. m_WaitMsec and m_dtLast hold back all queued sends after opening, mode
 * changes and retries, and results reach listeners through Notify, posted to the
 * SynchronizationContext captured in Open.
 */
using System;
using System.Collections;
using System.Text;
using System.IO.Ports;
using System.Management;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace OMRON
{
	/// <summary>
	/// KPCM2通信クラス
	/// </summary>
	public class Kpcm2ComM2 : System.ComponentModel.Component
	{
		#region プライベートメンバ
		/// <summary>
		/// Configured in InitializeComponent for 7 data bits, even parity and two stop bits; the
		/// name comes from PortName and the other settings keep their SerialPort defaults.
		/// </summary>
		private System.IO.Ports.SerialPort Port;
		/// <summary>
		/// Runs SendWorker_DoWork, the one loop that both reads and writes the port; it supports
		/// cancellation so Close can stop it.
		/// </summary>
		private System.ComponentModel.BackgroundWorker SendWorker;
		/// <summary>
		/// Owns Port and is disposed by ReleaseResources.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Captured in Open from the calling thread; OnNotify posts through it, so while it is null
		/// every notification raised from the worker side is dropped.
		/// </summary>
		private System.Threading.SynchronizationContext m_SyncCont;

		// 送信コマンドリスト
		private System.Collections.ArrayList m_SendList;
		/// <summary>
		/// Synchronized wrapper over m_SendList, shared by callers and the worker. Only element 0
		/// is ever written to the port, and an entry whose RetryCount is nonzero has been written
		/// and is waiting for its reply.
		/// </summary>
		private System.Collections.ArrayList m_SyncSendList;

		// オープン状態フラグ
		private bool m_bOpen;

		// Mainスレッドの待機時間
		private int m_WaitMsec;

		// リトライ回数
		private int m_GetStateRetryCount;

		// 受信モード
		private ERecvMode m_RcvMode;

		// 内部保存用
		private DateTime m_dtLast;
		/// <summary>
		/// Created by the worker when it starts and cleared when it ends. DataReceived, SendAdd and
		/// Close set it to cut short the worker's timed waits, so every user checks it for null
		/// first.
		/// </summary>
		private AutoResetEvent m_Event;

		// 受信モード
		private enum ERecvMode
		{
			/// <summary>
			/// Frames received in this mode go to DataReceivedNormal and on to the per-command
			/// handlers.
			/// </summary>
			Normal,
			/// <summary>
			/// Frames received in this mode go to DataReceivedWaitSlave; the worker also returns to
			/// Normal when m_WaitMsec runs out.
			/// </summary>
			WaitSlave,
		}

		#endregion
		#region 外部I/F

		// 親からの通信コマンド
		public enum ECommand
		{
			/// <summary>
			/// Values are cast to int for Kpcm2ComSendData.Command and are used as the code of
			/// Receive and Send notifications; None is never queued by this class.
			/// </summary>
			None,
			/// <summary>
			/// Queued only from Open and from SendRetryOver, never by a caller.
			/// </summary>
			OpenGetState,
			Echo,
			GetVersion,
			BackupSet,
			BackupData,
			RestoreSet,
			RestoreData,
			ReadSetting,
			WriteSetting,
			UpdateFirm,
			InitSet,
			InitData,
			SwReset,
		}
		#endregion


		#region 送信コマンド

		// 内部データ
		static ushort BLOCK = 0x100;
		/// <summary>
		/// A queued frame is written at most this many times; after the last unanswered write times
		/// out, SendRetryOver runs and the entry is dropped.
		/// </summary>
		static int RetryTimes = 3;
		/// <summary>
		/// Hold-off in milliseconds after Open, after a firmware ModeChange reply and after the
		/// Operation "11" reply; queued frames stay unsent until it ends.
		/// </summary>
		static int WaitTimeRecvEventReq = 5000;
		/// <summary>
		/// After an event request is answered, the worker waits this long before sending from the
		/// list again.
		/// </summary>
		static int WaitTimeSendEventRes = 1000;
		static int LifeCheckInterval = 5000;
		/// <summary>
		/// Hold-off before each re-queued state read and before the re-queued final firmware step.
		/// </summary>
		static int WaitTimeRetryGetState = 15000;
		/// <summary>
		/// Limit for m_GetStateRetryCount: with 3, retry-overs 1 and 2 re-queue the frame and the
		/// third closes the port. That gives three rounds of up to three writes each.
		/// </summary>
		static int GetStateRetryTimes = 3;

		// コマンド送信リスト
		class SyncState
		{
			/// <summary>
			/// Carries one notification's arguments through SynchronizationContext.Post to
			/// SendSyncNotify.
			/// </summary>
			public EKpcm2ComNotifyType Type;
			public int Code;
			public object State;

			public SyncState(EKpcm2ComNotifyType type, int code, object state)
			{
				this.Type = type;
				this.Code = code;
				this.State = state;
			}
		}

		// コマンド
		static Kpcm2CmdM2 m_CmdEvReq = new Kpcm2CmdM2(ECmdTypeM2.EventReq);
		/// <summary>
		/// m_CmdEvReq only checks incoming frames in WaitSlave mode, and m_CmdEvRes builds the
		/// answer, which is written straight to the port without going through the queue.
		/// </summary>
		static Kpcm2CmdM2 m_CmdEvRes = new Kpcm2CmdM2(ECmdTypeM2.EventRes);


		// *** 送信データ *** //
		// Open
		static Kpcm2CmdM2[] OpenGetStateCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.ReadCtrl, "  01"),
		};

		// 疎通
		static Kpcm2CmdM2[] EchoCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.Echo),
		};

		// バージョン読み込み
		static Kpcm2CmdM2[] VersionCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00", 0x100F0, 3, -1),
		};

		// 設定データバックアップ
		static Kpcm2CmdM2[] BackupSetCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x070, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x080, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x090, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x0A0, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x0B0, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x0C0, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x0D0, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x0E0, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x0F0,  4, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x0F7,  6, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x100,  3, -1),
		};

		// データバックアップ
		static Kpcm2CmdM2[] BackupDataCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam,   "4000",  0x030, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam,   "4000",  0x040, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam,   "4000",  0x050, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam,   "4000",  0x060, 15, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",    0x010, 8, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",    0x110, 20, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",    0x210, 8, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",    0x310, 21, -1, 0x300),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",   0x5010, 9, -1, 0xFF),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",   0x6010, 22, -1, 0xA0),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",   0x8000, 4, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",   0x8350, 144, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",    0x250, 16, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",   0x8100, 6, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",   0x8106, 6, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",   0x8200, 4, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadGeneral, "00",   0x8300, 20, -1),
		};

		// 設定データリストア
		static Kpcm2CmdM2[] RestoreSetCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x070, 15,    0),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x080, 15,   30),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x090, 15,   60),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0A0, 15,   90),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0B0, 15,  120),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0C0, 15,  150),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0D0, 15,  180),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0E0, 15,  210),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0F0,  4,  240),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0F7,  6,  248),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x100,  3,  260),
		};

		// データリストア
		static Kpcm2CmdM2[] RestoreDataCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam,    "4000", 0x030, 15,     0),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam,    "4000", 0x040, 15,    30),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam,    "4000", 0x050, 15,    60),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam,    "4000", 0x060, 15,    90),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",    0x010,  8,   120),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",    0x110, 20,   136),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",    0x210,  8,   176),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",    0x310, 21,   192, 0x300),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",   0x5010,  9, 32448, 0xFF),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",   0x6010, 22, 37038, 0xA0),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",   0x8000,  4, 44078),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",    0x250, 16, 44374),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",   0x8100,  6, 44406),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",   0x8106,  6, 44418),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",   0x8200,  4, 44430),
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral,   "00",   0x8300, 20, 44438),
		};

		// 設定値読込
		static Kpcm2CmdM2[] ReadSettingCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x070,  1, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x071,  5, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x080,  8, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x090,  8, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x0A0,  8, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x0B0,  8, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x0C0,  8, -1),
			new Kpcm2CmdM2(ECmdTypeM2.ReadParam, "4000",  0x0D0,  1, -1),
		};

		// 設定値書込
		static Kpcm2CmdM2[] WriteSettingCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x070,  1,  0),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x071,  5,  2),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x080,  8, 12),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x090,  8, 28),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0A0,  8, 44),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0B0,  8, 60),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0C0,  8, 76),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0D0,  1, 92),
			new Kpcm2CmdM2(ECmdTypeM2.WriteParam, "4000",  0x0D1,  1, 94),
		};

		// ファーム書换え
		static Kpcm2CmdM2[] FirmUpdateCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.ReadCtrl, "  01"),									// 1
			new Kpcm2CmdM2(ECmdTypeM2.ModeChange, "0B00"),									// 2
			new Kpcm2CmdM2(ECmdTypeM2.ReadCtrl, "0201"),									// 3
			new Kpcm2CmdM2(ECmdTypeM2.WriteGeneral, "00",   0x810000, BLOCK, 0),		// 4
			new Kpcm2CmdM2(ECmdTypeM2.Operation, "10"),										// 5
			new Kpcm2CmdM2(ECmdTypeM2.Operation, "11"),										// 6
			new Kpcm2CmdM2(ECmdTypeM2.ReadCtrl, "0001"),									// 7
		};

		// 初期化
		static Kpcm2CmdM2[] InitSetCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.ModeChange, "0500"),									// 8
		};
		
		/// <summary>
		/// Each table is walked in order by its Response handler: index1 picks the entry, and
		/// index2 counts repeats up to that entry's Times before moving to the next entry.
		/// </summary>
		static Kpcm2CmdM2[] InitDataCmds = new Kpcm2CmdM2[]
		{
			new Kpcm2CmdM2(ECmdTypeM2.ModeChange, "0600"),									// 9
			new Kpcm2CmdM2(ECmdTypeM2.ModeChange, "0700"),									// 10
			new Kpcm2CmdM2(ECmdTypeM2.Operation, "22"),										// 11
			new Kpcm2CmdM2(ECmdTypeM2.Operation, "20"),										// 12
			new Kpcm2CmdM2(ECmdTypeM2.Operation, "21"),										// 13
		};

		#endregion

		/// <summary>
		/// Adds itself to the container so it is disposed with it. If any step throws, the finally
		/// disposes the base component before the exception leaves the constructor.
		/// </summary>
		public Kpcm2ComM2(System.ComponentModel.IContainer container)
		{
			bool fOk = false;
			try
			{
				container.Add(this);
				InitializeComponent();
				PrivateDataClear();
				// The handler only signals m_Event; all reading of the port happens on the worker
				// thread.
				Port.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.Port_DataReceived);

				fOk = true;
			}
			finally
			{
				if (!fOk)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Same setup as the container constructor but without registration; m_Event stays null
		/// until the worker creates it.
		/// </summary>
		public Kpcm2ComM2()
		{
			bool fOk = false;
			try
			{
				InitializeComponent();
				PrivateDataClear();

				m_Event = null;
				Port.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.Port_DataReceived);

				fOk = true;
			}
			finally
			{
				if (!fOk)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// With disposing true, ReleaseResources runs first, and the finally makes base.Dispose run
		/// even if it throws.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					ReleaseResources();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		private void ReleaseResources()
		{
			// When the worker is running, Close only requests cancellation, so the worker itself
			// sends the quit frame and closes the port afterwards.
			this.Close();
			if (components == null)
			{
			}
			else
			{
				components.Dispose();
			}
		}

		/// <summary>
		/// Only Port is registered in the container; SendWorker is not.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.Container components = new System.ComponentModel.Container();
			this.components = components;
			this.Port = new System.IO.Ports.SerialPort(components);
			this.SendWorker = new System.ComponentModel.BackgroundWorker();
			// 
			// Port
			// 
			this.Port.DataBits = 7;
			this.Port.Parity = System.IO.Ports.Parity.Even;
			this.Port.StopBits = System.IO.Ports.StopBits.Two;
			this.Port.ErrorReceived += new System.IO.Ports.SerialErrorReceivedEventHandler(this.Port_ErrorReceived);
			// 
			// SendWorker
			// 
			this.SendWorker.WorkerSupportsCancellation = true;
			this.SendWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.SendWorker_DoWork);
			this.SendWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.SendWorker_RunWorkerCompleted);
		}

		// ポート名 //
		public string PortName
		{
			get
			{
				return Port.PortName;
			}
			set
			{
				// SerialPort does not allow the name to change while the port is open, so set it
				// before Open.
				Port.PortName = value;
			}
		}

		// オープン状態 //
		public bool IsOpen
		{
			get
			{
				// Becomes true only after the connection-state read completes in
				// ResponseOpenGetState, not when the port itself opens.
				return m_bOpen;
			}
		}


		#region 機能メソッド

		/// <summary>デバイス一覧取得</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetComDeviceList(ref ArrayList devs)
		{
			// Lists WMI Win32_PNPEntity entries of one device class whose Name contains "(COM",
			// skipping two DeviceID prefixes. devs is cleared first and true means at least one
			// entry was added. Exceptions are only logged, so entries added before a failure stay
			// in devs.
			ManagementObjectSearcher mos = null;
			ManagementObject mo;
			string strName;
			int idx;
			bool bRet = false;

			try
			{
				devs.Clear();
				mos = new ManagementObjectSearcher("root\\cimv2", "SELECT * FROM Win32_PNPEntity WHERE (ClassGuid = '{4D36E978-E325-11CE-BFC1-08002BE10318}') AND (Name LIKE '%(COM%)')");

				foreach (var item in mos.Get())
				{
					mo = (ManagementObject)item;
					
					// KPCMのデバイスは除外する
					if (((string)mo["DeviceID"]).StartsWith(@"USB\VID_0590&PID_00A5\") ||
						((string)mo["DeviceID"]).StartsWith(@"USB\VID_0590&PID_00BE\"))
					{
						continue;
					}

					strName = string.Copy((string)mo["Name"]);
					idx = strName.IndexOf("(COM");
					string data;
					int end = strName.IndexOf(")", idx);
					// Takes the text between "(" and the next ")": for "USB Serial Port (COM3)",
					// idx points at "(", end at ")", and data is "COM3", stored with the full
					// name.
					data = strName.Substring(idx+1, end - idx-1);
					devs.Add(new ItemData(data, strName));
					bRet = true;

					Debug.WriteLine("Name:" + (string)mo["Name"] + "\n"
						+ "DeviceID:" + (string)mo["DeviceID"]);
				}
			}
			catch (System.Exception e)
			{
				Debug.WriteLine("You've got some error: " + e.ToString());
			}
			finally
			{
				if (mos != null)
				{
					mos.Dispose();
				}
			}

			return bRet;
		}


		/// <summary>デバイス存在チェック</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool DeviceCheck(string strPortName, ref string strPortDevName)
		{
			// Finds the first entry of the same class whose Name ends with "(" plus the port name
			// plus ")". Entries with the excluded DeviceID prefixes are ignored. The matching name
			// is returned through strPortDevName, which is "" when nothing matches or the query
			// fails.
			ManagementObjectSearcher mos = null;
			ManagementObject mo;
			bool bRet = false;
			strPortDevName = "";

			try
			{
				mos = new ManagementObjectSearcher("root\\cimv2",
					"SELECT * FROM Win32_PNPEntity WHERE (ClassGuid = '{4D36E978-E325-11CE-BFC1-08002BE10318}') AND (Name LIKE '%(" + EscapeWql(strPortName) + ")')");

				foreach (var item in mos.Get())
				{
					mo = (ManagementObject)item;
					
					// KPCMのデバイスは除外する
					if (((string)mo["DeviceID"]).StartsWith(@"USB\VID_0590&PID_00A5\") ||
						((string)mo["DeviceID"]).StartsWith(@"USB\VID_0590&PID_00BE\"))
					{
						continue;
					}

					strPortDevName = string.Copy((string)mo["Name"]);
					bRet = true;
					Debug.WriteLine("Name:" + (string)mo["Name"] + "\n"
						+ "DeviceID:" + (string)mo["DeviceID"]);
					break;
				}
			}
			catch (System.Exception e)
			{
				Debug.WriteLine("You've got some error: " + e.ToString());
			}
			finally
			{
				if (mos != null)
				{
					mos.Dispose();
				}
			}

			return bRet;
		}

		/// <summary>WQLの文字列リテラル用にエスケープ</summary>
		private static string EscapeWql(string value)
		{
			// null yields "", which makes the LIKE pattern in DeviceCheck match only names ending
			// in "()".
			if (value == null)
			{
				return "";
			}
			// Backslashes are doubled before quotes are escaped so the backslash added for a quote
			// is not doubled again; for example, a'b\c becomes a\'b\\c.
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		/// <summary>デバイス存在チェック</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool DeviceCheck(string strPortName)
		{
			string strPortDevName = null;
			return DeviceCheck(strPortName, ref strPortDevName);
		}

		/// <summary>デバイス存在チェック</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool DeviceCheck()
		{
			// Checks whatever name PortName currently holds.
			return DeviceCheck(Port.PortName);
		}

		/// <summary>ポート・オープン</summary>
		public void Open()
		{
			// If opening or flushing throws, Error/OpenError is raised right away on the caller's
			// thread and the worker is not started.
			try
			{
				Port.Open();
				Port.DtrEnable = true;
				Port.RtsEnable = true;
				Port.DiscardInBuffer();	// Flush
				Port.DiscardOutBuffer();	// Flush

				// Drops entries left from an earlier session so they are not sent on the new
				// connection.
				m_SyncSendList.Clear();
			}
			catch (System.Exception)
			{
				this.RaiseNotify(this, EKpcm2ComNotifyType.Error, (int)EKpcm2ComErrorCode.OpenError, null);
				return;
			}

			// スレッドから受け取るイベント用
			// AsyncOperationだとMainスレッドに回らないので、ここでMainスレッドのインスタンスを捕らえておく
			this.m_SyncCont = SynchronizationContext.Current;

			// 通信初期値
			m_RcvMode = ERecvMode.WaitSlave;
			// The first queued state read waits up to 5000 ms. If the device sends an event
			// request first, it is answered and the wait shrinks to 1000 ms; otherwise the timeout
			// alone switches to Normal.
			m_WaitMsec = WaitTimeRecvEventReq;
			m_GetStateRetryCount = 0;

			// 初期コマンド送信
			SendOpenGetState();

			// The worker must not already be running, because BackgroundWorker throws when started
			// while busy.
			SendWorker.RunWorkerAsync();
		}

		/// <summary>ポート・クローズ</summary>
		public void Close()
		{
			// While the worker runs, Close only cancels it and wakes it. The worker then sends the
			// quit frame and closes the port, and RunWorkerCompleted raises Close. Otherwise the
			// port is closed here, and Close is raised only if the connection had completed.
			if (SendWorker.IsBusy)
			{
				SendWorker.CancelAsync();
				// 受信スレッドを一瞬で終わらせる
				if(this.m_Event != null)
				{
					this.m_Event.Set();
				}
			}
			else
			{
				ClosePort();

				if (m_bOpen)
				{
					m_bOpen = false;
					this.RaiseNotify(this, EKpcm2ComNotifyType.Close, 0, null);
				}
			}
		}

		public void SendEcho()
		{
			Kpcm2CmdM2 cmd;
			// 疎通
			cmd = EchoCmds[0];
			// Every Send* method queues only the first entry of its table at index 0, repeat 0.
			// The matching Response handler queues each later frame.
			SendAdd(ECommand.Echo, cmd.CreateCommand(0, null));
		}

		public void SendGetVersion()
		{
			Kpcm2CmdM2 cmd;
			cmd = VersionCmds[0];
			SendAdd(ECommand.GetVersion, cmd.CreateCommand(0, null));
		}

		public void SendBackupSetting()
		{
			Kpcm2CmdM2 cmd;
			// 設定データバックアップ
			cmd = BackupSetCmds[0];
			// A new ArrayList travels with every step as AllData and collects the data bytes of
			// each reply in table order.
			SendAdd(ECommand.BackupSet, cmd.CreateCommand(0, null), new ArrayList());
		}

		public void SendBackupData()
		{
			Kpcm2CmdM2 cmd;
			// データバックアップ
			cmd = BackupDataCmds[0];
			SendAdd(ECommand.BackupData, cmd.CreateCommand(0, null), new ArrayList());
		}

		public void SendRestoreSetting(byte[] data)
		{
			// The same array is used to build every frame of the operation and is passed along to
			// each later step, so it must stay unchanged until the Send notification.
			SendAdd(ECommand.RestoreSet, RestoreSetCmds[0].CreateCommand(0, data), data);
		}

		public void SendRestoreData(byte[] data)
		{
			SendAdd(ECommand.RestoreData, RestoreDataCmds[0].CreateCommand(0, data), data);
		}

		public void SendReadSetting()
		{
			Kpcm2CmdM2 cmd;
			// 設定値読込
			cmd = ReadSettingCmds[0];
			SendAdd(ECommand.ReadSetting, cmd.CreateCommand(0, null), new ArrayList());
		}

		public void SendWriteSetting(byte[] data)
		{
			SendAdd(ECommand.WriteSetting, WriteSettingCmds[0].CreateCommand(0, data), data);
		}

		public void SendFirmUpdate(byte[] data)
		{
			// The array length also sets how many 512-byte blocks the WriteGeneral step repeats.
			SendAdd(ECommand.UpdateFirm, FirmUpdateCmds[0].CreateCommand(0, data), data);
		}

		public void SendInitialData()
		{
			Kpcm2CmdM2 cmd;
			// 初期化
			cmd = InitDataCmds[0];
			// Queued without AllData; the initialization handlers read only the reply.
			SendAdd(ECommand.InitData, cmd.CreateCommand(0, null));
		}

		public void SendInitialSetting()
		{
			Kpcm2CmdM2 cmd;
			// 初期化
			cmd = InitSetCmds[0];
			SendAdd(ECommand.InitSet, cmd.CreateCommand(0, null));
		}
		#endregion

		#region 通知イベント
		/// <summary>
		/// Backing delegate for Notify.
		/// </summary>
		private Kpcm2ComNotifyEventHandler m_NotifyHandler;
		#endregion

		#region 通知イベント

		[Category("Notify"), Browsable(true)]
		public event Kpcm2ComNotifyEventHandler Notify
		{
			// Synchronized accessors lock the instance, so concurrent subscribe and unsubscribe
			// calls cannot overwrite each other's result.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_NotifyHandler = (Kpcm2ComNotifyEventHandler)System.Delegate.Combine(m_NotifyHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_NotifyHandler = (Kpcm2ComNotifyEventHandler)System.Delegate.Remove(m_NotifyHandler, value);
			}
		}
		
		protected void RaiseNotify(Object sender, EKpcm2ComNotifyType type, int code, Object obj)
		{
			// The delegate is copied to a local so the null check and the call use the same value
			// even if a handler is removed in between. Handlers run on whatever thread calls this.
			Kpcm2ComNotifyEventHandler notify = m_NotifyHandler;
			if (notify == null)
			{
			}
			else
			{
				notify(sender, type, code, obj);
			}
		}
		#endregion


		// 変数初期化
		private void PrivateDataClear()
		{
			m_SyncCont = null;

			// 送信コマンドリスト
			m_SendList = new ArrayList();
			// All list access in this class goes through this wrapper, whose individual operations
			// are locked.
			m_SyncSendList = ArrayList.Synchronized(m_SendList);

			// オープン状態フラグ
			m_bOpen = false;

			// 受信待ち状態クリア
			m_RcvMode = ERecvMode.Normal;

			m_GetStateRetryCount = 0;
		}


		#region スレッドタスク操作

		/// <summary>送信リストに新しいデータを追加</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool SendAdd(ECommand cmd, int n1, int n2, byte[] data, object alldata)
		{
			// n1 is the table index, n2 the repeat index, data the frame bytes, and alldata the
			// collecting list or source array passed on to the next step.
			return SendAdd(new Kpcm2ComSendData((int)cmd, 
				n1, n2, data, alldata));
		}

		/// <summary>送信リストに新しいデータを追加</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool SendAdd(ECommand cmd, int n1, int n2, byte[] data)
		{
			return SendAdd(new Kpcm2ComSendData((int)cmd, n1, n2, data));
		}

		/// <summary>送信リストに新しいデータを追加</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool SendAdd(ECommand cmd, byte[] data, object alldata)
		{
			return SendAdd(new Kpcm2ComSendData((int)cmd, data, alldata));
		}

		/// <summary>送信リストに新しいデータを追加</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool SendAdd(ECommand cmd, byte[] data)
		{
			return SendAdd(new Kpcm2ComSendData((int)cmd, data));
		}

		/// <summary>送信リストに新しいデータを追加</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool SendAdd(Kpcm2ComSendData sd)
		{
			try
			{
				// Appended at the tail. Setting the event wakes the worker so a new head is sent
				// without waiting out its 2000 ms idle wait.
				m_SyncSendList.Add(sd);
				if (m_Event != null)
				{
					m_Event.Set();
				}
			}
			catch (System.Exception)
			{
				// The only false result is when Add throws.
				return false;
			}

			return true;
		}

		/// <summary>送信済みで返信待ちの送信データを取得する</summary>
		private Kpcm2ComSendData GetSendData()
		{
			Kpcm2ComSendData data;
			int i;

			// Only the head entry is ever written, so the entry found here is the head once it has
			// been sent; until then, a reply has nothing to match.
			for (i = 0; i < m_SyncSendList.Count; i++)
			{
				data = m_SyncSendList[i] as Kpcm2ComSendData;

				// 送信済みのデータを返す
				if (data.RetryCount != 0)
				{
					return data;
				}
			}

			return null;
		}


		/// <summary>
		/// コマンドリストをデータから%を算出
		/// </summary>
		/// <param name="cmds">コマンドリスト</param>
		/// <param name="idx">現在実行しているコマンドリストのインデックス</param>
		/// <param name="times">現在実行しているコマンドリストのリトライ回数</param>
		/// <returns></returns>
		private int GetProgress(Kpcm2CmdM2[] cmds, int idx, int times)
		{
			// len sums Times over the whole table, and actual adds full Times for finished entries
			// plus times for the current one. For Times 4, 2 and 4 with idx 1 and times 1: len 10,
			// actual 5, result 50. The table must have a nonzero total.
			int i;
			int len = 0;
			int actual = 0;

			for (i = 0; i < cmds.Length; i++)
			{
				Kpcm2CmdM2 cmd = cmds[i];
				len = cmd.Times + len;

				if (i < idx)
				{
					actual = cmd.Times + actual;
				}
				else if (i == idx)
				{
					// 途中の場合は、実行数を加える
					actual = times + actual;
				}
			}

			return actual * 100 / len;
		}

		/// <summary>
		/// BLOCK数を算出
		/// </summary>
		/// <param name="len">データ長</param>
		/// <returns></returns>
		private int GetBlockNum(int len)
		{
			// Rounds up to whole 512-byte blocks: 1024 gives 2, 1025 gives 3, and 0 gives 0.
			int index;
			index = len / 512;
			if ((len % 512) != 0)
			{
				index = index + 1;
			}

			return index;
		}


		#region 初期通信状態確認
		/// <summary>初期通信状態確認</summary>
		private void SendOpenGetState()
		{
			// 通信可能状態読込みを送信
			Kpcm2CmdM2 cmd = OpenGetStateCmds[0];
			// 送信リストに追加する
			SendAdd(ECommand.OpenGetState, cmd.CreateCommand(0, null));
		}

		/// <summary>応答</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseOpenGetState(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			Kpcm2CmdM2 cmd;
			byte[] back = null;

			index1 = snd.Num1;
			index2 = snd.Num2;

			// On a failed check the handler returns false, so the entry stays in the list and the
			// worker resends it after its 3-second timeout. The same pattern holds for every
			// Response handler below.
			if (!OpenGetStateCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// 次のコマンド
			index2++;
			if (index2 >= OpenGetStateCmds[index1].Times)
			{
				index2 = 0;
				index1++;
			}
			if (index1 < OpenGetStateCmds.Length)
			{
				cmd = OpenGetStateCmds[index1];
				SendAdd(ECommand.OpenGetState, index1, index2, cmd.CreateCommand(index2, null));
			}
			// 初期通信状態確認終了
			else
			{
				// 通信モードと状態
				m_bOpen = true;
				// When the table ends, the connection counts as open and Open is posted with code
				// 1 if reply bytes 15 and 16 are 0x30 and 0x32, else 0; the reply must be at least
				// 17 bytes long.
				if (data[15] == 0x30 && data[16] == 0x32)
				{
					this.OnNotify(EKpcm2ComNotifyType.Open, 1, null);
				}
				else
				{
					this.OnNotify(EKpcm2ComNotifyType.Open, 0, null);
				}
			}

			return true;
		}
		#endregion


		#region 疎通確認
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseEcho(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			Kpcm2CmdM2 cmd;
			byte[] back = null;

			index1 = snd.Num1;
			index2 = snd.Num2;

			// Echo completes silently: the entry is removed and no notification is posted.
			if (!EchoCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// 次のコマンド
			index2++;
			if (index2 >= EchoCmds[index1].Times)
			{
				index2 = 0;
				index1++;
			}
			if (index1 < EchoCmds.Length)
			{
				cmd = EchoCmds[index1];
				SendAdd(ECommand.Echo, index1, index2, cmd.CreateCommand(index2, null));
			}

			return true;
		}
		#endregion


		#region バージョン読み込み
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseGetVersion(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			string strVer;
			Kpcm2CmdM2 cmd;
			byte[] back = null;

			index1 = snd.Num1;
			index2 = snd.Num2;

			if (!VersionCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// バージョン
			strVer = System.Text.Encoding.ASCII.GetString(back, 0, 6);
			strVer = string.Format("{0:#00}.{1:#00}.{2:#00}",
				strVer.Substring(0, 2),
				strVer.Substring(2, 2),
				strVer.Substring(4, 2));

			// 次のコマンド
			index2++;
			if (index2 >= VersionCmds[index1].Times)
			{
				index2 = 0;
				index1++;
			}
			if (index1 < VersionCmds.Length)
			{
				cmd = VersionCmds[index1];
				SendAdd(ECommand.Echo, index1, index2, cmd.CreateCommand(index2, null));
			}
			// バージョン取得終了
			else
			{
				this.OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.GetVersion, strVer);
			}

			return true;
		}
		#endregion


		#region 設定データバックアップ
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseBackupSet(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			Kpcm2CmdM2 cmd;
			IDisposable disp;
			ArrayList arr;
			byte[] back = null;

			index1 = snd.Num1;
			index2 = snd.Num2;

			if (!BackupSetCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// コマンドの取得値をリストに保存
			arr = snd.AllData as ArrayList;
			// The same list object is passed to the next step, so the final Receive notification
			// carries every reply's data bytes in table order.
			arr.AddRange(back);

			// 次のコマンド
			index2++;
			if (index2 >= BackupSetCmds[index1].Times)
			{
				index2 = 0;
				index1++;
			}

			// 送信
			if (index1 < BackupSetCmds.Length)
			{
				// プログレスバー
				int per;
				// Progress counts whole entries only: with 11 entries, finishing entry 3 posts 3 *
				// 100 / 11 = 27.
				per = index1 * 100 / BackupSetCmds.Length;
				this.OnNotify(EKpcm2ComNotifyType.Progress, per, null);

				cmd = BackupSetCmds[index1];
				SendAdd(ECommand.BackupSet, index1, index2,
					cmd.CreateCommand(index2, null), snd.AllData);
			}
			else
			{
				// 受信終了
				this.OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.BackupSet, arr.ToArray(typeof(byte)));
				disp = snd.AllData as IDisposable;
				if (disp != null)
				{
					disp.Dispose();
				}
			}

			return true;
		}
		#endregion


		#region 設定データリストア
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseRestoreSet(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			Kpcm2CmdM2 cmd;
			IDisposable disp;
			byte[] datas;
			byte[] back = null;

			index1 = snd.Num1;
			index2 = snd.Num2;
			// The caller's array is used to build each next frame and is passed along unchanged.
			datas = snd.AllData as byte[];

			if (!RestoreSetCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// 次のコマンド
			index2++;
			if (index2 >= RestoreSetCmds[index1].Times)
			{
				index2 = 0;
				index1++;
			}

			// 送信
			if (index1 < RestoreSetCmds.Length)
			{
				// プログレスバー
				int per;
				per = index1 * 100 / RestoreSetCmds.Length;
				this.OnNotify(EKpcm2ComNotifyType.Progress, per, null);

				cmd = RestoreSetCmds[index1];
				SendAdd(ECommand.RestoreSet, index1, index2,
					cmd.CreateCommand(index2, datas), datas);
			}
			else
			{
				// 設定データリストア完了
				this.OnNotify(EKpcm2ComNotifyType.Send, (int)ECommand.RestoreSet, null);
				disp = snd.AllData as IDisposable;
				if (disp != null)
				{
					disp.Dispose();
				}
			}

			return true;
		}
		#endregion


		#region データバックアップ
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseBackupData(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			Kpcm2CmdM2 cmd;
			IDisposable disp;
			ArrayList arr;
			byte[] back = null;
			int per;

			index1 = snd.Num1;
			index2 = snd.Num2;

			if (!BackupDataCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// コマンドの取得値をリストに保存
			arr = snd.AllData as ArrayList;
			arr.AddRange(back);

			// 次のコマンド
			index2++;
			if (index2 >= BackupDataCmds[index1].Times)
			{
				index2 = 0;
				index1++;
			}

			// 送信
			if (index1 < BackupDataCmds.Length)
			{
				// プログレスバー
				per = GetProgress(BackupDataCmds, index1, index2);
				this.OnNotify(EKpcm2ComNotifyType.Progress, per, null);

				cmd = BackupDataCmds[index1];
				SendAdd(ECommand.BackupData, index1, index2,
					cmd.CreateCommand(index2, null), snd.AllData);
			}
			else
			{
				// バックアップ終了
				this.OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.BackupData, arr.ToArray(typeof(byte)));
				disp = snd.AllData as IDisposable;
				if (disp != null)
				{
					disp.Dispose();
				}
			}

			return true;
		}
		#endregion


		#region データリストア
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseRestoreData(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			int per;
			Kpcm2CmdM2 cmd;
			byte[] datas;
			IDisposable disp;
			byte[] back = null;
			bool bSend = false;

			index1 = snd.Num1;
			index2 = snd.Num2;
			datas = snd.AllData as byte[];

			if (!RestoreDataCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// 次のコマンド
			index2++;
			if (index2 >= RestoreDataCmds[index1].Times)
			{
				index2 = 0;
				index1++;
			}

			// 送信
			if (index1 < RestoreDataCmds.Length)
			{
				// プログレスバー
				do
				{
					per = GetProgress(RestoreDataCmds, index1, index2);
					this.OnNotify(EKpcm2ComNotifyType.Progress, per, null);

					// An entry whose DataAddr is at or beyond the array length is skipped, and
					// progress is still posted for it. With a 100-byte array, an entry at DataAddr
					// 120 is passed over. If no entry is left, bSend stays false and completion is
					// posted.
					if (RestoreDataCmds[index1].DataAddr < datas.Length)
					{
						bSend = true;
						break;
					}

					index1++;
				} while (index1 < RestoreDataCmds.Length);
			}

			if (bSend)
			{
				cmd = RestoreDataCmds[index1];
				SendAdd(ECommand.RestoreData, index1, index2,
					cmd.CreateCommand(index2, datas), datas);
			}
			else
			{
				// データリストア完了
				this.OnNotify(EKpcm2ComNotifyType.Send, (int)ECommand.RestoreData, null);
				disp = snd.AllData as IDisposable;
				if (disp != null)
				{
					disp.Dispose();
				}
			}

			return true;
		}
		#endregion


		#region 設定値読込
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseReadSetting(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			Kpcm2CmdM2 cmd;
			IDisposable disp;
			ArrayList arr;
			byte[] back = null;

			index1 = snd.Num1;
			index2 = snd.Num2;

			if (!ReadSettingCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// コマンドの取得値をリストに保存
			arr = snd.AllData as ArrayList;
			// Reply data bytes are collected in the list that travels with each step.
			arr.AddRange(back);

			// 次のコマンド
			index2++;
			if (index2 >= ReadSettingCmds[index1].Times)
			{
				index2 = 0;
				index1++;
			}

			// 送信
			if (index1 < ReadSettingCmds.Length)
			{
				cmd = ReadSettingCmds[index1];
				SendAdd(ECommand.ReadSetting, index1, index2, cmd.CreateCommand(index2, null), snd.AllData);
			}
			else
			{
				// データの取得
				// 設定値読込終了
				this.OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.ReadSetting, arr.ToArray(typeof(byte)));
				disp = snd.AllData as IDisposable;
				if (disp != null)
				{
					disp.Dispose();
				}
			}

			return true;
		}
		#endregion


		#region 設定値書込
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseWriteSetting(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			Kpcm2CmdM2 cmd;
			IDisposable disp;
			int per;
			byte[] datas;
			byte[] back = null;

			index1 = snd.Num1;
			index2 = snd.Num2;
			datas = snd.AllData as byte[];

			if (!WriteSettingCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// 次のコマンド
			index2++;
			if (index2 >= WriteSettingCmds[index1].Times)
			{
				index2 = 0;
				index1++;
			}

			// 送信
			if (index1 < WriteSettingCmds.Length)
			{
				// プログレスバー
				per = index1 * 100 / WriteSettingCmds.Length;
				this.OnNotify(EKpcm2ComNotifyType.Progress, per, null);

				cmd = WriteSettingCmds[index1];
				// The source array is passed along so every later frame is built from it.
				SendAdd(ECommand.WriteSetting, index1, index2, cmd.CreateCommand(index2, datas), snd.AllData);
			}
			else
			{
				// 設定書込み完了
				this.OnNotify(EKpcm2ComNotifyType.Send, (int)ECommand.WriteSetting, null);
				disp = snd.AllData as IDisposable;
				if (disp != null)
				{
					disp.Dispose();
				}
			}

			return true;
		}
		#endregion


		#region 設定値初期化
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseInitSet(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			Kpcm2CmdM2 cmd;
			byte[] back = null;

			index1 = snd.Num1;
			index2 = snd.Num2;

			if (!InitSetCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// 次のコマンド
			index2++;
			if (index2 >= InitSetCmds[index1].Times)
			{
				index2 = 0;
				index1++;
			}

			// 送信
			if (index1 < InitSetCmds.Length)
			{
				cmd = InitSetCmds[index1];
				SendAdd(ECommand.InitSet, index1, index2, cmd.CreateCommand(index2, null));
			}
			else
			{
				// 設定値初期化完了
				this.OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.InitSet, null);
			}

			return true;
		}
		#endregion


		#region データ初期化
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseInitData(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			Kpcm2CmdM2 cmd;
			byte[] back = null;

			index1 = snd.Num1;
			index2 = snd.Num2;

			if (!InitDataCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// 次のコマンド
			index2++;
			if (index2 >= InitDataCmds[index1].Times)
			{
				index2 = 0;
				index1++;
			}

			// 送信
			if (index1 < InitDataCmds.Length)
			{
				cmd = InitDataCmds[index1];
				SendAdd(ECommand.InitData, index1, index2, cmd.CreateCommand(index2, null));
			}
			else
			{
				// データ初期化完了
				this.OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.InitData, null);
			}

			return true;
		}
		#endregion


		#region ファーム書換え
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ResponseUpdateFirm(Kpcm2ComSendData snd, byte[] data)
		{
			int index1, index2;
			Kpcm2CmdM2 cmd;
			IDisposable disp;
			int per = 0;
			byte[] datas;
			byte[] back = null;
			int maxcnt;
			ECmdTypeM2 type;

			index1 = snd.Num1;
			index2 = snd.Num2;

			if (!FirmUpdateCmds[index1].ChkRcvData(data, index2, ref back))
			{
				return false;
			}

			// The WriteGeneral step overrides the step count with blockNum below.
			maxcnt = FirmUpdateCmds[index1].Times;

			datas = snd.AllData as byte[];
			// AllData must be a byte array here; a null array would throw before the reply is
			// used.
			int blockNum = GetBlockNum(datas.Length);

			// 次の送信データを作る場合
			if (index1 == 0)
			{
				// コネクト要求
				if (data[15] == 0x30 && data[16] == 0x32)
				{
					// Step 0 picks index1 from reply bytes 15 and 16; the shared count-up below
					// then applies to that value as for any other step.
					index1 = 1;
				}
				else
				{
					// 繰り返し
					index1 = 0;
				}
			}
			else
			{
				type = FirmUpdateCmds[index1].Type;

				// 繰り返し送信の場合
				if (type == ECmdTypeM2.WriteGeneral)
				{
					maxcnt = blockNum;
					// The block just acknowledged is index2, counted from 0. With 4 blocks, block
					// 0 posts 20 and block 3 posts (4 * 100) / 5 = 80, so this step never reaches
					// 100.
					per = ((index2 + 1) * 100) / (blockNum + 1);
				}
				// 待機延長コマンド(モード切替)
				else if (type == ECmdTypeM2.ModeChange)
				{
					// The worker holds off the next firmware frame for 5000 ms after this reply,
					// while staying in Normal mode.
					m_WaitMsec = WaitTimeRecvEventReq;
				}
				// 待機延長(書き換え命令)
				else if (type == ECmdTypeM2.Operation)
				{
					if (FirmUpdateCmds[index1].Kind == "11")
					{
						// コマンド送信後はMainスレッドの待機を延ばしてスレーブからの要求を待つ
						m_WaitMsec = WaitTimeRecvEventReq;
						// In WaitSlave mode the device's event request is answered during the
						// hold-off before the last step is sent. The counter is reset so that step
						// gets full retries in SendRetryOver.
						m_RcvMode = ERecvMode.WaitSlave;
						m_GetStateRetryCount = 0;
					}
				}
			}

			// カウントアップ
			index2++;
			if (index2 >= maxcnt)
			{
				index2 = 0;
				index1++;
			}

			// 送信
			if (index1 < FirmUpdateCmds.Length)
			{
				// Only the WriteGeneral step sets per, so the other steps post no progress.
				if (per != 0)
				{
					this.OnNotify(EKpcm2ComNotifyType.Progress, per, null);
				}

				cmd = FirmUpdateCmds[index1];
				SendAdd(ECommand.UpdateFirm, index1, index2, cmd.CreateCommand(index2, datas), snd.AllData);
			}
			else
			{
				// ファーム書換え完了
				this.OnNotify(EKpcm2ComNotifyType.Send, (int)ECommand.UpdateFirm, null);
				disp = snd.AllData as IDisposable;
				if (disp != null)
				{
					disp.Dispose();
				}
			}

			return true;
		}

		private void ReportProgress(int per)
		{
			this.OnNotify(EKpcm2ComNotifyType.Progress, per, null);
		}
		#endregion

		#endregion

		#region 通知イベント

		private void OnNotify(EKpcm2ComNotifyType type, int code, object obj)
		{
			if (this.m_SyncCont != null)
			{
				// Post returns at once, and handlers run later on the captured context's thread,
				// so the worker never waits for them. Without a context, the notification is
				// dropped.
				this.m_SyncCont.Post(SendSyncNotify, new SyncState(type, code, obj));
			}
		}

		/// <summary>
		/// スレッドを関数からMainスレッドにイベントを移動し処理する
		/// </summary>
		private void SendSyncNotify(Object state)
		{
			// Runs on the captured context's thread and unpacks the posted arguments.
			SyncState ss = state as SyncState;
			this.RaiseNotify(this, ss.Type, ss.Code, ss.State);
		}

		#endregion


		#region リトライオーバー
		private void SendRetryOver(Kpcm2ComSendData snd)
		{
			int iRet;
			int i;
			byte[] datas;
			object alldata;

			// Called by the worker after an entry's last write went unanswered. The worker removes
			// that entry afterwards, so any entry queued here becomes the next head.
			switch (snd.Command)
			{
				case (int)ECommand.OpenGetState:
					iRet = m_GetStateRetryCount + 1;
					m_GetStateRetryCount = iRet;
					if (iRet < GetStateRetryTimes)
					{
						// 通信が確立しない場合は、再送まで15秒待つ
						m_WaitMsec = WaitTimeRetryGetState;
						m_RcvMode = ERecvMode.WaitSlave;
						SendOpenGetState();
					}
					else
					{
						// Called on the worker thread, where the worker is busy, so this only
						// cancels the loop; the port closes when the loop ends.
						Close();

						this.OnNotify(EKpcm2ComNotifyType.Error, (int)EKpcm2ComErrorCode.OpenError, null);
					}
					break;

				case (int)ECommand.UpdateFirm:
					// ファーム書換え最後のコマンドはリトライする
					if (snd.Num1 == FirmUpdateCmds.Length - 1)
					{
						iRet = m_GetStateRetryCount + 1;
						m_GetStateRetryCount = iRet;
						if (iRet < GetStateRetryTimes)
						{
							m_WaitMsec = WaitTimeRetryGetState;
							m_RcvMode = ERecvMode.WaitSlave;

							i = snd.Num1;

							alldata = snd.AllData;
							datas = alldata as byte[];
							SendAdd(ECommand.UpdateFirm, i, 0,
								FirmUpdateCmds[i].CreateCommand(snd.Num2, datas), alldata);
						}
						else
						{
							Close();
							this.OnNotify(EKpcm2ComNotifyType.Error, (int)EKpcm2ComErrorCode.SendError, snd.Command);
						}
					}
					else
					{
						// Error notifications carry the failed command's value as their object.
						this.OnNotify(EKpcm2ComNotifyType.Error, (int)EKpcm2ComErrorCode.SendError, snd.Command);
					}
					break;

				default:
					this.OnNotify(EKpcm2ComNotifyType.Error, (int)EKpcm2ComErrorCode.SendError, snd.Command);
					break;
			}
		}
		#endregion

		#region 受信処理

		/// <summary>通常の受信処理を行う</summary>
		private void DataReceivedNormal(byte[] datas)
		{
			// A frame that arrives when no entry has been sent is dropped.
			Kpcm2ComSendData snd = this.GetSendData();
			if (snd != null)
			{
				bool fRemoveOk;

				switch (snd.Command)
				{
					// コネクト確認
					case (int)ECommand.OpenGetState:
						fRemoveOk = ResponseOpenGetState(snd, datas);
						break;

					// 疎通確認
					case (int)ECommand.Echo:
						fRemoveOk = ResponseEcho(snd, datas);
						break;

					// バージョン読み込み
					case (int)ECommand.GetVersion:
						fRemoveOk = ResponseGetVersion(snd, datas);
						break;

					// 設定データバックアップ
					case (int)ECommand.BackupSet:
						fRemoveOk = ResponseBackupSet(snd, datas);
						break;

					// 設定データリストア
					case (int)ECommand.RestoreSet:
						fRemoveOk = ResponseRestoreSet(snd, datas);
						break;

					// データバックアップ
					case (int)ECommand.BackupData:
						fRemoveOk = ResponseBackupData(snd, datas);
						break;

					// データリストア
					case (int)ECommand.RestoreData:
						fRemoveOk = ResponseRestoreData(snd, datas);
						break;

					// 設定値読込
					case (int)ECommand.ReadSetting:
						fRemoveOk = ResponseReadSetting(snd, datas);
						break;

					// 設定値書込
					case (int)ECommand.WriteSetting:
						fRemoveOk = ResponseWriteSetting(snd, datas);
						break;

					// ファーム書き換え
					case (int)ECommand.UpdateFirm:
						fRemoveOk = ResponseUpdateFirm(snd, datas);
						break;

					// 初期化(設定値のみ)
					case (int)ECommand.InitSet:
						fRemoveOk = ResponseInitSet(snd, datas);
						break;

					// 初期化(設定値以外)
					case (int)ECommand.InitData:
						fRemoveOk = ResponseInitData(snd, datas);
						break;

					default:
						// An entry with a command not listed here stays in place until its retries
						// run out.
						return;
				}

				if (fRemoveOk)
				{
					// Handlers queue the next step before this removal, so the next frame is
					// already at the tail when the answered entry leaves the head.
					m_SyncSendList.Remove(snd);
				}
			}
		}

		/// <summary>スレーブからの受信待ちの受信処理を行う</summary>
		private void DataReceivedWaitSlave(byte[] datas)
		{
			byte[] req = null;
			byte[] res;

			// リストの処理中と競合するので、受け取ったコマンドを判断して情報保存するだけにする
			// 応答は、ここで有効の場合は送信する
			if (m_CmdEvReq.ChkRcvData(datas, 0, ref req))
			{
				res = m_CmdEvRes.CreateCommand(0, null);
				
				try
				{
					Thread.Sleep(5);
					this.Port.Write(res, 0, res.Length);
					// m_dtLast moves only on a successful write, so after a failed write the 1000
					// ms wait counts from the earlier time and may already be over.
					m_dtLast = DateTime.Now;
				}
				catch (System.Exception)
				{
				}

				// The mode switches to Normal even when the write failed.
				m_WaitMsec = WaitTimeSendEventRes;
				m_RcvMode = ERecvMode.Normal;
			}
		}
		#endregion

		private void ClosePort()
		{
			try
			{
				// Exceptions are swallowed so every shutdown path can continue.
				Port.Close();
			}
			catch (System.Exception)
			{
			}
		}

		// 受信タスク発行用
		private void Port_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
		{
			// Raised on a SerialPort thread; m_Event is null whenever the worker is not running.
			if (this.m_Event != null)
			{
				this.m_Event.Set();
			}
		}

		private void Port_ErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
		{
		}

		// スレッド処理
		private void SendWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			Kpcm2ComSendData snd;
			ArrayList RecvData;
			
			byte[] datas;
			int num;
			int nTemp;

			byte[] sendquit;

			byte[] send;
			int retrycnt;
			int nPort;

			long lTemp;
			bool bSend;

			// 起動したときが、前回送信時間
			m_dtLast = DateTime.Now;
			
			RecvData = new ArrayList();
			// Starts signalled, so the first timed wait returns at once.
			m_Event = new AutoResetEvent(true);

			while (!SendWorker.CancellationPending)
			{
				#region 受信待ち
				try
				{
					// 1つ以上のバイトがポートに受信されました。
					if (this.Port.BytesToRead > 0)
					{
						nPort = this.Port.BytesToRead;
						datas = new byte[nPort];
						// Read can return fewer bytes than BytesToRead reported, so the array is
						// trimmed to the count actually read.
						Array.Resize(ref datas, this.Port.Read(datas, 0, nPort));

						// 受信データを貯めて、STX～ETX+1バイトの電文を切り出す
						RecvData.AddRange(datas);
						datas = null;

						// Bytes before the first STX are discarded.
						while (RecvData.Count > 0 && (byte)RecvData[0] != Kpcm2CmdM2.STX)
						{
							RecvData.RemoveAt(0);
						}

						// The search stops before the last byte so the byte after ETX is already
						// buffered. For STX a b ETX c d, ETX is at 3 and a 5-byte frame is taken,
						// leaving d. A buffer of STX a ETX yields nothing yet. One frame is cut
						// per pass.
						for (num = 1; num < (RecvData.Count - 1); num++)
						{
							if ((byte)RecvData[num] == Kpcm2CmdM2.ETX)
							{
								nTemp = num + 2;
								datas = (byte[])RecvData.GetRange(0, nTemp).ToArray(typeof(byte));
								RecvData.RemoveRange(0, nTemp);
								break;
							}
						}

						// 電文が揃うまで待つ
						if (datas == null)
						{
							// Goes back to reading without reaching the send step.
							continue;
						}

						// 仕掛中コマンドがあるときに来たコマンドから処理する-------------

						switch (this.m_RcvMode)
						{
							case ERecvMode.Normal:
								DataReceivedNormal(datas);
								break;
							case ERecvMode.WaitSlave:
								DataReceivedWaitSlave(datas);
								break;
							default:
								// 処理しない
								break;
						}
					}
				}
				catch (System.Exception ex)
				{
					// Read or handler exceptions are only logged, and the loop carries on.
					Debug.WriteLine("SendWorker_DoWork:" + ex.Message);
				}
				#endregion

				// ここからは送信用--------------------------
				// Mainスレッドが待ってほしい時間
				if (m_WaitMsec != 0)
				{
					// Remaining wait = m_WaitMsec minus time since the last send or receive; e.g.
					// 5000 ms with 1200 ms elapsed gives 3800 ms. While this is positive nothing
					// from the list is sent, and the loop only keeps reading the port.
					lTemp = (long) Math.Ceiling(m_WaitMsec - (DateTime.Now - this.m_dtLast).TotalMilliseconds);
					// When the hold-off ends, WaitSlave gives way to Normal so queued frames can
					// be sent.
					if (lTemp <= 0)
					{
						m_dtLast = DateTime.Now;
						
						Debug.WriteLine(string.Format("WaitMsec({0}) end.", m_WaitMsec));
						m_WaitMsec = 0;

						// リストの送信を行う
						if (m_RcvMode == ERecvMode.WaitSlave)
						{
							m_RcvMode = ERecvMode.Normal;
						}
					}
					else
					{
						// A signal from DataReceived or SendAdd ends the wait early, and the
						// remaining time is worked out again on the next pass.
						this.m_Event.WaitOne((int)lTemp, false);
					}

					// Sending is skipped until the hold-off has fully passed.
					continue;
				}

				// リスト送信時
				try
				{
					snd = null;
					if (this.m_SyncSendList.Count > 0)
					{
						snd = m_SyncSendList[0] as Kpcm2ComSendData;
					}

					if (snd != null)
					{
						bSend = false;
						
						// Reply timeout of 3000 ms, counted from the entry's last write.
						lTemp = (long)Math.Ceiling(3000d - (DateTime.Now - snd.LastSendTime).TotalMilliseconds);
						retrycnt = snd.RetryCount;
						// An entry not yet written is sent at once; a written one waits for its
						// reply or the timeout.
						if (retrycnt == 0)
						{
							bSend = true;
						}
						else if (lTemp > 0)
						{
							// 返信待ち
							m_Event.WaitOne((int)lTemp, false);
							continue;
						}
						else
						{
							bSend = true;
						}

						// Writes happen at RetryCount 0, 1 and 2. When the third write times out
						// with RetryCount 3, the entry goes to SendRetryOver, about 9 s after the
						// first write.
						if (retrycnt < RetryTimes)
						{
							// リトライ回数超えていない場合送信を行う
							try
							{
								Thread.Sleep(5);
								send = snd.Data;
								this.Port.Write(send, 0, send.Length);
							}
							catch (System.Exception)
							{
								if (snd.RetryCount == RetryTimes)
								{
									this.OnNotify(EKpcm2ComNotifyType.Error, (int)EKpcm2ComErrorCode.SendError, null);
								}
							}

							// A failed write still counts as an attempt and restarts both timers.
							m_dtLast = DateTime.Now;

							snd.RetryCount++;
							snd.LastSendTime = m_dtLast;
						}
						else
						{
							// リトライオーバー処理を行う
							SendRetryOver(snd);

							// Removal comes after SendRetryOver so any entry it re-queued becomes
							// the new head.
							m_SyncSendList.Remove(snd);
							m_dtLast = DateTime.Now;
						}

						continue;
					}
				}
				catch (System.Exception ex)
				{
					Debug.WriteLine("SendWorker_DoWork:" + ex.Message);
				}

				// 送信が無かった場合は受ける
				m_Event.WaitOne(2000, false);
			}

			// ここで繋がっていればスレーブ終了を送信する
			try
			{
				AutoResetEvent woEvent;

				woEvent = m_Event;
				// Cleared before the event is closed; every other user checks for null before
				// calling Set.
				m_Event = null;
				var cmd = new Kpcm2CmdM2(ECmdTypeM2.ModeChange, "0300");

				// The quit frame is sent only while the port is still open.
				if (this.Port.IsOpen)
				{
					sendquit = cmd.CreateCommand(0, null);
					Thread.Sleep(5);
					// A failed write still lets the event and the port be closed below.
					try
					{
						this.Port.Write(sendquit, 0, sendquit.Length);
					}
					catch (System.Exception)
					{
					}
				}

				Thread.Sleep(100);
				woEvent.Close();
				woEvent.Dispose();
				woEvent = null;
				// When the worker was running, the port closes here at the end of the loop rather
				// than in Close.
				ClosePort();
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// BackgroundWorker raises this on the context current when RunWorkerAsync was called.
		/// Close is raised only if the connection had completed, and only once.
		/// </summary>
		private void SendWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// UIスレッドに切換えてイベント発行
			if (m_bOpen)
			{
				m_bOpen = false;
				this.RaiseNotify(this, EKpcm2ComNotifyType.Close, 0, null);
			}
		}

		// 一時使用メソッドタスク

		#region 一時使用メソッドタスク

		private void DebugWrite(string str1, byte[] datas)
		{
		}

		private void WriteTime(int nNum)
		{
		}

		#endregion

	}
}
