/*
 * Wraps a Win32 serial communications handle together with two OVERLAPPED records kept in
 * unmanaged memory, one for reads and one for writes. It also holds the line settings and exposes
 * data-received and error events. Close purges and closes the comm handle and the event handles
 * stored in those records, and the Discard methods purge one direction only. Dispose runs Close
 * and then frees both records, so the records must stay allocated for every Close call. The On
 * methods raise each event from a snapshot of its handler list.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.IO.Ports;

namespace ExCtrls
{
    public class SafeSerialPort:IDisposable
    {
        /// <summary>
        /// Sequential layout keeps the fields in declaration order, so the record can be handed to
        /// native calls. hEvent holds an event handle as an int, which Close casts back to a
        /// pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OVERLAPPED
        {
            public int Internal;
            public int InternalHigh;
            public int Offset;
            public int OffsetHigh;
            public int hEvent;
        }

        private const uint EV_RXCHAR = 0x0001;
        /// <summary>
        /// The purge flags are combined with OR: the ABORT flags cancel pending overlapped
        /// operations and the CLEAR flags empty the driver buffers. For example, DiscardInBuffer
        /// passes 0x0002 | 0x0008 = 0x000A.
        /// </summary>
        private const uint PURGE_TXABORT = 0x0001;
        private const uint PURGE_RXABORT = 0x0002;
        private const uint PURGE_TXCLEAR = 0x0004;
        private const uint PURGE_RXCLEAR = 0x0008;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern unsafe bool SetCommMask(void* hFile, uint dwEvtMask);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern unsafe bool PurgeComm(void* hFile, uint dwFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern unsafe bool CloseHandle(void* hObject);

        bool m_Open = false;
        bool m_DtrEnable = false;
        bool m_RtsEnable = false;
        int m_BaudRate = 9600;
        Parity m_Parity = Parity.None;
        StopBits m_StopBits = StopBits.One;
        int m_DataBits = 8;
        object m_LockObj = new object();
        string m_PortName = "COM1";

        public bool IsOpen { get { return m_Open; } }
        public bool DtrEnable { get { return m_DtrEnable; } }
        public bool RtsEnable { get { return m_RtsEnable; } }
        public int BaudRate { get { return m_BaudRate; } set { m_BaudRate = value; } }
        public Parity Parity { get { return m_Parity; } set { m_Parity = value; } }
        public string PortName { get { return m_PortName; } set { m_PortName = value; } }
        public int DataBits { set { m_DataBits = value; } }
        public StopBits StopBits { set { m_StopBits = value; } }

        byte[] ReceiveData;
        System.IO.FileStream m_Fs;
        /// <summary>
        /// Null means no port handle is held; Close tests against null and sets it back to null.
        /// </summary>
        unsafe void* m_CommHdl = null;
        /// <summary>
        /// These initializers allocate both records when the object is constructed, and they stay
        /// allocated until ReleaseResources frees them.
        /// </summary>
        unsafe OVERLAPPED* m_osWrite = AllocOverlapped();
        unsafe OVERLAPPED* m_osRead = AllocOverlapped();

        private static unsafe OVERLAPPED* AllocOverlapped()
        {
            // AllocHGlobal does not clear the block, so writing a default struct is needed to
            // leave hEvent at 0, which Close reads as meaning no event handle.
            OVERLAPPED* ov = (OVERLAPPED*)Marshal.AllocHGlobal(sizeof(OVERLAPPED));
            *ov = new OVERLAPPED();
            return ov;
        }

        public unsafe void Close()
        {
            m_Open = false;

            // Changing the event mask makes any WaitCommEvent pending on this handle return. The
            // purge that follows then cancels outstanding reads and writes before the handles are
            // closed.
            SetCommMask(m_CommHdl, EV_RXCHAR);
            PurgeComm(m_CommHdl, PURGE_RXABORT | PURGE_RXCLEAR |
                            PURGE_TXABORT | PURGE_TXCLEAR);

            if (m_osRead->hEvent != 0)
            {
                CloseHandle((void*)m_osRead->hEvent);
            }

            if (m_osWrite->hEvent != 0)
            {
                CloseHandle((void*)m_osWrite->hEvent);
            }

            if (m_CommHdl != null)
            {
                CloseHandle(m_CommHdl);
            }
            // Zeroing the handles after closing them means a repeated Close skips CloseHandle
            // instead of closing the same values twice.
            m_osRead->hEvent = 0;
            m_osWrite->hEvent = 0;
            m_CommHdl = null;
        }

        public unsafe void DiscardInBuffer()
        {
            PurgeComm(m_CommHdl, PURGE_RXABORT | PURGE_RXCLEAR);
        }

        public unsafe void DiscardOutBuffer()
        {
            PurgeComm(m_CommHdl, PURGE_TXABORT | PURGE_TXCLEAR);
        }

        #region event
        public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);
        public delegate void SerialErrorReceivedEventHandler(object sender, SerialErrorReceivedEventArgs e);

        private SerialDataReceivedEventHandler m_DataReceived;
        [Category("Received"), Browsable(true)]
        public event SerialDataReceivedEventHandler DataReceived
        {
            // Synchronized locks the instance, so two threads subscribing at once cannot overwrite
            // each other's combined delegate. Combine and Remove build new delegates rather than
            // changing the old one.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_DataReceived = (SafeSerialPort.SerialDataReceivedEventHandler)Delegate.Combine(m_DataReceived, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_DataReceived = (SafeSerialPort.SerialDataReceivedEventHandler)Delegate.Remove(m_DataReceived, value);
            }
        }

        protected void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Copying the field to a local first means an unsubscribe on another thread, between
            // the null check and the call, cannot cause a call through null.
            SerialDataReceivedEventHandler eh = m_DataReceived;
            if (eh!=null)
            {
                eh(sender, e);
            }
        }

        private SerialErrorReceivedEventHandler m_ErrorReceived;
        [Browsable(true), Category("Received")]
        public event SerialErrorReceivedEventHandler ErrorReceived
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_ErrorReceived = (SerialErrorReceivedEventHandler)Delegate.Combine(m_ErrorReceived, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_ErrorReceived = (SerialErrorReceivedEventHandler)Delegate.Remove(m_ErrorReceived, value);
            }
        }

        protected void OnErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            SerialErrorReceivedEventHandler eh = m_ErrorReceived;
            if (eh!=null)
            {
                eh(sender, e);
            }
        }
        #endregion

        private void DebugWrite(string str1, byte[] datas)
        {

        }

        private unsafe void ReleaseResources()
        {
            // Close must run before the frees, because it reads hEvent through both pointers; a
            // second call finds them null and does nothing.
            if (m_osRead == null)
            {
                return;
            }
            Close();
            Marshal.FreeHGlobal((IntPtr)m_osWrite);
            Marshal.FreeHGlobal((IntPtr)m_osRead);
            m_osWrite = null;
            m_osRead = null;

        }

        /// <summary>
        /// Resources are released only when disposing is true; a call with false leaves the handles
        /// and unmanaged records as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The object has already been cleaned up here, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }

    }
}
