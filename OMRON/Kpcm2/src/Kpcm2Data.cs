/*
 * Keeps the data of two kinds of connected unit, D2 and M2, and drives the serial exchanges with
 * whichever one is selected. The Exec methods check the link and send only the first request of a
 * job. The two notify handlers then react to each send, receive, progress and error notice and
 * send any later steps. Backups are written to files that start with a 16-byte header, and restore
 * and update files are checked against that header when read back. Log replies become CSV text
 * files. Progress, the unit selection flags and m_bInitNext are shared between an Exec call and
 * the notices that follow it, and the port names and folders are kept in an XML file chosen by the
 * mode.
 */
using System;
using System.Text;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Xml;
using ExCtrls;
using OMRON;

namespace OMRON
{
    /// <summary>
    /// Holds the D2 and M2 data, owns both serial wrappers and turns their notifications into the
    /// DataChange, ComStatusNotify and ErrorNotify events. Multi-step backup, restore and update
    /// runs are continued from the notify handlers, not from the Exec methods.
    /// </summary>
    public class Kpcm2Data : IDisposable
    {
        // メンバ変数
        private EMode m_Mode;               // モード（保守、ｐｃトゥール）
        /// <summary>
        /// Chooses which wrapper every Exec method talks to and which unit's replies the handlers
        /// accept. Version, settings and backup replies for the unit that is not selected are
        /// dropped. Clear resets it to D2.
        /// </summary>
        private EUnitType m_SelectUnit;     // 選択ユニット
        /// <summary>
        /// Clear replaces this object and the M2 one with new instances. A reference taken earlier
        /// through the D2 or M2 property then no longer sees changes made through this class.
        /// </summary>
        private D2Unit m_D2;
        private M2Unit m_M2;
        /// <summary>
        /// Created once in the constructor with the starting mode and never replaced. Its Notify
        /// subscription therefore lasts through every Clear, and a later change of Mode does not
        /// reach it.
        /// </summary>
        private Kpcm2ComD2 m_ComD2;          // 通信Ｄ２
        private Kpcm2ComM2 m_ComM2;          // 通信Ｍ２
        /// <summary>
        /// Only stored here and handed out through ImageDir. Nothing in this class reads it.
        /// </summary>
        private string m_ImageDir;          // 差替え用イメージフォルダ
        /// <summary>
        /// Written from Progress notices, reset to 0 by ExecUpdate and set to 100 by the handlers
        /// when a step completes. Listeners read it through Progress after each DataChange.
        /// </summary>
        private int m_Progress;             // 処理進捗度
        /// <summary>
        /// Set only by ExecInitialize when M2 is selected and data is initialized, and cleared by
        /// the InitData reply. At most one settings initialize follows each data initialize.
        /// </summary>
        private bool m_bInitNext;
        /// <summary>
        /// Written by ExecSaveLog and by the property setter. The handlers in this class never read
        /// it, so it stays at the last type until Clear sets None.
        /// </summary>
        private DataSaveType m_CurExecSaveType; // 更新時のログの種類

        // コンストラクタ
        public Kpcm2Data(EMode mode)
        {
            // Only the D2 wrapper is given the mode. The M2 wrapper is built without it.
            m_ComD2 = new Kpcm2ComD2(mode);
            // Both handlers are attached once here. Clear never touches the wrappers, so these
            // subscriptions stay for the life of the object.
            m_ComD2.Notify += new Kpcm2ComNotifyEventHandler(this.ComD2_Notify);
            m_ComM2 = new Kpcm2ComM2();
            m_ComM2.Notify += new Kpcm2ComNotifyEventHandler(this.ComM2_Notify);
            // Clear sets the mode, the selection, fresh unit objects and the image folder. Saved
            // port names and folders come in only when LoadXml is called afterwards.
            Clear(mode);
        }
        // 変数のクリア
        public void Clear(EMode mode)
        {
            // Changing m_Mode here only changes which XML file LoadXml and SaveXml use. The D2
            // wrapper keeps the mode it was built with.
            m_Mode = mode;
            // A Clear always leaves D2 selected, so CheckConnect and IsConnect look at the D2 port
            // until SelectUnit is changed.
            m_SelectUnit = EUnitType.D2;
            // Everything held by the old unit objects, such as file selections, settings blocks
            // and versions, is dropped with them.
            m_D2 = new D2Unit();
            m_M2 = new M2Unit();

            // The image folder defaults to the user's Personal folder on every Clear.
            m_ImageDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // m_Progress and m_bInitNext are not reset here, so a pending M2 settings initialize
            // or an old progress value can survive a Clear.
            m_CurExecSaveType = DataSaveType.None;
        }
        /// <summary>
        /// Reads the file for the current mode from the program folder. A missing file or bad XML
        /// is ignored, and any value not found keeps what Clear set.
        /// </summary>
        public void LoadXml()
        {
            // Every exception is caught at the end, including a missing file. Values read before
            // an error stay applied, and the rest keep what Clear set.
            try
            {
                // Application.StartupPath is the folder of the running executable. Maintenance
                // mode uses Maintenance.xml and every other mode uses pctool.xml, so each mode has
                // its own settings file.
                string xmlfilename = Application.StartupPath;
                if (m_Mode == EMode.Maintenance)
                    xmlfilename += @"\Maintenance.xml";
                else
                    xmlfilename += @"\pctool.xml";

                // The using block closes the reader and its file on every path, including when a
                // read throws into the catch below.
                using (XmlTextReader xtr = new XmlTextReader(xmlfilename))
                {
                    // DTDs are skipped and no external resources are resolved while the settings
                    // file is read.
                    xtr.DtdProcessing = DtdProcessing.Ignore;
                    xtr.XmlResolver = null;
                    // Whitespace nodes are dropped, so the indentation that SaveXml writes does
                    // not appear as extra nodes in the loops below.
                    xtr.WhitespaceHandling = WhitespaceHandling.None;
                    // The outer loop passes over everything before the OMRON root element.
                    while (xtr.Read())
                    {
                        // An empty <OMRON/> root is passed over, so a file holding only that tag
                        // changes nothing.
                        if (xtr.NodeType == XmlNodeType.Element && xtr.IsStartElement("OMRON") && !xtr.IsEmptyElement)
                        {
                            // This loop reads to the end of the document rather than stopping at
                            // </OMRON>. D2 and M2 blocks can come in either order, and any other
                            // element is simply read past.
                            while (xtr.Read())
                            {
                                if (xtr.NodeType == XmlNodeType.Element && !xtr.IsEmptyElement)
                                {
                                    // Each unit block is read until its own end tag. A D2 block
                                    // that never closes consumes the rest of the file.
                                    if (xtr.IsStartElement("D2"))
                                    {
                                        // The end-tag test compares the reader's Name, so a nested
                                        // element also called D2 would end the block early when it
                                        // closes.
                                        while (xtr.Read() && !(xtr.NodeType == XmlNodeType.EndElement && xtr.Name == "D2"))
                                        {
                                            // Empty elements are skipped, so a tag like
                                            // <PortName/> leaves the current value unchanged.
                                            if (xtr.NodeType == XmlNodeType.Element && !xtr.IsEmptyElement)
                                            {
                                                if (xtr.IsStartElement("PortName"))
                                                {
                                                    // ReadString returns the element's text and leaves
                                                    // the reader on the end tag. The loop condition then
                                                    // reads past it.
                                                    m_D2.PortName = xtr.ReadString();
                                                }
                                                else if (xtr.IsStartElement("BackupDirectory"))
                                                {
                                                    m_D2.BackupDir = xtr.ReadString();
                                                }
                                                else if (xtr.IsStartElement("UpdateDirectory"))
                                                {
                                                    m_D2.UpdateDir = xtr.ReadString();
                                                }
                                                else if (xtr.IsStartElement("SaveDataDirectory"))
                                                {
                                                    // SaveDataDirectory is read only for D2. The M2
                                                    // block below has no such entry.
                                                    m_D2.SaveDataDir = xtr.ReadString();
                                                }
                                            }
                                        }
                                    }
                                    // This is an if, not an else if. After a D2 block the reader
                                    // sits on the D2 end tag, and that tag never matches M2, so
                                    // the block is not read twice.
                                    if (xtr.IsStartElement("M2"))
                                    {
                                        // Same end-tag rule as the D2 block, applied to M2.
                                        while (xtr.Read() && !(xtr.NodeType == XmlNodeType.EndElement && xtr.Name == "M2"))
                                        {
                                            if (xtr.NodeType == XmlNodeType.Element && !xtr.IsEmptyElement)
                                            {
                                                if (xtr.IsStartElement("PortName"))
                                                {
                                                    // M2 accepts the same tags as D2 except
                                                    // SaveDataDirectory, which is ignored inside an M2
                                                    // block.
                                                    m_M2.PortName = xtr.ReadString();
                                                }
                                                else if (xtr.IsStartElement("BackupDirectory"))
                                                {
                                                    m_M2.BackupDir = xtr.ReadString();
                                                }
                                                else if (xtr.IsStartElement("UpdateDirectory"))
                                                {
                                                    m_M2.UpdateDir = xtr.ReadString();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
         }
        // ｐｃｔｏｏｌ.ｘｍｌ保存
        public void SaveXml()
        {
            // Failures are swallowed as in LoadXml. A read-only program folder or a locked file
            // produces no event and no return value.
            try
            {
                // These folders are only used as comparison values for deciding which directory
                // entries to write. BackupDirectory and UpdateDirectory are compared with the
                // Desktop, and SaveDataDirectory with the Personal folder.
                string defaultBackupDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string defaultUpdateDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string defaultSaveDataDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                // The file name is built the same way as in LoadXml, so each mode saves to the
                // file it loads from.
                string xmlfilename = Application.StartupPath;

                if (m_Mode == EMode.Maintenance)
                    xmlfilename += @"\Maintenance.xml";
                else
                    xmlfilename += @"\pctool.xml";

                // This XmlTextWriter constructor creates or overwrites the file, so every save
                // replaces the whole file and nothing from the previous file is kept.
                using (XmlTextWriter xtw = new XmlTextWriter(xmlfilename, Encoding.UTF8))
                {
                    // Indentation only affects layout, because LoadXml reads with whitespace nodes
                    // dropped.
                    xtw.Formatting = Formatting.Indented;
                    xtw.Indentation = 4;
                    xtw.WriteStartDocument();
                    xtw.WriteStartElement("OMRON");
                    // The D2 element is always written, even when none of its children differ from
                    // the defaults. An empty-looking <D2></D2> is then read as a block with
                    // nothing in it.
                    xtw.WriteStartElement("D2");
                    // A null or empty port name is left out, so the next LoadXml keeps the port
                    // name from Clear.
                    if (!String.IsNullOrEmpty(m_D2.PortName))
                    {
                        xtw.WriteStartElement("PortName");
                        xtw.WriteString(m_D2.PortName);
                        xtw.WriteEndElement();
                    }
                    // A directory equal to the comparison folder is not written. On the next
                    // LoadXml that entry is absent and keeps the value Clear gave it. For example,
                    // a backup folder set to the Desktop is never stored.
                    if (defaultBackupDir != m_D2.BackupDir)
                    {
                        xtw.WriteStartElement("BackupDirectory");
                        xtw.WriteString(m_D2.BackupDir);
                        xtw.WriteEndElement();
                    }
                    if (defaultUpdateDir != m_D2.UpdateDir)
                    {
                        xtw.WriteStartElement("UpdateDirectory");
                        xtw.WriteString(m_D2.UpdateDir);
                        xtw.WriteEndElement();
                    }
                    // SaveDataDirectory is written only for D2, which matches the one place
                    // LoadXml reads it.
                    if (defaultSaveDataDir != m_D2.SaveDataDir)
                    {
                        xtw.WriteStartElement("SaveDataDirectory");
                        xtw.WriteString(m_D2.SaveDataDir);
                        xtw.WriteEndElement();
                    }
                    // Closes the D2 element before M2 is opened, so the two blocks are siblings
                    // under the OMRON root.
                    xtw.WriteEndElement();

                    // M2 follows the same rules as D2: an empty port name or a directory equal to
                    // its comparison folder is left out.
                    xtw.WriteStartElement("M2");
                    if (!String.IsNullOrEmpty(m_M2.PortName))
                    {
                        xtw.WriteStartElement("PortName");
                        xtw.WriteString(m_M2.PortName);
                        xtw.WriteEndElement();
                    }
                    if (defaultBackupDir != m_M2.BackupDir)
                    {
                        xtw.WriteStartElement("BackupDirectory");
                        xtw.WriteString(m_M2.BackupDir);
                        xtw.WriteEndElement();
                    }
                    if (defaultUpdateDir != m_M2.UpdateDir)
                    {
                        xtw.WriteStartElement("UpdateDirectory");
                        xtw.WriteString(m_M2.UpdateDir);
                        xtw.WriteEndElement();
                    }
                    xtw.WriteEndElement();

                    // Closes the OMRON root. WriteEndDocument then finishes the document, and the
                    // using block flushes and closes the file.
                    xtw.WriteEndElement();
                    xtw.WriteEndDocument(); 
                }
            }
            catch (Exception)
            {

            }
        }
        // プロパティ
        public EMode Mode
        {
            get { return m_Mode; }
            set { m_Mode = value; }
        }
        public EUnitType SelectUnit
        {
            // Setting this only changes which port and which replies are used from then on. A job
            // already running on the other unit still reports through its handler.
            get { return m_SelectUnit; }
            set { m_SelectUnit = value; }
        }
        /// <summary>
        /// The setter swaps the whole unit object. The handlers use whichever object is set when
        /// each notice arrives, so a swap in the middle of a job sends later steps from the new
        /// object.
        /// </summary>
        public D2Unit D2
        {
            get { return m_D2; }
            set { m_D2 = value; }
        }
        public M2Unit M2
        {
            get { return m_M2; }
            set { m_M2 = value; }
        }
        /// <summary>
        /// Unlike CheckConnect, this only reports the selected unit's port state and raises no
        /// error event.
        /// </summary>
        public Boolean IsConnect
        {
            get
            {
                if (m_SelectUnit == EUnitType.M2)
                    return m_ComM2.IsOpen;
                else
                    return m_ComD2.IsOpen;
            }
        }
        /// <summary>
        /// Read-only, because the wrapper is fixed at construction and its Notify is already wired
        /// to ComD2_Notify.
        /// </summary>
        public Kpcm2ComD2 ComD2
        {
            get { return m_ComD2; }
        }
        public Kpcm2ComM2 ComM2
        {
            get { return m_ComM2; }
        }
        public string ImageDir
        {
            get { return m_ImageDir; }
            set { m_ImageDir = value; }
        }
        /// <summary>
        /// The setter lets callers overwrite the value. ExecUpdate and both handlers also write it
        /// directly without any locking.
        /// </summary>
        public int Progress
        {
            get { return m_Progress; }
            set { m_Progress = value; }
        }
        /// <summary>
        /// Stored for callers to read back. Nothing else in this class depends on it.
        /// </summary>
        public DataSaveType CurExecSaveType
        {
            get { return m_CurExecSaveType; }
            set { m_CurExecSaveType = value; }
        }
        //　実行メソッド　//
        public Boolean CheckConnect()
        {
            // Only the selected unit's port is checked. An open port on the other unit does not
            // count as connected.
            if (m_SelectUnit == EUnitType.M2)
            {
                if (m_ComM2.IsOpen)
                    return true;
            }
            else
            {
                if (m_ComD2.IsOpen)
                    return true;
            }
            // When the port is closed, ConnectError is raised before false is returned. Every Exec
            // method that starts with this check therefore reports a missing connection by itself
            // and just returns false.
            if (ErrorNotify != null)
                ErrorNotify(this, EErrorNotifyStatus.ConnectError);

            return false;
        }
        /// <summary>
        /// Only one request starts here, settings first when selected. A selected data backup
        /// follows from the notify handlers once the settings file has been written.
        /// </summary>
        public Boolean ExecBackup()
        {
            // CheckConnect has already raised ConnectError when this returns false.
            if (!CheckConnect())
            {
                return false;
            }

            if (m_SelectUnit == EUnitType.M2)
            {
                // Backups[0] is the settings item and Backups[1] the data item. When neither is
                // selected, nothing is sent but true is still returned.
                if (m_M2.Backups[0].Select)
                    m_ComM2.SendBackupSetting();
                else if (m_M2.Backups[1].Select)
                    m_ComM2.SendBackupData();
                    
            }
            else
            {
                // With both D2 items selected, the settings request goes first. Its BackupSet
                // reply is written to Backups[0].FileName and then triggers the data request. The
                // BackupData reply is then written to Backups[1].FileName. With only the data item
                // selected, the request goes straight out here with the Backup kind.
                if (m_D2.Backups[0].Select)
                    m_ComD2.SendBackupSetting();
                else if (m_D2.Backups[1].Select)
                    m_ComD2.SendBackupData(Kpcm2ComD2.EDataBackupKind.Backup);
            }
            return true;
        }
        /// <summary>
        /// Only one restore starts here, settings first when selected. A selected data restore is
        /// sent from the notify handlers after the settings restore reports sent.
        /// </summary>
        public Boolean ExecRestore()
        {
            // buf is used only by the D2 data path. The other paths read into their own local.
            byte[] buf = null;
            if (!CheckConnect())
                return false;

            if (m_SelectUnit == EUnitType.M2)
            {
                // The settings file is read with the settings type string. A bad header or a
                // failed read has already raised its error inside BinaryFileRead, so this path
                // returns false without a further event.
                if (m_M2.Restores[0].Select)
                {
                    byte[] buff = BinaryFileRead(m_M2.Restores[0].FileName, ResMng.Resource.GetString("MNT_M2_Backup_Item1_Type"));
                    if (buff == null) return false;
                    m_ComM2.SendRestoreSetting(buff);
                }
                else if (m_M2.Restores[1].Select)
                {
                    // M2 data is sent from here only when the settings item is not selected.
                    // Otherwise it is chained from the RestoreSet send notice in ComM2_Notify,
                    // with the same header check and no other reader.
                    byte[] buff = BinaryFileRead(m_M2.Restores[1].FileName, ResMng.Resource.GetString("MNT_M2_Backup_Item2_Type"));
                    if (buff == null) return false;
                    m_ComM2.SendRestoreData(buff);
                }
            }
            else
            {
                if (m_D2.Restores[0].Select)
                {
                    // The D2 settings file has no fallback reader. Only its header-checked form is
                    // accepted.
                    byte[] buff = BinaryFileRead(m_D2.Restores[0].FileName, ResMng.Resource.GetString("MNT_D2_Backup_Item1_Type"));
                    if (buff == null) return false;
                    m_ComD2.SendRestoreSetting(buff);
                }
                else if (m_D2.Restores[1].Select)
                {
                    // The file is checked for this tool's header first. On null, the same file is
                    // read through Kpcm1DataReader. An exception there shows a message box and
                    // leaves buf null, which then raises FileHeaderError.
                    buf = BinaryFileRead_D2_Restore(m_D2.Restores[1].FileName, ResMng.Resource.GetString("MNT_D2_Backup_Item2_Type"));
                    // When BinaryFileRead_D2_Restore could not open or read the file, it has
                    // already raised FileReadError before this fallback runs, so a missing file
                    // can produce a message box and two error events.
                    if (buf == null)
                    {
                        try
                        {
                            Kpcm1DataReader kpcm1Data = new Kpcm1DataReader();
                            // The "data" argument is passed to the other reader unchanged. What it
                            // selects is decided by that class.
                            buf = kpcm1Data.DataRead(m_D2.Restores[1].FileName, "data");
                        }
                        catch(Exception)
                        {
                            MessageBox.Show(ResMng.Resource.GetString("MNT_D2_Restore_File_Error"),
                                            ResMng.Resource.GetString("MNT_D2_Restore_Error_Title"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                        }
                        if (buf == null)
                        {
                            if (ErrorNotify != null)
                                ErrorNotify(this, EErrorNotifyStatus.FileHeaderError);
                            return false;
                        }
                    }
                    // A buffer that came through the header check is exactly 85928 bytes here. A
                    // buffer from the other reader is sent at whatever length it returned.
                    m_ComD2.SendRestoreData(buf);
                }
            }
            // Reaching here with no restore item selected sends nothing and still returns true.
            return true;
        }
        /// <summary>
        /// The no argument picks the start point. Only 0 allows the OS item, and any other value
        /// starts at the firmware or GUI item. Only the first selected item is sent here. Later
        /// items are sent from ComD2_Notify as each step answers, and those chained steps always
        /// pass false instead of bChgMode.
        /// </summary>
        public Boolean ExecUpdate(int no, Boolean bChgMode)
        {
            if (!CheckConnect())
                return false;

            // For M2, no and bChgMode are not used. Only the first update item is considered, and
            // the firmware send notice ends the job.
            if (m_SelectUnit == EUnitType.M2)
            {
                if (m_M2.Updates[0].Select)
                {
                    // The M2 header check uses the firmware type string before the bytes are
                    // turned into hex text.
                    byte[] buf = BinaryFileRead(m_M2.Updates[0].FileName, ResMng.Resource.GetString("MNT_M2_Update_Item1_Type"));
                    // M2 firmware is sent as hex text, not raw bytes. BytesToAscii passes null
                    // through, so the check below also covers a failed file read.
                    buf = BytesToAscii(buf);
                    if (buf == null)
                        return false;
                    m_ComM2.SendFirmUpdate(buf);
                }
            }
            else
            {
                // For example, with no = 0 and items 0 and 2 selected, the OS file is sent here
                // and the GUI file follows from the UpdateOS reply. With no = 1 and the same
                // selection, the OS item is skipped and the GUI file is sent directly.
                if (no == 0 && m_D2.Updates[0].Select)
                {
                    byte[] buf = BinaryFileRead(m_D2.Updates[0].FileName, ResMng.Resource.GetString("MNT_D2_Update_Item1_Type"));
                    if (buf == null)
                        return false;
                    // bChgMode reaches the wrapper only for this first step. Each step chained
                    // from ComD2_Notify passes false.
                    m_ComD2.SendOSUpdate(buf, bChgMode);
                }
                else if (m_D2.Updates[1].Select)
                {
                    byte[] buf = BinaryFileRead(m_D2.Updates[1].FileName, ResMng.Resource.GetString("MNT_D2_Update_Item2_Type"));
                    if (buf == null)
                        return false;
                    // When no is nonzero and only the OS item is selected, none of these branches
                    // run. Nothing is sent, yet the progress reset and DataChange below still
                    // happen and true is returned.
                    m_ComD2.SendFirmUpdate(buf, bChgMode);
                }
                else if (m_D2.Updates[2].Select)
                {
                    byte[] buf = BinaryFileRead(m_D2.Updates[2].FileName, ResMng.Resource.GetString("MNT_D2_Update_Item3_Type"));
                    if (buf == null)
                        return false;
                    // The GUI step is the last one, so a good reply to it leads straight to
                    // SWReset in ComD2_Notify.
                    m_ComD2.SendGuiUpdate(buf, bChgMode);
                }
            }
            // The progress reset and DataChange let listeners show the new transfer starting from
            // 0.
            m_Progress = 0;
            if (DataChange != null)
                DataChange(this, new EventArgs());
            return true;
        }
        /// <summary>
        /// Starts the D2 update chain at the OS item and passes bChgMode true to the first step.
        /// </summary>
        public Boolean ExecUpdate()
        {
            return ExecUpdate(0, true);
        }
        /// <summary>
        /// Logs are D2 only. With M2 selected, this returns false without an error event. The type
        /// is stored before sending so the reply can be matched to it. An unlisted type sends
        /// nothing but returns true.
        /// </summary>
        public Boolean ExecSaveLog(DataSaveType type)
        {
            if (!CheckConnect())
                return false;
            if (m_SelectUnit == EUnitType.M2)
                return false;

            // The type is stored even for a value with no request below, so CurExecSaveType then
            // reports that type although nothing was sent.
            m_CurExecSaveType = type;

            // Power and saving logs both use the data backup request and differ only in kind. The
            // BackupData reply then branches on Num1. A power log request ends with three CSV
            // files, for day, month and year, written to m_D2[0], m_D2[1] and m_D2[2].
            if (type == DataSaveType.PowerLog)
            {
                m_ComD2.SendBackupData(Kpcm2ComD2.EDataBackupKind.PowerLog);
            }
            else if (type == DataSaveType.PowerSaveLog)
            {
                // The saving log reply is parsed from fixed ranges of the same data buffer and
                // written to m_D2[3].
                m_ComD2.SendBackupData(Kpcm2ComD2.EDataBackupKind.SavingLog);
            }
            else if (type == DataSaveType.ErrorLog)
            {
                // The error log uses its own request. Its reply arrives as GetErrorLogAll and is
                // written to m_D2[4].
                m_ComD2.SendGetErrorLog();
            }
            return true;
        }
        /// <summary>
        /// The whole stream is read from position 0, whatever its current position is. A short read
        /// or an exception returns false without an error event.
        /// </summary>
        public Boolean ExecUpdateImage()
        {
            if (!CheckConnect())
                return false;

            // Image replacement is D2 only. With M2 selected, false is returned without an error
            // event.
            if (m_SelectUnit == EUnitType.M2)
                return false;

            // Without an image stream there is nothing to send. False is returned and no event is
            // raised.
            if (m_D2.ChangeImageStream == null)
                return false;
            byte[] buf = null;
            try
            {
                // The whole length is read in one Read call into a buffer of that size.
                int size = (int)m_D2.ChangeImageStream.Length;
                buf = new byte [size];
                // Setting Position makes the read start at 0 wherever earlier code left the
                // stream. A stream that cannot seek throws here and ends in the catch with false.
                m_D2.ChangeImageStream.Position = 0;
                if (m_D2.ChangeImageStream.Read(buf, 0, size) != size)
                {
                    buf = null;
                    return false;
                }
            }
            catch (Exception)
            {
                buf = null;
                return false;
             }
            // Completion comes back as the UpdateImage send notice, which sets Progress to 100. A
            // failure of either image command maps to SetImageError.
            m_ComD2.SendUpdateImage(buf);
            return true;
        }
        // 設定取得
        public Boolean ExecGetSetting()
        {
            if (!CheckConnect())
                return false;

            // The reply arrives as ReadSetting for M2 or GetSetting for D2. There it is loaded
            // into the unit's Setting, and a rejected block raises SettingRangeError.
            if (m_SelectUnit == EUnitType.M2)
            {
                m_ComM2.SendReadSetting();
            }
            else
            {
                m_ComD2.SendGetSetting();
            }
            return true;
        }
        // 設定設定
        public Boolean ExecSetSetting()
        {
            if (!CheckConnect())
                return false;

            // GetData turns the current Setting into the block to send. For M2, the WriteSetting
            // send notice sets Progress to 100 and raises DataChange.
            if (m_SelectUnit == EUnitType.M2)
            {
                m_ComM2.SendWriteSetting(m_M2.Setting.GetData());
            }
            else
            {
                m_ComD2.SendSetSetting(m_D2.Setting.GetData());
            }
            return true;
        }
        // データ初期化、設定初期化
        public Boolean ExecInitialize(Boolean bData, Boolean bSetting)
        {
            if (!CheckConnect())
                return false;

            // For M2 the two requests are never in flight together. With both flags set, only the
            // data initialize goes now, and m_bInitNext makes its InitData reply send the settings
            // initialize.
            if (m_SelectUnit == EUnitType.M2)
            {
                if (bData)
                {
                    m_ComM2.SendInitialData();
                    // Assigned only when bData is true. With bData false, an earlier m_bInitNext
                    // that was never consumed stays as it was.
                    m_bInitNext = bSetting;
                }
                else
                {
                    // With both flags false, nothing is sent for either unit but true is returned.
                    if (bSetting)
                        m_ComM2.SendInitialSetting();
                }
            }
            else
            {
                // For D2 the data and settings requests are sent one after the other here, data
                // first, without waiting for a reply in between.
                if (bData)
                     m_ComD2.SendInitialData();
                if (bSetting)
                    m_ComD2.SendInitialSetting();
            }
            return true;
        }
        // デ－タ変更時発生するイベント
        [Category("Notify"), Browsable(true)]
        public event EventHandler DataChange;

        // 通信状態変更時発生するイベント
        [Category("Notify"), Browsable(true)]
        public event ComStatusNotifyEventHandler ComStatusNotify;

        // エラー発生時に発生するイベント
        [Category("Notify"), Browsable(true)]
        public event ErrorNotifyEventHandler ErrorNotify;

        // バイナリ－ファイル書込み
        private Boolean BinaryFileWrite(string filename, byte[] data, string type)
        {
            // ret starts true and only the catch clears it. The early return for a failed
            // directory creation bypasses it.
            Boolean ret = true;
            BinaryWriter writer = null;
            try
            {
                // For a bare file name, Path.GetDirectoryName gives an empty string.
                // Directory.Exists then reports false and CreateDirectory throws, so such a name
                // makes this return false.
                string dir = System.IO.Path.GetDirectoryName(filename);
                if (!System.IO.Directory.Exists(dir))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(dir);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                // FileMode.Create truncates an existing file, so an earlier backup with the same
                // name is replaced from the first byte.
                writer = new BinaryWriter(File.Open(filename, FileMode.Create));
                // The layout is the 4 magic bytes, the type, 8 bytes from GetSizeSum, then the
                // payload. Both header readers expect the payload to start at byte 16.
                writer.Write(System.Text.Encoding.ASCII.GetBytes("KPCM"));
                // The type is written as given, but the readers read back exactly 4 bytes, so only
                // a 4-character ASCII type round-trips.
                writer.Write(System.Text.Encoding.ASCII.GetBytes(type));
                // The readers take the 8 bytes after the type as a UInt32 size and a UInt32
                // checksum of the payload, so whatever GetSizeSum writes must keep that layout for
                // the file to be read back.
                writer.Write(Kpcm2Funcs.GetSizeSum(data));
                // When a write throws after the file was created, the catch returns false and the
                // partly written file stays on disk.
                writer.Write(data);
            }
            catch (Exception)
            {
                ret = false;
            }
            finally
            {
                // Closing the BinaryWriter also closes the file stream it was built on.
                if (writer != null)
                    writer.Close();
            }
            return ret;
        }
        //バイナリ－ファイル読込み
        private byte[] BinaryFileRead_D2_Restore(string filename, string type)
        {

            byte[] buff = null;
            BinaryReader reader = null;
            try 
            {
                // FileMode.Open throws when the file is missing, which lands in the catch below.
                reader = new BinaryReader(File.Open(filename, FileMode.Open));

                string head;
                string hType;
                UInt32 hSize;
                UInt32 hSum;

                head = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4)); // Ｈｅａｄｅｒ（４Ｂｙｔｅ）
                // The type field is read as exactly 4 ASCII bytes. A type string of any other
                // length can never match the comparison below.
                hType = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4));// Ｈｅａｄｅｒ（４Ｂｙｔｅ）
                // BinaryReader reads little-endian, so the size and sum must be stored in that
                // byte order.
                hSize = reader.ReadUInt32();                                      // Ｈｅａｄｅｒ（４Ｂｙｔｅ）
                // A file shorter than 16 bytes throws here or on the size read, because there are
                // not enough bytes left, and it ends in the catch.
                hSum = reader.ReadUInt32();                                       // Ｈｅａｄｅｒ（４Ｂｙｔｅ）
                // The header is four 4-byte fields: magic, type, payload size and checksum. The
                // payload is therefore the file length minus 16. A 100-byte file gives an 84-byte
                // payload, and hSize must then read 84.
                int size = (int)reader.BaseStream.Length - 16;                    // ４ーＨｅａｄｅｒ
                // The payload is everything after the header, read in one call.
                buff = reader.ReadBytes(size);
                // The reader is closed before the checks. The second Close in the finally block
                // then has no further effect.
                reader.Close();

                // The data is accepted only when magic, type, size and checksum all match. A
                // failed check returns null without raising an event, which lets ExecRestore and
                // ComD2_Notify fall back to Kpcm1DataReader quietly.
                if (head == "KPCM" && hType == type && hSize == size && hSum == Kpcm2Funcs.GetSum(buff))
                {
                    // Array.Resize pads a shorter payload with zero bytes and cuts a longer one,
                    // so an accepted data restore buffer is always exactly 85928 bytes.
                    Array.Resize(ref buff, 85928);
                    return buff;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                // An open or read failure raises FileReadError here. ExecRestore and ComD2_Notify
                // still try the other reader afterwards.
                if (ErrorNotify != null)
                    ErrorNotify(this, EErrorNotifyStatus.FileReadError);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            // Reached only after the catch. buff is null unless the failure happened after the
            // payload was read.
            return buff;
        }
        /// <summary>
        /// Reads the raw file with no header check. A failure raises FileReadError and returns
        /// null.
        /// </summary>
        private byte[] BinaryFileRead(string filename)
        {
            byte[] buff = null;
            try 
            {
                BinaryReader reader = new BinaryReader(File.Open(filename, FileMode.Open));
                // The whole file, header included, is returned as is.
                int size = (int)reader.BaseStream.Length;
                buff = reader.ReadBytes(size);
                reader.Close();
            }
            catch (Exception)
            {
                if(ErrorNotify != null)
                    ErrorNotify(this, EErrorNotifyStatus.FileReadError);
            }
            return buff;
        }
        /// <summary>
        /// Uses the same 16-byte header layout as BinaryFileRead_D2_Restore. Here a mismatch raises
        /// FileHeaderError, and an accepted payload keeps the file's length instead of being
        /// resized.
        /// </summary>
        private byte[] BinaryFileRead(string filename, string type)
        {
            byte[] buff = null;
            BinaryReader reader = null;
            try 
            {
                reader = new BinaryReader(File.Open(filename, FileMode.Open));

                string head;
                string hType;
                UInt32 hSize;
                UInt32 hSum;

                head = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4)); // Ｈｅａｄｅｒ（４Ｂｙｔｅ）
                hType = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4));// Ｈｅａｄｅｒ（４Ｂｙｔｅ）
                // A file shorter than 16 bytes runs out of bytes on one of these reads, throws,
                // and is reported as FileReadError rather than as a header error.
                hSize = reader.ReadUInt32();                                      // Ｈｅａｄｅｒ（４Ｂｙｔｅ）
                hSum = reader.ReadUInt32();                                       // Ｈｅａｄｅｒ（４Ｂｙｔｅ）
                // For a 1040-byte file the payload is 1024 bytes, so hSize must read 1024 for the
                // file to be accepted.
                int size = (int)reader.BaseStream.Length - 16;                    // ４ーＨｅａｄｅｒ
                buff = reader.ReadBytes(size);

                // Closed before the checks. The finally block's second Close has no further
                // effect.
                reader.Close();

                // Any header mismatch raises FileHeaderError and returns null. Open or read
                // failures raise FileReadError instead.
                if (head != "KPCM" || hType != type || hSize != size || hSum != Kpcm2Funcs.GetSum(buff))
                {
                    if (ErrorNotify != null)
                        ErrorNotify(this, EErrorNotifyStatus.FileHeaderError);
                    return null;
                }
            }
            catch (Exception)
            {
                if (ErrorNotify != null)
                    ErrorNotify(this, EErrorNotifyStatus.FileReadError);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            // On success buff holds the payload. After a caught exception it is null unless the
            // failure happened after the read.
            return buff;
        }
        /// <summary>
        /// Turns each byte into two upper-case hex ASCII characters and pads the source length up
        /// to a multiple of 4 with '0' characters. For example, {0x1A, 0xFF} rounds up to 4 bytes
        /// and becomes the 8 characters "1AFF0000". Null input gives null.
        /// </summary>
        private byte[] BytesToAscii(byte[] src_datas)
        {
            byte[] dest_datas = null;
            // A null input also covers a failed BinaryFileRead in ExecUpdate, which then returns
            // false without a further event.
            if (src_datas == null)
                return null;
            try
            {
                // n starts as the source length and becomes the rounded length before the buffer
                // is sized.
                int n = src_datas.Length;
                int i = n % 4;
                if (i != 0)
                {
                    // This rounds the length up to the next multiple of 4: 5 becomes 8, and 8
                    // stays 8. The output holds two characters per rounded byte.
                    n = 4 - i + n;
                }
                dest_datas = new byte [n * 2];
                // n is reused as the write position into dest_datas from here on.
                n = 0;
                for (i = 0; i < src_datas.Length; i++)
                {
                    // X2 always gives exactly two upper-case digits, so 0x0A becomes "0A" and buf
                    // always has two bytes.
                    string str = String.Format("{0:X2}", src_datas[i]);
                    byte[] buf = System.Text.Encoding.ASCII.GetBytes(str);
                    dest_datas[n++] = buf[0];
                    dest_datas[n++] = buf[1];
                }
                // The padding is the ASCII character '0', not a zero byte, so the tail still reads
                // as hex text.
                while (n < dest_datas.Length)
                {
                    dest_datas[n++] = (byte)'0';
                }
            }
            catch (Exception)
            {
                // Any failure, such as running out of memory for a very large file, gives null,
                // which ExecUpdate treats as a failed read.
                dest_datas = null;
            }
            return dest_datas;
        }
        //テキストファイル書込み
        private Boolean TextFileWrite(string filename, string data)
        {
            // ret starts true and only the catch clears it. The early return for a failed
            // directory creation bypasses it.
            Boolean ret = true;
            StreamWriter writer = null;
            // The folder is created first so a new save location works. A failure to create it
            // returns false before anything is written.
            string dir = System.IO.Path.GetDirectoryName(filename);
            if (!System.IO.Directory.Exists(dir))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(dir);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            try
            {
                // On .NET Framework, Encoding.Default is the system ANSI code page, so the header
                // text from the resources is written in that code page rather than UTF-8.
                // FileMode.Create replaces an older file of the same name.
                writer = new StreamWriter(File.Open(filename, FileMode.Create), Encoding.Default);
                writer.Write(data);
            }
            catch (Exception)
            {
                ret = false;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
            return ret;
        }
        //COMの受信イベント
        private void ComD2_Notify(Object Sender, EKpcm2ComNotifyType type, int code, object obj)
        {
            // buf is shared by the restore and update chains below, which each assign it before
            // use.
            byte[] buf = null;
            // type tells what happened. For Send and Receive, code holds the command and obj
            // carries the payload, whose type depends on the command.
            switch (type)
            {
                case EKpcm2ComNotifyType.Open:
                    // The opened port name is copied back so SaveXml can store it.
                    m_D2.PortName = m_ComD2.PortName;
                    // Listeners learn of the open through ComStatusNotify only. DataChange is not
                    // raised here.
                    if (ComStatusNotify != null)
                        ComStatusNotify(this, ENotifyComStatus.Open);
                    break;

                case EKpcm2ComNotifyType.Close:
                    // A close carries no error. Close failures arrive as an Error notice with
                    // CloseError instead.
                    if (ComStatusNotify != null)
                        ComStatusNotify(this, ENotifyComStatus.Close);
                    break;

                // Send notices are handled per command. For the three update steps obj is a single
                // boxed reply byte, and every other command here ignores obj.
                case EKpcm2ComNotifyType.Send:
                    switch ((Kpcm2ComD2.ECommand)code)
                    {
                        // RestoreSet maps to RestoreSettingError in the error switch below, so
                        // this notice ends a settings restore. When data restore is also selected,
                        // it is started only now, with the same header check and Kpcm1DataReader
                        // fallback as ExecRestore.
                        case Kpcm2ComD2.ECommand.RestoreSet:
                            // Progress reaches 100 for the settings part even when a data restore
                            // is about to start, so listeners see it jump back down as the data
                            // transfer reports progress.
                            m_Progress = 100;
                            if (DataChange != null)
                                DataChange(this, new EventArgs());
                            if (m_D2.Restores[1].Select) //バックアップデータの復旧
                            {
                                buf = BinaryFileRead_D2_Restore(m_D2.Restores[1].FileName, ResMng.Resource.GetString("MNT_D2_Backup_Item2_Type"));
                                if (buf == null)
                                {
                                    try
                                    {
                                        Kpcm1DataReader kpcm1Data = new Kpcm1DataReader();
                                        buf = kpcm1Data.DataRead(m_D2.Restores[1].FileName, "data");
                                    }
                                    catch (Exception)
                                    {
                                        MessageBox.Show(ResMng.Resource.GetString("MNT_D2_Restore_File_Error"),
                                                        ResMng.Resource.GetString("MNT_D2_Restore_Error_Title"),
                                                        MessageBoxButtons.OK,
                                                        MessageBoxIcon.Error);
                                    }
                                    if (buf == null)
                                    {
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.RestoreHeaderError);
                                        // This break leaves only the command switch. No data
                                        // restore is sent, and the error raised is
                                        // RestoreHeaderError, whereas ExecRestore raises
                                        // FileHeaderError for the same failure.
                                        break;
                                    }
                                }
                                // Reached with a buffer from either reader. The RestoreData send
                                // notice then ends the chain.
                                m_ComD2.SendRestoreData(buf);
                            }
                            break;
                        // A data restore is the last step of a restore, so nothing is chained
                        // after it.
                        case Kpcm2ComD2.ECommand.RestoreData:
                            m_Progress = 100;
                            if (DataChange != null)
                                DataChange(this, new EventArgs());
                            break;
                        case Kpcm2ComD2.ECommand.UpdateOS:
                            // Only a reply byte of 0x30 moves the chain on. The order is OS, then
                            // firmware, then GUI, then SWReset once nothing more is selected. Any
                            // other byte raises OSUpdateError and ends the chain.
                            if ((byte)obj == 0x30)
                            {
                                // Progress is set to 100 for the OS step before the next file is
                                // read, so each step of the chain shows as complete on its own.
                                m_Progress = 100;
                                if (DataChange != null)
                                    DataChange(this, new EventArgs());

                                // The firmware item is tried before the GUI item. When firmware is
                                // selected, the GUI item is reached later from the UpdateFirm
                                // reply, not from here.
                                if (m_D2.Updates[1].Select)
                                {
                                    buf = BinaryFileRead(m_D2.Updates[1].FileName, ResMng.Resource.GetString("MNT_D2_Update_Item2_Type"));
                                    // If this file fails its check, the chain stops here without
                                    // SWReset. BinaryFileRead has already raised FileHeaderError
                                    // or FileReadError.
                                    if (buf != null)
                                        m_ComD2.SendFirmUpdate(buf, false);
                                }
                                else if (m_D2.Updates[2].Select)
                                {
                                    buf = BinaryFileRead(m_D2.Updates[2].FileName, ResMng.Resource.GetString("MNT_D2_Update_Item3_Type"));
                                    if (buf != null)
                                        m_ComD2.SendGuiUpdate(buf, false);
                                }
                                else
                                    m_ComD2.SendSWReset();
                            }
                            else
                            {
                                if (ErrorNotify != null)
                                    ErrorNotify(this, EErrorNotifyStatus.OSUpdateError);
                            }
                            break;
                        case Kpcm2ComD2.ECommand.UpdateFirm:
                            // Same rule as the OS step: 0x30 continues to the GUI item or to
                            // SWReset, and anything else raises FirmUpdateError.
                            if ((byte)obj == 0x30)
                            {
                                // Progress is reported as complete for the firmware step before
                                // the GUI file is read.
                                m_Progress = 100;
                                if (DataChange != null)
                                    DataChange(this, new EventArgs());
                                if (m_D2.Updates[2].Select)
                                {
                                    buf = BinaryFileRead(m_D2.Updates[2].FileName, ResMng.Resource.GetString("MNT_D2_Update_Item3_Type"));
                                    if(buf != null)
                                        m_ComD2.SendGuiUpdate(buf, false);
                                }
                                else
                                    m_ComD2.SendSWReset();
                            }
                            else
                            {
                                if (ErrorNotify != null)
                                    ErrorNotify(this, EErrorNotifyStatus.FirmUpdateError);
                            }
                            break;
                        case Kpcm2ComD2.ECommand.UpdateGui:
                            // GUI is the last step of the chain, so a good reply always ends with
                            // SWReset.
                            if ((byte)obj == 0x30)
                            {
                                m_Progress = 100;
                                if (DataChange != null)
                                    DataChange(this, new EventArgs());
                                // A failure of this reset is reported through the error switch as
                                // SWResetError.
                                m_ComD2.SendSWReset();
                            }
                            else
                            {
                                if (ErrorNotify != null)
                                    ErrorNotify(this, EErrorNotifyStatus.GuiUpdateError);
                            }
                            break;
                        // The image transfer is a single step, so this notice ends ExecUpdateImage
                        // with no further request.
                        case Kpcm2ComD2.ECommand.UpdateImage:
                            m_Progress = 100;
                            if (DataChange != null)
                                DataChange(this, new EventArgs());
                            break;
                    }
                    break;

                // Receive notices carry the reply in obj. Most cases act only while D2 is
                // selected.
                case EKpcm2ComNotifyType.Receive:
                    switch ((Kpcm2ComD2.ECommand)code)
                    {
                        // A version reply is ignored when the other unit is selected.
                        case Kpcm2ComD2.ECommand.GetVersion:
                            // The version string is taken with as, so any other kind of obj stores
                            // null.
                            if (m_SelectUnit == EUnitType.D2)
                            {
                                m_D2.Version = obj as string;
                                if (DataChange != null)   // バージョンはモニターのみ
                                    DataChange(this, new EventArgs());
                            }
                            break;
                        case Kpcm2ComD2.ECommand.GetVersionOs:
                            if (m_SelectUnit == EUnitType.D2)
                            {
                                m_D2.VersionOs = obj as string;
                                if (DataChange != null)   // バージョンはモニターのみ
                                    DataChange(this, new EventArgs());
                            }
                               break;
                        case Kpcm2ComD2.ECommand.GetVersionGui:
                            if (m_SelectUnit == EUnitType.D2)
                            {
                                m_D2.VersionGui = obj as string;
                                if (DataChange != null)   // バージョンはモニターのみ
                                    DataChange(this, new EventArgs());
                            }
                            break;
                        // Only the settings initialize reply is handled here, and it raises
                        // DataChange without touching Progress.
                        case Kpcm2ComD2.ECommand.InitSet:
                            if (DataChange != null)
                                DataChange(this, new EventArgs());
                            break;

                        // The settings backup arrives here and is saved with the header. The
                        // settings restore entry then points at the new file. If data backup is
                        // also selected, its request goes out only now, so ExecBackup starts just
                        // the first item.
                        case Kpcm2ComD2.ECommand.BackupSet:
                            // When M2 has become the selected unit by the time this reply arrives,
                            // the backup is dropped silently and no data request follows.
                            if (m_SelectUnit == EUnitType.D2)
                            {
                                // obj is taken as the raw settings bytes. BinaryFileWrite adds the
                                // header with the settings type so the file can be restored
                                // through the header check.
                                Boolean bRet = BinaryFileWrite(m_D2.Backups[0].FileName, obj as byte[], ResMng.Resource.GetString("MNT_D2_Backup_Item1_Type"));
                                if (!bRet)
                                {
                                    if (ErrorNotify != null)
                                        ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                }
                                else
                                {
                                    m_Progress = 100;
                                    if (DataChange != null)
                                        DataChange(this, new EventArgs());
                                    // Pointing the restore entry at the new backup means a later
                                    // restore uses the file just written unless another file is
                                    // chosen.
                                    m_D2.Restores[0].FileName = m_D2.Backups[0].FileName;
                                    if (m_D2.Backups[1].Select)
                                    {
                                        m_ComD2.SendBackupData(Kpcm2ComD2.EDataBackupKind.Backup);
                                    }
                                }
                            }
                            break;
                        // Num1 tells what the data reply is for. 0 is the backup file, 1 is the
                        // saving log CSV, and 2 is the day, month and year power CSVs. Any other
                        // value writes nothing but still raises DataChange.
                        case Kpcm2ComD2.ECommand.BackupData:
                            if (m_SelectUnit == EUnitType.D2)
                            {
                                // A reply with no payload object is treated as a failed save and
                                // reported as FileWriteError.
                                if (obj == null)
                                {
                                    if (ErrorNotify != null)
                                        ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                }
                                else
                                {
                                    // obj is taken as Kpcm2ComSendData. AllData holds the received
                                    // bytes and Num1 the kind of request they answer.
                                    Kpcm2ComSendData sendData = obj as Kpcm2ComSendData;
                                    object datas = sendData.AllData;
                                    if (datas == null)
                                    {
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                    }
                                    else
                                    {
                                        // The reply holds boxed bytes in an ArrayList, and this
                                        // step converts them to a plain byte[].
                                        byte[] buff = (datas as System.Collections.ArrayList).ToArray(typeof(Byte)) as byte[];
                                        switch (sendData.Num1)
                                        {
                                            case (int)Kpcm2ComD2.EDataBackupKind.Backup://バックアップデータの保存
                                                // The data backup file is written with the data type
                                                // string, the same one ExecRestore checks when the
                                                // file is restored.
                                                Boolean bRet = BinaryFileWrite(m_D2.Backups[1].FileName, buff, ResMng.Resource.GetString("MNT_D2_Backup_Item2_Type"));
                                                if (!bRet)
                                                {
                                                    if (ErrorNotify != null)
                                                        ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                                    // Returning leaves the whole handler. After a write
                                                    // failure, DataChange is not raised and Progress is
                                                    // not set to 100.
                                                    return;
                                                }
                                                else
                                                {
                                                    // The data restore entry now names the new backup
                                                    // file, in the same way as the settings case.
                                                    m_D2.Restores[1].FileName = m_D2.Backups[1].FileName;
                                                    m_Progress = 100;
                                                }
                                                break;
                                            case (int)Kpcm2ComD2.EDataBackupKind.SavingLog://Time of Use Log（ファイルの保存）
                                                {
                                                    // Each GetDataRanges row holds a start offset, a
                                                    // record stride and a record count. With st 0, rb 32
                                                    // and cnt 3, records are parsed at offsets 0, 32 and
                                                    // 64 of buff.
                                                    UInt32 st = Kpcm2ComD2.GetDataRanges[0, 0];
                                                    UInt32 rb = Kpcm2ComD2.GetDataRanges[0, 1];
                                                    UInt32 cnt = Kpcm2ComD2.GetDataRanges[0, 2];
                                                    SavingLogList logs = new SavingLogList();
                                                    // cnt-- > 0 tests before decrementing, so the loop
                                                    // runs exactly cnt times and stops before the
                                                    // unsigned counter would wrap. With cnt 0 no record
                                                    // is read.
                                                    while (cnt-- > 0)
                                                    {
                                                        SavingLog log = new SavingLog(buff, (int)st);
                                                        // Records whose Date is DateTime.MinValue are left
                                                        // out. The rest are sorted before output.
                                                        if (log.Date != DateTime.MinValue)
                                                            logs.Add(log);
                                                        st += rb;
                                                    }
                                                    // Sorting uses the list's own ordering, so the CSV
                                                    // row order does not depend on where records sit in
                                                    // the buffer.
                                                    logs.Sort();
                                                    string text = ResMng.Resource.GetString("USR_DataSaveFile_Saving_Fmt") + "\n";
                                                    // old starts cleared, so the first row is formatted
                                                    // against an empty record.
                                                    SavingLog old = new SavingLog();
                                                    old.Clear();
                                                    for (int n = 0; n < logs.Count; n++)
                                                    {
                                                        // A row whose Occurrences is Int32.MaxValue is not
                                                        // written, but it still becomes old. The next row is
                                                        // then formatted against it.
                                                        if (logs[n].Occurrences != Int32.MaxValue)
                                                        {
                                                            // ToCsvString also receives the previous record. A
                                                            // null result leaves this row out of the file.
                                                            string str = logs[n].ToCsvString(old);
                                                            if (str != null)
                                                                text += str + "\n";
                                                        }
                                                        old = logs[n];
                                                    }
                                                    // The saving log CSV from the data backup goes to
                                                    // the m_D2[3] entry.
                                                    if (!TextFileWrite(m_D2[3].FileName, text))
                                                    {
                                                        if (ErrorNotify != null)
                                                            ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                                        return;
                                                    }
                                                    // Reached only after a successful write, so Progress
                                                    // stays unchanged when the file could not be saved.
                                                    m_Progress = 100;
                                                }
                                                break;
                                            case (int)Kpcm2ComD2.EDataBackupKind.PowerLog://積算データ（ファイルの保存）
                                                {
                                                    UInt32 st = 0;
                                                    UInt32 rb = 0;
                                                    UInt32 cnt = 0;
                                                    st = Kpcm2ComD2.GetDataRanges[1, 0];
                                                    rb = Kpcm2ComD2.GetDataRanges[1, 1];
                                                    cnt = Kpcm2ComD2.GetDataRanges[1, 2];
                                                    PowerLogList logs = new PowerLogList();
                                                    while (cnt-- > 0)
                                                    {
                                                        // Day records are read from range row 1. Month and
                                                        // year records come later from rows 2 and 3 of the
                                                        // same buffer, each parsed with its own type.
                                                        PowerLog log = new PowerLog(PowerLog.EPowerLogType.Day, buff, (int)st);
                                                        if (log.Date != DateTime.MinValue)
                                                            logs.Add(log);
                                                        st += rb;
                                                    }
                                                    logs.Sort();
                                                    string text = ResMng.Resource.GetString("USR_DataSaveFile_PwrDay_Fmt") + "\n";
                                                    // As with the saving log, old starts cleared so the
                                                    // first day row is formatted against an empty
                                                    // record.
                                                    PowerLog old = new PowerLog();
                                                    old.Clear();
                                                    for (int n = 0; n < logs.Count; n++)
                                                    {
                                                        // A day row is skipped only when all four values are
                                                        // Int32.MaxValue. Skipped rows still become old for
                                                        // the next row.
                                                        if(logs[n].Generation != Int32.MaxValue || logs[n][0] != Int32.MaxValue || logs[n].Sold != Int32.MaxValue || logs[n].Bought != Int32.MaxValue)
                                                        {
                                                            string str = logs[n].ToCsvString(PowerLog.EPowerLogType.Day, old);
                                                            if (str != null)
                                                                text += str + "\n";
                                                        }
                                                        old = logs[n];

                                                    }
                                                    // The day CSV goes to m_D2[0], month to m_D2[1],
                                                    // year to m_D2[2], the saving log to m_D2[3] and the
                                                    // error log to m_D2[4].
                                                    if (!TextFileWrite(m_D2[0].FileName, text))
                                                    {
                                                        if (ErrorNotify != null)
                                                            ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                                        return;
                                                    }
                                                    // Month and year records come from the same buff,
                                                    // using range rows 2 and 3, and are formatted
                                                    // without a previous record. The three files are
                                                    // written in turn. A failure stops before the later
                                                    // files, and the earlier ones stay on disk.
                                                    st = Kpcm2ComD2.GetDataRanges[2, 0];
                                                    rb = Kpcm2ComD2.GetDataRanges[2, 1];
                                                    cnt = Kpcm2ComD2.GetDataRanges[2, 2];
                                                    PowerLogList monthLogs = new PowerLogList();
                                                    while (cnt-- > 0)
                                                    {
                                                        PowerLog log = new PowerLog(PowerLog.EPowerLogType.Month, buff, (int)st);
                                                        if (log.Date != DateTime.MinValue)
                                                            monthLogs.Add(log);
                                                        st += rb;
                                                    }
                                                    monthLogs.Sort();
                                                    text = ResMng.Resource.GetString("USR_DataSaveFile_PwrMonth_Fmt") + "\n";
                                                    for (int n = 0; n < monthLogs.Count; n++)
                                                    {
                                                        // Month rows have no Int32.MaxValue filter. Every
                                                        // record with a valid date is written.
                                                        text += monthLogs[n].ToCsvString(PowerLog.EPowerLogType.Month) + "\n";
                                                    }
                                                    if (!TextFileWrite(m_D2[1].FileName, text))
                                                    {
                                                        if (ErrorNotify != null)
                                                            ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                                        return;
                                                    }
                                                    st = Kpcm2ComD2.GetDataRanges[3, 0];
                                                    rb = Kpcm2ComD2.GetDataRanges[3, 1];
                                                    cnt = Kpcm2ComD2.GetDataRanges[3, 2];
                                                    PowerLogList yearLogs = new PowerLogList();
                                                    while (cnt-- > 0)
                                                    {
                                                        PowerLog log = new PowerLog(PowerLog.EPowerLogType.Year, buff, (int)st);
                                                        if (log.Date != DateTime.MinValue)
                                                            yearLogs.Add(log);
                                                        st += rb;
                                                    }
                                                    yearLogs.Sort();
                                                    text = ResMng.Resource.GetString("USR_DataSaveFile_PwrYear_Fmt") + "\n";
                                                    for (int n = 0; n < yearLogs.Count; n++)
                                                    {
                                                        // Year rows follow the same rule as month rows:
                                                        // every record with a valid date is written.
                                                        text += yearLogs[n].ToCsvString(PowerLog.EPowerLogType.Year) + "\n";
                                                    }
                                                    if (!TextFileWrite(m_D2[2].FileName, text))
                                                    {
                                                        if (ErrorNotify != null)
                                                            ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                                        return;
                                                    }
                                                    // Progress reaches 100 only after all three power
                                                    // files are written.
                                                    m_Progress = 100;
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                        // Reached for every Num1 unless a write failed and
                                        // returned earlier. For a Num1 with no case, Progress is
                                        // left as it was.
                                        if (DataChange != null)
                                            DataChange(this, new EventArgs());
                                    }
                                }
                            }
                            break;

                        // This reply already holds parsed records, so no buffer ranges are used.
                        case Kpcm2ComD2.ECommand.GetPowerLogAll:
                            if (m_SelectUnit == EUnitType.D2)
                            {
                                // obj is used as a PowerLogList and written with the month header
                                // to m_D2[0].
                                PowerLogList logs = obj as PowerLogList;
                                logs.Sort();
                                string text = ResMng.Resource.GetString("USR_DataSaveFile_PwrMonth_Fmt") + "\n";
                                for (int n = 0; n < logs.Count; n++)
                                {
                                    text += logs[n].ToCsvString() + "\n";
                                }
                                // GetPowerLogAll output goes to m_D2[0], the same entry that the
                                // day CSV of the data backup uses.
                                if (!TextFileWrite(m_D2[0].FileName, text))
                                {
                                    if (ErrorNotify != null)
                                        ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                }
                                else
                                {
                                    m_Progress = 100;
                                    if (DataChange != null)
                                        DataChange(this, new EventArgs());
                                }
                            }
                            break;

                        case Kpcm2ComD2.ECommand.GetErrorLogAll:
                            if (m_SelectUnit == EUnitType.D2)
                            {
                                // Error log rows are written in the order received. Unlike the
                                // other lists, they are not sorted here.
                                ErrorLogList logs = obj as ErrorLogList;
                                string text = ResMng.Resource.GetString("USR_DataSaveFile_Error_Fmt") + "\n";
                                for (int n = 0; n < logs.Count; n++)
                                {
                                    text += logs[n].ToCsvString() + "\n";
                                }
                                // The error log CSV goes to the m_D2[4] entry, as described for
                                // the data backup outputs.
                                if (!TextFileWrite(m_D2[4].FileName, text))
                                {
                                    if (ErrorNotify != null)
                                        ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                }
                                else
                                {
                                    m_Progress = 100;
                                    if (DataChange != null)
                                        DataChange(this, new EventArgs());
                                }
                            }
                            break;

                        case Kpcm2ComD2.ECommand.GetSavingLogAll:
                            if (m_SelectUnit == EUnitType.D2)
                            {
                                // The saving log list arrives already parsed and is sorted before
                                // formatting.
                                SavingLogList logs = obj as SavingLogList;
                                logs.Sort();
                                string text = ResMng.Resource.GetString("USR_DataSaveFile_Saving_Fmt") + "\n";
                                for (int n = 0; n < logs.Count; n++)
                                {
                                    text += logs[n].ToCsvString() + "\n";
                                }
                                // This list is written to m_D2[0], not to the m_D2[3] entry that
                                // the saving log from the data backup uses.
                                if (!TextFileWrite(m_D2[0].FileName, text))
                                {
                                    if (ErrorNotify != null)
                                        ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                }
                                else
                                {
                                    m_Progress = 100;
                                    if (DataChange != null)
                                        DataChange(this, new EventArgs());
                                }
                            }
                            break;

                        case Kpcm2ComD2.ECommand.GetSetting:
                            if (m_SelectUnit == EUnitType.D2)
                            {
                                // When SetData rejects the received block, SettingRangeError is
                                // raised instead of DataChange.
                                if (m_D2.Setting.SetData(obj as byte[]) == true)
                                {
                                    if (DataChange != null)
                                        DataChange(this, new EventArgs());
                                }
                                else
                                {
                                    if (ErrorNotify != null)
                                        ErrorNotify(this, EErrorNotifyStatus.SettingRangeError);
                                }
                            }
                            break;
                        case Kpcm2ComD2.ECommand.GetData:
                            if (m_SelectUnit == EUnitType.D2)
                            {
                                // obj is taken as Kpcm2ComSendData. Num1 names the log type and
                                // AllData holds the parsed list.
                                Kpcm2ComSendData sendData = obj as Kpcm2ComSendData;
                                string text = "";
                                // Num1 0 is the saving log, and 1 to 3 are the day, month and year
                                // power logs. Any other value leaves text empty, and an empty file
                                // is still written to m_D2[0].
                                switch (sendData.Num1)
                                {
                                    case (int)Kpcm2ComD2.EGetDataType.SavingLog:
                                        {
                                            // For the saving log, AllData is taken as a
                                            // SavingLogList and formatted without a previous
                                            // record.
                                            SavingLogList logs = sendData.AllData as SavingLogList;
                                            logs.Sort();
                                            text = ResMng.Resource.GetString("USR_DataSaveFile_Saving_Fmt") + "\n";
                                            for (int n = 0; n < logs.Count; n++)
                                            {
                                                text += logs[n].ToCsvString() + "\n";
                                            }
                                        }
                                        break;
                                    case (int)Kpcm2ComD2.EGetDataType.PowerLogDay:
                                    case (int)Kpcm2ComD2.EGetDataType.PowerLogMonth:
                                    case (int)Kpcm2ComD2.EGetDataType.PowerLogYear:
                                        {
                                            string[] fmt = { "USR_DataSaveFile_PwrDay_Fmt", "USR_DataSaveFile_PwrMonth_Fmt", "USR_DataSaveFile_PwrYear_Fmt" };
                                            PowerLogList logs = sendData.AllData as PowerLogList;
                                            logs.Sort();
                                            // The same Num1 - 1 index picks the header and the
                                            // EPowerLogType. fmt is ordered Day, Month, Year, so
                                            // the cast must follow that order.
                                            text = ResMng.Resource.GetString(fmt[sendData.Num1 - 1]) + "\n";
                                            for (int n = 0; n < logs.Count; n++)
                                            {
                                                // For example, Num1 2 picks fmt[1], the month
                                                // header, and casts 1 to the month type, so both
                                                // header and rows use the month format.
                                                text += logs[n].ToCsvString((PowerLog.EPowerLogType)(sendData.Num1 - 1)) + "\n";
                                            }
                                        }
                                        break;
                                }
                                // The file is written for every Num1, so a value with no case
                                // still replaces m_D2[0] with an empty file.
                                if (!TextFileWrite(m_D2[0].FileName, text))
                                {
                                    if (ErrorNotify != null)
                                        ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                }
                                else
                                {
                                    m_Progress = 100;
                                    if (DataChange != null)
                                        DataChange(this, new EventArgs());
                                }
                            }
                            break;
                    }
                    break;

                // code carries the progress value from the serial layer.
                case EKpcm2ComNotifyType.Progress:
                    // No clamping is done. Listeners see whatever value the wrapper reports until
                    // a handler sets 100.
                    m_Progress = code;
                    if (DataChange != null)
                    {
                        DataChange(this, new EventArgs());
                    }
                    break;

                // For Error notices, code holds the error kind and obj, when present, the failed
                // request.
                case EKpcm2ComNotifyType.Error:                     // エラー
                    switch (code)
                    {
                        // Open and close failures are reported as connection status, not through
                        // ErrorNotify.
                        case (int)EKpcm2ComErrorCode.OpenError:
                            if (ComStatusNotify != null)
                                ComStatusNotify(this, ENotifyComStatus.OpenError);
                            break;
                        case (int)EKpcm2ComErrorCode.CloseError:
                            if (ComStatusNotify != null)
                                ComStatusNotify(this, ENotifyComStatus.CloseError);
                            break;
                        case (int)EKpcm2ComErrorCode.SendError:
                        case (int)EKpcm2ComErrorCode.ReceiveError:
                            // Without a failed request object there is no command to map, so only
                            // the general Error is raised.
                            if (obj == null)
                            {
                                if (ErrorNotify != null)
                                    ErrorNotify(this, EErrorNotifyStatus.Error);
                            }
                            else
                            {
                                // The D2 layer passes the failed Kpcm2ComSendData in obj and the
                                // command is taken from it. The M2 layer passes the command
                                // itself.
                                switch ((Kpcm2ComD2.ECommand)((Kpcm2ComSendData)obj).Command)
                                {
                                    case Kpcm2ComD2.ECommand.GetVersion:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.GetVersionError);
                                        break;
                                    case Kpcm2ComD2.ECommand.SWReset:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.SWResetError);
                                        break;
                                    case Kpcm2ComD2.ECommand.InitSet:
                                    case Kpcm2ComD2.ECommand.InitData:
                                            if (ErrorNotify != null)
                                                ErrorNotify(this, EErrorNotifyStatus.InitializeError);
                                        break;
                                    case Kpcm2ComD2.ECommand.BackupSet:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.BackupSettingError);
                                        break;
                                    case Kpcm2ComD2.ECommand.RestoreSet:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.RestoreSettingError);
                                        break;
                                    case Kpcm2ComD2.ECommand.BackupData:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.BackupDataError);
                                        break;
                                    case Kpcm2ComD2.ECommand.RestoreData:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.RestoreDataError);
                                        break;
                                    // The start step and the data step of each update map to the
                                    // same error, so listeners see one error kind per update part.
                                    case Kpcm2ComD2.ECommand.UpdateStartOS:
                                    case Kpcm2ComD2.ECommand.UpdateOS:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.OSUpdateError);
                                        break;
                                    case Kpcm2ComD2.ECommand.UpdateStartFirm:
                                    case Kpcm2ComD2.ECommand.UpdateFirm:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.FirmUpdateError);
                                        break;
                                    case Kpcm2ComD2.ECommand.UpdateStartGui:
                                    case Kpcm2ComD2.ECommand.UpdateGui:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.GuiUpdateError);
                                        break;
                                    case Kpcm2ComD2.ECommand.UpdateMode:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.UpdateModeError);
                                        break;
                                    // All three log requests and GetData share DataSaveError, so
                                    // listeners cannot tell which log failed from the status
                                    // alone.
                                    case Kpcm2ComD2.ECommand.GetPowerLogAll:
                                    case Kpcm2ComD2.ECommand.GetErrorLogAll:
                                    case Kpcm2ComD2.ECommand.GetSavingLogAll:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.DataSaveError);
                                        break;
                                    case Kpcm2ComD2.ECommand.UpdateStartImage:
                                    case Kpcm2ComD2.ECommand.UpdateImage:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.SetImageError);
                                        break;
                                    case Kpcm2ComD2.ECommand.GetSetting:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.GetSettingError);
                                        break;
                                    case Kpcm2ComD2.ECommand.SetSetting:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.SetSettingError);
                                        break;
                                    case Kpcm2ComD2.ECommand.GetData:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.DataSaveError);
                                        break;
                                }
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
        //COMの受信イベント
        private void ComM2_Notify(Object Sender, EKpcm2ComNotifyType type, int code, object obj)
        {
            // Same structure as ComD2_Notify, but commands are cast to the M2 command enumeration.
            switch (type)
            {
                case EKpcm2ComNotifyType.Open:
                    // The opened port name is copied back so SaveXml stores it for M2.
                    m_M2.PortName = m_ComM2.PortName;
                    // When code is 1, listeners get OpenLoder instead of Open. Any other code
                    // reports an ordinary open.
                    if (code == 1)  // loader起動
                    {
                        if (ComStatusNotify != null)
                            ComStatusNotify(this, ENotifyComStatus.OpenLoder);
                    }
                    else
                    {
                        if(ComStatusNotify != null)
                            ComStatusNotify(this, ENotifyComStatus.Open);
                    }
                    break;

                case EKpcm2ComNotifyType.Close:
                    // A close carries no error. Close failures arrive as an Error notice with
                    // CloseError.
                    if (ComStatusNotify != null)
                        ComStatusNotify(this, ENotifyComStatus.Close);
                    break;

                case EKpcm2ComNotifyType.Send:
                    switch ((Kpcm2ComM2.ECommand)code)
                    {
                        case Kpcm2ComM2.ECommand.RestoreSet:
                            // Progress reaches 100 for the settings part even when a data restore
                            // is about to follow.
                            m_Progress = 100;
                            if (DataChange != null)
                                DataChange(this, new EventArgs());
                            // The M2 data restore is chained after the settings restore reports
                            // sent, and its file goes through the header check.
                            if (m_M2.Restores[1].Select)
                            {
                                // Unlike the D2 chain, M2 files have no second reader. A file that
                                // fails the header check ends the restore.
                                byte[] buf = BinaryFileRead(m_M2.Restores[1].FileName, ResMng.Resource.GetString("MNT_M2_Backup_Item2_Type"));
                                // BinaryFileRead has raised the file error when the header is bad.
                                if (buf != null)
                                    m_ComM2.SendRestoreData(buf);
                            }
                            break;
                        // The data restore ends the M2 restore chain.
                        case Kpcm2ComM2.ECommand.RestoreData:
                            m_Progress = 100;
                            if (DataChange != null)
                                DataChange(this, new EventArgs());
                            break;
                        // WriteSetting is the only settings command with a Send case here. It
                        // marks the end of ExecSetSetting for M2.
                        case Kpcm2ComM2.ECommand.WriteSetting:
                            m_Progress = 100;
                            if (DataChange != null)
                                DataChange(this, new EventArgs());
                            break;
                        // M2 firmware is a single step, so its send notice ends the update and no
                        // reset is sent from here.
                        case Kpcm2ComM2.ECommand.UpdateFirm:
                            m_Progress = 100;
                            if (DataChange != null)
                                DataChange(this, new EventArgs());
                            break;
                    }
                    break;

                case EKpcm2ComNotifyType.Receive:
                    switch ((Kpcm2ComM2.ECommand)code)
                    {
                        // As for D2, a version reply is ignored while the other unit is selected.
                        case Kpcm2ComM2.ECommand.GetVersion:
                            if (m_SelectUnit == EUnitType.M2)
                            {
                                m_M2.Version = obj as string;
                                if (DataChange != null)   // バージョンはモニターのみ
                                    DataChange(this, new EventArgs());
                            }
                            break;
                        // The M2 settings backup is saved first. The data backup request follows
                        // only after a successful write, in the same way as D2.
                        case Kpcm2ComM2.ECommand.BackupSet:
                            if (m_SelectUnit == EUnitType.M2)
                            {
                                // obj is taken as the raw settings bytes and saved with the M2
                                // settings type, which ExecRestore checks later.
                                Boolean bRet = BinaryFileWrite(m_M2.Backups[0].FileName, obj as byte[], ResMng.Resource.GetString("MNT_M2_Backup_Item1_Type"));
                                if (!bRet)
                                {
                                    if (ErrorNotify != null)
                                        ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                }
                                else
                                {
                                    m_Progress = 100;
                                    if (DataChange != null)
                                        DataChange(this, new EventArgs());
                                    // The restore entry is pointed at the new backup, as in the D2
                                    // case.
                                    m_M2.Restores[0].FileName = m_M2.Backups[0].FileName;
                                    if (m_M2.Backups[1].Select)
                                    {
                                        // No kind argument is given for the M2 data backup, unlike
                                        // D2.
                                        m_ComM2.SendBackupData();
                                    }
                                }
                            }
                            break;
                        // The data backup ends the M2 backup chain. Its file gets the header with
                        // the M2 data type.
                        case Kpcm2ComM2.ECommand.BackupData:
                            if (m_SelectUnit == EUnitType.M2)
                            {
                                Boolean bRet = BinaryFileWrite(m_M2.Backups[1].FileName, obj as byte[], ResMng.Resource.GetString("MNT_M2_Backup_Item2_Type"));
                                if (!bRet)
                                {
                                    if (ErrorNotify != null)
                                        ErrorNotify(this, EErrorNotifyStatus.FileWriteError);
                                }
                                else
                                {
                                    m_Progress = 100;
                                    if (DataChange != null)
                                        DataChange(this, new EventArgs());
                                    // The data restore entry now names the new backup file.
                                    m_M2.Restores[1].FileName = m_M2.Backups[1].FileName;
                                }
                            }
                            break;

                        case Kpcm2ComM2.ECommand.ReadSetting:
                            if (m_SelectUnit == EUnitType.M2)
                            {
                                // A rejected block raises SettingRangeError, as for D2. Any
                                // Setting values that SetData changed before rejecting it are not
                                // restored here.
                                if (m_M2.Setting.SetData(obj as byte[]) == true)
                                {
                                    if (DataChange != null)
                                        DataChange(this, new EventArgs());
                                }
                                else
                                {
                                    if (ErrorNotify != null)
                                        ErrorNotify(this, EErrorNotifyStatus.SettingRangeError);
                                }
                            }
                            break;
                        // m_bInitNext is set by ExecInitialize when M2 data and settings are both
                        // requested: the settings initialize follows the data one, once.
                        case Kpcm2ComM2.ECommand.InitData:
                            if (m_bInitNext)
                            {
                                // The flag is cleared before the settings request goes out, so a
                                // later data-only initialize does not chain again.
                                m_bInitNext = false;
                                m_ComM2.SendInitialSetting();
                            }
                            else
                            {
                                // Listeners hear of a data initialize only when no settings
                                // initialize is chained. Otherwise the InitSet reply raises
                                // DataChange.
                                if (DataChange != null)
                                    DataChange(this, new EventArgs());
                            }
                            break;
                        case Kpcm2ComM2.ECommand.InitSet:
                            // The InitSet reply ends either a settings-only initialize or the
                            // chained one.
                            if (DataChange != null)
                                DataChange(this, new EventArgs());
                            break;
                    }
                    break;

                case EKpcm2ComNotifyType.Progress:
                    // M2 progress is passed through unchanged, as for D2.
                    m_Progress = code;
                    if (DataChange != null)
                        DataChange(this, new EventArgs());
                    break;

                // For M2, obj in a send or receive error is the boxed command. Commands with no
                // case raise nothing.
                case EKpcm2ComNotifyType.Error:                     // エラー
                    switch (code)
                    {
                        case (int)EKpcm2ComErrorCode.OpenError:
                            if (ComStatusNotify != null)
                                ComStatusNotify(this, ENotifyComStatus.OpenError);
                            break;
                        case (int)EKpcm2ComErrorCode.CloseError:
                            if (ComStatusNotify != null)
                                ComStatusNotify(this, ENotifyComStatus.CloseError);
                            break;
                        case (int)EKpcm2ComErrorCode.SendError:
                        case (int)EKpcm2ComErrorCode.ReceiveError:
                            if (obj == null)
                            {
                                if (ErrorNotify != null)
                                    ErrorNotify(this, EErrorNotifyStatus.Error);
                            }
                            else
                            {
                                // For M2, obj is the boxed ECommand, not a send-data object.
                                switch ((Kpcm2ComM2.ECommand)obj)
                                {
                                    // A failed state request during open is reported as
                                    // ConnectError.
                                    case Kpcm2ComM2.ECommand.OpenGetState:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.ConnectError);
                                        break;
                                    case Kpcm2ComM2.ECommand.SwReset:
                                        // A reset failure has no status of its own and is reported
                                        // as the general Error.
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.Error);
                                        break;
                                    case Kpcm2ComM2.ECommand.GetVersion:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.GetVersionError);
                                        break;
                                    case Kpcm2ComM2.ECommand.BackupSet:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.BackupSettingError);
                                        break;
                                    case Kpcm2ComM2.ECommand.RestoreSet:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.RestoreSettingError);
                                        break;
                                    case Kpcm2ComM2.ECommand.BackupData:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.BackupDataError);
                                        break;
                                    case Kpcm2ComM2.ECommand.RestoreData:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.RestoreDataError);
                                        break;
                                    case Kpcm2ComM2.ECommand.ReadSetting:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.GetSettingError);
                                        break;
                                    case Kpcm2ComM2.ECommand.WriteSetting:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.SetSettingError);
                                        break;
                                    case Kpcm2ComM2.ECommand.UpdateFirm:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.FirmUpdateError);
                                        break;
                                    // Both initialize commands share InitializeError, whether they
                                    // were sent directly or chained through m_bInitNext.
                                    case Kpcm2ComM2.ECommand.InitData:
                                    case Kpcm2ComM2.ECommand.InitSet:
                                        if (ErrorNotify != null)
                                            ErrorNotify(this, EErrorNotifyStatus.InitializeError);
                                        break;
                                }
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            // Dispose(true) runs the overridable hook. Its body here is empty, so the wrappers and
            // their Notify subscriptions are left as they are.
            this.Dispose(true);
            // Tells the runtime not to run a finalizer for this object. That matters only for a
            // subclass that declares one.
            GC.SuppressFinalize(this);
        }
    }
}
