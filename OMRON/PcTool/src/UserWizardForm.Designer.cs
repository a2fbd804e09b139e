#region using

using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace OMRON
{
    /// <summary>ウィザード型ユーザーフォーム(Designer)</summary>
    public partial class UserWizardForm : ExCtrls.WizardForm
    {
        private Button btnNext;
        private Button btnPrev;
        private PictureBox pbConnect;
        private PictureBox pbUnit;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private Kpcm2Data m_Kpcm2Data;

        private MessageDlg m_MsgDlg;

        /// <summary>Initializes a new instance of the <see cref="UserWizardForm"/> class.</summary>
        public UserWizardForm() {
            try {
                // Display Containerのdesignerがdesignでも、constructorで作った物は見えない。
                InitializeComponent();

                m_Kpcm2Data = new Kpcm2Data(EMode.User);
                m_Kpcm2Data.DataChange += Kpcm2_DataChange;
                m_Kpcm2Data.ComStatusNotify += Kpcm2_ComStatusNotify;
                m_Kpcm2Data.ErrorNotify += Kpcm2_ErrorNotify;

                this.Data = m_Kpcm2Data;

                m_Kpcm2Data.LoadXml();

                this.FormTitle = ResMng.Resource.GetString("USR_Title");
                this.Pages.Add(new MainMenuPage(EMode.User));
                this.Pages.Add(new PeriodSavePage());
                this.Pages.Add(new SettingPage());
                this.Pages.Add(new FileSelectPage());
                this.Pages.Add(new ProgressExPage());
                this.Pages.Add(new ConfirmPage());
                this.Pages.Add(new ConnectPage());
                this.Pages.Add(new BackImagePage());
                this.Pages.Add(new PreviewPage());

                AppDomain.CurrentDomain.UnhandledException += UnHandleException_Catch;

                // 比較ダイアログがバックボタン遷移時に残らないようnullにしておく
                m_MsgDlg = null;
            } catch {
                base.Dispose(true);
                throw;
            }
            return;
        }

        private void DisposeResources() {


            this.m_Kpcm2Data.SaveXml();

            if (this.components != null) {
                this.components.Dispose();
            }

            return;
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                try {
                    DisposeResources();
                } finally {
                    base.Dispose(true);
                }
            } else {
                base.Dispose(false);
            }
        }

        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UserWizardForm));
            this.btnNext = new Button();
            this.btnPrev = new Button();
            this.pbConnect = new PictureBox();
            this.pbUnit = new PictureBox();
            this.pnlButtom.SuspendLayout();
            ((ISupportInitialize)(this.pbConnect)).BeginInit();
            ((ISupportInitialize)(this.pbUnit)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlButtom
            // 
            this.pnlButtom.Controls.Add(this.pbUnit);
            this.pnlButtom.Controls.SetChildIndex(this.pbUnit, 0);
            // 
            // btnNext
            // 
            this.btnNext.Location = new Point(514, 12);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(100, 35);
            this.btnNext.TabIndex = 1;
            this.btnNext.Text = "終了";
            this.btnNext.UseVisualStyleBackColor = true;
            // 
            // btnPrev
            // 
            this.btnPrev.Location = new Point(384, 12);
            this.btnPrev.Name = "btnPrev";
            this.btnPrev.Size = new Size(100, 35);
            this.btnPrev.TabIndex = 0;
            this.btnPrev.Text = "接続";
            this.btnPrev.UseVisualStyleBackColor = true;
            // 
            // pbConnect
            // 
            this.pbConnect.Location = new Point(25, 12);
            this.pbConnect.Name = "pbConnect";
            this.pbConnect.Size = new Size(128, 35);
            this.pbConnect.TabIndex = 1;
            this.pbConnect.TabStop = false;
            // 
            // pbUnit
            // 
            this.pbUnit.Location = new Point(12, 12);
            this.pbUnit.Name = "pbUnit";
            this.pbUnit.Size = new Size(160, 36);
            this.pbUnit.TabIndex = 2;
            this.pbUnit.TabStop = false;
            // 
            // UserWizardForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(632, 446);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "UserWizardForm";
            this.Shown += this.UserWizardForm_Shown;
            this.FormClosing += this.UserWizardForm_FormClosing;
            this.pnlButtom.ResumeLayout(false);
            ((ISupportInitialize)(this.pbConnect)).EndInit();
            ((ISupportInitialize)(this.pbUnit)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        ///  ComponentNotifyによるcallback
        /// </summary>
        /// <param name="command"><c>ENotifyCommand</c></param>
        protected override void OnNotifyCommand(object command) {
            if (command.GetType() == typeof(ENotifyCommand)) {
                switch ((ENotifyCommand)command) {
                    case ENotifyCommand.ConnectStart:
                        m_MsgDlg = new MessageDlg();
                        m_MsgDlg.ShowMessage(this.FindForm(), ResMng.Resource.GetString("MSG_Connecting"));
                        break;
                    case ENotifyCommand.ConnectUnit:
                    case ENotifyCommand.DisconnectUnit:
                        SetConnectUnit();                        //接続状態によってボタンの表示を変更する
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>初期表示時に表示すべきページ番号を返します。</summary>
        protected override int InitialDispNo {
            get { return (int)EDispNo.UserMenu; }
        }

        #region "コントロールイベント"

        /// <summary>Shownイベントハンドラです。</summary>
        /// <param name="sender"><c>System.Object</c></param>
        /// <param name="e"><c>System.EventArgs</c></param>
        private void UserWizardForm_Shown(object sender, EventArgs e) {
            if (m_Kpcm2Data.Mode == EMode.User) {
                // 接続確認1
                m_Kpcm2Data.SelectUnit = EUnitType.D2;
                if (m_Kpcm2Data.ComD2.DeviceCheck(m_Kpcm2Data.D2.PortName)) {
                    m_Kpcm2Data.ComD2.PortName = m_Kpcm2Data.D2.PortName;
                    m_Kpcm2Data.SelectUnit = EUnitType.D2;
                    OnNotifyCommand(ENotifyCommand.ConnectStart);
                    this.FindForm().Enabled = false;
                    m_Kpcm2Data.ComD2.Open();
                }
                SetConnectUnit();
                SetPrevBtnText();
            }

            return;
        }

        #endregion

        /// <summary>表示中のページの表示を更新します。</summary>
        private void UpdateDisplay() {
            for (int i = 0; i < this.Pages.Count; i++) {
                if (this.Pages[i].Visible) {
                    this.Pages[i].UpdateDisplay();
                }
            }
        }

        #region "Kpcm2Dataハンドラ"

        /// <summary>Kpcm2Data DataChangeイベントハンドラです。</summary>
        /// <param name="sender"><c>System.Object</c></param>
        /// <param name="e"><c>System.EventArgs</c></param>
        private void Kpcm2_DataChange(object sender, EventArgs e) {
            UpdateDisplay();
        }

        /// <summary>Kpcm2Data ComStatusNotifyイベントハンドラです。</summary>
        /// <param name="sender"><c>System.Object</c></param>
        /// <param name="status"><c>ENotifyComStatus</c></param>
        private void Kpcm2_ComStatusNotify(object sender, ENotifyComStatus status) {
            switch (status) {
                case ENotifyComStatus.Open:
                    // 接続できたので状態遷移
                    this.FindForm().Enabled = true;
                    ResMng.ShowMsg(EMsgType.Info, ResMng.Resource.GetString("MSG_Connected"));
                    SetConnectUnit();
                    ChangeDisplay((int)EDispNo.UserMenu);
                    if (m_MsgDlg != null && m_MsgDlg.Visible) {
                        // 表示中のダイアログは閉じる
                        m_MsgDlg.Close();
                        m_MsgDlg = null;
                    }
                    break;
                case ENotifyComStatus.Close:
                    // 切断通知には対応しない（再度の接続はユーザのタイミングで行う、とする）
                    this.FindForm().Enabled = true;
                    ResMng.ShowMsg(EMsgType.Info, ResMng.Resource.GetString("MSG_Disconnected"));
                    SetPrevBtnText();
                    SetConnectUnit();
                    UpdateDisplay();
                    break;
                case ENotifyComStatus.OpenError:
                    // 接続に失敗したので、エラーメッセージを表示。
                    this.FindForm().Enabled = true;
                    ShowConnectErrorMsg();
                    ChangeDisplay((int)EDispNo.UserMenu);
                    if (m_MsgDlg != null && m_MsgDlg.Visible) {
                        // 表示中のダイアログは閉じる
                        m_MsgDlg.Close();
                    }
                    break;
            }
        }

        /// <summary>Kpcm2Data ErrorNotifyイベントハンドラです。</summary>
        /// <param name="sender"><c>System.Object</c></param>
        /// <param name="status"><c>EErrorNotifyStatus</c></param>
        private void Kpcm2_ErrorNotify(object sender, EErrorNotifyStatus status) {
            switch (status) {
                case EErrorNotifyStatus.FileReadError:  // ファイル読み込み失敗発生
                    ResMng.ShowMsg(EMsgType.Error, ResMng.Resource.GetString("MSG_File_Read_Error"));
                    break;
                case EErrorNotifyStatus.FileHeaderError:    // ファイルヘッダ読み込み失敗発生
                    ResMng.ShowMsg(EMsgType.Error, ResMng.Resource.GetString("MSG_File_Header_Error"));
                    break;
                case EErrorNotifyStatus.ConnectError:    // 接続エラー発生
                    ShowConnectErrorMsg();
                    ChangeDisplay((int)EDispNo.UserMenu);
                    break;
                case EErrorNotifyStatus.SettingRangeError:
                    // 受信エラー発生
                    ResMng.ShowMsg(EMsgType.Error, string.Format(ResMng.Resource.GetString("MSG_Receive_ConnectError"), GetUnitName()));
                    ChangeDisplay((int)EDispNo.UserMenu);
                    m_Kpcm2Data.ComD2.Close();                   // 異常が発生
                    break;
                case EErrorNotifyStatus.Error:
                    // 送信エラー発生
                    ResMng.ShowMsg(EMsgType.Error, string.Format(ResMng.Resource.GetString("MSG_Send_ConnectError"), GetUnitName()));
                    ChangeDisplay((int)EDispNo.UserMenu);
                    m_Kpcm2Data.ComD2.Close();                   // 異常が発生
                    break;
                case EErrorNotifyStatus.FileWriteError:
                    ResMng.ShowMsg(EMsgType.Warning, ResMng.Resource.GetString("MSG_FileWrite_Error"));
                    ChangeDisplay((int)EDispNo.UserMenu);
                    break;
            }
        }

        #endregion

        #region "メッセージ・ユニット表示"
        private void ShowConnectErrorMsg() {
            ResMng.ShowMsg(EMsgType.Error, string.Format(ResMng.Resource.GetString("MSG_CannotConnect"), GetUnitName()));
        }

        /// <summary>接続中のユニットを表示し、前へボタン（接続・切断）のテキストを更新します。</summary>
        private void SetConnectUnit() {
            if (m_Kpcm2Data.IsConnect) {
                pbUnit.Image = ResMng.Resource.GetObject("D2ConnectImg") as Image;
            } else {
                pbUnit.Image = null;
            }
            SetPrevBtnText();
        }

        private string GetUnitName() {
            if (m_Kpcm2Data.SelectUnit == EUnitType.M2) {
                return ResMng.Resource.GetString("CMN_M2_UnitName");
            }
            return ResMng.Resource.GetString("CMN_D2_UnitName");
        }
        #endregion

        #region "未処理例外ハンドラ"

        /// <summary>.NET未処理の例外のハンドラ</summary>
        private void UnHandleException_Catch(object sender, UnhandledExceptionEventArgs e) {
            return;
        }

        #endregion

        private void UserWizardForm_FormClosing(object sender, FormClosingEventArgs e) {

            if (m_Kpcm2Data.ComD2.IsOpen)
                m_Kpcm2Data.ComD2.Close();

        }
    }
}
