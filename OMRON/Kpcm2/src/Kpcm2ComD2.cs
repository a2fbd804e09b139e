/*
 * Drives a USB serial device with commands framed by STX, ETX and an XOR check byte. Send methods
 * build frames with CreateCommand and queue them through SendAdd. One BackgroundWorker loop sends
 * and resends the queue head, cuts received bytes into frames with GetCommand, and routes each
 * frame through DataReceived to the handler for the oldest item already sent. Handlers validate
 * with ChkRcvData, then notify or queue the next block, so multi-block transfers advance one block
 * per accepted reply. The queue and reopen counters are shared across threads, and notifications
 * post to the context captured in Open. Call order: set PortName, Open, await the Open
 * notification, send, Close.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;

namespace OMRON
{
    //-------------------------------------------------------------------------
    //  Kpcm2ComD2
    //
    //-------------------------------------------------------------------------
	public partial class Kpcm2ComD2 : Component {
        //
        //  Public parameter
        //
        public static byte SettingSize = 80;
        /// <summary>
        /// Row index is the EGetDataType value (SavingLog = 0 … PowerLogYear = 3), so the enum and
        /// row order must stay matched. Columns: base address, bytes per record, total records,
        /// records per request.
        /// </summary>
        public static UInt32[,] GetDataRanges = new UInt32[4, 4]{
               {0x330,24,1985,10},
               {0xBD48,20,768,12},
               {0xF948,32,403,7},
               {0x12BA8,32,192,7}
        };
        //
        // Private parameter
        //
        private static int[,] CmdLength = new int[28, 3]{
               {0x00,000,000},
               {0x10,032,032},
               {0x21,000,003},
               {0x23,000,003},
               {0x24,000,003},
               {0x30,000,000},
               {0x35,000,-4},
               {0x38,000,000},
               {0x39,000,000},   // InitData (request)
               {0x3A,000,128},
               {0x3B,128,000},
               {0x3C,002,-1},
               {0x3D,-1,002},
               {0x3E,008,000},
               {0x3F,-1,002},
               {0x40,008,000},   // UpdateStartFirm (request)
               {0x41,-1,002},
               {0x44,008,000},
               {0x45,-1,002},
               {0x46,000,000},
               {0x51,002,026},
               {0x52,002,018},
               {0x54,002,030},
               {0x57,008,000},   // UpdateStartImage (request)
               {0x58,-1,002},
               {0x71,002,080},
               {0x70,000,000},
               {0x73,005,-3}
        };

        /// <summary>
        /// Padded with spaces to 32 bytes when sent. ResponseEcho compares the reply byte for byte
        /// against it, so the device must return this text unchanged for the link to count as open.
        /// </summary>
        private static String ECHOTEXT = "KP-CM2 ECHO BACK";
        /// <summary>
        /// Address byte placed in both the GetSetting and the SetSetting frames, so reads and
        /// writes use the same address.
        /// </summary>
        private static byte SettingAddr = 0x30; // $B@_Dj>pJs$N(B(W)$B%"%I%l%9(B
        //
        //  Private data
        //
        private enum ECmdLenIdx
        {
            /// <summary>
            /// These values are column indexes into CmdLength. Column 1 holds the request payload
            /// length and column 2 the response payload length.
            /// </summary>
            ResLength = 2,
            ReqLength = 1,
        }
        // $BCM$NDj5A(B
        public enum ECommand : byte
        {
            /// <summary>
            /// Each value is the command byte written at frame offset 1 and expected back at the
            /// same offset in the reply. CmdLength is looked up by these codes.
            /// </summary>
            GetData = 0x73,
            SetSetting = 0x72,
            GetSetting = 0x71,
            UpdateImage = 0x58,
            UpdateStartImage = 0x57,
            GetSavingLogAll = 0x54,
            GetErrorLogAll = 0x52,
            GetPowerLogAll = 0x51,
            UpdateMode = 0x46,
            UpdateGui = 0x45,
            UpdateStartGui = 0x44,
            UpdateFirm = 0x41,
            UpdateStartFirm = 0x40,
            UpdateOS = 0x3F,
            UpdateStartOS = 0x3E,
            RestoreData = 0x3D,
            BackupData = 0x3C,
            RestoreSet = 0x3B,
            BackupSet = 0x3A,
            InitData = 0x39,
            InitSet = 0x38,
            SWReset = 0x35,
            TestMode = 0x30,
            GetVersionGui = 0x24,
            GetVersionOs = 0x23,
            GetVersion = 0x21,
            Echo = 0x10,
            None = 0x00
        };
        /// <summary>
        /// Passed to SendGetData. Its value becomes Num1 of the queued item and selects the
        /// GetDataRanges row both when the request is built and when the reply length is worked
        /// out.
        /// </summary>
        public enum EGetDataType
        {
            PowerLogYear = 3,
            PowerLogMonth = 2,
            PowerLogDay = 1,
            SavingLog = 0,
        }
        /// <summary>
        /// Cast to int and stored as Num1 of the BackupData item, and ResponseBackupData copies it
        /// to each follow-up block. No frame built here carries it.
        /// </summary>
        public enum EDataBackupKind
        {
            Backup,
            SavingLog,
            PowerLog,
        }
        //
        //  $BDL?.(BID
        //
        static private byte STX = 0x02;             //  STX$B%3!<%I(B
        /// <summary>
        /// Second to last byte of every frame in both directions. GetCommand uses its position to
        /// confirm a frame length.
        /// </summary>
        static private byte ETX = 0x03;             //  ETX$B%3!<%I(B
        /// <summary>
        /// Payload bytes per data block. A full block frame has a size field of 1024, which is
        /// these 1020 bytes plus a 2-byte block total and a 2-byte block index.
        /// </summary>
        static private ushort BLOCK = 1020;         //  $B%G!<%?%V%m%C%/%5%$%:(B
        
        /// <summary>
        /// A queued item is written at most this many times. When RetryCount reaches it without an
        /// accepted reply, the worker drops the item.
        /// </summary>
        static private int RetryTimes = 3;          // $B%j%H%i%$2s?t(B
        /// <summary>
        /// Reopen loads this into m_WaitMsec, so the worker waits 60 s after the port is closed
        /// before its first reopen attempt.
        /// </summary>
        static private int ReopenFirstInterval = 60000;// $B:G=i$K:FAu?.$9$k$^$G$NBT$A;~4V(B
        /// <summary>
        /// Wait after a failed reopen attempt. It is also the resend interval of the echo that
        /// Reopen(true) queues.
        /// </summary>
        static private int ReopenInterval = 10000;  // $B:FAu?.=*N;$+$i:FAu?.$9$k$^$G$NBT$A;~4V(B
        /// <summary>
        /// Reopen copies this into m_ReopenRetryCount, and each Port.Open attempt in the worker
        /// uses up one.
        /// </summary>
        static private int ReopenRetryTimes = 10;   // $B:FAu?.%j%H%i%$2s?t(B
        /// <summary>
        /// Resend interval for items whose reply can take longer: the last block of a restore or
        /// update, RestoreSetting and SetSetting.
        /// </summary>
        static private int LastUpdateRetryInterval = 60000;// $B#3$NA0$K$5$i$KBT$A;~4V(B
        static private int LifeCheckInterval = 5000;// $B@8B8CN(B(ECHO$BAw??(B)$B$NAw??4V3V(B
        //
        //
        //  $BJQ?t(B
        //
        private System.Collections.ArrayList m_SendList;
        /// <summary>
        /// Synchronized wrapper over the same list as m_SendList. Caller threads add through
        /// SendAdd while the worker reads, resends and removes items.
        /// </summary>
        private System.Collections.ArrayList m_SyncSendList;
        
        /// <summary>
        /// Captured in Open and used by OnNotify. While it is null, notifications from the worker
        /// are not delivered.
        /// </summary>
        private System.Threading.SynchronizationContext m_SyncCont;

        /// <summary>
        /// Created in InitializeComponent inside the components container, so disposing that
        /// container also disposes the port.
        /// </summary>
        private System.IO.Ports.SerialPort Port;
        private System.ComponentModel.IContainer components;
        
        /// <summary>
        /// Runs SendWorker_DoWork, the only loop that reads and writes the port once Open has
        /// succeeded.
        /// </summary>
        private System.ComponentModel.BackgroundWorker SendWorker;

        private Kpcm2ComNotifyEventHandler m_evNotify;
        
        /// <summary>
        /// Set only by ResponseEcho after a valid echo. It is cleared when the session ends or
        /// reopening gives up, so it means the device answered, not merely that the port is open.
        /// </summary>
        private bool    m_bOpen;       // $B%j!<%I%^%$%H%9%$%C%A(B
        /// <summary>
        /// A non-zero value means a reopen delay is pending. The worker then neither sends nor
        /// reopens until this many milliseconds have passed since m_dtLast, and afterwards resets
        /// it to 0.
        /// </summary>
        private int     m_WaitMsec;         // $B%3%^%s%IAw?.8e$NBT$A;~4V(B
        /// <summary>
        /// Reopen attempts left. The worker tries Port.Open only while this is above 0, and sets it
        /// to 0 once the port is open.
        /// </summary>
        private int     m_ReopenRetryCount; // $B@\B3%j%H%i%$2s?t(B
        /// <summary>
        /// Timestamp of the last send, and the point the m_WaitMsec delay is measured from.
        /// </summary>
        private System.DateTime m_dtLast; // $B:G8e$KAw?.$7$?;~4V(B
        /// <summary>
        /// Exists only while the worker runs. DoWork creates it and nulls it before the port
        /// closes, so every caller checks for null before setting it.
        /// </summary>
        private AutoResetEvent m_Event;    // $B:FAu?.BT$A$N%$%Y%s%H(B

        /// <summary>
        /// Decides in Open whether the link starts with TestMode or goes straight to an echo.
        /// </summary>
        private EMode m_Mode;
        
        /// <summary>
        /// Counts TestMode replies since Open reset it. ResponseTestMode accepts the third reply
        /// even when it fails validation.
        /// </summary>
        private int m_TestModeCount;

        //
        //  $BD>@\8F$S=P$5$l$k4X?t72(B
        //
		public Kpcm2ComD2(IContainer container) {
			// If setup fails, the partly built component is disposed before the exception
			// propagates.
			bool succeeded = false;
			try {
				// Adding to the container ties this component's disposal to the container's.
				container.Add(this);
				InitializeComponent();
				PrivateDataClear();
				Port.DataReceived += Port_DataReceived;
				succeeded = true;
			} finally {
				if (!succeeded) {
					base.Dispose(true);
				}
			}
		}
        /// <summary>
        /// Builds the component without a container, so the owner must dispose it. This constructor
        /// also sets the opening mode that Open uses.
        /// </summary>
        public Kpcm2ComD2(EMode mode){
            bool succeeded = false;
            try
            {
                InitializeComponent();
                PrivateDataClear();
                // m_Event stays null until DoWork creates it, so SendAdd and Port_DataReceived
                // calls made before Open only touch the queue.
                m_Event = null;
                // DataReceived wakes the worker when bytes arrive.
                Port.DataReceived += Port_DataReceived;
                m_Mode = mode;
                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Settings not made here, such as data bits and stop bits, keep the SerialPort defaults.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.Container container = new System.ComponentModel.Container();
            components = container;
            Port = new System.IO.Ports.SerialPort(container);
            SendWorker = new System.ComponentModel.BackgroundWorker();
            Port.BaudRate = 115200;
            Port.Parity = Parity.Even;
            Port.ErrorReceived += Port_ErrorReceived;
            SendWorker.WorkerSupportsCancellation = true;
            SendWorker.DoWork += SendWorker_DoWork;
            SendWorker.RunWorkerCompleted += SendWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Worker events are raised through the context captured in Open. OpenError from Open and
        /// the Close notification from Close are raised directly on the calling thread.
        /// </summary>
        [Category("Notify")]
        [Browsable(true)]
        public event Kpcm2ComNotifyEventHandler Notify {
            // Synchronized locks the instance, so concurrent subscribe and unsubscribe calls do
            // not lose each other's changes to m_evNotify.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                m_evNotify = (Kpcm2ComNotifyEventHandler)Delegate.Combine(m_evNotify, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                m_evNotify = (Kpcm2ComNotifyEventHandler)Delegate.Remove(m_evNotify, value);
            }
        }

        /// <summary>
        /// Invokes subscribers on the current thread. Notifications from the worker reach this
        /// method only through OnNotify and SendSyncNotify.
        /// </summary>
        protected void RaiseNotify(object sender, EKpcm2ComNotifyType type, int code, object obj) {
            // Copied to a local so an unsubscribe on another thread cannot null the delegate
            // between the check and the call.
            Kpcm2ComNotifyEventHandler handler = m_evNotify;
            if (handler != null) {
                handler(sender, type, code, obj);
            }
        }

        /// <summary>
        /// Must be set before Open. The parameterless DeviceCheck also checks this name.
        /// </summary>
        public string PortName {
            get {
                return Port.PortName;
            }
            set {
                Port.PortName = value;
            }
        }

        /// <summary>
        /// Tracks the echo handshake rather than Port.IsOpen, so it stays false between Open and
        /// the Open notification.
        /// </summary>
        public bool IsOpen {
            get {
                return m_bOpen;
            }
        }

        //
        //  COM$B%]!<%H0lMw$N<hF@(B
        //
        public bool GetComDeviceList(ref ArrayList devs) {
            // Becomes true once at least one matching device has been added. A WMI failure is only
            // logged, and what was found so far is returned.
            bool result = false;
            try {
                devs.Clear();
                // The ClassGuid selects the Ports device class, and only USB devices with this
                // VID/PID are listed. The port name is cut out of the "(COMn)" suffix of the
                // device name.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\cimv2", "SELECT * FROM Win32_PNPEntity WHERE (ClassGuid = '{4D36E978-E325-11CE-BFC1-08002BE10318}') AND (Name LIKE '%(COM%)')")) {
                    foreach (ManagementObject device in searcher.Get()) {
                        if (((string)device["DeviceID"]).StartsWith("USB\\VID_0590&PID_00A5\\")) {
                            string name = string.Copy((string)device["Name"]);
                            // Example: for a name ending in "(COM3)", start is the index of "("
                            // and end the index of ")", and Substring yields "COM3".
                            int start = name.IndexOf("(COM");
                            int end = name.IndexOf(")", start);
                            string port = name.Substring(start + 1, end - start - 1);
                            // Each entry pairs the bare port name with the full device name.
                            devs.Add(new ItemData(port, name));
                            result = true;
                            System.Diagnostics.Debug.WriteLine("Name:" + (string)device["Name"] + "\nDeviceID:" + (string)device["DeviceID"]);
                        }
                    }
                }
            } catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine("You've got some error: " + ex.ToString());
            }
            return result;
        }

        //
        //  $B%G%P%$%9$N3NG'(B
        //
        public bool DeviceCheck(string strPortName, ref string strPortDevName) {
            // Returns false and leaves strPortDevName empty when no USB device with the expected
            // id owns this port or when the query throws.
            bool result = false;
            strPortDevName = "";
            try {
                // The port name is escaped before it goes into the WQL literal, so quotes and
                // backslashes in it stay inside the string.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\cimv2", "SELECT * FROM Win32_PNPEntity WHERE (ClassGuid = '{4D36E978-E325-11CE-BFC1-08002BE10318}') AND (Name LIKE '%(" + EscapeWql(strPortName) + ")')")) {
                    foreach (ManagementObject device in searcher.Get()) {
                        // LIKE also matches names that merely end with the pattern, so the exact
                        // "(name)" text and the USB id are checked again here.
                        if (((string)device["Name"]).IndexOf("(" + strPortName + ")") != -1 && ((string)device["DeviceID"]).StartsWith("USB\\VID_0590&PID_00A5\\")) {
                            // Only the first match is returned, because the loop stops here.
                            strPortDevName = string.Copy((string)device["Name"]);
                            result = true;
                            System.Diagnostics.Debug.WriteLine("Name:" + (string)device["Name"] + "\nDeviceID:" + (string)device["DeviceID"]);
                            break;
                        }
                    }
                }
            } catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine("You've got some error: " + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// For callers that need only the yes or no answer.
        /// </summary>
        public bool DeviceCheck(string strPortName) {
            string strPortDevName = null;
            return DeviceCheck(strPortName, ref strPortDevName);
        }

        public bool DeviceCheck() {
            return DeviceCheck(Port.PortName);
        }

        /// <summary>
        /// Escapes backslash and quote, which are special inside a WQL string literal.
        /// </summary>
        private static string EscapeWql(string value) {
            // Null passes through unchanged, and the caller's string concatenation then treats it
            // as empty.
            if (value == null) {
                return null;
            }
            // Example: a value containing O'B becomes O\'B.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
        
        //
        //  COM$B%]!<%H$N%*!<%W%s(B
        //
        public void Open() {
            // Any failure while opening or setting up the port raises OpenError at once on the
            // calling thread, and the worker is not started.
            try {
                Port.Open();
                // DTR and RTS are held low after opening.
                Port.DtrEnable = false;
                Port.RtsEnable = false;
                // Bytes left from an earlier session are discarded, so the first reply parsed
                // belongs to the first command.
                Port.DiscardInBuffer();
                Port.DiscardOutBuffer();
            } catch (Exception) {
                RaiseNotify(this, EKpcm2ComNotifyType.Error, (int)EKpcm2ComErrorCode.OpenError, null);
                return;
            }
            // Captured here so Notify handlers run on the caller's context. It has to be set
            // before the worker can raise anything.
            m_SyncCont = System.Threading.SynchronizationContext.Current;
            // The worker starts before the first command is queued. Its event is created signaled,
            // so an item queued before the event exists is still picked up on the first pass.
            SendWorker.RunWorkerAsync();

            // Maintenance mode opens with TestMode, and its reply then triggers the echo. m_bOpen
            // and the Open notification follow only a valid echo.
            if(m_Mode == EMode.Maintenance)
            {
                // Resets the counter that ResponseTestMode uses to accept its third reply.
                m_TestModeCount = 0;
                SendTestMode();
            }
            else
            {
                SendEcho();
            }
        }

        //
        //  COM$B%]!<%H$N%/%m!<%:(B
        //
        public void Close() {
            // With the worker running, closing is left to it. The port closes at the end of
            // DoWork, and Close is notified from RunWorkerCompleted.
            if (SendWorker.IsBusy) {
                // Cancellation is only seen at the top of the worker loop, so the event is set to
                // cut short any wait the worker is in.
                SendWorker.CancelAsync();
                if (m_Event != null)
                {
                    m_Event.Set();
                }
            } else {
                // With no worker running, the port is closed here. Close is notified only if the
                // echo handshake had completed.
                ClosePort();

                if (m_bOpen) {
                    m_bOpen = false;
                    RaiseNotify(this, EKpcm2ComNotifyType.Close, 0, null);
                }
            }
        }

        //
        //  $B@\B3%F%9%H(B($B%F%9%H%b!<%I%3%^%s%I(B)
        // 
        public void SendTestMode() {
            // The TestMode frame is STX, 0x30, ETX, BCC, with no payload.
            SendAdd(ECommand.TestMode, CreateCommand(ECommand.TestMode));
        }

        //
        //  $B@\B3%F%9%H(B($B%(%3!<%3%^%s%I(B)
        // 
        public void SendEcho() {
            // The echo payload is ECHOTEXT padded to 32 bytes, which gives a 36-byte frame.
            // CmdLength lists 32 bytes in both directions.
            SendAdd(ECommand.Echo, CreateCommand(ECommand.Echo, ECHOTEXT, 32));
        }

        //
        //  $B%P!<%8%g%sMW5a(B
        //
        public void SendGetVersion() {
            // The reply carries three BCD version bytes, which ResponseGetVersion decodes.
            SendAdd(ECommand.GetVersion, CreateCommand(ECommand.GetVersion));
        }

        //
        //  Os$B%P!<%8%g%sMW5a(B
        //
        public void SendGetVersionOs() {
            SendAdd(ECommand.GetVersionOs, CreateCommand(ECommand.GetVersionOs));
        }

        //
        //  Gui$B%P!<%8%g%sMW5a(B
        //
        public void SendGetVersionGui() {
            SendAdd(ECommand.GetVersionGui, CreateCommand(ECommand.GetVersionGui));
        }

        //
        //  $B=i4|@_DjAw?.(B
        //
        public void SendInitialSetting() {
            SendAdd(ECommand.InitSet, CreateCommand(ECommand.InitSet));
        }

        //
        //  $B=i4|%G!<%?Aw?.(B(INIT_DATA_REQ)
        //
        public void SendInitialData() {
            // The 1 becomes Num1 of the queued item. ResponseInitData only validates the reply and
            // raises no notification.
            SendAdd(ECommand.InitData, 1, CreateCommand(ECommand.InitData));
        }

        public void SendBackupSetting() {
            // The reply payload is passed on as a byte array in a Receive notification.
            SendAdd(ECommand.BackupSet, CreateCommand(ECommand.BackupSet));
        }

        public void SendBackupData(EDataBackupKind kind) {
            // Asks for block 1. Num2 is the block index that ResponseBackupData expects back, and
            // the empty ArrayList collects the payload of every block.
            SendAdd(ECommand.BackupData, (int)kind, 1, CreateCommand(ECommand.BackupData, 1), new ArrayList());
        }

        public void SendRestoreSetting(byte[] data) {
            // The settings bytes follow the command byte unchanged, so the frame is data.Length +
            // 4 bytes.
            SendAdd(ECommand.RestoreSet, 1, CreateCommand(ECommand.RestoreSet, data), null, LastUpdateRetryInterval);
        }

        /// <summary>
        /// Data shorter than one block is sent as a single block, which is also the last, so it
        /// gets the longer retry interval.
        /// </summary>
        public void SendRestoreData(byte[] data) {
            if (data.Length < BLOCK) {
                // Num1 starts at block 1, and AllData keeps the whole buffer, from which
                // ResponseRestoreData cuts each next block.
                SendAdd(ECommand.RestoreData, 1, CreateCommand(ECommand.RestoreData, 1, data), data, LastUpdateRetryInterval);
            } else {
                SendAdd(ECommand.RestoreData, 1, CreateCommand(ECommand.RestoreData, 1, data), data);
            }
        }

        public void SendOSUpdate(byte[] data, System.Boolean bChgMode) {
            // With bChgMode set, the device is first switched with UpdateMode, and Num1 0 marks
            // the OS kind. ResponseUpdateMode then reopens the port and queues the start command.
            if (bChgMode) {
                SendAdd(ECommand.UpdateMode, 0, CreateCommand(ECommand.UpdateMode), data);
            } else {
                // The start frame carries the bytes that GetSizeSum returns for the image. Blocks
                // follow only after the device accepts it.
                byte[] sum = Kpcm2Funcs.GetSizeSum(data);
                SendAdd(ECommand.UpdateStartOS, CreateCommand(ECommand.UpdateStartOS, sum), data);
            }
        }

        public void SendFirmUpdate(byte[] data, System.Boolean bChgMode) {
            // Same sequence as SendOSUpdate, with Num1 1 selecting the firmware start command
            // after the mode switch.
            if (bChgMode) {
                SendAdd(ECommand.UpdateMode, 1, CreateCommand(ECommand.UpdateMode), data);
            } else {
                byte[] sum = Kpcm2Funcs.GetSizeSum(data);
                SendAdd(ECommand.UpdateStartFirm, CreateCommand(ECommand.UpdateStartFirm, sum), data);
            }
        }
        
        public void SendGuiUpdate(byte[] data, System.Boolean bChgMode) {
            // Same sequence again, with Num1 2 selecting the GUI start command.
            if (bChgMode) {
                SendAdd(ECommand.UpdateMode, 2, CreateCommand(ECommand.UpdateMode), data);
            } else {
                byte[] sum = Kpcm2Funcs.GetSizeSum(data);
                SendAdd(ECommand.UpdateStartGui, CreateCommand(ECommand.UpdateStartGui, sum), data);
            }
        }
        
        public void SendUpdateImage(byte[] data) {
            // Images have no mode switch. The start command is sent directly, and block 1 follows
            // its reply.
            byte[] sum = Kpcm2Funcs.GetSizeSum(data);
            SendAdd(ECommand.UpdateStartImage, 1, CreateCommand(ECommand.UpdateStartImage, sum), data);
        }

        public void SendSWReset() {
            // SWReset is written once and removed by the worker without waiting for a reply, after
            // which the connection is closed.
            SendAdd(ECommand.SWReset, CreateCommand(ECommand.SWReset));
        }

        public void SendGetPowerLog() {
            // Requests block 1 of the power log, and the list object is carried as AllData to hold
            // the results.
            SendAdd(ECommand.GetPowerLogAll, 1, CreateCommand(ECommand.GetPowerLogAll,1), new PowerLogList());
        }

        public void SendGetPowerSavingLog() {
            SendAdd(ECommand.GetSavingLogAll, 1, CreateCommand(ECommand.GetSavingLogAll,1), new SavingLogList());
        }

        public void SendGetErrorLog() {
            SendAdd(ECommand.GetErrorLogAll, 1, CreateCommand(ECommand.GetErrorLogAll,1), new ErrorLogList());
        }
        
        //
        //  $B@_Dj>pJsAw?.(B
        //
        public void SendSetSetting(byte[] data) {
            // Only the first 255 bytes of data fit the one-byte length field of this frame. An
            // accepted reply ends with a Progress 100 notification.
            SendAdd(ECommand.SetSetting, 1, CreateCommand(ECommand.SetSetting, SettingAddr, data), data, LastUpdateRetryInterval);
        }

        //
        //  $B@_Dj>pJs<hF@(B
        //
        public void SendGetSetting() {
            // Reads SettingSize bytes from SettingAddr. The 80-byte response length in CmdLength
            // matches this size.
            SendAdd(ECommand.GetSetting, CreateCommand(ECommand.GetSetting, SettingAddr, SettingSize));
        }

		/// <summary>
		/// Closes the port and arms the worker to reopen it after 60 s, retrying up to 10 times.
		/// With bEcho set, the queued echo uses the shorter retry interval.
		/// </summary>
		public void Reopen(System.Boolean bEcho) {
			// Closing the port directly leaves the worker running, so it waits out m_WaitMsec and
			// then reopens the port itself.
			Port.Close();
			m_ReopenRetryCount = ReopenRetryTimes;
			m_WaitMsec = ReopenFirstInterval;
			if (bEcho) {
				// Queued with ReopenInterval as its resend interval. It stays at the queue head
				// until the delay has passed and the port is back.
				SendAdd(ECommand.Echo, 0, CreateCommand(ECommand.Echo, ECHOTEXT, 32), null, ReopenInterval);
			}
		}
        

        //
        //  GetData
        //
        public void SendGetData(EGetDataType type) {
            // Each case starts at record 0 (Num2) and sets Num1 to the range row. Any other value
            // queues nothing.
            switch (type) 
            {
                case EGetDataType.SavingLog:
                    SendAdd(ECommand.GetData, (int)EGetDataType.SavingLog, 0, CreateCommand(ECommand.GetData, EGetDataType.SavingLog, 0), new SavingLogList());
                    break;
                case EGetDataType.PowerLogDay:
                    SendAdd(ECommand.GetData, (int)EGetDataType.PowerLogDay, 0, CreateCommand(ECommand.GetData, EGetDataType.PowerLogDay, 0), new PowerLogList());
                    break;
                case EGetDataType.PowerLogMonth:
                    SendAdd(ECommand.GetData, (int)EGetDataType.PowerLogMonth, 0, CreateCommand(ECommand.GetData, EGetDataType.PowerLogMonth, 0), new PowerLogList());
                    break;
                case EGetDataType.PowerLogYear:
                    SendAdd(ECommand.GetData, (int)EGetDataType.PowerLogYear, 0, CreateCommand(ECommand.GetData, EGetDataType.PowerLogYear, 0), new PowerLogList());
                    break;
            }
        }

        /// <summary>
        /// m_SendList and m_SyncSendList wrap the same list, and every queue access goes through
        /// the synchronized wrapper.
        /// </summary>
        private void PrivateDataClear() {
            // Cleared so that no notification is posted until Open captures a context.
            m_SyncCont = null;
            ArrayList list = new ArrayList();
            m_SendList = list;
            // Each call builds a new queue, so anything queued before is discarded.
            m_SyncSendList = ArrayList.Synchronized(list);

            m_bOpen = false;
            // No reopen delay is pending at the start.
            m_WaitMsec = 0;
        }
        //
        //  $BAw?.9=B$BN$NE83+(B
        //
        private byte[] CreateCommand(ECommand code, int count, byte[] data) {
            // count is the 1-based block index, and data is the whole buffer.
            int dataLen = data.Length;

            // len is the end offset of block count, so size is 1024 for a full block and smaller
            // for the last one.
            int len = count * BLOCK;
            ushort size = 1024;

            // Example: with 2500 bytes and count 3, len 3060 exceeds 2500, so size = 2500 - 3060 +
            // 1024 = 464, and 460 data bytes are copied from offset 2040.
            if (len > dataLen) {
                size = (ushort)(dataLen - len + 1024);
            }

            // Frame layout: STX, code, 2-byte size, size bytes (block total, index, data), ETX,
            // BCC.
            int frameLen = size + 6;
            byte[] cmd = new byte[frameLen];

            cmd[0] = STX;
            cmd[1] = (byte)code;
            cmd[2] = (byte)size;
            cmd[3] = (byte)(size >> 8);

            // For 2500 bytes this is 3. It is written little-endian ahead of the block index.
            var blockNum = GetBlockNum(data.Length);
            cmd[4] = (byte)blockNum;
            cmd[5] = (byte)(blockNum >> 8);
            cmd[6] = (byte)count;
            cmd[7] = (byte)(count >> 8);

            // Copies from the start of block count. The size - 4 leaves out the block total and
            // index already written.
            System.Array.Copy(data, len - BLOCK, cmd, 8, size - 4);

            cmd[frameLen - 2] = ETX;
            // GetBcc runs after ETX is in place, because the check byte covers ETX too.
            cmd[frameLen - 1] = GetBcc(cmd);
            return cmd;
        }
        //
        //  $BC1=c%3%^%s%I$NAw?.9=B$BN$NE83+(B
        //
        private byte[] CreateCommand(ECommand code) {
            // Four-byte frame: STX, code, ETX, BCC.
            byte[] cmd = new byte[4];
            cmd[0] = STX;
            cmd[1] = (byte)code;

            cmd[2] = ETX;
            cmd[cmd.Length - 1] = GetBcc(cmd);
            return cmd;
        }

        private byte[] CreateCommand(ECommand code, byte addr, byte[] data) {
            byte len;
            // The length field is one byte, so at most 255 bytes are sent.
            if (data.Length > 255){
                len= 255;
            }else{
                len = (byte)data.Length;
            }
            // Example: 80 bytes give an 86-byte frame of STX, code, address, length, data, ETX and
            // BCC.
            int sendCounter = len + 6;
            byte[] cmd = new byte[sendCounter];

            cmd[0] = STX;
            cmd[1] = (byte)code;
            cmd[2] = addr;
            cmd[3] = len;

            // Copies len bytes, so data longer than 255 bytes is cut at 255.
            System.Array.Copy(data, 0, cmd, 4, len);

            cmd[len + 4] = ETX;
            cmd[cmd.Length - 1] = GetBcc(cmd);

            return cmd;
        }

        private byte[] CreateCommand(ECommand code, byte addr, byte len) {
            // Six-byte read request of STX, code, address, length, ETX and BCC, with no data after
            // it.
            byte[] cmd = new byte[6];

            cmd[0] = STX;
            cmd[1] = (byte)code;
            cmd[2] = addr;
            cmd[3] = len;

            cmd[4] = ETX;
            cmd[cmd.Length - 1] = GetBcc(cmd);

            return cmd;
        }
        //
        //  GetDara$BAw?.9=B$BN$E83+(B
        //
        private byte[] CreateCommand(ECommand code, EGetDataType type, ushort count) {
            // Nine-byte frame: STX, code, a 4-byte little-endian start address, a 1-byte length,
            // ETX and BCC.
            byte[] cmd = new byte[9];

            // The address sent is the row's base address plus 0xE20000.
            uint address = GetDataRanges[(int)type, 0] + 0xE20000;
            uint Length = GetDataRanges[(int)type, 1];
            uint Size = GetDataRanges[(int)type, 2];
            uint max = GetDataRanges[(int)type, 3];

            // count is a record index, not a request index. Example: PowerLogDay at record 12
            // starts 12 * 20 = 240 bytes past its base.
            uint start = count * Length + address;
            // A full request of max records is 240 or 224 bytes, which fits in the one-byte length
            // field.
            uint len = max * Length;

            // Near the end of the range, the request is cut to the records that remain.
            if (Size < count + max) {
                len = (Size - count) * Length;
            }
            
            cmd[0] = STX;
            cmd[1] = (byte)code;
            // $B<hF@%G!<%?3+;OHV(B
            cmd[2] = (byte)start;
            cmd[3] = (byte)(start >> 8);
            cmd[4] = (byte)(start >> 16);
            cmd[5] = (byte)(start >> 24);

            // Only the low byte of len is sent.
            cmd[6] = (byte)len;
            cmd[7] = ETX;
            cmd[cmd.Length - 1] = GetBcc(cmd);
            return cmd;
        }

        private byte[] CreateCommand(ECommand code, byte[] data) {
            // Four bytes are added around the payload: STX and the code before it, ETX and BCC
            // after it.
            byte[] cmd = new byte[data.Length + 4];

            cmd[0] = STX;
            cmd[1] = (byte)code;

            System.Array.Copy(data, 0, cmd, 2, data.Length);

            cmd[data.Length + 2] = ETX;
            cmd[cmd.Length - 1] = GetBcc(cmd);

            return cmd;
        }
        
        private byte[] CreateCommand(ECommand code, ushort data) {
            // Six-byte frame with data as a little-endian 16-bit value after the code. It carries
            // block indexes and the BackupData block request.
            byte[] cmd = new byte[6];

            cmd[0] = STX;
            cmd[1] = (byte)code;
            cmd[2] = (byte)data;
            cmd[3] = (byte)(data >> 8);

            cmd[4] = ETX;
            cmd[cmd.Length - 1] = GetBcc(cmd);
            return cmd;
        }
        //
        //  $BJ8;zNs(BAw?.9=B$BN$E83+(B
        //
        private byte[] CreateCommand(ECommand code, string data, int len) {
            // bytes holds exactly len bytes, and shorter text is padded with spaces so the payload
            // length is fixed.
            byte[] bytes = new byte[len];
            
            int byteCount = Encoding.ASCII.GetByteCount(data);
            if (byteCount < len) {
                data = data + new string(' ', len - byteCount);
            }
            Encoding.ASCII.GetBytes(data, 0, data.Length, bytes, 0);
            
            return CreateCommand(code, bytes);
        }
        //
        //  BCC$B$N:n@.(B
        //
        private byte GetBcc(byte[] cmd) {
            // XOR of every byte except the last, STX and ETX included. Example: the TestMode frame
            // 02 30 03 gives 0x31.
            byte result = cmd[0];
            int limit = cmd.Length - 1;
            // For frames shorter than three bytes, only cmd[0] is used.
            if (1 < limit) {
                int i = 1;
                do {
                    result ^= cmd[i];
                    i++;
                } while (i < limit);
            }
            return result;
        }

        /// <summary>
        /// Ceiling division by BLOCK: 2040 bytes give 2 blocks, 2041 give 3, and 0 gives 0.
        /// </summary>
        private ushort GetBlockNum(int len) {
            int full = len / BLOCK;
            int count = full;
            if (len - full * BLOCK != 0) {
                count = count + 1;
            }
            return (ushort)count;
        }

        /// <summary>
        /// Reads the total block count as little-endian from the response. Its offset depends on
        /// the command, and it returns 0 for commands it does not handle or frames that are too
        /// short.
        /// </summary>
        private int GetDenominator(byte[] data) {
            int len = data.Length;
            int retValue = 0;
            if (len < 2) {
                return 0;
            }

            // data[1] is the command code of the reply.
            switch (data[1])
            {
                case (byte)ECommand.BackupData:
                    if (len >= 7) {
                        // In BackupData replies the block total is at offsets 5-6, after the
                        // two-byte size at 3-4.
                        retValue = data[5 + 1] << 8 | data[5];
                    }
                    break;
                case (byte)ECommand.GetPowerLogAll:
                case (byte)ECommand.GetErrorLogAll:
                case (byte)ECommand.GetSavingLogAll:
                    if (len >= 5)
                    {
                        // Log replies hold the total at offsets 3-4.
                        retValue = data[3 + 1] << 8 | data[3];
                    }
                    break;
            }
            return retValue;
        }

        /// <summary>
        /// Reads the current block index as little-endian from the response. Its offset differs per
        /// command family, and it returns 0 when unknown or too short.
        /// </summary>
        private int GetNumerator(byte[] data) {
            int len = data.Length;
            int retValue = 0;
            if (len < 2) {
                return 0;
            }
            switch (data[1])
            {
                case (byte)ECommand.BackupData:
                    if (len >= 9) {
                        // The BackupData block index sits at offsets 7-8, after the total.
                        retValue = data[7 + 1] << 8 | data[7];
                    }
                    break;
                case (byte)ECommand.RestoreData:
                case (byte)ECommand.UpdateOS:
                case (byte)ECommand.UpdateFirm:
                case (byte)ECommand.UpdateGui:
                case (byte)ECommand.UpdateImage:
                    if (len >= 5) {
                        // Restore and update replies return the block index at offsets 3-4.
                        retValue = data[3 + 1] << 8 | data[3];
                    }
                    break;
                case (byte)ECommand.GetPowerLogAll:
                case (byte)ECommand.GetErrorLogAll:
                case (byte)ECommand.GetSavingLogAll:
                    if (len >= 7) {
                        // Log replies hold the index at offsets 5-6, after the total.
                        retValue = data[5 + 1] << 8 | data[5];
                    }
                    break;
            }
            return retValue;
        }
        
		/// <summary>
		/// Validates one whole reply to cmd by checking STX, code, expected length, status byte,
		/// ETX and BCC in that order. Any mismatch returns false. With chkcd false, status 0x20 is
		/// also accepted.
		/// </summary>
		private System.Boolean ChkRcvData(byte[] data, ECommand cmd, System.Boolean chkcd) {
			int len = data.Length;      // $B<u?.%G!<%?D9(B
			if (len < 1) {
				return false;
			}

			// STX$B$?$WMM%A%'%C%/(B
			if (STX != data[0])
			{
				return false;
			}

			if (len < 2)
			{
				return false;
			}
			// $B%3%^%s%I%3!<%I%?%Q?M%A%'%C%/(B
			if ((int)cmd != data[1])
			{
				return false;
			}

			// rcvLen is rewritten for variable-length replies, while resLen keeps the table value
			// for the status test.
			int rcvLen = GetLength(cmd, ECmdLenIdx.ResLength);
			int resLen = rcvLen;
			// Negative table lengths land on cases 0 to 3 here. Non-negative lengths are fixed and
			// fall to default.
			switch (rcvLen + 4)
			{
				case 0:
					return false;
				case 1:
					// The shortest frame that can carry a size field is 5 bytes.
					if(data.Length < 5){
					    return false;
					}
                    // A GetData response carries no size, so the expected length is rebuilt from
                    // the request still waiting for an answer. Num1 is the range row and Num2 the
                    // starting record.
                    Kpcm2ComSendData sndData = GetSendData();
                    
                    var Length = GetDataRanges[sndData.Num1, 1];
                    UInt32 Size = GetDataRanges[sndData.Num1, 2];
                    UInt32 Max = GetDataRanges[sndData.Num1, 3];

                    int Num2 = sndData.Num2;
                    UInt32 len2;
                    // Example for SavingLog starting at record 1980: 1985 < 1980 + 10, so 5
                    // records of 24 bytes are expected, giving rcvLen = 120.
                    if (Size < (UInt32)(Num2 + Max)) {
                        len2 = Size - (UInt32)Num2;
                    } else {
                        len2 = Max;
                    }

                    rcvLen = (int)len2 * (int)Length;
				    break;
				case 2:         // $B%G!<%?%5%$%:$,(B1$B%P%$%H7?$NMQ$KDj5A$5$l$F$"$k%3%^%s%I(B
					if(data.Length < 5){
					    return false;
					}
					// The one-byte size is at data[4], and the 2 added covers data[3] and data[4]
					// themselves.
					rcvLen = data[4];       // $B%G!<%?%5%$%:$r<hF@(B
					rcvLen = rcvLen + 2;    // $B%"%I%l%9(B+$B%5%$%:$NJ,%X%C%@$r2C;;(B
					break;
				case 3:         // $B%G!<%?%5%$%:$,(B2$B%P%$%H7?$NMQ$KDj5A$5$l$F$"$k%3%^%s%I(B
					if(data.Length < 5){
					    return false;
					}
					rcvLen = data[3];       // $B%G!<%?%5%$%:$r<hF@(B2$B%P%$%HL\(B
                    // Little-endian size: data[3] is the low byte and data[4] the high byte.
                    rcvLen = data[4] * 256 + rcvLen;        // $B%G!<%?%5%$%:$r<hF@(B1$B%P%$%HL\(B
					// Example: data[3] = 0x04 and data[4] = 0x01 give 260, so rcvLen is 262 and
					// the frame must be 267 bytes.
					rcvLen = rcvLen + 2;    // $B%"%I%l%9(B+$B%5%$%:$NJ,%X%C%@$r2C;;(B
					break;
				default:
					break;
			}
			len = data.Length;
			// A full response is STX, command, status, rcvLen bytes, ETX and BCC, which is rcvLen
			// + 5.
			if (len != rcvLen + 5)
			{
				// Example: an echo reply has rcvLen 32, so it must be exactly 37 bytes.
				return false;
			}
			// Status byte 0x30 or 0x20 is accepted. With chkcd set, only 0x30 is accepted.
			if (resLen != -4) {
				if (data[2] != 0x30 && data[2] != 0x20) {
					return false;
				}
				if (chkcd && data[2] != 0x30) {
					return false;
				}
			}
			// ETX$B$?$WMM%A%'%C%/(B
			if (ETX != data[len - 2])
			{
				return false;
			}
			// BCC$B$?$WMM%A%'%C%/(B
			if (GetBcc(data) != data[len - 1])
			{
				// The BCC is recomputed over the received frame, the same way it is built for
				// sending.
				return false;
			}
			return true;
		}
        

		/// <summary>
		/// The two-argument form accepts only status 0x30.
		/// </summary>
		private System.Boolean ChkRcvData(byte[] data, ECommand cmd) {
			return ChkRcvData(data, cmd, true);
		}
		
        /// <summary>
        /// In these overloads n1 becomes Num1 and n2 becomes Num2. data is the frame written to the
        /// port, alldata is carried to the reply handler, and interval sets RetryInterval.
        /// </summary>
        private System.Boolean SendAdd(ECommand cmd, int n1, int n2, byte[] data, object alldata) {
            return SendAdd(new Kpcm2ComSendData((int)cmd, n1, n2, data, alldata));
        }

        private System.Boolean SendAdd(ECommand cmd, int n1, byte[] data, object alldata, int interval) {
            return SendAdd(new Kpcm2ComSendData((int)cmd, n1, data, alldata, interval));
        }
        
        private System.Boolean SendAdd(ECommand cmd, int n1, byte[] data, object alldata) {
            return SendAdd(new Kpcm2ComSendData((int)cmd, n1, data, alldata));
        }
        
        private System.Boolean SendAdd(ECommand cmd, int n1, byte[] data) {
          return SendAdd(new Kpcm2ComSendData((int)cmd, n1, data));
        }
        
        private System.Boolean SendAdd(ECommand cmd, byte[] data, object alldata) {
            return SendAdd(new Kpcm2ComSendData((int)cmd, data, alldata));
        }
        
        private System.Boolean SendAdd(ECommand cmd, byte[] data) {
            return SendAdd(new Kpcm2ComSendData((int)cmd, data));
        }

        /// <summary>
        /// Setting the event wakes the worker if it is waiting. False is returned only if adding to
        /// the list throws.
        /// </summary>
        private System.Boolean SendAdd(Kpcm2ComSendData sd) {
            try {
                m_SyncSendList.Add(sd);
                if (m_Event != null) {
                    m_Event.Set();
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The response belongs to the first item already sent (RetryCount != 0), not simply to the
        /// list head.
        /// </summary>
        private Kpcm2ComSendData GetSendData() {
            for (int i = 0; i < m_SyncSendList.Count; i++) {
                Kpcm2ComSendData sendData = m_SyncSendList[i] as Kpcm2ComSendData;
                if (sendData.RetryCount != 0) {
                    return sendData;
                }
            }
            return null;
        }
        //
        //  $B%F%9%H%b!<%I@_Dj$+$i$N1~Ez(B
        //
        private bool ResponseTestMode(byte[] data) {
            m_TestModeCount++;

            // A valid reply is accepted at any time. An invalid one is rejected, and so resent,
            // except the third reply, which is accepted regardless.
            if (!ChkRcvData(data, ECommand.TestMode) && m_TestModeCount != 3) {
                return false;
            }
            if (!m_bOpen) {
                // The echo starts only while the link is not yet open, so a later TestMode does
                // not repeat the handshake.
                SendEcho();
            }
            return true;
        }

        bool ResponseEcho(byte[] data) {
            if (!ChkRcvData(data, ECommand.Echo)) {
                return false;
            }
            int i = 0;
            byte[] bytes = Encoding.ASCII.GetBytes(ECHOTEXT);
            int count = bytes.Length;
            if (0 < count) {
                do {
                    // The echo text is compared from data[3], just after the status byte.
                    if (data[i + 3] != bytes[i]) {
                        return false;
                    }
                    i++;
                } while (i < count);
            }
            // The Open notification fires once per session. Later echoes, such as one after a
            // reopen, return true without it.
            if (!m_bOpen) {
                m_bOpen = true;
                OnNotify(EKpcm2ComNotifyType.Open, 0, null);
            }
            return true;
        }

        bool ResponseGetVersion(byte[] data) {
            if (!ChkRcvData(data, ECommand.GetVersion)) {
                return false;
            }

            // Each version byte is two BCD digits. For example, 0x12 becomes 12, so the bytes 0x01
            // 0x02 0x10 format as "01.02.10".
            byte code = data[3];
            byte major = (byte)((code >> 4) * 10 + (code & 15));
            code = data[4];
            byte minor = (byte)((code >> 4) * 10 + (code & 15));
            code = data[5];
            byte revision = (byte)((code >> 4) * 10 + (code & 15));
            // The "#00" format pads each part to two digits.
            OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.GetVersion, string.Format("{0:#00}.{1:#00}.{2:#00}", major, minor, revision));
            return true;
        }

        /// <summary>
        /// Decodes the same BCD layout as ResponseGetVersion, under its own command code.
        /// </summary>
        private bool ResponseGetVersionOs(byte[] data) {
            if (!ChkRcvData(data, ECommand.GetVersionOs)) {
                return false;
            }
            byte code = data[3];
            byte major = (byte)((code >> 4) * 10 + (code & 15));
            code = data[4];
            byte minor = (byte)((code >> 4) * 10 + (code & 15));
            code = data[5];
            byte revision = (byte)((code >> 4) * 10 + (code & 15));
            OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.GetVersionOs, string.Format("{0:#00}.{1:#00}.{2:#00}", major, minor, revision));
            return true;
        }

        /// <summary>
        /// Same BCD decoding again, reported under GetVersionGui.
        /// </summary>
        private bool ResponseGetVersionGui(byte[] data) {
            if (!ChkRcvData(data, ECommand.GetVersionGui)) {
                return false;
            }

            byte code = data[3];
            byte major = (byte)((code >> 4) * 10 + (code & 15));
            code = data[4];
            byte minor = (byte)((code >> 4) * 10 + (code & 15));
            code = data[5];
            byte revision = (byte)((code >> 4) * 10 + (code & 15));
            OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.GetVersionGui, string.Format("{0:#00}.{1:#00}.{2:#00}", major, minor, revision));
            return true;
        }

        private bool ResponseInitSet(byte[] data) {
            if (!ChkRcvData(data, ECommand.InitSet)) {
                return false;
            }
            OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.InitSet, null);
            return true;
        }

        /// <summary>
        /// Only validates. No notification is raised, and acceptance just removes the item from the
        /// queue.
        /// </summary>
        bool ResponseInitData(byte[] data) {
            bool result;
            if (ChkRcvData(data, ECommand.InitData)) {
                result = true;
            } else {
                result = false;
            }
            return result;
        }

        bool ResponseBackupSet(byte[] data) {
            if (!ChkRcvData(data, ECommand.BackupSet)) {
                return false;
            }
            // Settings payload: everything between the status byte and ETX.
            int len = data.Length - 5;
            // Example: a 133-byte reply gives 128 bytes, the length CmdLength lists for this
            // response.
            var setting = new byte[len];
            System.Array.Copy(data, 3, setting, 0, len);

            OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.BackupSet, setting);
            return true;
        }

        bool ResponseRestoreSet(byte[] data) {
            if (!ChkRcvData(data, ECommand.RestoreSet)) {
                return false;
            }
            // Completion is reported as a Send notification with no payload.
            OnNotify(EKpcm2ComNotifyType.Send, (int)ECommand.RestoreSet, null);
            return true;
        }

        /// <summary>
        /// Collects backup payload bytes, which start at offset 9 and stop before ETX and BCC, into
        /// AllData. It then requests the next block until the block index reaches the total. A
        /// block index that does not match the request is rejected.
        /// </summary>
        bool ResponseBackupData(Kpcm2ComSendData snd, byte[] data) {
            if (!ChkRcvData(data, ECommand.BackupData)) {
                return false;
            }

            // The total is read from offsets 5-6 and the index from offsets 7-8.
            int total = GetDenominator(data);
            int index = GetNumerator(data);
            // A reply for another block is rejected, which keeps the item queued for resend.
            if (index != snd.Num2) {
                return false;
            }

            (snd.AllData as System.Collections.ArrayList).AddRange(new System.Collections.ArrayList(data).GetRange(9, data.Length - 11));
            if (total > index) {
                // Example: block 2 of 5 reports 40 percent.
                OnNotify(EKpcm2ComNotifyType.Progress, index * 100 / total, null);
                // The next request keeps the same Num1 kind and AllData list, with Num2 advanced
                // by one.
                SendAdd(ECommand.BackupData, snd.Num1, snd.Num2 + 1, CreateCommand(ECommand.BackupData, (ushort)(snd.Num2 + 1)), snd.AllData);
            } else {
                // The whole send item is passed, so the receiver gets the kind in Num1 and the
                // collected bytes in AllData.
                OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.BackupData, snd);
            }
            return true;
        }

        /// <summary>
        /// The device echoes the block index it received. After each confirmed block the next one
        /// is queued, and the last block gets the longer LastUpdateRetryInterval.
        /// </summary>
        bool ResponseRestoreData(Kpcm2ComSendData snd, byte[] data) {
            if (!ChkRcvData(data, ECommand.RestoreData)) {
                return false;
            }
            // The index is read from offsets 3-4.
            int index = GetNumerator(data);

            byte[] payload = snd.AllData as System.Byte[];

            // The block total comes from the payload length. For example, 2500 bytes give 3.
            ushort total = GetBlockNum(payload.Length);

            // Here Num1 is the block index, unlike BackupData, which keeps it in Num2.
            if (index != snd.Num1) {
                return false;
            }
            // When the device confirms the final block, a Send notification ends the transfer.
            if (index == total) {
                OnNotify(EKpcm2ComNotifyType.Send, (int)ECommand.RestoreData, null);
            } else {
                OnNotify(EKpcm2ComNotifyType.Progress, index * 100 / total, null);

                int next = snd.Num1 + 1;
                 // The block about to be queued is the last one, so it gets the longer retry
                 // interval.
                 if (total == (ushort)next)
                {
                    SendAdd(ECommand.RestoreData, snd.Num1 + 1, CreateCommand(ECommand.RestoreData, next, payload), snd.AllData, LastUpdateRetryInterval);
                }
                else
                {
                    SendAdd(ECommand.RestoreData, snd.Num1 + 1, CreateCommand(ECommand.RestoreData, next, payload), snd.AllData);
                }
            }
            return true;
        }

        bool ResponseUpdateStartOS(Kpcm2ComSendData snd, byte[] data) {
            if (!ChkRcvData(data, ECommand.UpdateStartOS)) {
                return false;
            }

            object alldata = snd.AllData;
            byte[] payload = alldata as System.Byte[];

            // Block 1 follows once the start command is accepted, and the payload reference is
            // passed on as AllData.
            SendAdd(ECommand.UpdateOS, 1, CreateCommand(ECommand.UpdateOS, (ushort)1, payload), alldata);
            return true;
        }

        /// <summary>
        /// The status check is relaxed so the final block's status byte can be passed on in the
        /// notification. Intermediate blocks still require 0x30.
        /// </summary>
        bool ResponseUpdateOS(Kpcm2ComSendData snd, byte[] data) {
            if (!ChkRcvData(data, ECommand.UpdateOS, false)) {
                return false;
            }
            int index = GetNumerator(data);
            byte[] payload = snd.AllData as System.Byte[];

            ushort total = GetBlockNum(payload.Length);
            
            if (index != snd.Num1) {
                return false;
            }
            // The final reply's status byte, 0x30 or 0x20, is sent out as the notification
            // payload.
            if (index == total) {
                OnNotify(EKpcm2ComNotifyType.Send, (int)ECommand.UpdateOS, data[2]);
            } else {
                // Intermediate blocks need 0x30, so a 0x20 reply here is rejected and the block is
                // resent.
                if (data[2] != 0x30) {
                    return false;
                }
                OnNotify(EKpcm2ComNotifyType.Progress, index * 100 / total, null);
                // From here data refers to the payload buffer, not the reply.
                data = snd.AllData as byte[];
                int next = snd.Num1 + 1;
                if (total == (ushort)next) {
                    SendAdd(ECommand.UpdateOS, snd.Num1 + 1, CreateCommand(ECommand.UpdateOS, (ushort)next, data), snd.AllData, LastUpdateRetryInterval);
                } else {
                    SendAdd(ECommand.UpdateOS, snd.Num1 + 1, CreateCommand(ECommand.UpdateOS, (ushort)next, data), snd.AllData);
                }
            }
            return true;
        }

        bool ResponseUpdateStartFirm(Kpcm2ComSendData snd, byte[] response) {
            if (!ChkRcvData(response, ECommand.UpdateStartFirm)) {
                return false;
            }

            object alldata = snd.AllData;
            byte[] payload = alldata as System.Byte[];

            // Same step from the start command to block 1 as ResponseUpdateStartOS, for firmware.
            SendAdd(ECommand.UpdateFirm, 1, CreateCommand(ECommand.UpdateFirm, (ushort)1, payload), alldata);
            return true;
        }

        /// <summary>
        /// Same block loop and status rules as ResponseUpdateOS, for firmware.
        /// </summary>
        bool ResponseUpdateFirm(Kpcm2ComSendData snd, byte[] data) {
            if (!ChkRcvData(data, ECommand.UpdateFirm, false)) {
                return false;
            }
            int index = GetNumerator(data);
            var payload = snd.AllData as System.Byte[];
            ushort total = GetBlockNum(payload.Length);
            if (index != snd.Num1) {
                return false;
            }
            if (index == total) {
                OnNotify(EKpcm2ComNotifyType.Send, (int)ECommand.UpdateFirm, data[2]);
            } else {
                if (data[2] != 0x30) {
                    return false;
                }
                OnNotify(EKpcm2ComNotifyType.Progress, index * 100 / total, null);
                data = snd.AllData as byte[];
                int next = snd.Num1 + 1;
                if (total == (ushort)next) {
                    SendAdd(ECommand.UpdateFirm, snd.Num1 + 1, CreateCommand(ECommand.UpdateFirm, (ushort)next, data), snd.AllData, LastUpdateRetryInterval);
                } else {
                    SendAdd(ECommand.UpdateFirm, snd.Num1 + 1, CreateCommand(ECommand.UpdateFirm, (ushort)next, data), snd.AllData);
                }
            }
            return true;
        }

        bool ResponseUpdateStartGui(Kpcm2ComSendData snd, byte[] data) {
            if (!ChkRcvData(data, ECommand.UpdateStartGui)) {
                return false;
            }

            object alldata = snd.AllData;
            byte[] payload = alldata as System.Byte[];

            // Same step from the start command to block 1, for the GUI.
            SendAdd(ECommand.UpdateGui, 1, CreateCommand(ECommand.UpdateGui, (ushort)1, payload), alldata);
            
            return true;
        }

        /// <summary>
        /// Same block loop and status rules as ResponseUpdateOS, for the GUI.
        /// </summary>
        bool ResponseUpdateGui(Kpcm2ComSendData snd, byte[] data) {
            if (!ChkRcvData(data, ECommand.UpdateGui, false)) {
                return false;
            }
            int index = GetNumerator(data);
            var payload = snd.AllData as System.Byte[];

            ushort total = GetBlockNum(payload.Length);
            
            if (index != snd.Num1) {
                return false;
            }
            if (index == total) {
                OnNotify(EKpcm2ComNotifyType.Send, (int)ECommand.UpdateGui, data[2]);
            } else {
                if (data[2] != 0x30) {
                    return false;
                }
                OnNotify(EKpcm2ComNotifyType.Progress, index * 100 / total, null);
                int next = snd.Num1 + 1;
                if (total == (ushort)next) {
                    SendAdd(ECommand.UpdateGui, snd.Num1 + 1, CreateCommand(ECommand.UpdateGui, (ushort)next, payload), snd.AllData, LastUpdateRetryInterval);
                } else {
                    SendAdd(ECommand.UpdateGui, snd.Num1 + 1, CreateCommand(ECommand.UpdateGui, (ushort)next, payload), snd.AllData);
                }
            }
            return true;
        }

        /// <summary>
        /// After a mode switch the port is closed and reopened after a delay, then the start
        /// command for the kind chosen by Num1 (0 OS, 1 firmware, 2 GUI) is queued.
        /// </summary>
        bool ResponseUpdateMode(Kpcm2ComSendData snd, byte[] data) {
            if (!ChkRcvData(data, ECommand.UpdateMode, false)) {
                return false;
            }

            // The start frame's content is computed from the payload before the port is reopened.
            byte[] sum = Kpcm2Funcs.GetSizeSum(snd.AllData as System.Byte[]);

            // Reopen(false) closes the port and arms the 60 s delay without an echo. The start
            // command queued below waits until the worker has reopened the port.
            Reopen(false);
            // Any other Num1 value queues nothing, and the transfer stops here.
            int kind = snd.Num1;
            if (kind == 0) {
                SendAdd(ECommand.UpdateStartOS, CreateCommand(ECommand.UpdateStartOS, sum), snd.AllData);
            } else if (kind == 1) {
                SendAdd(ECommand.UpdateStartFirm, CreateCommand(ECommand.UpdateStartFirm, sum), snd.AllData);
            } else if (kind == 2) {
                SendAdd(ECommand.UpdateStartGui, CreateCommand(ECommand.UpdateStartGui, sum), snd.AllData);
            }
            return true;
        }

        bool ResponseUpdateStartImage(Kpcm2ComSendData snd, byte[] data) {
            if (!ChkRcvData(data, ECommand.UpdateStartImage)) {
                return false;
            }
            
            object alldata = snd.AllData;
            byte[] payload = alldata as System.Byte[];

            // An accepted start reply leads straight to block 1.
            SendAdd(ECommand.UpdateImage, 1, CreateCommand(ECommand.UpdateImage, (ushort)1, payload), alldata);
            return true;
        }

        bool ResponseUpdateImage(Kpcm2ComSendData snd, byte[] data) {
            // Unlike the other updates, the status check here is strict, and the last block keeps
            // the default retry interval.
            if (!ChkRcvData(data, ECommand.UpdateImage)) {
                return false;
            }
            int index = GetNumerator(data);
            byte[] payload = snd.AllData as System.Byte[];

            ushort total = GetBlockNum(payload.Length);

            if (index != snd.Num1) {
                return false;
            }
            if (index == total) {
                OnNotify(EKpcm2ComNotifyType.Send, (int)ECommand.UpdateImage, null);
            } else {
                OnNotify(EKpcm2ComNotifyType.Progress, index * 100 / total, null);

                int next = snd.Num1 + 1;
                SendAdd(ECommand.UpdateImage, snd.Num1 + 1, CreateCommand(ECommand.UpdateImage, (ushort)next, payload), snd.AllData);
            }
            return true;
        }

        bool ResponseGetSetting(byte[] data) {
            if (!ChkRcvData(data, ECommand.GetSetting)) {
                return false;
            }
            // The copy length comes from the table, 80 bytes for GetSetting, starting just after
            // the status byte.
            byte[] setting = new byte[GetLength(ECommand.GetSetting, ECmdLenIdx.ResLength)];
            System.Array.Copy(data, 3, setting, 0, setting.Length);
            OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.GetSetting, setting);
            return true;
        }

        bool ResponseSetSetting(byte[] data) {
            if (!ChkRcvData(data, ECommand.SetSetting)) {
                return false;
            }
            // Progress 100 signals that the write was accepted.
            OnNotify(EKpcm2ComNotifyType.Progress, 100, null);
            return true;
        }

		private void ReportProgress(int per) {
			// Same route as the other worker notifications, through the captured context.
			OnNotify(EKpcm2ComNotifyType.Progress, per, null);
		}

		/// <summary>
		/// Notifications are posted to the context captured in Open. Without one, for example when
		/// Open ran on a thread that has no context, they are dropped.
		/// </summary>
		private void OnNotify(EKpcm2ComNotifyType type, int code, object obj) {
			if (m_SyncCont != null) {
				// Post returns at once. The handler runs later on the captured context with a
				// SyncState that holds the values.
				m_SyncCont.Post(new SendOrPostCallback(SendSyncNotify), new Kpcm2ComD2.SyncState(type, code, obj));
			}
		}

		private void SendSyncNotify(object state) {
			Kpcm2ComD2.SyncState syncState = state as Kpcm2ComD2.SyncState;
			RaiseNotify(this, syncState.Type, syncState.Code, syncState.State);
		}

        /// <summary>
        /// Dispatches a frame to the handler for the command awaiting a reply. The item is removed
        /// only when the handler accepts the frame. A rejected frame leaves it in place to be
        /// resent by the worker.
        /// </summary>
        void DataReceived(byte[] datas) {
            Kpcm2ComSendData sendData = null;
            try {
                // Replies are matched by position: the first item already sent gets this frame,
                // whatever command it carries.
                sendData = GetSendData();
                if (sendData == null) {
                    return;
                }

                bool result = false;
                switch ((ECommand)sendData.Command) {
                    case ECommand.Echo:
                        result = ResponseEcho(datas);
                        break;
                    case ECommand.GetVersion:
                        result = ResponseGetVersion(datas);
                        break;
                    case ECommand.GetVersionOs:
                        result = ResponseGetVersionOs(datas);
                        break;
                    case ECommand.GetVersionGui:
                        result = ResponseGetVersionGui(datas);
                        break;
                    case ECommand.TestMode:
                        result = ResponseTestMode(datas);
                        break;
                    case ECommand.InitSet:
                        result = ResponseInitSet(datas);
                        break;
                    case ECommand.InitData:
                        result = ResponseInitData(datas);
                        break;
                    case ECommand.BackupSet:
                        result = ResponseBackupSet(datas);
                        break;
                    case ECommand.RestoreSet:
                        result = ResponseRestoreSet(datas);
                        break; 
                    case ECommand.BackupData:
                        result = ResponseBackupData(sendData, datas);
                        break;
                    case ECommand.RestoreData:
                        result = ResponseRestoreData(sendData, datas);
                        break;
                    case ECommand.UpdateStartOS:
                        result = ResponseUpdateStartOS(sendData, datas);
                        break;
                    case ECommand.UpdateOS:
                        result = ResponseUpdateOS(sendData, datas);
                        break;
                    case ECommand.UpdateStartFirm:
                        result = ResponseUpdateStartFirm(sendData, datas);
                        break;
                    case ECommand.UpdateFirm:
                        result = ResponseUpdateFirm(sendData, datas);
                        break;
                    case ECommand.UpdateStartGui:
                        result = ResponseUpdateStartGui(sendData, datas);
                        break;
                    case ECommand.UpdateGui:
                        result = ResponseUpdateGui(sendData, datas);
                        break;
                    case ECommand.UpdateMode:
                        result = ResponseUpdateMode(sendData, datas);
                        break;
                    case ECommand.GetPowerLogAll:
                        result = ResponseGetPowerLogAll(sendData, datas);
                        break;
                    case ECommand.GetErrorLogAll:
                        result = ResponseGetErrorLog(sendData, datas);
                        break;
                    case ECommand.GetSavingLogAll:
                        result = ResponseGetSavingLogAll(sendData, datas);
                        break;
                    case ECommand.UpdateStartImage:
                        result = ResponseUpdateStartImage(sendData, datas);
                        break;
                    case ECommand.UpdateImage:
                        result = ResponseUpdateImage(sendData, datas);
                        break;
                    case ECommand.GetSetting:
                        result = ResponseGetSetting(datas);
                        break;
                    case ECommand.SetSetting:
                        result = ResponseSetSetting(datas);
                        break;
                    case ECommand.GetData:
                        result = ResponseGetData(sendData, datas);
                        break;
                    default:
                        // A command with no handler leaves its item queued, so it is resent until
                        // RetryTimes drops it.
                        return;
                }

                // If a handler throws, the catch below swallows the exception and the item stays
                // queued, like a rejected reply.
                if (result) {
                    // Removal happens after the handler, which may already have queued a follow-up
                    // behind this item.
                    m_SyncSendList.Remove(sendData);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Pulls one complete, BCC-valid frame off the front of the receive buffer. Leading bytes
        /// that are not STX are discarded. A frame whose ETX is misplaced or whose BCC fails loses
        /// only its first byte, so the scan resyncs on the next STX. Returns null when more bytes
        /// are needed.
        /// </summary>
        byte[] GetCommand(System.Collections.ArrayList recv) {
            byte[] tmp = null;
            int len = 0;
            try {
                while (true) {
                    if (recv.Count <= 0) {
                        return null;
                    }
                    if ((byte)recv[0] != STX) {
                        recv.RemoveAt(0);
                        continue;
                    }
                    if (recv.Count < 2) {
                        return null;
                    }
                    // The frame length depends on the command byte, looked up in the CmdLength
                    // response column.
                    var cmd = (ECommand)recv[1];
                    len = GetLength(cmd, ECmdLenIdx.ResLength);
                    // Negative table values map as in ChkRcvData: -4, -3, -2 and -1 land on cases
                    // 0 to 3, and other values are fixed lengths.
                    switch (len + 4) {
                        case 0:
                            // Case 0 covers commands mapped to -4, so the STX is dropped and
                            // scanning resumes.
                            recv.RemoveAt(0);
                            continue;
                        case 1:
                            {
                                if (recv.Count < 5) {
                                    return null;
                                }
                                // Same length rule as ChkRcvData case 1. It depends on the GetData
                                // request still being at the head of the sent items.
                                Kpcm2ComSendData sndData = GetSendData();
                                // With no GetData awaiting its reply, the STX is dropped as in case 0.
                                if (sndData == null || (ECommand)sndData.Command != ECommand.GetData) {
                                    recv.RemoveAt(0);
                                    continue;
                                }
                                UInt32 Length = GetDataRanges[sndData.Num1, 1];
                                UInt32 Size = GetDataRanges[sndData.Num1, 2];
                                UInt32 Max = GetDataRanges[sndData.Num1, 3];
                                int Num2 = sndData.Num2;
                                UInt32 len2;
                                if (Size < (UInt32)(Num2 + Max)) {
                                    len2 = Size - (UInt32)Num2;
                                } else {
                                    len2 = Max;
                                }
                                len = (int)(len2 * Length);
                            }
                            break;
                        case 2:
                            if (recv.Count < 5) {
                                return null;
                            }
                            // One-byte size plus its two header bytes, as in ChkRcvData case 2.
                            len = (byte)recv[4];
                            len = len + 2;    // $B%"%I%l%9(B+$B%5%$%:$NJ,%X%C%@$r2C;;(B
                            break;
                        case 3:
                            if (recv.Count < 5) {
                                return null;
                            }
                            len = (byte)recv[4];
                            // Little-endian two-byte size taken from offsets 3-4.
                            len = (byte)recv[3] + len * 256;
                            len = len + 2;    // $B%"%I%l%9(B+$B%5%$%:$NJ,%X%C%@$r2C;;(B
                            break;
                    }
                    // Adds STX, command, status, ETX and BCC to the payload length.
                    len = len + 5;
                    if (recv.Count < len) {
                        return null;
                    }
                    // A misplaced ETX means this STX did not start a real frame.
                    if ((byte)recv[len - 2] != ETX) {
                        recv.RemoveAt(0);
                    } else {
                        // The frame is only removed from the buffer once its BCC matches. On a
                        // mismatch one byte is dropped and the search restarts.
                        tmp = recv.GetRange(0, len).ToArray(typeof(byte)) as byte[];
                        byte bcc = GetBcc(tmp);
                        if (bcc == tmp[tmp.Length - 1]) {
                            recv.RemoveRange(0, len);
                            return tmp;
                        }
                        tmp = null;
                        recv.RemoveAt(0);
                    }
                }
            } catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine("Error [GetCommand]:" + ex.Message);
            }
            return tmp;
        }

        /// <summary>
        /// CmdLength rows hold code, request length and response length. The lookup is linear, and
        /// a code missing from the table gives 0, so its reply is taken as a 5-byte frame.
        /// </summary>
        int GetLength(ECommand cmd, ECmdLenIdx idx) {
            int result = 0;
            int count = CmdLength.GetLength(0);
            for (int i = 0; i < count; i++) {
                if ((byte)cmd == CmdLength[i, 0]) {
                    result = CmdLength[i, (int)idx];
                    break;
                }
            }
            return result;
        }

		/// <summary>
		/// Errors while closing are swallowed. ClosePort is called from Close and at the end of the
		/// worker.
		/// </summary>
		private void ClosePort() {
			try {
				if (Port.IsOpen) {
					Port.Close();
				}
			} catch (Exception) {
			}
		}

        /// <summary>
        /// SerialPort raises this on a secondary thread. It only wakes the worker, which does the
        /// reading.
        /// </summary>
        void Port_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            if (null != m_Event) {
                m_Event.Set();
            }
        }

        void Port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e) {
        }

        /// <summary>
        /// Single worker loop that reads the port, dispatches frames, waits out reopen delays,
        /// reopens the port and sends or resends the head of the queue. It stops on cancellation or
        /// after a fatal error.
        /// </summary>
        private void SendWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            // Backdating m_dtLast by 2 s keeps the first pass from counting as a fresh send.
            m_dtLast = DateTime.Now - new TimeSpan(0, 0, 2);
            // The buffer lasts for the whole loop, so later bytes complete a frame that was split
            // across reads.
            var recvData = new ArrayList();
	       	// Created signaled, so the first wait returns at once. SendAdd and Port_DataReceived
	       	// set it to wake the loop early.
	       	m_Event = new AutoResetEvent(true);

                // Cancellation is checked only here, once per pass.
                while (!SendWorker.CancellationPending)
                {
            	    try {
                        if (Port.IsOpen && Port.BytesToRead > 0) {
                            int bytesToRead = Port.BytesToRead;
                            byte[] datas = new byte[bytesToRead];
                            // Read may return fewer bytes than requested, so the array is cut to
                            // the count actually read.
                            Array.Resize(ref datas, Port.Read(datas, 0, bytesToRead));
                            recvData.AddRange(datas);
                        }
                        // Every complete frame in the buffer is handled before anything is sent.
                        while (true) {
                            var datas = GetCommand(recvData);
                            if (datas == null) {
                                break;
                            }
                            DataReceived(datas);
                        }
                    } catch (Exception exception) {
                        System.Diagnostics.Debug.WriteLine("SendWorker_DoWork:" + exception.Message);
                    }
                    // While a reopen delay is pending, nothing is sent or reopened. The loop
                    // sleeps until the delay has elapsed since m_dtLast, unless the event is
                    // signaled first.
                    if (m_WaitMsec != 0) {
                        TimeSpan ts = DateTime.Now - m_dtLast;
                        // Example: with m_WaitMsec at 60000 and 15000 ms since m_dtLast, the loop
                        // waits up to 45000 ms.
                        long wait = (long)Math.Ceiling(m_WaitMsec - ts.TotalMilliseconds);
                        if (wait <= 0L) {
                            // Once the delay is over, m_dtLast restarts from now, and sending
                            // resumes on the next pass.
                            m_dtLast = DateTime.Now;
                            System.Diagnostics.Debug.WriteLine(string.Format("WaitMsec({0}) end.", m_WaitMsec));
                            m_WaitMsec = 0;
                        } else {
                            // An early wake-up, such as from SendAdd, does not shorten the delay.
                            // m_dtLast is unchanged, so the next pass waits out the remainder.
                            m_Event.WaitOne((int)wait, false);
                        }
                    } else {
                        // Reopen attempts run only after Reopen() has armed the counter. Each
                        // failure waits 10 s, and when the last attempt fails the queue is cleared
                        // and Error is raised.
                        if (m_ReopenRetryCount > 0) {
                            if (!Port.IsOpen) {
                                // The attempt is counted before Port.Open runs.
                                m_ReopenRetryCount--;
                            	try {
                            		Port.Open();
                            	} catch (Exception exception2) {
                            		if (m_ReopenRetryCount == 0) {
                            			m_bOpen = false;
                            			m_SyncSendList.Clear();
                            			OnNotify(EKpcm2ComNotifyType.Error, (int)EKpcm2ComErrorCode.OpenError, null);
                            			// Leaves the loop with m_bOpen already false, so
                            			// RunWorkerCompleted raises no Close notification.
                            			break;
                            		}
                            		m_WaitMsec = ReopenInterval;
                           			System.Diagnostics.Debug.WriteLine("SendWorker_DoWork:" + exception2.Message);
                            	}
                            }
                            if (Port.IsOpen) {
                            	// Ends reopen mode once the port is open.
                            	m_ReopenRetryCount = 0;
                            }
                        }
                        try {
                            Kpcm2ComSendData snd = null;
                            if (m_SyncSendList.Count > 0) {
                            	// Only the head is sent. Items behind it wait until it leaves the
                            	// queue through an accepted reply, a drop after RetryTimes or an
                            	// SWReset send.
                            	snd = (m_SyncSendList[0] as Kpcm2ComSendData);
                            }
                            if (snd != null) {
                            	TimeSpan ts = DateTime.Now - snd.LastSendTime;
                            	// Example: a RetryInterval of 60000 with the last send 20000 ms
                            	// ago gives a 40000 ms wait.
                            	long wait = (long)Math.Ceiling(snd.RetryInterval - ts.TotalMilliseconds);
                            	int retryCount = snd.RetryCount;
                            	// An item already sent is resent only after its RetryInterval has
                            	// passed since LastSendTime.
                            	if (retryCount != 0 && wait > 0L) {
                            		m_Event.WaitOne((int)wait, false);
                            		continue;
                            	}
                            	// After three sends without a valid response the item is dropped.
                            	// With the link established this is a per-command error (SendError).
                            	// Otherwise, for example when the opening echo gets no answer, the
                            	// worker ends.
                            	if (retryCount >= RetryTimes) {
                            		m_SyncSendList.Remove(snd);
                            		if (m_bOpen) {
                            			OnNotify(EKpcm2ComNotifyType.Error, (int)EKpcm2ComErrorCode.SendError, snd);
                            			// The worker carries on with the next item.
                            			continue;
                            		}
                            		OnNotify(EKpcm2ComNotifyType.Error, (int)EKpcm2ComErrorCode.OpenError, null);
                            		// Without an established link, a failed item ends the worker.
                            		break;
                            	}
                            	try {
                            		byte[] data = snd.Data;
                            		Port.Write(data, 0, data.Length);
                            	} catch (Exception) {
                            		// A failed write still counts as a send below, so it uses up a
                            		// retry just like an unanswered one.
                            		if (snd.RetryCount == RetryTimes) {
                            			OnNotify(EKpcm2ComNotifyType.Error, (int)EKpcm2ComErrorCode.SendError, snd);
                            		}
                            	}
                                m_dtLast = DateTime.Now;
                            	// SWReset expects no reply. It is removed right after sending and
                            	// the connection is closed.
                            	if ((ECommand)snd.Command == ECommand.SWReset) {
                            		m_SyncSendList.Remove(snd);
                            		// Close runs here on the worker, sees it busy and only
                            		// requests cancellation, so the loop ends at its next check.
                            		Close();
                            	} else {
                            		// RetryCount becoming non-zero is what marks the item as
                            		// awaiting a response for GetSendData.
                            		snd.RetryCount++;
                            		snd.LastSendTime = m_dtLast;
                            	}
                            	continue;
                            }
                            // With an empty queue, the loop checks the port again at least every 2
                            // s.
                            m_Event.WaitOne(2000, false);
                        } catch (Exception ex) {
                            System.Diagnostics.Debug.WriteLine("SendWorker_DoWork:" + ex.Message);
                        }
                    }
                }

                // The event is nulled before the port closes, so Close, SendAdd and
                // Port_DataReceived stop signaling it.
                AutoResetEvent ev = m_Event;
                if (ev != null) {
                    m_Event = null;
                    Thread.Sleep(100);
                    ev.Close();
                    IDisposable d = ev;
                        if (d != null) {
                            d.Dispose();
                        }
                }
                // The port closes after the loop, whether it ended by cancellation or by error.
                ClosePort();
        }
        
        /// <summary>
        /// BackgroundWorker raises this on the context of the thread that started it, so
        /// RaiseNotify is called directly.
        /// </summary>
        private void SendWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            if (m_bOpen) {
                m_bOpen = false;
                RaiseNotify(this, EKpcm2ComNotifyType.Close, 0, null);
            }
        }
        
        /// <summary>
        /// Carries one notification across the SynchronizationContext post, so the handler gets the
        /// type, code and payload captured on the worker thread.
        /// </summary>
        private class SyncState{
            public EKpcm2ComNotifyType Type;
            public int Code;
            public object State;
            
            public SyncState(EKpcm2ComNotifyType type, int code, object state){
                Type = type;
                Code = code;
                State = state;
            }
        }

        #region IDisposable $B%a%s%P!<(B
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // DisposeResources runs before the base dispose. The base call sits in finally, so it
            // runs even if cleanup throws.
            if (disposing)
            {
                try
                {
                    DisposeResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else { base.Dispose(false); }
        }
        #endregion

		private void DisposeResources() {
			// Close runs first, so a running worker is told to stop before the container, and the
			// SerialPort in it, are disposed.
			Close();

			IContainer iContainer = this.components;
			if (iContainer != null) {
				iContainer.Dispose();
			}
		}
	}
}
